/*
 * Holds the zombie bear's mode, bipedal or feral, and its current state within that mode, and
 * drives the bear each frame by calling the component that handles that state. Every change goes
 * through a Change method: offline it applies at once, while online only the master client sends
 * it as an RPC to all clients, so calls on other clients do nothing. Switching mode resets the
 * other mode's state to None and swaps colliders and sprite. StartBoss runs a timed intro that
 * ends by setting HasStarted and starting the bipedal walk.
 */
using DG.Tweening;
using UnityEngine;

public class ZombieBearStateManager : MonoBehaviour
{
    /// <summary>
    /// Setters are private; changes arrive through the RPC handlers or SerializeState.
    /// </summary>
    public ZombieBearMode CurrentMode { get; private set; }
    public BipedalStates CurrentBipedalState { get; private set; }
    public FeralStates CurrentFeralState { get; private set; }
    public bool IsOnFog { get; set; }
    public bool HasStarted { get; set; }
    public bool IsTransforming { get; set; }

    public bool IsInBipedalMode => CurrentMode == ZombieBearMode.Bipedal;
    public bool IsInFeralMode => CurrentMode == ZombieBearMode.Feral;

    /// <summary>
    /// True only in bipedal mode while chasing, lifting or eating a chicken.
    /// </summary>
    public bool IsVulnerable => IsInBipedalMode && (CurrentBipedalState == BipedalStates.ChasingChicken
                                                    || CurrentBipedalState == BipedalStates.LiftingChicken
                                                    || CurrentBipedalState == BipedalStates.Eating);
    
    /// <summary>
    /// True in feral mode while running, eating, attacking, chasing a chicken or idle.
    /// </summary>
    public bool DigAfterShot => IsInFeralMode && (CurrentFeralState == FeralStates.Running
                                                  || CurrentFeralState == FeralStates.Eating
                                                  || CurrentFeralState == FeralStates.Attacking
                                                  || CurrentFeralState == FeralStates.ChasingChicken
                                                  || CurrentFeralState == FeralStates.Idle
                                                  || CurrentFeralState == FeralStates.Attacking);

    /// <summary>
    /// stateText shows the feral state name; of the two colliders, only the one for the current
    /// mode is kept active.
    /// </summary>
    public TextMesh stateText;
    public CapsuleCollider2D bipedalCollider2D;
    public CapsuleCollider2D feralCollider2D;
    private ZombieBear _bear;
    private Animator _anim;

    /// <summary>
    /// HasStarted starts false so the mode change made in Start plays no transform sound.
    /// </summary>
    void Awake()
    {
        _bear = GetComponent<ZombieBear>();
        IsOnFog = false;
        HasStarted = false;
    }

    /// <summary>
    /// Starts in bipedal mode with state None, so the per-frame FSM does nothing until StartBoss
    /// sets Walking.
    /// </summary>
    void Start()
    {
        _anim = _bear.Anim;
        ChangeMode((int) ZombieBearMode.Bipedal);
        ChangeBipedalState(BipedalStates.None);
    }

    public void StartBoss()
    {
        StartCoroutine(StartBossCoroutine());
    }

    /// <summary>
    /// Timed intro: thunder and lightning, the intro animation 0.7 s later, graves rising 3 s after
    /// that, and 1.8 s later the HP toggle, HasStarted and Walking, about 5.5 s in all.
    /// </summary>
    private System.Collections.IEnumerator StartBossCoroutine()
    {
        AudioManager.Instance.PlayEvent("Thunder", this.gameObject);
        _bear.lightningBear.gameObject.SetActive(true);
        _bear.lightningBear.SetTrigger("isSpell");
        yield return new WaitForSeconds(0.7f);
        _anim.SetTrigger("PlayIntro");
        yield return new WaitForSeconds(3f);
        _bear.GraveSpawner.RiseGraves();
        yield return new WaitForSeconds(1.8f);
        _bear.Life.ToggleHp(false);
        HasStarted = true;
        ChangeBipedalState(BipedalStates.Walking);
    }
    
    /// <summary>
    /// Runs the current mode's FSM once per frame, so each state's handler is called on every frame
    /// while that state holds; handlers that start coroutines need their own guards.
    /// </summary>
    private void Update()
    {
        if (IsInBipedalMode && !IsInFeralMode)
        {
            BipedalFsm();
        }
        else if (!IsInBipedalMode && IsInFeralMode)
        {
            FeralFsm();
        }
    }

