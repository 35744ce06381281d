/*
 * Moves a player and keeps its animation, audio and visual state in step with that movement:
 * walking and facing, jumping with a short grace period after leaving the ground, climbing stairs,
 * and a Krampus curse that inverts controls for a fixed time. FixedUpdate runs only on the owning
 * client or offline. It derives the speed multipliers from input, checks the ground, and times the
 * landing and footstep sounds. Move, Jump, ClimbStairs and UpdateJumpAnimation read the values
 * FixedUpdate leaves behind. PlayerInteractions shares the stairs, sorting and holder state, and
 * SerializeState mirrors the core physics and render state to other clients.
 */
using DG.Tweening;
using UnityEngine;

public class PlayerMove : MonoBehaviour
{
    private PlayerBase _pBase;
    private PlayerController _pController;
    private PlayerInput _pInput;
    /// <summary>
    /// Fetched from PlayerBase, so it refers to this same component.
    /// </summary>
    private PlayerMove _pMove;
    private SpriteRenderer _renderer;
    private Rigidbody2D _rb;
    private Animator _animator;

    public Color affectedBySpellColor;
    public GameObject purpleHand;
    public CharacterSettings characterSettings;

    public ParticleSystem runEffect;
    public Transform runEffectRightPos;
    public Transform runEffectLeftPos;
    public Transform effectHolder;

    private Color _normalColor;
    private GameObject _runParticleGo;

    private float _jumpHeight;
    private float _stairSpeedUp;
    private float _stairSpeedDown;
    private float _rbInitialGravity;
    private float _jumpOffsetTime;
    private float _fallTimer;
    /// <summary>
    /// Counts up while cursed. Reaching the invert time toggles the curse off again.
    /// </summary>
    private float _invertAxisTimer;

    /// <summary>
    /// Holder offset used when facing right. FlipLeft mirrors its x value.
    /// </summary>
    public Vector3 HolderPosition { get; set; }

    public float MoveSpeed { get; set; }
    public float HorizontalSpeedMultiplier { get; set; }
    public float VerticalSpeedMultiplier { get; set; }
    public bool IsCursedByKrampus { get; set; }
    public bool IsGrounded { get; set; }
    public Collider2D groundHit { get; set; }
    public bool IsRunning { get; set; }
    public bool IsClimbingStairs { get; set; }

    /// <summary>
    /// A curse lasts 10 seconds before InvertAxis lifts it.
    /// </summary>
    const float _krampusSpellAxisInvertTime = 10f;
    const float _footstepsInterval = 0.25f;
    const float _climbstairsInterval = 0.2f;
    const float _climbstairsDownInterval = 0.1f;
    private float _climbstairsTimer;
    private float _footstepstimer;

    void Awake()
    {
        _runParticleGo = runEffect.gameObject;
        _pBase = GetComponent<PlayerBase>();
        _pController = _pBase.PlayerController;
        _pInput = _pBase.PlayerInput;
        _pMove = _pBase.PlayerMove;
        _renderer = _pBase.SpriteRenderer;
        _rb = _pBase.Rigidbody;
        _animator = _pBase.Animator;
        _normalColor = _renderer.color;
    }

    void Start()
    {
        MoveSpeed = characterSettings.MovementSpeed;
        _jumpHeight = characterSettings.JumpHeight;
        _jumpOffsetTime = characterSettings.JumpOffsetTime;
        _stairSpeedUp = characterSettings.UpStairSpeed;
        _stairSpeedDown = characterSettings.DownStairSpeed;
        _rbInitialGravity = _rb.gravityScale;
        IsCursedByKrampus = false;
    }

    void FixedUpdate()
    {
        // Remote copies take their state from SerializeState instead of simulating it here.
        if (PhotonNetwork.connectionState == ConnectionState.Connected && !_pBase.PhotonView.isMine)
        {
            return;
        }

        if (IsCursedByKrampus)
        {
            // Time.deltaTime inside FixedUpdate returns the fixed step, so this timer counts in
            // seconds.
            _invertAxisTimer += Time.deltaTime;
            if (_invertAxisTimer >= _krampusSpellAxisInvertTime)
            {
                _invertAxisTimer = 0;
                InvertAxis();
            }
        }

        // While cursed, both axes are negated. For example, a stick at (0.5, −1) acts as (−0.5,
        // 1).
        HorizontalSpeedMultiplier = IsCursedByKrampus ? -_pBase.PlayerInput.MoveX : _pBase.PlayerInput.MoveX;
        VerticalSpeedMultiplier = IsCursedByKrampus ? -_pBase.PlayerInput.MoveY : _pBase.PlayerInput.MoveY;

        if (_pBase.PlayerInput.isDisabled) return;

        // IsRunning uses IsGrounded from the previous step, because the ground check runs after
        // it. The run threshold is 0.19 in either direction.
        IsRunning = (IsGrounded && (HorizontalSpeedMultiplier <= -.19 || HorizontalSpeedMultiplier >= .19));
        groundHit = Physics2D.OverlapCircle(_pController.groundCheck.position, _pController.groundCheckRadius, _pController.whatIsGround);
        IsGrounded = groundHit;

        if (IsGrounded)
            _pBase.Animator.SetBool("JumpUp", false);

        _animator.SetFloat("Walking", HorizontalSpeedMultiplier);
        _runParticleGo.gameObject.SetActive(IsRunning);

        if (_pBase.PlayerInput.IsBlocked) return;

        // The landing sound plays on the first grounded step after any airtime, unless the player
        // is on stairs.
        if (IsGrounded && _fallTimer > 0 && !IsClimbingStairs)
        {
            AudioManager.Instance.PlayEvent("Land", gameObject);
        }

        if (IsGrounded)
        {
            _fallTimer = 0;
        }
        else
        {
            _fallTimer += Time.deltaTime;
        }

        if (IsRunning)
        {
            _footstepstimer += Time.deltaTime;
            // A footstep sound plays about every 0.25 s of running, and the timer resets after
            // each one.
            if (_footstepstimer > _footstepsInterval)
            {
                AudioManager.Instance.PlayEvent("Walk", gameObject);
                _footstepstimer = 0;
            }

        }
    }

