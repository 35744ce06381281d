/*
 * Drives a fill-image health bar with DOTween colour flashes and a particle leak. Start creates
 * two paused, recyclable yoyo tweens so both handles exist before Update or LoseHealth query them.
 * Update flashes text and background red again each time a flash ends while fill is at or below
 * half. LoseHealth sets the new fill, starts a quick flash if none is running, emits three
 * particles and moves the emitter to the bar's edge.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    public Image healthbar;
    public Image healthBarText;
    public Image healthBarBg;
    public ParticleSystem healthBarLeak;

    Tween healthBgColor;
    Tween healthTextColor;

  
    // Use this for initialization
    void Start()
    {
        // Two yoyo loops go to red and back once, so each flash ends on the colour it started
        // from.
        healthTextColor = healthBarText.DOColor(Color.red, 1f).SetLoops(2, LoopType.Yoyo);
        healthTextColor.Pause();
        healthTextColor.SetRecyclable();

        healthBgColor = healthBarBg.DOColor(Color.red, 1f).SetLoops(2, LoopType.Yoyo);
        healthBgColor.Pause();
        healthBgColor.SetRecyclable();
    }

    public void Update()
    {
        if (healthbar.fillAmount <= 0.5f)
        {
            // Checking IsPlaying first keeps a single tween per Image; the handle is replaced only
            // after the previous flash has finished.
            if (!healthTextColor.IsPlaying())
            {
                healthTextColor = healthBarText.DOColor(Color.red, 0.7f).SetLoops(2, LoopType.Yoyo);
            }

            if (!healthBgColor.IsPlaying())
            {
                healthBgColor = healthBarBg.DOColor(Color.red, 0.7f).SetLoops(2, LoopType.Yoyo);
            }
        }
    }

    public void LoseHealth(float _fillAmount)
    {
      
            healthbar.fillAmount = _fillAmount;

            if (!healthTextColor.IsPlaying())
            {
                healthTextColor = healthBarText.DOColor(Color.red, 0.2f).SetLoops(2, LoopType.Yoyo);
            }

            if (!healthBgColor.IsPlaying())
            {
                healthBgColor = healthBarBg.DOColor(Color.red, 0.2f).SetLoops(2, LoopType.Yoyo);
            }
            //New Particle effect
            healthBarLeak.Emit(3); // start it
                                   // change the particles position to follow the lifebar
            Vector3 fp = healthBarLeak.transform.localPosition;
            // Maps fill 0..1 to local x -80..30; for example, fill 0.5 gives 0.5*110-80 = -25.
            Vector3 np = new Vector3(healthbar.fillAmount * 110 - 80, fp.y, fp.z);
            healthBarLeak.transform.localPosition = np;
    }
}
