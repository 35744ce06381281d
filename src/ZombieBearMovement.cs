/*
 * Moves the bear boss left or right toward its current gate in bipedal or feral mode, and decides
 * when it is close enough to attack. The state machine calls BipedalIdle, FeralIdle, BipedalWalk
 * and FeralRun every frame. Walking and running set the Rigidbody2D velocity along the facing
 * direction, turn toward the gate when needed and play footsteps on a timer. Once in range, they
 * stop the bear and switch states. The idle methods count up to the attack's current interval and
 * then attack. ChangeLane swaps between the two gates and turns to face the new one. Start sets
 * CurrentGate to leftGate, and the distance properties read it.
 */
using UnityEngine;

public class ZombieBearMovement : MonoBehaviour
{
    public Gate CurrentGate { get; set; }

    private ZombieBear _bear;
    private ZombieBearStateManager _stateManager;
    private ZombieBearAttack _attack;
    private ZombieBearSpawn _spawn;
    private Rigidbody2D _rb2D;


    [Header("Speed variables")]
    public float bipedalMoveSpeed;
    public float feralMoveSpeed;

    [Header("Attack ranges")]
    public float bipedalAttackRange;
    public float feralAttackRange;

    public float CurrentAttackRange
    {
        get
        {
            // Any mode other than Bipedal uses the feral range.
            return _stateManager.CurrentMode == ZombieBearMode.Bipedal ? bipedalAttackRange : feralAttackRange;
        }
    }

    [Header("Gates / Movement direction")]
    public bool isFacingRight;
    public Gate leftGate;
    public Gate rightGate;

    private int LookDirection
    {
        // The direction is +1 for right and -1 for left. It is multiplied by the speed to give the
        // signed horizontal velocity.
        get { return isFacingRight ? 1 : -1; }
    }

    public Vector2 BipedalVelocity { get; set; }

    public Vector2 FeralVelocity { get; set; }

    // returns if the boss is in melee range away from gates, depending on the current gate position
    public bool IsInMeleeRange { 
        get {        
            var pos = transform.position;
            // Only the horizontal distance counts, with 0.2 added to the feral range. With a range
            // of 1.5, a bear 1.7 units from the gate along x is still in melee range.
            return (Mathf.Abs(pos.x - CurrentGate.transform.position.x) <= feralAttackRange + 0.2f);
        }
    }

    // returns the distance from the boss to the current gate
    public float DistanceFromGate { get { return Vector2.Distance(transform.position, CurrentGate.transform.position); } }

    // returns if the boss is looking at the current gate
    public bool IsLookingToGate
    {
        get
        {
            // Facing right counts as looking at the left gate, and facing left counts as looking
            // at any other gate, so the left gate is taken to lie on the bear's right.
            if (CurrentGate == leftGate)
            {
                return isFacingRight;
            }
            return !isFacingRight;
        }
    }

    /// <summary>
    /// Seconds between footstep sounds. Both modes share _footstepstimer.
    /// </summary>
    protected const float _bipedalFootstepsInterval = 0.3f;
    protected const float _feralFootstepsInterval = 0.5f;

    private float _bipedalAttackTimer;
    private float _feralAttackTimer;

    private float _footstepstimer;

    void Awake()
    {
        _bear = GetComponent<ZombieBear>();
    }

    void Start()
    {
        _rb2D = _bear.Rigidbody2D;
        _stateManager = _bear.StateManager;
        _attack = _bear.Attack;
        _spawn = _bear.Spawn;

        CurrentGate = leftGate;
        
    }

    // on idle timer, attack
    public void BipedalIdle()
    {
        _bear.Anim.SetBool("isWalking", false);
        _rb2D.velocity = Vector2.zero;
        _bipedalAttackTimer += Time.deltaTime;
        if (_bipedalAttackTimer >= _attack.currentBipedalAttackTime)
        {
            // The choice uses IsInMeleeRange, which measures the x distance with a margin, while
            // BipedalWalk uses the full DistanceFromGate.
            _stateManager.ChangeBipedalState(IsInMeleeRange ? BipedalStates.AttackingMelee : BipedalStates.AttackingRanged);
            _bipedalAttackTimer = 0;
        }
    }

    public void FeralIdle()
    {
        _rb2D.velocity = Vector2.zero;
        _feralAttackTimer += Time.deltaTime;
        if (_feralAttackTimer >= _attack.currentFeralAttackTime)
        {
            _stateManager.ChangeFeralState(FeralStates.Attacking);
            _feralAttackTimer = 0;
        }
    }

    public void ResetAttackTimers()
    {
        _feralAttackTimer = 0;
        _bipedalAttackTimer = 0;
    }