    public void Move()
    {
        // Only horizontal velocity is set, so vertical motion from jumps or gravity is kept.
        Vector2 velocity = new Vector2(MoveSpeed * HorizontalSpeedMultiplier, _rb.velocity.y);
        _rb.velocity = velocity;
        if (HorizontalSpeedMultiplier > 0 && _renderer.flipX == true)
        {
            FlipRight();
        }
        else if (HorizontalSpeedMultiplier < 0 && _renderer.flipX == false)
        {
            FlipLeft();
        }
    }

    public void InvertAxis()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnAxisInverted();
        }
        else
        {
            // Sent to all clients so that everyone toggles the color and the sound together.
            _pBase.PhotonView.RPC("OnAxisInverted", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void OnAxisInverted()
    {
        // This toggles the curse rather than setting it, so each call flips the current state.
        IsCursedByKrampus = !IsCursedByKrampus;

        _renderer.color = IsCursedByKrampus ? affectedBySpellColor : _normalColor;

        if (IsCursedByKrampus)
        {
            AudioManager.Instance.PlayEvent("Krampus_Spell_Player_Axis", gameObject);
        }
        else
        {
            AudioManager.Instance.StopEvent("Krampus_Spell_Player_Axis", 10, gameObject);
        }

    }

    public void Jump()
    {
        if (_pInput.GetJumpButton || _pInput.KbGetJumpButton)
        {
            // The JumpUp flag blocks a second jump until landing or UpdateJumpAnimation clears it.
            if (!_animator.GetBool("JumpUp"))
            {
                // A jump is still allowed for up to _jumpOffsetTime seconds after walking off a
                // ledge, because _fallTimer counts airtime.
                if (IsGrounded || _fallTimer <= _jumpOffsetTime)
                {
                    AudioManager.Instance.PlayEvent("Jump", gameObject);
                    _rb.velocity = new Vector2(_rb.velocity.x, _jumpHeight);
                    _animator.SetBool("JumpUp", true);
                }
            }
        }
    }

    public void ClimbStairs()
    {
        if (_pBase.PlayerInput.isDisabled) return;

        if (IsClimbingStairs == true)
        {
            runEffect.Stop();
            // Vertical input beyond ±0.3 climbs up or down. Anything weaker holds the player still
            // on the ladder.
            if (VerticalSpeedMultiplier > .3f)
            {
                _climbstairsTimer += Time.deltaTime;
                // Climbing sounds play about every 0.2 s going up and every 0.1 s going down.
                if (_climbstairsTimer > _climbstairsInterval)
                {
                    AudioManager.Instance.PlayEvent("Climb_Ladder", gameObject);
                    _climbstairsTimer = 0;
                }

                _rb.velocity = new Vector2(0, _stairSpeedUp);
                _animator.SetBool("StairsUp", true);
                _animator.SetBool("StairsDown", false);
                _animator.SetBool("StairsIdle", false);
                _animator.SetBool("JumpDown", false);
                // Reaching ground that is not a stairs platform or tip ends the climb.
                if (IsGrounded)
                {
                    if (groundHit.GetComponent<Stairs>())
                    {
                        // if this has a stair platform or tip, we don't leave the stairs
                        if (groundHit.GetComponent<Stairs>().isStairsPlatform ||
                            groundHit.GetComponent<Stairs>().isTip)
                            return;
                        // If it's not one of those, we keep going to leave the stairs					
                    }
                    // In any other case that is not Stairs
                    LeaveStairs();
                    return;
                }
            }
            else if (VerticalSpeedMultiplier < -.3f)
            {
                _climbstairsTimer += Time.deltaTime;
                if (_climbstairsTimer > _climbstairsDownInterval)
                {
                    AudioManager.Instance.PlayEvent("Descend_Ladder", gameObject);
                    _climbstairsTimer = 0;
                }

                _rb.velocity = new Vector2(0, -_stairSpeedDown);
                _animator.SetBool("StairsUp", false);
                _animator.SetBool("StairsDown", true);
                _animator.SetBool("StairsIdle", false);
                if (IsGrounded)
                {
                    if (groundHit.GetComponent<Stairs>())
                    {
                        // if this has a stair platform or tip, we don't leave the stairs
                        if (groundHit.GetComponent<Stairs>().isStairsPlatform ||
                            groundHit.GetComponent<Stairs>().isTip)
                            return;
                        // If it's not one of those, we keep going to leave the stairs					
                    }
                    // In any other case that is not Stairs
                    LeaveStairs();
                    LeaveStairsAnimations();
                    return;
                }
            }
            else
            {
                _rb.velocity = Vector2.zero;
                _animator.SetBool("StairsUp", false);
                _animator.SetBool("StairsDown", false);
                _animator.SetBool("StairsIdle", true);
                // Idling on the ladder stops the descend sound.
                AudioManager.Instance.StopEvent("Descend_Ladder", 100, gameObject);
            }

            // A strong sideways input above 0.9 lets the player step off the ladder while keeping
            // horizontal speed.
            if (Mathf.Abs(HorizontalSpeedMultiplier) > .9f)
            {
                _rb.velocity = new Vector2(MoveSpeed * HorizontalSpeedMultiplier, _rb.velocity.y);
                LeaveStairsAnimations();
                LeaveStairs();
            }

            // Jumping only exits the ladder here; it does not apply any jump velocity.
            if (_pInput.GetJumpButton || _pInput.KbGetJumpButton)
            {
                LeaveStairsAnimations();
                LeaveStairs();
            }
        }
    }

    public void LeaveStairs()
    {
        AudioManager.Instance.StopEvent("Descend_Ladder", 0, gameObject);
        IsClimbingStairs = false;
        _renderer.sortingOrder = 2;

        // Restores the gravity that stair climbing had set to zero.
        _rb.gravityScale = _rbInitialGravity;
    }

    void LeaveStairsAnimations()
    {
        _animator.SetBool("JumpDown", true);
        _animator.SetBool("JumpUp", false);
        _animator.SetBool("StairsUp", false);
        _animator.SetBool("StairsDown", false);
        _animator.SetBool("StairsIdle", false);
    }

    public void UpdateJumpAnimation()
    {
        // Landing clears both jump flags. Being airborne always sets JumpDown.
        if (_animator.GetBool("JumpDown") && _pMove.IsGrounded)
        {
            _animator.SetBool("JumpDown", false);
            _animator.SetBool("JumpUp", false);
        }

        if (!IsGrounded)
        {
            _animator.SetBool("JumpDown", true);
        }
    }

    private void FlipRight()
    {
        _renderer.flipX = false;
        runEffect.transform.position = runEffectRightPos.position;
        effectHolder.transform.localScale = new Vector3(1, 1, 1);
        // Facing right uses the holder offset as stored. FlipLeft negates its x so the carried
        // item stays in front of the sprite.
        _pBase.PlayerInteractions.itemHolder.localPosition = new Vector3(HolderPosition.x, HolderPosition.y, HolderPosition.z);
    }

    private void FlipLeft()
    {
        _renderer.flipX = true;
        runEffect.transform.position = runEffectLeftPos.position;
        effectHolder.transform.localScale = new Vector3(-1, 1, 1);
        _pBase.PlayerInteractions.itemHolder.localPosition = new Vector3(-HolderPosition.x, HolderPosition.y, HolderPosition.z);
    }

    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        // Write and read order must match, since the values are read back by position: grounded,
        // climbing, flip, sorting order, run effect position and active state, gravity, velocity.
        if (stream.isWriting)
        {
            //bool
            stream.SendNext(IsGrounded);
            stream.SendNext(IsClimbingStairs);
            stream.SendNext(_renderer.flipX);
            stream.SendNext(_renderer.sortingOrder);

            stream.SendNext(_runParticleGo.transform.position);
            stream.SendNext(_runParticleGo.activeSelf);
            stream.SendNext(_rb.gravityScale);
            stream.SendNext(_rb.velocity);
        }
        else
        {
            //bool
            IsGrounded = (bool)stream.ReceiveNext();
            IsClimbingStairs = (bool)stream.ReceiveNext();
            _renderer.flipX = (bool)stream.ReceiveNext();

            _renderer.sortingOrder = (int)stream.ReceiveNext();

            _runParticleGo.transform.position = (Vector3)stream.ReceiveNext();
            _runParticleGo.SetActive((bool)stream.ReceiveNext());

            _rb.gravityScale = (float)stream.ReceiveNext();
            _rb.velocity = (Vector2)stream.ReceiveNext();
        }
    }
}
