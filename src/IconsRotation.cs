/*
 * Orbits four spell icons around this object and, once a spell is chosen, tweens the orbit to a
 * stop for that spell. It then fades the icons out and pulses a description sprite. Update places
 * each icon every frame on a circle of the given radius, a quarter turn apart, and advances the
 * angle only while no spell is selected. SpellIconAngle sets the target and starts the tween,
 * whose completion calls ShowSpellDescription. Disable fades the icons, then clears the selection
 * and hides the object. Enable fades them back in only if the object is inactive.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class IconsRotation : MonoBehaviour {
    
    public float radius;
    public float timerMultiplyer;
    public float angle;
    private float _finalAngle;
    private float _t;
    private bool _spellSelected;
    private int _spellId;
    public Transform revertIcon;
    public Transform brazierIcon;
    public Transform cannonIcon;
    public Transform controlIcon;

    private List<SpriteRenderer> iconsSprites = new List<SpriteRenderer>();
    public SpriteRenderer SpellDescription { get; set; }

	void Start () {
        iconsSprites.Add(revertIcon.GetComponent<SpriteRenderer>());
        iconsSprites.Add(brazierIcon.GetComponent<SpriteRenderer>());
        iconsSprites.Add(cannonIcon.GetComponent<SpriteRenderer>());
        iconsSprites.Add(controlIcon.GetComponent<SpriteRenderer>());
    }
	
	void Update () {
        // Positions use (sin, cos), so angle 0 puts controlIcon straight up at (0, radius), and a
        // rising angle turns the ring clockwise. revertIcon is a quarter turn ahead, so at angle 0
        // it sits at (radius, 0).
        float xRev = Mathf.Sin(angle + Mathf.PI / 2) * radius;
        float yRev = Mathf.Cos(angle + Mathf.PI / 2) * radius;
        Vector2 offSetRev = new Vector2(xRev, yRev);

        revertIcon.localPosition = offSetRev;
        
        float xBraz = Mathf.Sin(angle + Mathf.PI) * radius;
        float yBraz = Mathf.Cos(angle + Mathf.PI) * radius;
        Vector2 offSetBraz = new Vector2(xBraz, yBraz);

        brazierIcon.localPosition = offSetBraz;

        float xCan = Mathf.Sin(angle + 3 * (Mathf.PI / 2)) * radius;
        float yCan = Mathf.Cos(angle + 3 * (Mathf.PI/2)) * radius;
        Vector2 offSetCan = new Vector2(xCan, yCan);
        
        cannonIcon.localPosition = offSetCan;

        float x = Mathf.Sin(angle) * radius;
        float y = Mathf.Cos(angle) * radius;
        Vector2 offSet = new Vector2(x, y);
        
        controlIcon.localPosition = offSet;
        
        if (_spellSelected) {
            return;
        }
        
        // Advances timerMultiplyer radians per second, and once angle reaches 2π it snaps back to
        // exactly 0, dropping any overshoot.
        angle += Time.deltaTime * timerMultiplyer;
        if (angle >= Mathf.PI * 2) {
            angle = 0;
        }

    }
    private void LerpToAngle(float max) {
        DOTween.To(() => angle, x => angle = x, max, 1f).OnComplete(ShowSpellDescription);
    }

    public void ShowSpellDescription() {
        StartCoroutine(Descriptioncoroutine());
        // The icons fade over 0.6 s, while the coroutine waits 0.5 s before showing the
        // description.
        for (int i = 0; i < iconsSprites.Count; i++) {
            iconsSprites[i].DOFade(0, 0.6f);
        }
    }

    /// <summary>
    /// Pulses the description four times (scale 1 → 1.3 → 1, 0.6 s each) and plays the sound after
    /// the first pulse. It fades out during the last pulse and deactivates the description about
    /// 2.9 s after starting.
    /// </summary>
    private IEnumerator Descriptioncoroutine() {
        yield return new WaitForSeconds(0.5f);
        SpellDescription.gameObject.SetActive(true);
        // Alpha is set to 0 before fading in, so every showing starts from invisible.
        SpellDescription.color = new Color(1,1,1,0);
        SpellDescription.DOFade(1, .2f);
        SpellDescription.transform.DOScale(new Vector3(1.3f, 1.3f, 1.3f), .3f);
        SpellDescription.transform.DOScale(new Vector3(1, 1, 1), .3f).SetDelay(0.3f);
        yield return new WaitForSeconds(0.6f);

        AudioManager.Instance.PlayEvent("Krampus_Selected_Spell", gameObject);
        
        SpellDescription.transform.DOScale(new Vector3(1.3f, 1.3f, 1.3f), .3f);
        SpellDescription.transform.DOScale(new Vector3(1, 1, 1), .3f).SetDelay(0.3f);
        yield return new WaitForSeconds(0.6f);
        SpellDescription.transform.DOScale(new Vector3(1.3f, 1.3f, 1.3f), .3f);
        SpellDescription.transform.DOScale(new Vector3(1, 1, 1), .3f).SetDelay(0.3f);
        yield return new WaitForSeconds(0.6f);
        SpellDescription.transform.DOScale(new Vector3(1.3f, 1.3f, 1.3f), .3f);
        SpellDescription.transform.DOScale(new Vector3(1, 1, 1), .3f).SetDelay(0.3f);
        SpellDescription.DOFade(0, .5f).SetDelay(.1f);
        yield return new WaitForSeconds(0.6f);
        SpellDescription.gameObject.SetActive(false);
    }

    public void SpellIconAngle(int spellId, SpriteRenderer description) {
        switch (spellId) {
            case 0:
                // Targets are multiples of π/2 (6.28 ≈ 2π, 7.85 ≈ 2.5π, 9.42 ≈ 3π, 10.99 ≈ 3.5π),
                // so the tween stops with one icon at the top. For example, 2π leaves controlIcon
                // there, and 3π puts brazierIcon there because its phase is angle + π. An unlisted
                // spellId keeps the previous _finalAngle.
                _finalAngle = 6.28f;
                break;
            case 1:
                _finalAngle = 7.85f;
                break;
            case 2:
                _finalAngle = 10.99f;
                break;
            case 3:
                _finalAngle = 9.42f;
                break;
        }
        SpellDescription = description;
        _spellId = spellId;
        // While set, Update no longer advances angle, so the tween is the only writer. It stays
        // set until Deactivate clears it.
        _spellSelected = true;
        
        LerpToAngle(_finalAngle);

    }

    public void Enable() {
        // Fades run only when the object is inactive, so calling Enable on a visible ring does not
        // restart them.
        if (!gameObject.activeInHierarchy) {
            for (int i = 0; i < iconsSprites.Count; i++) {
                iconsSprites[i].DOFade(1, .5f);
            }

            gameObject.SetActive(true);
        }
    }

    public void Disable() {
        for (int i = 0; i < iconsSprites.Count; i++) {
            // Deactivate is attached to each of the four fades, so it runs once per icon. Each run
            // only clears the flag and deactivates the object.
            iconsSprites[i].DOFade(0, .5f).OnComplete(Deactivate);
        }
    }

    private void Deactivate() {
        _spellSelected = false;
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// The writer sends _t and then _finalAngle, and readers must receive them in that same order.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if (stream.isWriting) {
            stream.SendNext(_t);
            stream.SendNext(_finalAngle);
        }
        else {
            _t = (float) stream.ReceiveNext();
            _finalAngle = (float) stream.ReceiveNext();
        }
    }
}
