/*
 * Wraps sound engine calls so scene objects can post, stop, pause and resume events by name. Awake
 * loads the main bank before any subclass setup continues. Each event targets a game object, this
 * component's own unless one is passed. The delayed variants capture their arguments in a delegate
 * and run it from a coroutine on this component.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class AudioManagerBase : MonoBehaviour
{
    const string MAIN_BANK = "Main_Game";
    uint _soundbankId;

    protected virtual void Awake()
    {
        LoadSoundbank();
    }

    private void LoadSoundbank()
    {
        AkSoundEngine.LoadBank(MAIN_BANK, -1, out _soundbankId);
    }

    public void PlayEvent(string eventName)
    {
        AkSoundEngine.PostEvent(eventName, this.gameObject);
    }

    /// <summary>
    /// Returns the playing id from PostEvent; AudioManager stores it in _bgmId.
    /// </summary>
    public uint PlayEvent(string eventName, GameObject targetGo)
    {
        return AkSoundEngine.PostEvent(eventName, targetGo);
    }

    public void PlayEvent (string eventName, GameObject targetGo, float delay) 
    {
    	UnityAction playEvent = delegate {
            AkSoundEngine.PostEvent (eventName, targetGo);
            return;
        };

        // The coroutine runs on this component, so disabling or destroying its GameObject before
        // the delay ends drops the post.
        StartCoroutine (ExecuteAfterDelay (delay, playEvent));
    }

    public void PlayEventAndForceStop(string eventName, GameObject targetGo, int fadeout, float delay)
    {
    	AkSoundEngine.PostEvent (eventName, targetGo);

    	// Stops act on the event id hashed from the name, so every instance of that event on
    	// targetGo stops, not only the one posted above.
    	uint eventId = AkSoundEngine.GetIDFromString(eventName);

    	UnityAction forceStop = delegate {
            // Example from GhostExpressions: fadeout 1 and delay 2 post Ghost_Shocked now and stop
            // it two seconds later.
            AkSoundEngine.ExecuteActionOnEvent (eventId, AkActionOnEventType.AkActionOnEventType_Stop, targetGo, fadeout, AkCurveInterpolation.AkCurveInterpolation_Sine);
            return;
        };

        StartCoroutine (ExecuteAfterDelay (delay, forceStop));
    }

    /// <summary>
    /// The StopEvent overloads differ in fade curve: Sine on this object, Constant on a given
    /// target, Linear when delayed.
    /// </summary>
    public void StopEvent(string eventName, int fadeout)
    {
        uint eventId = AkSoundEngine.GetIDFromString(eventName);
        AkSoundEngine.ExecuteActionOnEvent(eventId, AkActionOnEventType.AkActionOnEventType_Stop, this.gameObject, fadeout, AkCurveInterpolation.AkCurveInterpolation_Sine);
    }

    public void StopEvent(string eventName, int fadeout, GameObject targetGo)
    {
        uint eventId = AkSoundEngine.GetIDFromString(eventName);
        AkSoundEngine.ExecuteActionOnEvent(eventId, AkActionOnEventType.AkActionOnEventType_Stop, targetGo, fadeout, AkCurveInterpolation.AkCurveInterpolation_Constant);

    }
    public void StopEvent(string eventName, int fadeout, float delay, GameObject targetGo)
    {
    	uint eventId = AkSoundEngine.GetIDFromString(eventName);
    	UnityAction stopEvent = delegate {
            AkSoundEngine.ExecuteActionOnEvent(eventId, AkActionOnEventType.AkActionOnEventType_Stop, targetGo, fadeout, AkCurveInterpolation.AkCurveInterpolation_Linear);
            return;
        };

        StartCoroutine (ExecuteAfterDelay (delay, stopEvent));
    }

    public void PauseEvent(string eventName, int fadeout)
    {
        uint eventId = AkSoundEngine.GetIDFromString(eventName);
        AkSoundEngine.ExecuteActionOnEvent(eventId, AkActionOnEventType.AkActionOnEventType_Pause, this.gameObject, fadeout, AkCurveInterpolation.AkCurveInterpolation_Sine);
    }

    public void ResumeEvent(string eventName, int fadeout)
    {
        uint eventId = AkSoundEngine.GetIDFromString(eventName);
        AkSoundEngine.ExecuteActionOnEvent(eventId, AkActionOnEventType.AkActionOnEventType_Resume, this.gameObject, fadeout, AkCurveInterpolation.AkCurveInterpolation_Sine);
    }

    private IEnumerator ExecuteAfterDelay (float delay, UnityAction action)
    {
        // WaitForSeconds uses scaled time, so with Time.timeScale at zero the action waits until
        // time resumes.
        yield return new WaitForSeconds(delay);

        action.Invoke();
    }
}