    public void BipedalWalk()
    {   
        // The bear turns first so that LookDirection below points toward the gate.
        if (!IsLookingToGate)
        {
            Turn();
        }

        _bear.Anim.SetBool("isWalking", true);
        _bear.Anim.SetBool("isAttacking", false);
        _bear.Anim.SetBool("isRisingGraves", false);
         
        BipedalVelocity = new Vector2(LookDirection * bipedalMoveSpeed, 0);
        _rb2D.velocity = BipedalVelocity;

        //Walk sound
        _footstepstimer += Time.deltaTime;
        if (_footstepstimer > _bipedalFootstepsInterval)
        {
            AudioManager.Instance.PlayEvent("Teddy_Bear_Bipedal_Move", gameObject);
            _footstepstimer = 0;
        }

        // Example: with bipedalAttackRange 6 and feralAttackRange 2, a distance of 4 leads to a
        // ranged attack and a distance of 1.5 to a melee attack. Beyond 6 the bear keeps walking.
        if (CurrentGate != null)
        {
            // if is in ranged range
            if (DistanceFromGate <= bipedalAttackRange && DistanceFromGate > feralAttackRange)
            {
                _bear.Anim.SetBool("isAttacking", true);
                _bear.Rigidbody2D.velocity = Vector2.zero;
                _bear.StateManager.ChangeBipedalState(BipedalStates.AttackingRanged);
                _bear.StateManager.ChangeFeralState(FeralStates.None);
            }
            // if is in melee range
            else if (DistanceFromGate <= feralAttackRange)
            {
                _bear.Anim.SetBool("isAttacking", true);
                _bear.Rigidbody2D.velocity = Vector2.zero;
                _bear.StateManager.ChangeFeralState(FeralStates.None);
                _bear.StateManager.ChangeBipedalState(BipedalStates.AttackingMelee);
            }
        }
    }

    public void FeralRun()
    {
        if (!IsLookingToGate)
        {
            Turn();
        }

        FeralVelocity = new Vector2(LookDirection * feralMoveSpeed,0);
        _rb2D.velocity = FeralVelocity;

        //Run sound
        _footstepstimer += Time.deltaTime;
        if (_footstepstimer > _feralFootstepsInterval)
        {
            AudioManager.Instance.PlayEvent("Teddy_Bear_Feral_Move", gameObject);
            _footstepstimer = 0;
        }

        // Running stops only at melee distance, because feral mode has no ranged branch.
        if (CurrentGate != null && DistanceFromGate <= feralAttackRange)
        {
            _bear.Rigidbody2D.velocity = Vector2.zero;
            _bear.StateManager.ChangeBipedalState(BipedalStates.None);
            _bear.StateManager.ChangeFeralState(FeralStates.Attacking);
        }
    }

    [PunRPC]
    public void Turn()
    {
        // After the flag flips, the bipedal collider is mirrored by negating its z rotation, and
        // the raycast origin by negating its local x, so both follow the new facing.
        isFacingRight = !isFacingRight;

        var bearColliderTransform = _stateManager.bipedalCollider2D.transform;
        bearColliderTransform.eulerAngles = new Vector3(bearColliderTransform.eulerAngles.x, bearColliderTransform.eulerAngles.y, -bearColliderTransform.eulerAngles.z);

        _bear.bearRaycastTr.transform.localPosition = new Vector2(-_bear.bearRaycastTr.transform.localPosition.x,
            _bear.bearRaycastTr.transform.localPosition.y);
    }

    [PunRPC]
    public void ChangeLane()
    {
        _bear.Chicken.CurrentChicken = null;
        // A CurrentGate that is neither gate is left unchanged, but the facing logic below still
        // turns the bear as it would for the right gate.
        if (CurrentGate == leftGate)
        {
            CurrentGate = rightGate;
        }
        else if (CurrentGate == rightGate)
        {
            CurrentGate = leftGate;
        }

        // Spawn points are updated after the gate changes, so they match the new lane.
        _spawn.ChangeSpawnPoints();

        if (CurrentGate == leftGate)
        {
            if (!isFacingRight)
            {
                Turn();
            }
        }
        else
        {
            if (isFacingRight)
            {
                Turn();
            }
        }
    }

    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        // Position, velocity and facing are sent together with both attack timers. The reads must
        // follow the same order: Vector3, Vector2, bool, float, float.
        if (stream.isWriting)
        {
            stream.SendNext(transform.position);
            stream.SendNext(_rb2D.velocity);
            stream.SendNext(isFacingRight);
            stream.SendNext(_bipedalAttackTimer);
            stream.SendNext(_feralAttackTimer);
        }
        else
        {
            transform.position = (Vector3)stream.ReceiveNext();
            _rb2D.velocity = (Vector2)stream.ReceiveNext();
            isFacingRight = (bool)stream.ReceiveNext();
            _bipedalAttackTimer = (float)stream.ReceiveNext();
            _feralAttackTimer = (float)stream.ReceiveNext();
        }
    }
}
