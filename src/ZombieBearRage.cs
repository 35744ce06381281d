/*
 * Runs the bear's rage countdown while it is in feral mode and enraged, shrinking a fill bar in
 * proportion to the time left. When the timer reaches zero, the change is applied locally when
 * offline, or broadcast as an RPC by the master client when online. OnChangeFeralState refills the
 * timer and the bar, clears the rage and hides the bar. It then sends the feral state machine to
 * Transforming unless the bear is digging, climbing or underground. SerializeState keeps the flag
 * and the time left in step.
 */
using UnityEngine;

public class ZombieBearRage : MonoBehaviour
{
    public bool IsEnraged { get; set; }
    public float rageTime;

    public GameObject rageBar;
    public Transform rageFill;

    private ZombieBear _bear;
    private ZombieBearStateManager _state;

    private float _rageTimer;

    void Awake()
    {
        // The countdown starts full. rageTime must not be zero, because the fill scale divides by
        // it.
        _rageTimer = rageTime;
        IsEnraged = false;
        _bear = GetComponent<ZombieBear>();
    }

    void Start()
    {
        _state = _bear.StateManager;
        rageBar.SetActive(false);
    }

    void Update()
    {
        // Bipedal mode pauses the countdown without resetting it.
        if (_state.IsInBipedalMode)
        {
            return;
        }
        else if (_state.IsInFeralMode)
        {
            if (IsEnraged)
            {
                _rageTimer -= Time.deltaTime;
                var scale = rageFill.localScale.x;
                // Example: with rageTime 10 and 4 seconds left, the fill's x scale is 0.4.
                scale = _rageTimer/rageTime;

                rageFill.localScale = new Vector3(scale, rageFill.localScale.y, rageFill.localScale.z);
                // Online, a client that is not the master keeps counting down until the master's
                // RPC resets the timer.
                if (_rageTimer <= 0)
                {
                    if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                    {
                        OnChangeFeralState();
                    }
                    else if (PhotonNetwork.isMasterClient)
                    {
                        _bear.PhotonView.RPC("OnChangeFeralState",PhotonTargets.All);
                    }
                }
            }
        }
    }

    [PunRPC]
    public void OnChangeFeralState()
    {
        _rageTimer = rageTime;
        rageFill.localScale = new Vector3(1, rageFill.localScale.y, rageFill.localScale.z);
        IsEnraged = false;

        rageBar.SetActive(false);

        // Digging, climbing and underground states are left running, and only the rage values are
        // reset.
        if (_state.CurrentFeralState != FeralStates.Digging &&
            _state.CurrentFeralState != FeralStates.Climbing &&
            _state.CurrentFeralState != FeralStates.Underground)
        {
            _state.ChangeFeralState(FeralStates.Transforming);
        }
    }

    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(IsEnraged);
            stream.SendNext(_rageTimer);
        }
        else
        {
            IsEnraged = (bool)stream.ReceiveNext();
            _rageTimer = (float)stream.ReceiveNext();
        }
    }
}
