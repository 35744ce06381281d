/*
 * Moves an object back and forth along a looping DOTween jump between its start position and an
 * end waypoint. Awake reads both positions and the optional FreezingEffect and InteractableObject
 * components. Start launches the endless tween. Update pauses and resumes it only for objects that
 * have a FreezingEffect, following the IsDisabled flag of their InteractableObject.
 */
using DG.Tweening;
using UnityEngine;

public class FlyingObject : MonoBehaviour
{

    #region Public Members
    public Transform endWaypoint;
    #endregion

    #region Properties
    public Vector2 StartPosition { get; set; }

    public Vector2 EndPosition { get; set; }

    public bool HasFreezingEffect { get; set; }

    public bool WasDisabled { get; set; }

    public InteractableObject InteractableObject { get; set; }

    public FreezingEffect FreezingEffect { get; set; }
    public Tween FlyingSequence { get; set; }
    #endregion

    #region Unity Messages

    private void Awake()
    {
        StartPosition = transform.position;
        EndPosition = endWaypoint.position;
        FreezingEffect = GetComponent<FreezingEffect>();
        InteractableObject = GetComponent<InteractableObject>();

        HasFreezingEffect = FreezingEffect != null;
    }

    private void Start()
    {
        // One jump with power -0.45, so the arc bends downward, lasting 1.5 seconds; -1 loops with
        // Yoyo makes it run forever, out and back.
        FlyingSequence = transform.DOJump(EndPosition, -0.45f, 1, 1.5f).SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Builds the same tween as Start but does not store it in FlyingSequence, so the caller owns
    /// the returned tween.
    /// </summary>
    public Tween TweenObject()
    {
        return transform.DOJump(EndPosition, -0.45f, 1, 1.5f).SetLoops(-1, LoopType.Yoyo);
    }

    private void Update()
    {
        // Without a FreezingEffect the tween is never paused.
        if (!HasFreezingEffect)
            return;

        if (InteractableObject.IsDisabled)
        {
            // WasDisabled records the last state, so Pause and Play run once per change rather
            // than every frame; both target tweens on this transform.
            if (WasDisabled == false)
            {
                DOTween.Pause(transform);
                WasDisabled = true;
            }
        }
        else if (WasDisabled == true)
        {
            DOTween.Play(transform);
            WasDisabled = false;
        }
    }

    #endregion
}
