/*
 * Drives a ghost character's expressions: animator bools for moods, short-lived question or
 * exclamation marks, and a leave animation. Each is paired with a sound posted on the ghost's own
 * GameObject. A looping tween bobs the animator's transform for as long as the object is active.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class GhostExpressions : MonoBehaviour
{
    public Animator ghostAnim;
    public GameObject questionMark;
    public GameObject exclamationMark;
    public ParticleSystem aura;
    public SpriteRenderer spr;

    // Use this for initialization
    void Start()
    {
        // Moves to local Y 0.2 over 0.5 s and back, forever, with eased ends.
        ghostAnim.transform.DOLocalMoveY(0.2f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
    }
    IEnumerator MarkCoroutine(GameObject mark)
    {
        mark.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        mark.SetActive(false);
    }

    /// <summary>
    /// Deactivating the ghost after one second also ends any coroutine still running on it, such as
    /// a mark timer.
    /// </summary>
    IEnumerator LeaveCoroutine()
    {
        ghostAnim.SetBool("isLeaving", true);
        aura.Stop();
        AudioManager.Instance.PlayEvent("Ghost_Leaving", gameObject);
        yield return new WaitForSeconds(1f);
        gameObject.SetActive(false);
    }

    public void LeaveStage()
    {
        StartCoroutine(LeaveCoroutine());
    }

    public void ShowQuestionMark()
    {
        StartCoroutine(MarkCoroutine(questionMark));
        // The shocked sound is force-stopped after two seconds with fadeout 1, however long it
        // would otherwise run.
        AudioManager.Instance.PlayEventAndForceStop("Ghost_Shocked", gameObject, 1, 2);
    }

    public void ShowExclamaionMark()
    {
        StartCoroutine(MarkCoroutine(exclamationMark));
        AudioManager.Instance.PlayEvent("Exclamation_Pop", gameObject);
    }

    public void Talk(bool isTalking)
    {
        ghostAnim.SetBool("isTalking", isTalking);
    }

    public void Grinning(bool isGrinning)
    {
        ghostAnim.SetBool("isGrinning", isGrinning);
        if (isGrinning)
        {
            AudioManager.Instance.PlayEvent("Ghost_Grinning", gameObject);
        }
    }

    public void Shocked(bool isShocked)
    {
        ghostAnim.SetBool("isShocked", isShocked);
    }

    public void Angry(bool isAngry)
    {
        ghostAnim.SetBool("isAngry", isAngry);
        if (isAngry)
        {
            AudioManager.Instance.PlayEvent("Ghost_Angry", gameObject);
        }
    }

    public void Ashamed(bool isAshamed)
    {
        ghostAnim.SetBool("isAshamed", isAshamed);
        if (isAshamed)
        {
            AudioManager.Instance.PlayEvent("Ghost_Ashamed", gameObject);
        }
    }
}
