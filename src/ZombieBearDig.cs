/*
 * Sends the bear underground and brings it up again on the far side. The start methods only act in
 * the matching Digging or Climbing state and only once per dig or climb, guarded by the HasStarted
 * flags. Digging disables collisions and moves to Underground. Underground counts down, then picks
 * a random area of effect on the opposite side, changes lane, jumps to its x and moves to
 * Climbing. The climb coroutines re-enable collisions. After the feral climb the bear retargets
 * chickens and picks its next state from rage. Online, the feral coroutines and the choice of area
 * go through master RPCs.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ZombieBearDig : MonoBehaviour {

	[Header("Areas of effect")]
	public List<AreaOfEffect> leftSideAoes;
	public List<AreaOfEffect> rightSideAoes;
	/// <summary>
	/// Seconds spent underground before the bear climbs out.
	/// </summary>
	public float undergroundTime;

	[Header("Dig times")]
	public float bipedalDigTime;
	public float feralDigTime;

	[Header("Climb times")]
	public float bipedalClimbTime;
	public float feralClimbTime;

	public ParticleSystem digParticle;

	public AreaOfEffect NextAoeToAppear { get; set; }
	/// <summary>
	/// Surface height captured in Awake. Example: PositionY 0 means a bipedal dig sinks to -3.5 and
	/// the climb returns to 0.
	/// </summary>
	public float PositionY { get; set; }

	public bool HasStartedDigging { get; private set; }
	public bool HasStartedClimbing { get; private set; }

	private ZombieBear _bear;
	private ZombieBearMovement _movement;
	private ZombieBearStateManager _state;

	private float _undergroundTimer;

	/// <summary>
	/// The current gate decides the side; the new area is chosen on the opposite side.
	/// </summary>
	private bool IsOnLeftSide {
		get {
			return _movement.CurrentGate == _movement.leftGate;
		}
	}

	private void Awake() {
		_bear = GetComponent<ZombieBear>();

		NextAoeToAppear = null;
		PositionY = transform.position.y;
	}

	private void Start() {
		_movement = _bear.Movement;
		_state = _bear.StateManager;
	}

	public void StartBipedalDigging() {
		if (_state.CurrentBipedalState != BipedalStates.Digging) return;
		if (HasStartedDigging) return;

		_bear.Rigidbody2D.velocity = Vector2.zero;
		StartCoroutine(BipedalDigCoroutine());
	}

	public void StartFeralDigging() {
		if (_state.CurrentFeralState != FeralStates.Digging) return;
		if (HasStartedDigging) return;

		_bear.Rigidbody2D.velocity = Vector2.zero;
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
			StartCoroutine(FeralDigCoroutine());
		} else if (PhotonNetwork.isMasterClient) {
			_bear.PhotonView.RPC("FeralDigCoroutine", PhotonTargets.All);
		}
	}

	public void StartBipedalClimbing() {
		if (_state.CurrentBipedalState != BipedalStates.Climbing) return;
		if (HasStartedClimbing) return;

		StartCoroutine(BipedalClimbCoroutine());
	}

	public void StartFeralClimbing() {
		if (_state.CurrentFeralState != FeralStates.Climbing) return;
		if (HasStartedClimbing) return;

		if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
			StartCoroutine(FeralClimbCoroutine());
		} else if (PhotonNetwork.isMasterClient) {
			_bear.PhotonView.RPC("FeralClimbCoroutine", PhotonTargets.All);
		}
	}

	/// <summary>
	/// One underground step: it holds the bear still and, once the timer reaches undergroundTime,
	/// moves to the climb.
	/// </summary>
	public void Underground() {
		_bear.Rigidbody2D.velocity = Vector2.zero;

		_undergroundTimer += Time.deltaTime;
		if (_undergroundTimer >= undergroundTime) {
			// Must run before the state change, and it reads the side before ChangeLane, so the
			// area comes from the side opposite the one the bear dug on.
			SelectRandomAoe();

			_undergroundTimer = 0f;

			if (_state.IsInBipedalMode) {
				_state.ChangeBipedalState(BipedalStates.Climbing);
			} else if (_state.IsInFeralMode) {
				_state.ChangeFeralState(FeralStates.Climbing);
			}
		}
	}

	public void SelectRandomAoe() {
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
			NextAoeToAppear = GetRandomAoe();

			_bear.Movement.ChangeLane();
			transform.position = new Vector2(NextAoeToAppear.transform.position.x, transform.position.y);
		} else if (PhotonNetwork.isMasterClient) {
			int aoeIndex = GetRandomAoeIndex();
			// The master sends its side flag along with the index, so every client indexes the
			// same list even if its own gate differs.
			_bear.PhotonView.RPC("OnAoeSelected", PhotonTargets.All, aoeIndex, IsOnLeftSide);
		}
	}

	[PunRPC]
	public void OnAoeSelected(int aoeIndex, bool isOnLeftSide) {
		NextAoeToAppear = isOnLeftSide ? rightSideAoes[aoeIndex] : leftSideAoes[aoeIndex];

		_bear.Movement.ChangeLane();
		transform.position = new Vector2(NextAoeToAppear.transform.position.x, transform.position.y);
	}

	private IEnumerator BipedalDigCoroutine() {
		// Resets the lane's spawn flag so zombies can spawn again on the next lane.
		_bear.Spawn.HasSpawnedEnemiesOnThisLane = false;
		_bear.Movement.ResetAttackTimers();

		_bear.DisableCollisions();

		// The tween and the wait share one duration, so the state changes when the sink finishes.
		transform.DOMoveY(PositionY - 3.5f, bipedalDigTime);
		HasStartedDigging = true;
		yield return new WaitForSeconds(bipedalDigTime);

		_state.ChangeBipedalState(BipedalStates.Underground);
		HasStartedDigging = false;
	}

	[PunRPC]
	private IEnumerator FeralDigCoroutine() {
		AudioManager.Instance.PlayEvent("Teddy_Bear_Feral_Digging", gameObject);

		_bear.Spawn.HasSpawnedEnemiesOnThisLane = false;
		_bear.Movement.ResetAttackTimers();

		_bear.DisableCollisions();
		_bear.Anim.SetBool("isDigging", true);

		// The life and rage bars are hidden while the bear is underground; FeralClimbCoroutine
		// shows the rage bar again.
		_bear.Life.lifeBarCG.DOFade(0f, 0.5f);
		HasStartedDigging = true;
		_bear.Rage.rageBar.SetActive(false);

		StartCoroutine(DigParticleCoroutine());

		yield return new WaitForSeconds(feralDigTime);

		_state.ChangeFeralState(FeralStates.Underground);
		HasStartedDigging = false;
		_bear.Anim.SetBool("isDigging", false);
	}

	/// <summary>
	/// After 0.5 s the particle is placed on the side the sprite faces (x -1 when flipped, +1
	/// otherwise) and plays for 1 s.
	/// </summary>
	private IEnumerator DigParticleCoroutine() {
		yield return new WaitForSeconds(0.5f);

		if (_bear.Sprite.flipX) {
			digParticle.transform.localPosition = new Vector3(-1f, -1.75f, 0f);
		} else {
			digParticle.transform.localPosition = new Vector3(1f, -1.75f, 0f);
		}
		digParticle.Play();

		yield return new WaitForSeconds(1f);
		digParticle.Stop();
	}

	/// <summary>
	/// Does not change state; the bipedal state after climbing is set elsewhere.
	/// </summary>
	private IEnumerator BipedalClimbCoroutine() {
		_bear.EnableCollisions();

		transform.DOMoveY(PositionY, bipedalClimbTime);
		HasStartedClimbing = true;
		yield return new WaitForSeconds(bipedalClimbTime);

		HasStartedClimbing = false;
	}

	[PunRPC]
	private IEnumerator FeralClimbCoroutine() {
		AudioManager.Instance.PlayEvent("Teddy_Bear_Feral_Digging_Finish", gameObject);

		_bear.EnableCollisions();
		_bear.Anim.SetBool("isClimbing", true);
		HasStartedClimbing = true;
		_bear.Rage.rageBar.SetActive(true);
		yield return new WaitForSeconds(feralClimbTime);

		_bear.Anim.SetBool("isClimbing", false);
		// Retargets before choosing the state, so the chicken check below uses the current area.
		_bear.Chicken.OnTargetChickenChanged();

		// An enraged bear chases a chicken if one is targeted, or otherwise runs; a bear that is
		// not enraged transforms.
		if (_bear.Rage.IsEnraged) {
			if (_bear.Chicken.CurrentChicken != null) {
				_state.ChangeFeralState(FeralStates.ChasingChicken);
			} else {
				_state.ChangeFeralState(FeralStates.Running);
			}
		} else {
			_state.ChangeFeralState(FeralStates.Transforming);
		}

		HasStartedClimbing = false;
	}

	public AreaOfEffect GetRandomAoe() {
		return IsOnLeftSide
			? RandomGenerator.GetRandomObject(rightSideAoes)
			: RandomGenerator.GetRandomObject(leftSideAoes);
	}

	/// <summary>
	/// Index version of GetRandomAoe, used online so that clients receive only an index.
	/// </summary>
	public int GetRandomAoeIndex() {
		return IsOnLeftSide
			? RandomGenerator.ListRange(rightSideAoes)
			: RandomGenerator.ListRange(leftSideAoes);
	}

	/// <summary>
	/// Read order must match write order, because values are taken from the stream by position.
	/// </summary>
	public void SerializeState(PhotonStream stream, PhotonMessageInfo info) {
		if (stream.isWriting) {
			stream.SendNext(PositionY);
			stream.SendNext(HasStartedClimbing);
			stream.SendNext(HasStartedDigging);
			stream.SendNext(_undergroundTimer);
		} else {
			PositionY = (float) stream.ReceiveNext();
			HasStartedClimbing = (bool) stream.ReceiveNext();
			HasStartedDigging = (bool) stream.ReceiveNext();
			_undergroundTimer = (float) stream.ReceiveNext();
		}
	}
}
