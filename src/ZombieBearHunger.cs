/*
 * Counts the chicken bites the bear still needs before it is satiated, and runs the timed satiated
 * phase in either bipedal or feral mode. BiteChicken counts down, and when the count reaches zero
 * it switches the current mode's state machine to Satiated. The state machine then calls
 * BipedalSatiated or FeralSatiated every frame. These refill the counter once, and when their
 * timer runs out they switch to Digging. SerializeState keeps the counter, the flag and both
 * timers in step.
 */
using UnityEngine;

public class ZombieBearHunger : MonoBehaviour
{
    public int CurrentHungerLevel { get; private set; }
    public int numberOfBitesToSatiate;
    public bool HasBecomeSatiated { get; private set; }

    [Header("Satiation timers")]
    public float bipedalSatiatedTime;
    public float feralSatiatedTime;

    private ZombieBear _bear;
    private ZombieBearStateManager _state;
    private float _bipedalSatiationTimer;
    private float _feralSatiationTimer;

    void Awake()
    {
        // Hunger starts full. With numberOfBitesToSatiate 3, three bites bring it to 0 and start
        // satiation.
        CurrentHungerLevel = numberOfBitesToSatiate;
        _bear = GetComponent<ZombieBear>();
        HasBecomeSatiated = false;
    }

    void Start()
    {
        _state = _bear.StateManager;
    }

    [PunRPC]
    public void BiteChicken()
    {
        CurrentHungerLevel--;

        if (CurrentHungerLevel <= 0)
        {
            // The level is clamped so that bites after it reaches zero never push it below zero.
            CurrentHungerLevel = 0;
            if (_state.IsInBipedalMode)
            {
                _state.ChangeBipedalState(BipedalStates.Satiated);
            }
            else if (_state.IsInFeralMode)
            {
                _state.ChangeFeralState(FeralStates.Satiated);
            }
        }
    }

    public void BipedalSatiated()
    {
        // The flag makes the refill happen only on the first frame of the satiated phase. It stays
        // true until the timer runs out.
        if (!HasBecomeSatiated)
        {
            HasBecomeSatiated = true;
            CurrentHungerLevel = numberOfBitesToSatiate;
        }

        // The bipedal and feral timers are separate, and each is reset only by its own method when
        // it runs out.
        _bipedalSatiationTimer += Time.deltaTime;
        if (_bipedalSatiationTimer >= bipedalSatiatedTime)
        {
            _bipedalSatiationTimer = 0;
            HasBecomeSatiated = false;
            _state.ChangeBipedalState(BipedalStates.Digging);
        }
    }

    public void FeralSatiated()
    {
        if (!HasBecomeSatiated)
        {
            HasBecomeSatiated = true;
            CurrentHungerLevel = numberOfBitesToSatiate;
        }

        _feralSatiationTimer += Time.deltaTime;
        if (_feralSatiationTimer >= feralSatiatedTime)
        {
            _feralSatiationTimer = 0;
            HasBecomeSatiated = false;
            _state.ChangeFeralState(FeralStates.Digging);
        }
    }

    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(CurrentHungerLevel);
            stream.SendNext(HasBecomeSatiated);
            stream.SendNext(_bipedalSatiationTimer);
            stream.SendNext(_feralSatiationTimer);
        }
        else
        {
            // The read order must match the write order above: int, bool, float, float.
            CurrentHungerLevel = (int)stream.ReceiveNext();
            HasBecomeSatiated = (bool)stream.ReceiveNext();
            _bipedalSatiationTimer = (float)stream.ReceiveNext();
            _feralSatiationTimer = (float)stream.ReceiveNext();
        }
    }
}
