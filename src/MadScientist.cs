/*
 * Drives a flying enemy through a state machine run from Update. It moves along x until it nears a
 * randomised point beside a targeted area of effect, then alternates between casting on a grave
 * that is not yet under a spell and waiting out a cooldown. Offline the grave is chosen and
 * spelled locally. Online only the master client chooses, and it broadcasts the grave's view ID by
 * RPC so every client casts on the same grave. State and cast timer are streamed through Photon
 * until death, when DOTween hop-and-spin tweens play for the body and random debris before it
 * fades and is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using System.Linq;

public class MadScientist : EnemyPunsylvania {
    public enum EnemyStates
    {
        isWalking,
        isCastingSpell,
        isIdle,
        isDead,
        isVictorious,
        none
    };
    private Vector3 aoePosition;

    public EnemyStates EnemyState { get; set; }
    public float castSpellDelay;
    /// <summary>
    /// Seconds accumulated while idle; reaching castSpellDelay starts the next cast. It is reset
    /// after every cast and overwritten from the stream on receiving clients.
    /// </summary>
    private float _castTimer = 0;

    /// <summary>
    /// Stopping x, set to the targeted area's x plus a random offset in [-0.5, 1). If the raycast
    /// finds no targeted area it keeps the float default of 0.
    /// </summary>
    private float endPositionX;

    //Death
    private const float FloatHeight = 1f;
    public Transform deviceEffect;
    public ParticleSystem hoverBoardPart;
    public ParticleSystem hoverBoardPart2;

    /// <summary>
    /// Set while OnGraveSelected waits, so further RPCs arriving during the 1.5 s wait are ignored.
    /// </summary>
    private bool isCasting;

    public bool IsFlySoundLoopPlaying { get; set; }
    /// <summary>
    /// Candidate graves. Spelled graves are dropped as they are drawn, and the list is rebuilt from
    /// the scene when it empties and before each new cast.
    /// </summary>
    private List<Grave> graves = new List<Grave>(); 

    public override void Start()
    {
        base.Start();
        SetGravesList();
        // Runs before the one-unit lift, so the ray is cast from the spawn height.
        GetClosestTargetedAreaOfEffect();
        Tr.position = new Vector3(Tr.position.x, Tr.position.y + 1, Tr.position.z);
        if(Spr.flipX) {
            var pos = new Vector3(-0.47f, deviceEffect.localPosition.y, deviceEffect.localPosition.z);
            deviceEffect.localPosition = pos;
        }
    }

    void Update () {
        // isVictorious and none have no step, which holds the enemy still during ChangeState's
        // wait and after death.
        switch (EnemyState)
        {
            case EnemyStates.isWalking:
                Walk();
                break;
            case EnemyStates.isCastingSpell:
                if(!IsFlySoundLoopPlaying) {
                    AudioManager.Instance.PlayEvent("Mad_Scientist_Fly",gameObject);
                    IsFlySoundLoopPlaying = true;
                }

                // Non-master clients skip the choice and stay in this state until the RPC or the
                // streamed state moves them on.
                if(PhotonNetwork.connectionState == ConnectionState.Disconnected) {
                    GetGrave();
                }
                else if(PhotonNetwork.isMasterClient) {
                    GetGraveOnline();
                }
                break;
            case EnemyStates.isIdle:
                CastSpellCooldown();
                break;
            case EnemyStates.isDead:
                Death();
                break;
        }
    }

    /// <summary>
    /// Handles only isCastingSpell: after one second it plays the cast sound and switches state.
    /// Any other argument does nothing.
    /// </summary>
    public IEnumerator ChangeState(EnemyStates state) {
        if (state == EnemyStates.isCastingSpell) {
            yield return new WaitForSeconds(1f);
            AudioManager.Instance.PlayEvent("Mad_Scientist_Cast", gameObject);
            EnemyState = EnemyStates.isCastingSpell;
        }
    }

    private void Walk()
    {
        // Arrival uses a 0.3 tolerance; with an end x of 4.2 the enemy stops anywhere between 3.9
        // and 4.5.
        if (Mathf.Abs(Tr.position.x - endPositionX) < 0.3f)
        {
            Rb.velocity = Vector2.zero;
            StartCoroutine(ChangeState(EnemyStates.isCastingSpell));
            Anim.SetTrigger("isDrawingRemote");
            // Switching to none keeps Walk from starting the coroutine again on each frame of the
            // one-second wait.
            EnemyState = EnemyStates.none;
        }
        else {
            // The sign of moveSpeed sets the direction of travel.
            Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
            _footstepstimer += Time.deltaTime;
            if (_footstepstimer > _footstepsInterval) {
                AudioManager.Instance.PlayEvent("Mad_Scientist_Move", gameObject);
                _footstepstimer = 0;
            }
        }
    }

    private void GetClosestTargetedAreaOfEffect()
    {
        RaycastHit2D[] hit;
        if (!IsFacingLeft)
        {
            hit = Physics2D.RaycastAll(Tr.position, Vector2.right, Mathf.Infinity);
        }
        else
        {
            hit = Physics2D.RaycastAll(Tr.position, Vector2.left, Mathf.Infinity);
        }

        for (int i = 0; i < hit.Length; i++) {
            // Takes the first hit in the returned array whose AreaOfEffect is marked
            // isBeingTargeted.
            if(hit[i].transform.GetComponent<AreaOfEffect>() && hit[i].transform.GetComponent<AreaOfEffect>().isBeingTargeted) {
                aoePosition = hit[i].transform.position;
                endPositionX = aoePosition.x + Random.Range(-0.5f, 1);
                break;
            }
        }
    }

    /// <summary>
    /// Draws random indices until it finds a grave not under a spell. Each spelled grave drawn is
    /// removed and i is decremented, so the loop retries while the shrinking list is non-empty.
    /// With three graves of which two are spelled, it takes at most three draws. If every grave was
    /// spelled, the list ends empty and the state stays isCastingSpell, so the next frame rebuilds
    /// the list.
    /// </summary>
    public void GetGrave() {
        if(graves.Count <= 0) {
            SetGravesList();
            return;
        }
        for (int i = 0; i < graves.Count; i++)
        {
            int randomNumber = RandomGenerator.Range(0, graves.Count);
            if (graves[randomNumber].UnderSpell)
            {
                graves.RemoveAt(randomNumber);
                i--;
            }
            else
            {
                StartCoroutine(CastingSpell(randomNumber));
                EnemyState = EnemyStates.isIdle;
                _castTimer = 0;
                Anim.SetBool("isRecharged", true);
                break;
            }
        }
    }


    /// <summary>
    /// Applies the spell to the grave at that index 1.5 s later, unless the enemy has died in the
    /// meantime.
    /// </summary>
    public IEnumerator CastingSpell(int graveNumber) {
        yield return new WaitForSeconds(1.5f);
        if(!IsDead) { 
            graves[graveNumber].SpellCast();
        }
    }
    /// <summary>
    /// Uses the same draw as GetGrave, but sends the chosen grave's PhotonView ID to all clients,
    /// this one included. The change of state is left to OnGraveSelected.
    /// </summary>
    public void GetGraveOnline ()
    {
        if (graves.Count <= 0)
        {
            SetGravesList();
            return;
        }
        for (int i = 0; i < graves.Count; i++)
        {
            var randomNumber = RandomGenerator.Range(0, graves.Count);
            if (graves[randomNumber].UnderSpell)
            {
                graves.RemoveAt(randomNumber);
                i--;
            }
            else
            {
                var viewId = graves[randomNumber].PhotonView.viewID;
                PhotonView.RPC("OnGraveSelected", PhotonTargets.All, viewId);
                break;
            }
        }
    }


    /// <summary>
    /// Runs on every client as a coroutine. For 1.5 s the master stays in isCastingSpell and sends
    /// a new RPC each frame, and isCasting drops those repeats. The grave is found by view ID, then
    /// spelled, and the enemy goes idle.
    /// </summary>
    [PunRPC]
    public IEnumerator OnGraveSelected (int graveViewId) {
        if (isCasting)
            yield break;
        isCasting = true;

        Anim.SetBool("isRecharged", true);
        yield return new WaitForSeconds(1.5f);

        var grave = PUN_PhotonObjectFinder.FindViewWithComponent<Grave>(graveViewId);
        grave.SpellCast();

        _castTimer = 0;
        EnemyState = EnemyStates.isIdle; 
        isCasting = false;
    }

    public override void TakeDamage(int hpLost, PlayerShot shot)
    {
        base.TakeDamage(hpLost, shot);
        // Entering isDead makes the next Update run Death, which then clears the state so it runs
        // once.
        if (this.currentHP <= 0)
        {
            UpdateStatistics(shot);
            EnemyState = EnemyStates.isDead;
        }
    }

    [PunRPC]
    public override void TakeDamage(int hpLost, int shotId) {
        base.TakeDamage(hpLost, shotId);
        // Finds the shot by ID across every player's shot list. FirstOrDefault yields null when
        // nothing matches, and that null is passed to UpdateStatistics.
        var shots = GameManager.Instance.players.SelectMany(p => p.PlayerStatistics.PlayerShots);
        var shot = shots.FirstOrDefault(s => s.Id == shotId);

        if (currentHP <= 0) {
            UpdateStatistics(shot);
            EnemyState = EnemyStates.isDead;
            AudioManager.Instance.PlayEvent("Mad_Scientist_Death", gameObject);
            AudioManager.Instance.StopEvent("Mad_Scientist_Fly", 1, gameObject);
        }
    }

    /// <summary>
    /// Body timeline: x moves over 1.1 s; y rises 3–5 units by 0.35 s, falls to 0.2 below the
    /// pre-float height by 0.7 s, hops to 0.5 above the starting y by 0.85 s and lands at 1.0 s,
    /// when DeathEnd starts. The target heights are fixed from the position at the moment of the
    /// call.
    /// </summary>
    public override void Death()
    {
        LevelManager.Instance.EnemyManagerInstance.EnemyDied();
        // The integer overload gives -5 to 4.
        var xOffset = Random.Range(-5, 5);
        var jumpHeightOffset = Random.Range(3f, 5f);
        var deathDuration = Random.Range(0.6f, 0.8f);
        var orientation = Random.Range(0, 2);

        Rb.isKinematic = false;
        Col.enabled = false;

        // Undoes the one-unit float added in Start.
        var initialHeight = Tr.position.y - FloatHeight;
        //Vertical Position
        Tr.DOLocalMoveX(Tr.position.x + xOffset, 1.1f);
        Tr.DOLocalMoveY(Tr.position.y + jumpHeightOffset, 0.35f)
            .SetEase(Ease.OutQuad);
        Tr.DOLocalMoveY(initialHeight - 0.2f, 0.35f)
            .SetDelay(0.35f)
            .SetEase(Ease.InQuad);

        Tr.DOLocalMoveY(Tr.position.y + 0.5f, 0.15f)
            .SetDelay(0.7f)
            .SetEase(Ease.OutQuad);
        Tr.DOLocalMoveY(initialHeight - 0.2f, 0.15f)
            .SetDelay(0.85f)
            .SetEase(Ease.InQuad)
            .OnComplete(DeathEnd);

        //Effects
        hoverBoardPart.gameObject.SetActive(false);
        hoverBoardPart2.gameObject.SetActive(false);

        //Orientation
        if (orientation == 0)
        {
            Tr.DORotate(new Vector3(0, 0, 360 * 3), deathDuration, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear);
        }
        else
        {
            Tr.DORotate(new Vector3(0, 0, -360 * 3), deathDuration, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear);
        }

        for (var i = 0; i < debris.Length; i++)
        {
            // The first piece whose 0–100 roll exceeds debrisPercentile ends the loop, so no later
            // pieces spawn.
            var spawnTest = RandomGenerator.Range(0, 101);
            if (spawnTest > debrisPercentile)
            {
                break;
            }
            var debrisXOffset = Random.Range(-5, 5);
            var debrisJumpHeightOffset = Random.Range(3f, 3.5f);
            var debrisDeathDuration = Random.Range(0.8f, 1f);
            var debrisOrientation = Random.Range(0, 2);

            // Each copy follows the body's arc, using its own random offset and spin, then fades
            // out over 1 s after a 2 s delay.
            var obj = Instantiate(debris[i].gameObject);
            obj.transform.position = this.transform.position;
            //Position
            obj.transform.DOLocalMoveX(Tr.position.x + debrisXOffset, 1.1f);
            obj.transform.DOLocalMoveY(Tr.position.y + debrisJumpHeightOffset, 0.35f)
                .SetEase(Ease.OutQuad);
            obj.transform.DOLocalMoveY(initialHeight - 0.2f, 0.35f)
                .SetDelay(0.35f)
                .SetEase(Ease.InQuad);

            obj.transform.DOLocalMoveY(Tr.position.y + 0.5f, 0.15f)
                .SetDelay(0.7f)
                .SetEase(Ease.OutQuad);
            obj.transform.DOLocalMoveY(initialHeight - 0.2f, 0.15f)
                .SetDelay(0.85f)
                .SetEase(Ease.InQuad);

            //Delete
            obj.GetComponent<SpriteRenderer>().DOFade(0, 1).SetDelay(2f).OnComplete(() => Destroy(obj));

            obj.GetComponent<SpriteRenderer>().sortingLayerName = "Castle";
            obj.GetComponent<SpriteRenderer>().sortingOrder = -50;

            if (debrisOrientation == 0)
            {
                obj.transform.DORotate(new Vector3(0, 0, 360 * 2), debrisDeathDuration, RotateMode.FastBeyond360)
                    .SetEase(Ease.Linear);
            }
            else
            {
                obj.transform.DORotate(new Vector3(0, 0, -360 * 2), debrisDeathDuration, RotateMode.FastBeyond360)
                    .SetEase(Ease.Linear);
            }
        }

        Rb.velocity = Vector2.zero;
        Spr.sortingLayerName = "Castle";
        Spr.sortingOrder = -50;
        Anim.SetBool("isDead", true);
        Anim.SetBool("isSurrender", false);
        IsDead = true;
        EnemyState = EnemyStates.none;
    }

    /// <summary>
    /// Starts when the last fall tween completes: waits 1 s, fades over 1 s, then destroys the
    /// object.
    /// </summary>
    private void DeathEnd()
    {
        Spr.DOFade(0, 1).SetDelay(1).OnComplete(FadeDeathEnd);
    }

    private void FadeDeathEnd()
    {
        Destroy(gameObject);
    }

    private void SetGravesList()
    {
        graves.Clear();
        // Replaces the list with every Grave now in the scene.
        graves = FindObjectsOfType<Grave>().ToList();
    }

    /// <summary>
    /// At 60 fps with castSpellDelay 4, about 240 idle frames pass before the list is refreshed and
    /// the next cast is scheduled, one second later. isRecharged is cleared on every idle frame.
    /// </summary>
    private void CastSpellCooldown() {
        _castTimer += Time.deltaTime;
        Anim.SetBool("isRecharged", false);

        if (_castTimer >= castSpellDelay)
        {
            _castTimer = 0;
            SetGravesList();
            StartCoroutine(ChangeState(EnemyStates.isCastingSpell));
            EnemyState = EnemyStates.none;
        }
    }

    public override void Cheer()
    {
        base.Cheer();
        Rb.velocity = Vector2.zero;
        EnemyState = EnemyStates.isVictorious;
    }

    public override void Surrender()
    {
        base.Surrender();
        EnemyState = EnemyStates.none;
        Rb.velocity = Vector2.zero;
    }

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        // Stops streaming once dead. Otherwise the state and then the timer are written and read
        // in the same order, ahead of the base class fields.
        if(IsDead) {
            return;
        }
        if (stream.isWriting)
        {
            stream.SendNext(EnemyState);
            stream.SendNext(_castTimer);
        }
        else
        {
            EnemyState = (EnemyStates)stream.ReceiveNext();
            _castTimer = (float)stream.ReceiveNext();
        }

        base.OnPhotonSerializeView(stream, info);
    }
}
