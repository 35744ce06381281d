/*
 * Krampus, the Trollmeria boss. Holds his parts (KrampusMovement, KrampusDash, KrampusTeleport, KrampusCast)
 * and runs them as a state machine over KrampusState, one call a frame for the current state:
 * Idle until KrampusIntro calls StartWalking; Walking along a lane until he passes the area where he teleports;
 * Dashing ahead when a cannonball or balloon comes (KrampusDashTrigger); Slipping on a balloon's ice, Crashing at
 * its end and lying Stunned; Frozen when a balloon hits him down or he lands on ice; TakingDamage when a cannonball
 * hits him stunned or frozen (the right horn breaks at 4 lives, the left at 2); then TeleportingToSky, Casting a
 * spell up there and TeleportingToLane, landing on a random lane (Moving) to walk on. The parts set the next state
 * themselves. At 0 lives he is Dead for good (his dash trigger goes off): the other enemies surrender and KrampusEnd
 * plays.
 * Every client runs the same calls (the parts ask PhotonNetwork.isMasterClient before deciding); damage is decided
 * by the master through an RPC and the state is sent with OnPhotonSerializeView.
 */
using UnityEngine;

public class Krampus : MonoBehaviour
{
    [Header("Lives (the sack's waves get harder at 4 and at 2)")]
    public int numberOfLives = 6;

    [Header("Time in each state")]
    public float crashTime;
    public float stunTime;
    public float freezeTime;
    public float teleportToSkyTime;
    public float teleportToLaneTime;

    [Header("Horns that break at 4 and 2 lives")]
    public GameObject rightHornBreak;
    public GameObject leftHornBreak;

    [Header("Cinematic played when Krampus dies")]
    public KrampusEnd krampusEnd;

    public KrampusState CurrentState { get; set; }
    public bool IsFrozen => CurrentState == KrampusState.Frozen;
    public bool IsStunned => CurrentState == KrampusState.Stunned;
    public bool IsDead { get; set; }
    public bool IsInvulnerable { get; set; }
    public bool HasDashed { get; set; }
    public bool HasCrashed { get; set; }
    public bool HasFloatedDuringTeleport { get; set; }
    public int CurrentNumberOfLives { get; set; }

    public Animator Anim { get; set; }
    public Rigidbody2D Rigidbody2D { get; set; }
    public SpriteRenderer Sprite { get; set; }
    public PhotonView PhotonView { get; set; }
    public KrampusMovement Movement { get; set; }
    public KrampusTeleport Teleport { get; set; }
    public KrampusCast Cast { get; set; }

    private KrampusDash _dash;
    private KrampusState _previousState;

    private void Awake()
    {
        Anim = GetComponent<Animator>();
        Rigidbody2D = GetComponent<Rigidbody2D>();
        Sprite = GetComponent<SpriteRenderer>();
        PhotonView = GetComponent<PhotonView>();
        Movement = GetComponent<KrampusMovement>();
        Teleport = GetComponent<KrampusTeleport>();
        Cast = GetComponent<KrampusCast>();
        _dash = GetComponent<KrampusDash>();

        CurrentNumberOfLives = numberOfLives;
        CurrentState = KrampusState.Idle;
        _previousState = KrampusState.Idle;
    }

    /// <summary>
    /// Called by KrampusIntro when the intro is over or skipped.
    /// </summary>
    public void StartWalking()
    {
        Anim.SetBool("Idle", false);
        CurrentState = KrampusState.Walking;
    }

    private void Update()
    {
        // only a dash makes him invulnerable
        if (CurrentState != KrampusState.Dashing)
        {
            IsInvulnerable = false;
        }

        if (CurrentState != _previousState)
        {
            EnterState(CurrentState);
            _previousState = CurrentState;
        }

        switch (CurrentState)
        {
            case KrampusState.Idle:
                Movement.Idle();
                break;
            case KrampusState.Walking:
                Movement.Walk();
                break;
            case KrampusState.Moving:
                // landed on a lane: walk on from there
                CurrentState = KrampusState.Walking;
                break;
            case KrampusState.Dashing:
                _dash.DoDash();
                break;
            case KrampusState.Slipping:
                Movement.Slip();
                break;
            case KrampusState.Crashing:
                Movement.Crash();
                break;
            case KrampusState.Stunned:
                Movement.Stun();
                break;
            case KrampusState.Frozen:
                Movement.Freeze();
                break;
            case KrampusState.TakingDamage:
                Movement.DamageTime();
                break;
            case KrampusState.TeleportingToSky:
                Teleport.TeleportToSky();
                break;
            case KrampusState.Casting:
                Cast.Casting();
                break;
            case KrampusState.TeleportingToLane:
                Teleport.TeleportToLane();
                break;
            case KrampusState.Dead:
                break;
        }
    }

    private void EnterState(KrampusState state)
    {
        switch (state)
        {
            case KrampusState.TeleportingToSky:
                // a hit may have cut a stun or a freeze short: start the next ones from zero
                Movement.ResetAllTimers();
                break;
            case KrampusState.Frozen:
                Anim.SetBool("isFrozen", true);
                break;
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
            PhotonView.RPC("OnDamageTaken", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void OnDamageTaken()
    {
        CurrentNumberOfLives--;

        if (CurrentNumberOfLives <= 0)
        {
            Die();
        }
    }

    private void Die()
    {
        IsDead = true;
        CurrentState = KrampusState.Dead;
        Rigidbody2D.velocity = Vector2.zero;
        Anim.SetBool("isDead", true);
        _dash.DisableTrigger();    // no shot sends him dashing once dead

        // gifts still falling release enemies that flee at once
        foreach (KrampusGift gift in FindObjectsOfType<KrampusGift>())
        {
            gift.krampusDefeated = true;
        }

        foreach (Enemy enemy in FindObjectsOfType<Enemy>())
        {
            if (!enemy.IsDead)
            {
                enemy.Surrender();
            }
        }

        krampusEnd.KrampusDead();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext((int) CurrentState);
            stream.SendNext(CurrentNumberOfLives);
            stream.SendNext(IsDead);
            stream.SendNext(IsInvulnerable);
        }
        else
        {
            CurrentState = (KrampusState) (int) stream.ReceiveNext();
            CurrentNumberOfLives = (int) stream.ReceiveNext();
            IsDead = (bool) stream.ReceiveNext();
            IsInvulnerable = (bool) stream.ReceiveNext();
        }

        Movement.SerializeState(stream, info);
        Teleport.SerializeState(stream, info);
    }
}
