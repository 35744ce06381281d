/*
 * Keeps track of the bear boss's lives and life bar UI, and handles its defending phase, its
 * reaction to damage and its death. Damage starts at TakeDamage: offline it runs OnDamageTaken
 * locally, and online only the master client broadcasts it as an RPC. OnDamageTaken removes a
 * life, empties that life bar and sets animator layer weights by the lives left. It then moves the
 * bipedal state machine to TakingDamage, or at zero lives to Dying and starts the end sequence.
 * BipedalDefending, TakingDamageAnimation and Dying are per-frame state handlers driven by timers.
 * Defending ends in BipedalDefended, through the same offline-or-master pattern.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ZombieBearLife : MonoBehaviour
{
    public int CurrentNumberOfLives { get; set; }
    public int numberOfLives;
    public float takingDamageTime;

    public bool IsDefending { get; set; }
    public float defendingTime;

    public CanvasGroup lifeBarCG;

    public Image[] lifeBars;
    public GameObject shieldFX; 


    private ZombieBear _bear;
    private ZombieBearStateManager _state;
    private float _defendingDamageTimer;
    private float _takingDamageTimer;

    /// <summary>
    /// Grows every frame in Dying and is not reset anywhere in this class. It is not part of
    /// SerializeState.
    /// </summary>
    private float dyingTimer;

    /// <summary>
    /// Shortcut to the chicken component's CurrentChicken, which may be null.
    /// </summary>
    private RoastedChicken BearChicken
    {
        get
        {
            return _bear.Chicken.CurrentChicken;
        }
    }

    void Awake()
    {
        _bear = GetComponent<ZombieBear>();
        // Lives start at the full count. lifeBars is indexed by the count left after each loss, so
        // it needs at least numberOfLives entries.
        CurrentNumberOfLives = numberOfLives;
    }

    void Start()
    {
        _state = _bear.StateManager;

        shieldFX.SetActive(false);
    }

    public void BipedalDefending()
    {
        // The IsDefending check makes the chicken drop only on the first frame of defending,
        // before the flag is set below.
        if (!IsDefending && BearChicken != null)
        {
            BearChicken.Drop();
        }
        IsDefending = true;

        _defendingDamageTimer += Time.deltaTime;
        _bear.Anim.SetBool("isDefending",true);

        // Velocity is set to zero every frame so the bear stays in place while defending.
        _bear.Rigidbody2D.velocity = Vector2.zero;

        // Once the timer reaches defendingTime, BipedalDefended is called every frame. Online, on
        // a client that is not the master, that call does nothing until the master's RPC arrives
        // and resets the timer.
        if (_defendingDamageTimer >= defendingTime)
        {
            BipedalDefended();
        }
    }

    public void BipedalDefended()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnBipedalDefended();
        }
        else if (PhotonNetwork.isMasterClient)
        {   
            _bear.PhotonView.RPC("OnBipedalDefended",PhotonTargets.All);
        }
    }

    [PunRPC]
    public void OnBipedalDefended()
    {
        IsDefending = false;
        _defendingDamageTimer = 0;

        if (_state.IsInBipedalMode)
        {
            // If the chicken area still has chickens, the bear goes back to chasing. Otherwise the
            // defending animation flag is cleared and the bear walks.
            if (_bear.Chicken.ChickenArea != null && _bear.Chicken.ChickenArea.Chickens.Any())
            {
                _state.ChangeBipedalState(BipedalStates.ChasingChicken);
            }
            else
            {
                _bear.Anim.SetBool("isDefending", false);
                _state.ChangeBipedalState(BipedalStates.Walking);
            }
        }
    }


    public void TakeDamage()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnDamageTaken();
        }
        else if (PhotonNetwork.isMasterClient)
        {
            _bear.PhotonView.RPC("OnDamageTaken",PhotonTargets.All);
        }
    }

    public void TakingDamageAnimation()
    {
        _takingDamageTimer += Time.deltaTime;
        // Example: with takingDamageTime 1.5, the state switches on the first frame the total
        // reaches 1.5. Lives left choose Transforming, zero chooses Dying, and a negative count
        // changes nothing.
        if (_takingDamageTimer >= takingDamageTime)
        {
            _takingDamageTimer = 0;
            if (CurrentNumberOfLives > 0)
            {
                _state.ChangeBipedalState(BipedalStates.Transforming);
            }
            else if (CurrentNumberOfLives == 0)
            {   
                _state.ChangeBipedalState(BipedalStates.Dying);
            }
        }
    }

    [PunRPC]
    public void OnDamageTaken()
    {
        // Lives are decremented before the array is indexed, so losing the first of 6 lives
        // empties lifeBars[5].
        CurrentNumberOfLives--;

        // DOFillAmount tweens the bar's fill to 0 over half a second.
        lifeBars[CurrentNumberOfLives].DOFillAmount(0,0.5f);

        Debug.LogError("Current number of lives: " + CurrentNumberOfLives);
        if (_state.IsInBipedalMode)
        {
            // A chicken that is still being lifted is dropped first, and then the bear's chicken
            // reference is cleared.
            if (_bear.Chicken.CurrentChicken != null && _bear.Chicken.CurrentChicken.IsBeingLifted)
            {
                _bear.Chicken.CurrentChicken.OnChickenDropped();
            }
            
            _bear.Chicken.CurrentChicken = null;

            // The lives left choose the animator layer and weight. 4 to 6 lives set layer 1 to 51,
            // 2 or 3 set layer 2 to 61, and 0 or fewer set layer 2 to 100 and end the fight. A
            // count of 1 changes no layer.
            if (CurrentNumberOfLives >= 4 && CurrentNumberOfLives <= 6)
            {
                _bear.Anim.SetLayerWeight(1,51);
            }
            else if (CurrentNumberOfLives >=2 && CurrentNumberOfLives < 4)
            {
                _bear.Anim.SetLayerWeight(2,61);
            }
            else if (CurrentNumberOfLives <= 0)
            {
                _bear.Anim.SetLayerWeight(2,100);
                _state.ChangeBipedalState(BipedalStates.Dying);
                _state.ChangeFeralState(FeralStates.Dying);
                _bear.Rigidbody2D.velocity = Vector2.zero;

                // The death sequence uses the same pattern, run directly offline or broadcast by
                // the master, through the end object's own PhotonView.
                if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                {
                    _bear.teddyBearEnd.TeddyBearDeath();
                }
                else if (PhotonNetwork.isMasterClient)
                {
                    _bear.teddyBearEnd.PhotonView.RPC("TeddyBearDeath",PhotonTargets.All);
                }
                // Disabling the ZombieBear component and returning skips the toFeral change and
                // the TakingDamage switch below.
                _bear.enabled = false;

                return;
            }

            _bear.Anim.SetBool("toFeral", true);
            _bear.Anim.SetBool("isDefending", false);

            // A lift in progress is cancelled before the state change, and both branches end in
            // TakingDamage.
            if (_state.CurrentBipedalState == BipedalStates.LiftingChicken)
            {
                _bear.Chicken.HasStartedLiftingChicken = false;
                _bear.Chicken.InterruptLift();
                _state.ChangeBipedalState(BipedalStates.TakingDamage);
            }
            else
            {
                _state.ChangeBipedalState(BipedalStates.TakingDamage);
            }
        }
    }


    public void Dying ()
    {
        dyingTimer += Time.deltaTime;
        // The GetBool check makes the setup block run only once. Later frames only make the timer
        // grow.
        if (dyingTimer > 0 && !_bear.Anim.GetBool("isDead"))
        {
            _bear.Anim.SetBool("isDead", true);
            _bear.Anim.SetBool("isDefending", false);
            _bear.Anim.SetBool("toBipedal", false);
            _bear.Anim.SetBool("toFeral", false);
            _bear.Anim.SetBool("isDigging", false);
            _bear.Rage.IsEnraged = false;
            _bear.DisableCollisions();
            ToggleHp(true);
        }
    }

    public void ToggleHp(bool hide)
    {
        if (hide)
        {
            lifeBarCG.DOFade(0, 0.5f);
        }
        else
        {
            lifeBarCG.DOFade(1, 0.5f);
        }
    }

    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        // Lives are not sent here, because each client changes them itself through the
        // OnDamageTaken RPC. Reads follow the write order: bool, float, float.
        if (stream.isWriting)
        {
            stream.SendNext(IsDefending);
            stream.SendNext(_takingDamageTimer);
            stream.SendNext(_defendingDamageTimer);
        }
        else
        {
            IsDefending = (bool)stream.ReceiveNext();
            _takingDamageTimer = (float) stream.ReceiveNext();
            _defendingDamageTimer = (float) stream.ReceiveNext();
        }
    }
}
