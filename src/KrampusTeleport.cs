/*
 * Drives Krampus's two teleport phases. TeleportToSky floats him to teleportTr and, once
 * teleportToSkyTime has accumulated, switches him to Casting. TeleportToLane picks an area of
 * effect, waits for teleportToLaneTime and tweens him above it, and then OnLaneTeleportComplete
 * sets him to Moving or Frozen. Both timers advance by Time.deltaTime on each call, so the methods
 * are meant to be called every frame while Krampus is in the matching state. Online, the master
 * broadcasts the chosen area's index through SelectRandomAoe so every client stores the same
 * target, and SerializeState syncs both timers.
 */
using DG.Tweening;
using UnityEngine;

public class KrampusTeleport : MonoBehaviour
{
	[Header("Position where Krampus will teleport")]
	public Transform teleportTr;

	private Krampus _krampus;
	private KrampusMovement _movement;

	private Rigidbody2D _rb;

	private float _teleportToSkyTimer;
	private float _teleportToLaneTimer;

	/// <summary>
	/// Stops a second move tween from starting while one is still running; OnLaneTeleportComplete
	/// clears it.
	/// </summary>
	private bool isLaneTeleporting;

	/// <summary>
	/// Highest index a teleport may land on, leaving numberOfAreasToWalk areas up to the end of the
	/// list. Example: with 10 areas and 3 to walk this gives 7, and landing on 7 makes index 9 the
	/// last area to walk.
	/// </summary>
	public int AoeLimitIndex
	{
		get { return _movement.areaOfEffects.Count - _movement.numberOfAreasToWalk; }
	}
	public bool HasSelectedAoeToTeleport { get; set; }
	public AreaOfEffect SelectedAoeDuringTeleport { get; set; }
	public AreaOfEffect AoeUntilNextTeleport { get; set; }
	public AreaOfEffect PreviousAoeWalked { get; set; }
	public AreaOfEffect CurrentAoeBeingWalked { get; set; }

	private void Awake()
	{
		_krampus = GetComponent<Krampus>();
	}

	private void Start()
	{
		HasSelectedAoeToTeleport = false;
		_rb = _krampus.Rigidbody2D;
		_movement = _krampus.Movement;
	}

	public void TeleportToSky()
	{
		_krampus.Anim.SetBool("isFlying", true);
		_krampus.Anim.SetBool("isWalking", false);
		_krampus.Anim.SetBool("isHit", false);
		_krampus.Anim.SetBool("isFrozen", false);

		_rb.velocity = Vector2.zero;
		transform.rotation = Quaternion.identity;

		SelectedAoeDuringTeleport = null;
		HasSelectedAoeToTeleport = false;

		// The animation and reset lines above run on every call; the float and the timer run only
		// in the TeleportingToSky state.
		if (_krampus.CurrentState != KrampusState.TeleportingToSky) return;

		if (!_krampus.HasFloatedDuringTeleport)
		{
			// The flag keeps the tween from restarting every frame; it is cleared when the sky
			// phase ends.
			transform.DOMove(teleportTr.position, 2f).SetEase(Ease.InOutQuad).SetDelay(0.5f);
			_krampus.HasFloatedDuringTeleport = true;
		}

		_teleportToSkyTimer += Time.deltaTime;

		if (_teleportToSkyTimer >= _krampus.teleportToSkyTime)
		{
			_teleportToSkyTimer = 0;
			AoeUntilNextTeleport = null;
			_krampus.HasFloatedDuringTeleport = false;
			_krampus.CurrentState = KrampusState.Casting;
		}
	}

	public void TeleportToLane()
	{
		if (_krampus.CurrentState != KrampusState.TeleportingToLane) return;

		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			// Reuses an area already chosen during this teleport; otherwise GetRandomAreaOfEffect
			// picks one and sets the flag.
			SelectedAoeDuringTeleport = HasSelectedAoeToTeleport && SelectedAoeDuringTeleport != null
				? SelectedAoeDuringTeleport
				: GetRandomAreaOfEffect();

			int indexOfSelectedAoe = _movement.areaOfEffects.IndexOf(SelectedAoeDuringTeleport);
			int indexOfAoeUntilNextTeleport = indexOfSelectedAoe + (_movement.numberOfAreasToWalk - 1);
			AoeUntilNextTeleport = _movement.areaOfEffects[indexOfAoeUntilNextTeleport];
		}
		else
		{
			// The master picks once and returns. The RPC then sets HasSelectedAoeToTeleport, so
			// later calls get past this check to the timer, while non-master clients wait at the
			// null check below until the RPC arrives.
			if (PhotonNetwork.isMasterClient && !HasSelectedAoeToTeleport)
			{
				var aoeToTeleport = GetRandomAreaOfEffect();
				int indexOfAoe = _krampus.Movement.areaOfEffects.IndexOf(aoeToTeleport);
				_krampus.PhotonView.RPC("SelectRandomAoe", PhotonTargets.All, indexOfAoe);
				return;
			}
		}

		if (SelectedAoeDuringTeleport == null) return;
		_teleportToLaneTimer += Time.deltaTime;

		// Waits until the timer reaches teleportToLaneTime; the tween starts only once, and the
		// timer restarts from zero.
		if (!(_teleportToLaneTimer >= _krampus.teleportToLaneTime) || isLaneTeleporting) return;

		isLaneTeleporting = true;
		_teleportToLaneTimer = 0;

		var teleportTransform =
			new Vector2(SelectedAoeDuringTeleport.transform.position.x,
				SelectedAoeDuringTeleport.transform.position.y + 0.5f);
		transform.DOMove(teleportTransform, 2f).OnComplete(OnLaneTeleportComplete);

		_krampus.Anim.SetBool("spellCastEnd", false);
	}

	private void OnLaneTeleportComplete()
	{
		// Landing on an area that has ice freezes Krampus instead of letting him walk.
		_krampus.CurrentState = SelectedAoeDuringTeleport.Ice != null ? KrampusState.Frozen : KrampusState.Moving;
		_krampus.Anim.SetBool("isWalking", true);
		_krampus.Anim.SetBool("isFlying", false);
		isLaneTeleporting = false;
		AudioManager.Instance.PlayEvent("Stop_Krampus_Fly", gameObject);
	}

	[PunRPC]
	public void SelectRandomAoe(int indexOfAoe)
	{
		var selectedAoe = _krampus.Movement.areaOfEffects[indexOfAoe];
		SelectedAoeDuringTeleport = selectedAoe;
		int indexOfAoeUntilNextTeleport = indexOfAoe + (_movement.numberOfAreasToWalk - 1);
		AoeUntilNextTeleport = _movement.areaOfEffects[indexOfAoeUntilNextTeleport];
		HasSelectedAoeToTeleport = true;
	}

	public AreaOfEffect GetRandomAreaOfEffect()
	{
		int rand = RandomGenerator.Range(0, AoeLimitIndex + 1);
		HasSelectedAoeToTeleport = true;
		return _movement.areaOfEffects[rand];
	}

	/// <summary>
	/// Both timers are written and read in the same order, so the reading side follows the writer's
	/// progress through each phase.
	/// </summary>
	public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			stream.SendNext(_teleportToSkyTimer);
			stream.SendNext(_teleportToLaneTimer);
		}
		else
		{
			_teleportToSkyTimer = (float)stream.ReceiveNext();
			_teleportToLaneTimer = (float)stream.ReceiveNext();
		}
	}
}