    /// <summary>
    /// Mode travels as an int index; online a non-master call is dropped, and the master applies
    /// the change through its own RPC like every other client.
    /// </summary>
    public void ChangeMode(int modeIndex)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnModeChanged(modeIndex);
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                _bear.PhotonView.RPC(nameof(OnModeChanged), PhotonTargets.All, modeIndex);
            }
        }
    }
    
    [PunRPC]
    public void OnModeChanged(int modeIndex)
    {   
        if (HasStarted)
            AudioManager.Instance.PlayEvent("Teddy_Bear_Bipedal_Transform", this.gameObject);
        var mode = (ZombieBearMode) modeIndex;
        CurrentMode = mode;
        ActivateBearModeColliders();
    }

    /// <summary>
    /// Entering bipedal resets the feral state to None and entering feral resets the bipedal state,
    /// so the mode not in use keeps no state.
    /// </summary>
    public void ActivateBearModeColliders()
    {
        if (CurrentMode == ZombieBearMode.Bipedal)
        {
            ChangeFeralState(FeralStates.None);
            bipedalCollider2D.gameObject.SetActive(true);
            feralCollider2D.gameObject.SetActive(false);
            _bear.Sprite.sprite = _bear.bipedalSprite;
        }

        if (CurrentMode == ZombieBearMode.Feral)
        {
            ChangeBipedalState(BipedalStates.None);
            bipedalCollider2D.gameObject.SetActive(false);
            feralCollider2D.gameObject.SetActive(true);
            _bear.Sprite.sprite = _bear.feralSprite;
        }
    }

    /// <summary>
    /// Same offline or master-only routing as ChangeMode; states travel as ints and are cast back
    /// in the handler.
    /// </summary>
    public void ChangeBipedalState(BipedalStates state)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnBipedalStateChanged((int) state);
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                _bear.PhotonView.RPC(nameof(OnBipedalStateChanged), PhotonTargets.All, (int) state);
            }
        }
    }

    [PunRPC]
    public void OnBipedalStateChanged(int state)
    {
        CurrentBipedalState = (BipedalStates) state;
    }

    public void ChangeFeralState(FeralStates state)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnFeralStateChanged((int) state);
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                _bear.PhotonView.RPC(nameof(OnFeralStateChanged), PhotonTargets.All, (int) state);
            }
        }
    }

    [PunRPC]
    public void OnFeralStateChanged(int state)
    {
        CurrentFeralState = (FeralStates) state;
        stateText.text = $"Feral: \n{CurrentFeralState}";
    }

    /// <summary>
    /// Per-frame dispatch for bipedal mode; Satiated, Dead and None have no handler and leave the
    /// bear as it is.
    /// </summary>
    private void BipedalFsm()
    {
        switch (CurrentBipedalState)
        {
            case BipedalStates.Intro:
                _bear.Intro();
                break;
            case BipedalStates.Idle:
                _bear.Movement.BipedalIdle();
                break;
            case BipedalStates.Walking:
                _bear.Movement.BipedalWalk();
                break;
            case BipedalStates.AttackingMelee:
                _bear.Attack.BipedalMeleeAttack();
                break;
            case BipedalStates.AttackingRanged:
                _bear.Attack.BipedalRangedAttack();
                break;
            case BipedalStates.TakingDamage:
                _bear.Life.TakingDamageAnimation();
                break;
            case BipedalStates.Defending:
                _bear.Life.BipedalDefending();
                break;
            case BipedalStates.ChasingChicken:
                _bear.Chicken.ChaseChicken();
                break;
            case BipedalStates.LiftingChicken:
                _bear.Chicken.BipedalLiftChicken();
                break;
            case BipedalStates.Eating:
                _bear.Chicken.BipedalEatChicken();
                break;
            case BipedalStates.Satiated:
                break;
            case BipedalStates.Transforming:
                _bear.Transformation.ChangeForm();
                break;
            case BipedalStates.Digging:
                _bear.Dig.StartBipedalDigging();
                break;
            case BipedalStates.Underground:
                _bear.Dig.Underground();
                break;
            case BipedalStates.Climbing:
                _bear.Dig.StartBipedalClimbing();
                break;
            case BipedalStates.RisingGraves:
                _bear.GraveSpawner.RisingGraves();
                break;
            case BipedalStates.Dying:
                _bear.Life.Dying();
                break;
            case BipedalStates.Dead:
                break;
            case BipedalStates.None:
                break;
        }
    }

    /// <summary>
    /// Per-frame dispatch for feral mode; Roaring calls FeralRoaring every frame, and that method
    /// starts its spawn coroutine only once per roar.
    /// </summary>
    private void FeralFsm()
    {
        switch (CurrentFeralState)
        {
            case FeralStates.Idle:
                _bear.Movement.FeralIdle();
                break;
            case FeralStates.Running:
                _bear.Movement.FeralRun();
                break;
            case FeralStates.Attacking:
                _bear.Attack.FeralAttack();
                break;
            case FeralStates.TakingDamage:
                _bear.Life.TakingDamageAnimation();
                break;
            case FeralStates.ChasingChicken:
                _bear.Chicken.ChaseChicken();
                break;
            case FeralStates.Eating:
                _bear.Chicken.FeralEatChicken();
                break;
            case FeralStates.Satiated:
                break;
            case FeralStates.Transforming:
                _bear.Transformation.ChangeForm();
                break;
            case FeralStates.Digging:
                _bear.Dig.StartFeralDigging();
                break;
            case FeralStates.Underground:
                _bear.Dig.Underground();
                break;
            case FeralStates.Climbing:
                _bear.Dig.StartFeralClimbing();
                break;
            case FeralStates.Roaring:
                _bear.Spawn.FeralRoaring();
                break;
            case FeralStates.Dying:
                _bear.Life.Dying();
                break;
            case FeralStates.Dead:
                break;
            case FeralStates.None:
                break;
        }
    }

    /// <summary>
    /// Sends the two flags and three enums in a fixed order and reads them back in the same order,
    /// setting the values directly without the RPC path or the collider and sprite switch.
    /// </summary>
    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(IsTransforming);
            stream.SendNext(IsOnFog);
            stream.SendNext(CurrentMode);
            stream.SendNext(CurrentBipedalState);
            stream.SendNext(CurrentFeralState);
        }
        else
        {
            IsTransforming = (bool) stream.ReceiveNext();
            IsOnFog = (bool) stream.ReceiveNext();
            CurrentMode = (ZombieBearMode) stream.ReceiveNext();
            CurrentBipedalState = (BipedalStates) stream.ReceiveNext();
            CurrentFeralState = (FeralStates) stream.ReceiveNext();
        }
    }
}
