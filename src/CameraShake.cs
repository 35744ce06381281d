/*
 * Shakes the camera it sits on. GameManager adds one to every camera of a level; heavy hits (cannon
 * balls landing, ogre and troll blows, the werewolf's strike) call Shake on all of them. For the
 * given seconds the camera is moved each frame to a random offset of up to `magnitude` from where
 * it stood when the shake began, then put back there. A shake started during another extends it.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    private Transform _tr;
    private Vector3 _originalPosition;
    private float _shakeTimer;
    private float _magnitude;

    private void Awake()
    {
        _tr = transform;
    }

    public void Shake(float duration, float magnitude)
    {
        if (_shakeTimer <= 0)
            _originalPosition = _tr.localPosition;

        _shakeTimer = Mathf.Max(_shakeTimer, duration);
        _magnitude = magnitude;
    }

    private void Update()
    {
        if (_shakeTimer <= 0)
            return;

        _shakeTimer -= Time.deltaTime;
        if (_shakeTimer > 0)
        {
            var offset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * _magnitude;
            _tr.localPosition = _originalPosition + offset;
        }
        else
        {
            _tr.localPosition = _originalPosition;
        }
    }
}
