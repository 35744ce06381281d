/*
 * Moves Krampus through his walk, slip, crash, stun, freeze and damage phases; each method is one
 * per-frame step chosen by the Krampus component's current state. Each step sets or zeroes the
 * Rigidbody2D velocity, advances its own timer, and passes control on by writing a new state,
 * often TeleportingToSky. Offline, steps apply their effects directly. Online, only the master
 * client decides and sends RPCs, so every client plays the same slip, crash tween and landing.
 * Start takes the rigidbody, PhotonView and teleport references from Krampus, so these steps must
 * not run before Start. SerializeState mirrors motion and timers to other clients.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class KrampusMovement : MonoBehaviour
{
  [Header("Movement variables")]
  [Range(1, 4)]
  public int numberOfAreasToWalk;
  public float moveSpeed;
  public float slipSpeed;
  public ParticleSystem slipParticle;
  public ParticleSystem[] impactParticles;
  
  [Header("Gates")]
  public Gate surfaceGate;
  /// <summary>
  /// Gate where the slip ends. Awake sets it to surfaceGate, and OnSlip crashes Krampus within 1
  /// unit of its x.
  /// </summary>
  public Gate CurrentTargetGate { get; set; }

  [Header("Area of effects where Krampus will walk")]
  public List<AreaOfEffect> areaOfEffects;
  /// <summary>
  /// Area Krampus lands on when he crashes. OnSlip sets it to the last entry, and CrashTween clears
  /// it once the jump starts.
  /// </summary>
  public AreaOfEffect CrashAoe { get; set; }

  private Vector2 _moveVelocity;
  private Vector2 _slipVelocity;

  private Krampus _krampus;
  private KrampusTeleport _teleport;
  private Rigidbody2D _rb;
  private PhotonView _pView;

  protected const float _footstepsInterval = 0.55f;
  private float _footstepstimer;

  private float _crashTimer;
  private float _stunTimer;
  private float _freezeTimer;
  private float _damageTimer;

  private void Awake()
  {
    _krampus = GetComponent<Krampus>();
    CurrentTargetGate = surfaceGate;
  }

  void Start()
  {
    CrashAoe = null;

    _moveVelocity = new Vector2(moveSpeed, 0f);
    _slipVelocity = new Vector2(slipSpeed, 0f);
    _rb = _krampus.Rigidbody2D;
    _pView = _krampus.PhotonView;
    _teleport = _krampus.Teleport;

    // The first walk target is the third area, so areaOfEffects needs at least three entries.
    _teleport.AoeUntilNextTeleport = areaOfEffects[2];
  }

  public void Idle()
  {
    _krampus.Anim.SetBool("Idle", true);
    _rb.velocity = Vector2.zero;
  }

  public void Walk()
  {
    _krampus.Anim.SetBool("isWalking", true);
    _rb.velocity = _moveVelocity;

    // Footsteps play each time the accumulated time exceeds 0.55 s, and the timer then restarts
    // from zero.
    _footstepstimer += Time.deltaTime;

    if (_footstepstimer > _footstepsInterval)
    {
      AudioManager.Instance.PlayEvent("Krampus_Walk", gameObject);
      _footstepstimer = 0;
    }

    // check if it has reached the current teleport aoe
    if (transform.position.x > _teleport.AoeUntilNextTeleport.transform.position.x
      && Mathf.Abs(transform.position.x - _teleport.AoeUntilNextTeleport.transform.position.x) > 0.5f)
    {
      // Takes off only after passing the area's x by more than 0.5 units; positions left of the
      // area never trigger this.
      _krampus.CurrentState = KrampusState.TeleportingToSky;
      AudioManager.Instance.PlayEvent("Krampus_Fly", gameObject);
    }
  }

  [PunRPC]
  public void BeginSlipping()
  {
    _krampus.CurrentState = KrampusState.Slipping;
    _krampus.Anim.SetBool("isSliding", true);
    AudioManager.Instance.PlayEvent("Krampus_Slide", gameObject);
  }

  public void Slip()
  {
    // Offline, the slip step runs locally. Online, only the master sends it, via the server to all
    // clients including itself; other clients do nothing here.
    if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
    {
      OnSlip();
    }

    else if (PhotonNetwork.isMasterClient)
    {
      _krampus.PhotonView.RPC("OnSlip", PhotonTargets.AllViaServer);
    }
  }

  [PunRPC]
  public void OnSlip()
  {
    _krampus.Anim.SetBool("isSlipping", true);
    _krampus.Anim.SetBool("isWalking", false);
    _rb.velocity = _slipVelocity;
    slipParticle.gameObject.SetActive(true);

    // check if it has reached the gate aoe
    if (Mathf.Abs(transform.position.x - CurrentTargetGate.transform.position.x) <= 1)
    {
      // Within 1 unit of the gate's x, the crash targets the last listed area and the slip
      // particles stop.
      CrashAoe = areaOfEffects[areaOfEffects.Count - 1];
      _krampus.CurrentState = KrampusState.Crashing;
      slipParticle.gameObject.SetActive(false);
    }
  }

  public void Crash()
  {
    _rb.velocity = Vector2.zero;

    // Velocity is zeroed before the state check, so Krampus stands still even when the state is
    // not Crashing.
    if (_krampus.CurrentState != KrampusState.Crashing)
    {
      return;
    }

    // HasCrashed makes the jump tween start once per crash; OnCrash clears it for the next crash.
    if (!_krampus.HasCrashed)
    {
      _krampus.HasCrashed = true;

      if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
      {
        CrashTween();
      }
      else if (PhotonNetwork.isMasterClient)
      {
        // The master sends the area's list index, which each receiver maps back to an area through
        // the int overload of CrashTween.
        var crashIndex = areaOfEffects.IndexOf(CrashAoe);
        _krampus.PhotonView.RPC("CrashTween", PhotonTargets.All, crashIndex);
      }
    }

    _crashTimer += Time.deltaTime;

    // When the crash time elapses, the master clears its timer before sending, so it does not
    // resend every frame while the RPC is in flight. OnCrash clears it again on all clients.
    if (_crashTimer >= _krampus.crashTime)
    {
      if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
      {
        OnCrash();
      }
      else if (PhotonNetwork.isMasterClient)
      {
        _crashTimer = 0f;
        _krampus.PhotonView.RPC("OnCrash", PhotonTargets.AllViaServer);
      }
    }
  }

  [PunRPC]
  public void OnCrash()
  {
    _crashTimer = 0f;
    _krampus.CurrentState = KrampusState.Stunned;
    _krampus.HasCrashed = false;
    _krampus.Anim.SetBool("isFalling", false);
    // The -90° tilt matches where the 630° spin in CrashTween ends, because 630 = 720 - 90.
    transform.eulerAngles = new Vector3(0, 0, -90);

    ActivateImpactParticle();
  }

  public void CrashTween()
  {
    _krampus.HasCrashed = true;
    _krampus.Anim.SetBool("isFalling", true);
    _krampus.Anim.SetBool("isSliding", false);
    // Jumps to 1.5 units left of the crash area at the current height, with jump power 4 and one
    // jump over 1 s.
    Vector3 jumpTarget = new Vector3(CrashAoe.transform.position.x - 1.5f, transform.position.y, CrashAoe.transform.position.z);
    transform.DOLocalJump(jumpTarget, 4, 1, 1).SetEase(Ease.Linear);
    transform.DORotate(new Vector3(0, 0, 630), 1, RotateMode.FastBeyond360).SetEase(Ease.Linear);
    // Cleared once used, so a later slip has to choose a new crash area.
    CrashAoe = null;

    AudioManager.Instance.StopEvent("Krampus_Slide", 1, gameObject);
    AudioManager.Instance.PlayEvent("Krampus_Fall", gameObject);
  }

  [PunRPC]
  public void CrashTween(int aoeIndex)
  {
    CrashAoe = areaOfEffects[aoeIndex];
    CrashTween();
  }

  public void Stun()
  {
    _rb.velocity = Vector2.zero;

    if (_krampus.CurrentState != KrampusState.Stunned)
    {
      return;
    }

    _stunTimer += Time.deltaTime;

    // During the last second of a stun, the hit animation plays and Krampus stands upright. With
    // stunTime 3, that starts at 2 s, and he takes off at 3 s.
    if (_stunTimer >= _krampus.stunTime - 1f)
    {
      _krampus.Anim.SetBool("isHit", true);
      transform.eulerAngles = new Vector3(0, 0, 0);
    }

    if (_stunTimer >= _krampus.stunTime)
    {
      _stunTimer = 0f;
      _krampus.CurrentState = KrampusState.TeleportingToSky;
      _krampus.Anim.SetBool("isFlying", true);

      AudioManager.Instance.PlayEvent("Krampus_Get_Up", gameObject);
      AudioManager.Instance.PlayEvent("Krampus_Fly", gameObject);
    }
  }

  public void Freeze()
  {
    // Freezing discards any stun progress, so a later stun counts from zero.
    _stunTimer = 0f;
    _rb.velocity = Vector2.zero;

    if (_krampus.CurrentState != KrampusState.Frozen)
    {
      return;
    }

    _freezeTimer += Time.deltaTime;

    if (_freezeTimer >= _krampus.freezeTime - 1f)
    {
      _krampus.Anim.SetBool("isHit", true);
      transform.eulerAngles = new Vector3(0, 0, 0);
    }

    if (_freezeTimer >= _krampus.freezeTime)
    {
      _freezeTimer = 0f;
      _krampus.CurrentState = KrampusState.TeleportingToSky;
      _krampus.Anim.SetBool("isFlying", true);

      AudioManager.Instance.PlayEvent("Krampus_Fly", gameObject);
    }
  }

  public void DamageTime()
  {
    // This step checks no state, so it counts up whenever it is called.
    _damageTimer += Time.deltaTime;

    if (_damageTimer >= 0.2f)
    {
      // From 0.2 s, the horn piece for the life count is shown: the right horn at 4 lives and the
      // left at 2. Other counts show nothing.
      if (_krampus.CurrentNumberOfLives == 4)
      {
        _krampus.rightHornBreak.SetActive(true);
      }

      else if (_krampus.CurrentNumberOfLives == 2)
      {
        _krampus.leftHornBreak.SetActive(true);
      }
    }

    if (_damageTimer >= 1f)
    {
      _damageTimer = 0f;
      _krampus.CurrentState = KrampusState.TeleportingToSky;

      AudioManager.Instance.PlayEvent("Krampus_Fly", gameObject);

      if (_krampus.CurrentNumberOfLives == 4)
      {
        // At 1 s the piece is detached from Krampus, so it no longer follows his transform.
        _krampus.rightHornBreak.transform.SetParent(null);
        AudioManager.Instance.PlayEvent("Krampus_Horn_Fall", gameObject, .2f);
      }

      else if (_krampus.CurrentNumberOfLives == 2)
      {
        _krampus.leftHornBreak.transform.SetParent(null);
        AudioManager.Instance.PlayEvent("Krampus_Horn_Fall", gameObject, .2f);
      }
    }
  }

  /// <summary>
  /// Zeroes the crash, stun, freeze and damage timers; the footstep timer keeps its value.
  /// </summary>
  public void ResetAllTimers()
  {
    _crashTimer = 0f;
    _stunTimer = 0f;
    _freezeTimer = 0f;
    _damageTimer = 0f;
  }

  public void ActivateImpactParticle()
  {
    foreach (var p in impactParticles)
    {
      p.Play();
    }
  }

  public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
  {
    // Reads must mirror the write order exactly: velocity, position, rotation, local rotation,
    // then the crash, stun and freeze timers. The damage and footstep timers are not sent.
    if (stream.isWriting)
    {
      stream.SendNext(_rb.velocity);
      stream.SendNext(transform.position);
      stream.SendNext(transform.rotation);
      stream.SendNext(transform.localRotation);
      stream.SendNext(_crashTimer);
      stream.SendNext(_stunTimer);
      stream.SendNext(_freezeTimer);
    }
    else
    {
      _rb.velocity = (Vector2)stream.ReceiveNext();
      transform.position = (Vector3)stream.ReceiveNext();
      transform.rotation = (Quaternion)stream.ReceiveNext();
      transform.localRotation = (Quaternion)stream.ReceiveNext();
      _crashTimer = (float)stream.ReceiveNext();
      _stunTimer = (float)stream.ReceiveNext();
      _freezeTimer = (float)stream.ReceiveNext();
    }
  }
}
