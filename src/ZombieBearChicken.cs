/*
 * Runs the bear's behaviour toward roasted chickens: it picks the nearest chicken in the assigned
 * area, walks to it, then either lifts it (bipedal) or eats it in place (feral) and deals damage
 * in timed bites. ChaseChicken, BipedalLiftChicken, BipedalEatChicken and FeralEatChicken each do
 * one step of work and switch the bear's state through the state manager when a chicken is
 * reached, killed or no chicken is left. When connected, the chosen target is sent to the other
 * clients. The master client starts the lifting, biting and turning by RPC to all clients, while
 * offline these run locally. SerializeState carries the eating timers and the two flags, in a
 * fixed order.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class ZombieBearChicken : MonoBehaviour {

	/// <summary>
	/// Damage per bite, picked in Start by the player count (1 to 4).
	/// </summary>
	public float chickenDamage1p;
	public float chickenDamage2p;
	public float chickenDamage3p;
	public float chickenDamage4p;

	/// <summary>
	/// Seconds a bite cycle waits in the eat methods before the next bite may start.
	/// </summary>
	public float bipedalEatDelay;
	public float feralEatDelay;

	public Transform chickenHolder;

	/// <summary>
	/// Stays 0 if the player count in Start is not between 1 and 4, so bites then deal no damage.
	/// </summary>
	public float chickenDamage { get; set; }
	public RoastedChickenArea ChickenArea { get; set; }
	public RoastedChicken CurrentChicken { get; set; }

	/// <summary>
	/// True only while BipedalLiftCoroutine waits; BipedalLiftChicken checks it so that a second
	/// lift is not started during that wait.
	/// </summary>
	public bool HasStartedLiftingChicken { get; set; }
	/// <summary>
	/// Bite cycle flag for the eat methods: when false, the next eat step starts a bite and sets it
	/// true; while true, the eating timer runs until the delay passes and clears it.
	/// </summary>
	public bool IsEating { get; set; }

	private ZombieBear _bear;
	private ZombieBearStateManager _state;
	private ZombieBearMovement _movement;

	/// <summary>
	/// Besides spacing footstep sounds, this value is also the length of the lift wait in
	/// BipedalLiftCoroutine.
	/// </summary>
	protected const float _bipedalFootstepsInterval = 0.3f;
	protected const float _feralFootstepsInterval = 0.5f;
	/// <summary>
	/// Shared by both modes; it is reset each time a footstep sound plays.
	/// </summary>
	private float _footstepstimer;

	private Coroutine _liftCoroutine;

	private float _bipedalEatingTimer;
	/// <summary>
	/// ChaseChicken sets this to 100 with IsEating true, so the first FeralEatChicken step passes
	/// the delay check at once (whenever feralEatDelay is at most 100), and the step after it
	/// starts a bite.
	/// </summary>
	private float _feralEatingTimer;

	private void Awake() {
		_bear = GetComponent<ZombieBear>();

		ChickenArea = null;
		CurrentChicken = null;
		HasStartedLiftingChicken = false;
		IsEating = false;
	}

	private void Start() {
		// Online, players are counted from the Photon player list; offline, the locally selected
		// characters are counted.
		int playerCount = PhotonNetwork.connectionState != ConnectionState.Disconnected
			? PhotonNetwork.playerList.Count()
			: GameManager.Instance.selectedCharacters.Count;

		if (playerCount == 1) chickenDamage = chickenDamage1p;
		else if (playerCount == 2) chickenDamage = chickenDamage2p;
		else if (playerCount == 3) chickenDamage = chickenDamage3p;
		else if (playerCount == 4) chickenDamage = chickenDamage4p;

		_state = _bear.StateManager;
		_movement = _bear.Movement;
	}

	public void ChangeTargetChicken() {
		OnTargetChickenChanged();
	}

	public void OnTargetChickenChanged() {
		// Stops any chewing sound before retargeting.
		AudioManager.Instance.StopEvent("Teddy_Bear_Bipedal_Chicken", 1, gameObject);

		// With no area assigned, the current target is kept as it is.
		if (ChickenArea == null) return;

		// Empty area: clear the target, send -1 ("no chicken") to peers, and go back to walking or
		// running; a bipedal bear with no lives left keeps its state.
		if (!ChickenArea.Chickens.Any()) {
			CurrentChicken = null;
			if (PhotonNetwork.connectionState == ConnectionState.Connected) {
				_bear.PhotonView.RPC("PassChickenTarget", PhotonTargets.Others, -1);
			}
			if (_state.IsInBipedalMode) {
				if (_bear.Life.CurrentNumberOfLives != 0) {
					_state.ChangeBipedalState(BipedalStates.Walking);
				}
			} else if (_state.IsInFeralMode) {
				_state.ChangeFeralState(FeralStates.Running);
			}
		} else {
			var chickenList = ChickenArea.Chickens;

			// Nearest chicken by 2D distance. Example: distances 3 then 1.5 set the target twice,
			// and the RPC goes out each time, so peers end on the last (nearest) one; on a tie the
			// earlier chicken wins, because the test is strict.
			float minDistance = Mathf.Infinity;
			for (int i = 0; i < ChickenArea.Chickens.Count; i++) {
				float distance = Vector2.Distance(transform.position, chickenList[i].position);
				if (distance < minDistance) {
					minDistance = distance;
					CurrentChicken = chickenList[i].GetComponent<RoastedChicken>();
					if (PhotonNetwork.connectionState == ConnectionState.Connected) {
						_bear.PhotonView.RPC("PassChickenTarget", PhotonTargets.Others, CurrentChicken.PhotonView.viewID);
					}
				}
			}
		}
	}

	[PunRPC]
	public void PassChickenTarget(int chickenViewId) {
		if (chickenViewId >= 0) {
			CurrentChicken = PUN_PhotonObjectFinder.FindViewWithComponent<RoastedChicken>(chickenViewId);
		} else {
			CurrentChicken = null;
			if (_state.IsInBipedalMode) {
				if (_bear.Life.CurrentNumberOfLives != 0) {
					_state.ChangeBipedalState(BipedalStates.Walking);
				}
			} else if (_state.IsInFeralMode) {
				_state.ChangeFeralState(FeralStates.Running);
			}
		}
	}

	public void ChaseChicken() {
		// A lift already in progress takes over movement, so chasing stops here.
		if (_bear.StateManager.CurrentBipedalState == BipedalStates.LiftingChicken) return;

		AudioManager.Instance.StopEvent("Teddy_Bear_Bipedal_Chicken", 1, gameObject);

		_bear.Anim.SetBool("isWalking", true);
		_bear.Anim.SetBool("isAttacking", false);
		_bear.Anim.SetBool("isRisingGraves", false);

		if (ChickenArea != null && !ChickenArea.Chickens.Any()) {
			CurrentChicken = null;
			if (_state.IsInBipedalMode) {
				if (_bear.Life.CurrentNumberOfLives != 0) {
					_state.ChangeBipedalState(BipedalStates.Walking);
				}
			} else if (_state.IsInFeralMode) {
				_state.ChangeFeralState(FeralStates.Running);
			}
			return;
		}

		// A dead target triggers a retarget; the chase resumes on the next step.
		if (CurrentChicken != null && CurrentChicken.health <= 0) {
			ChangeTargetChicken();
			return;
		}

		if (CurrentChicken == null) {
			if (_state.IsInBipedalMode) {
				if (_bear.Life.CurrentNumberOfLives != 0) {
					_state.ChangeBipedalState(BipedalStates.Walking);
				}
			} else if (_state.IsInFeralMode) {
				_state.ChangeFeralState(FeralStates.Running);
			}
			return;
		}

		// Within 0.6 units horizontally counts as reached. Example: bear x 2.0, chicken x 2.5
		// gives 0.5, so the bear lifts in bipedal mode or starts eating in feral mode.
		if (Mathf.Abs(transform.position.x - CurrentChicken.transform.position.x) <= 0.6f) {
			if (_state.IsInBipedalMode) {
				_state.ChangeBipedalState(BipedalStates.LiftingChicken);
			} else if (_state.IsInFeralMode) {
				_state.ChangeFeralState(FeralStates.Eating);
				// This primes the feral bite cycle (see _feralEatingTimer).
				_feralEatingTimer = 100f;
				IsEating = true;
			}
			return;
		}

		float speed = _state.IsInFeralMode ? _movement.feralMoveSpeed : _movement.bipedalMoveSpeed;

		if (_state.IsInFeralMode) {
			_footstepstimer += Time.deltaTime;
			if (_footstepstimer > _feralFootstepsInterval) {
				AudioManager.Instance.PlayEvent("Teddy_Bear_Feral_Move", gameObject);
				_footstepstimer = 0f;
			}
		} else {
			_footstepstimer += Time.deltaTime;
			if (_footstepstimer > _bipedalFootstepsInterval) {
				AudioManager.Instance.PlayEvent("Teddy_Bear_Bipedal_Move", gameObject);
				_footstepstimer = 0f;
			}
		}

		// Velocity points toward the chicken on x only, and Turn is called whenever the bear is
		// moving away from the way it faces.
		if (_movement.isFacingRight) {
			if (transform.position.x < CurrentChicken.transform.position.x) {
				_bear.Rigidbody2D.velocity = new Vector2(speed, 0f);
			} else if (transform.position.x > CurrentChicken.transform.position.x) {
				_bear.Rigidbody2D.velocity = new Vector2(-speed, 0f);
				_movement.Turn();
			}
		} else {
			if (transform.position.x < CurrentChicken.transform.position.x) {
				_bear.Rigidbody2D.velocity = new Vector2(speed, 0f);
				_movement.Turn();
			} else if (transform.position.x > CurrentChicken.transform.position.x) {
				_bear.Rigidbody2D.velocity = new Vector2(-speed, 0f);
			}
		}
	}

	public void BipedalLiftChicken() {
		// Retargets first so that the lift goes to the nearest living chicken.
		ChangeTargetChicken();

		if (CurrentChicken == null) {
			if (_bear.Life.CurrentNumberOfLives != 0) {
				_state.ChangeBipedalState(BipedalStates.Walking);
			}
			return;
		}

		if (!HasStartedLiftingChicken) {
			// Offline the lift runs locally; online only the master sends it to all clients,
			// itself included.
			if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
				OnLiftChicken();
			} else if (PhotonNetwork.isMasterClient) {
				_bear.PhotonView.RPC("OnLiftChicken", PhotonTargets.All);
			}
		}
	}

	[PunRPC]
	public void OnLiftChicken() {
		_bear.Anim.SetBool("isWalking", false);
		_bear.Anim.SetBool("isAttacking", false);
		_bear.Anim.ResetTrigger("attack");
		_bear.Anim.SetBool("isLiftingChicken", true);
		_bear.Anim.SetBool("isAttackingChicken", false);

		if (_movement.CurrentGate == _movement.leftGate) {
			if (_movement.isFacingRight) {
				_movement.Turn();
			}
		} else if (_movement.CurrentGate == _movement.rightGate) {
			if (!_movement.isFacingRight) {
				_movement.Turn();
			}
		}

		_bear.Rigidbody2D.velocity = Vector2.zero;
		CurrentChicken.Lift();

		// The handle is kept so that InterruptLift can stop this coroutine.
		_liftCoroutine = StartCoroutine(BipedalLiftCoroutine());
	}

	/// <summary>
	/// Does nothing when no lift coroutine is running.
	/// </summary>
	public void InterruptLift() {
		if (_liftCoroutine != null) {
			StopCoroutine(_liftCoroutine);
			_liftCoroutine = null;
			HasStartedLiftingChicken = false;
			_bear.Anim.SetBool("isLiftingChicken", false);
		}
	}

	/// <summary>
	/// Snaps the bear onto the chicken's x and parents the chicken to chickenHolder at its origin,
	/// then waits 0.3 s. It then enters Eating with IsEating false, so the first BipedalEatChicken
	/// step starts a bite at once.
	/// </summary>
	public IEnumerator BipedalLiftCoroutine() {
		_bear.Anim.SetBool("isWalking", false);
		_bear.Anim.SetBool("isAttacking", false);
		_bear.Anim.ResetTrigger("attack");
		_bear.Anim.SetBool("isLiftingChicken", true);
		_bear.Anim.SetBool("isAttackingChicken", false);

		transform.position = new Vector2(CurrentChicken.transform.position.x, transform.position.y);
		CurrentChicken.transform.SetParent(chickenHolder);
		CurrentChicken.transform.localPosition = Vector3.zero;

		HasStartedLiftingChicken = true;
		yield return new WaitForSeconds(_bipedalFootstepsInterval);

		HasStartedLiftingChicken = false;
		_state.ChangeBipedalState(BipedalStates.Eating);

		IsEating = false;
		_bipedalEatingTimer = 0f;

		_bear.Anim.SetBool("isAttackingChicken", true);
		_bear.Anim.SetBool("isLiftingChicken", false);
	}

	/// <summary>
	/// One step of bipedal eating; the velocity is zeroed on every step to hold the bear in place.
	/// </summary>
	public void BipedalEatChicken() {
		_bear.Rigidbody2D.velocity = Vector2.zero;

		// Target gone: retarget. If none is left, walk (unless out of lives) and turn back;
		// otherwise chase the new chicken. Both paths stop this component's coroutines, which ends
		// any pending bite or lift.
		if (CurrentChicken == null) {
			ChangeTargetChicken();
			if (CurrentChicken == null) {
				if (_bear.Life.CurrentNumberOfLives == 0) return;
				_state.ChangeBipedalState(BipedalStates.Walking);
				TurnAfterEating();
				_bipedalEatingTimer = 0f;
				StopAllCoroutines();
				AudioManager.Instance.StopEvent("Teddy_Bear_Bipedal_Chicken", 1, gameObject);
			} else {
				_state.ChangeBipedalState(BipedalStates.ChasingChicken);
				_bipedalEatingTimer = 0f;
				StopAllCoroutines();
				AudioManager.Instance.StopEvent("Teddy_Bear_Bipedal_Chicken", 1, gameObject);
			}

			_bear.Anim.SetBool("isWalking", true);
			_bear.Anim.SetBool("isChewing", false);
			_bear.Anim.SetBool("isAttackingChicken", false);
			_bear.Anim.SetBool("isLiftingChicken", false);
			return;
		}

		// Example with bipedalEatDelay 1: a bite starts and IsEating stays true while the timer
		// adds frame time, and after 1 s the flag clears, so the next step starts another bite.
		if (!IsEating) {
			IsEating = true;
			if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
				StartCoroutine(ChickenDamageCoroutine(0.2f));
			} else if (PhotonNetwork.isMasterClient) {
				_bear.PhotonView.RPC("ChickenDamageCoroutine", PhotonTargets.All, 0.2f);
			}
		} else {
			_bipedalEatingTimer += Time.deltaTime;
			if (_bipedalEatingTimer >= bipedalEatDelay) {
				IsEating = false;
				_bipedalEatingTimer = 0f;
				_bear.Anim.SetBool("isAttackingChicken", true);
			}
		}
	}

	[PunRPC]
	private IEnumerator ChickenDamageCoroutine(float damageTime) {
		AudioManager.Instance.PlayEvent("Teddy_Bear_Bipedal_Chicken", gameObject);

		yield return new WaitForSeconds(0.2f);
		_bear.Anim.SetBool("isAttackingChicken", false);

		yield return new WaitForSeconds(damageTime);
		if (CurrentChicken != null) {
			CurrentChicken.TakeDamage(chickenDamage);

			// When the bite kills the chicken, the target is cleared, so the next eat step finds
			// it null and retargets or leaves.
			if (CurrentChicken != null && CurrentChicken.health <= 0) {
				_bear.Anim.SetBool("isWalking", true);
				_bipedalEatingTimer = 0f;
				IsEating = true;
				CurrentChicken = null;
			}
		}
	}

	/// <summary>
	/// Feral counterpart of BipedalEatChicken: there is no lift. When no chicken is left, the bear
	/// runs without a lives check, and no coroutines are stopped.
	/// </summary>
	public void FeralEatChicken() {
		_bear.Rigidbody2D.velocity = Vector2.zero;
		_bear.Anim.SetBool("isWalking", false);

		if (CurrentChicken == null) {
			ChangeTargetChicken();
			if (CurrentChicken == null) {
				_state.ChangeFeralState(FeralStates.Running);
				TurnAfterEating();
				_feralEatingTimer = 0f;
				IsEating = false;
			} else {
				_state.ChangeFeralState(FeralStates.ChasingChicken);
				_feralEatingTimer = 0f;
				IsEating = false;
			}

			_bear.Anim.SetBool("isWalking", true);
			_bear.Anim.SetBool("isChewing", false);
			_bear.Anim.SetBool("isAttackingChicken", false);
			_bear.Anim.SetBool("isLiftingChicken", false);

			return;
		}

		if (!IsEating) {
			IsEating = true;
			if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
				StartCoroutine(ChickenDamageCoroutine(0.2f));
			} else if (PhotonNetwork.isMasterClient) {
				_bear.PhotonView.RPC("ChickenDamageCoroutine", PhotonTargets.All, 0.2f);
			}
		} else {
			_feralEatingTimer += Time.deltaTime;
			if (_feralEatingTimer >= feralEatDelay) {
				IsEating = false;
				_feralEatingTimer = 0f;
				_bear.Anim.SetBool("isAttackingChicken", true);
			}
		}
	}

	public void TurnAfterEating() {
		// Offline the bear turns locally; online only the master broadcasts the turn to all
		// clients.
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
			OnTurnedAfterEating();
		} else if (PhotonNetwork.isMasterClient) {
			_bear.PhotonView.RPC("OnTurnedAfterEating", PhotonTargets.All);
		}
	}

	[PunRPC]
	public void OnTurnedAfterEating() {
		// The opposite of the facing in OnLiftChicken: at the left gate the bear faces right, and
		// at any other gate it faces left.
		if (_movement.CurrentGate == _movement.leftGate) {
			if (!_movement.isFacingRight) {
				_movement.Turn();
			}
		} else {
			if (_movement.isFacingRight) {
				_movement.Turn();
			}
		}
	}

	/// <summary>
	/// Read order must match write order, because values are taken from the stream by position.
	/// </summary>
	public void SerializeState(PhotonStream stream, PhotonMessageInfo info) {
		if (stream.isWriting) {
			stream.SendNext(_bipedalEatingTimer);
			stream.SendNext(_feralEatingTimer);
			stream.SendNext(HasStartedLiftingChicken);
			stream.SendNext(IsEating);
		} else {
			_bipedalEatingTimer = (float) stream.ReceiveNext();
			_feralEatingTimer = (float) stream.ReceiveNext();
			HasStartedLiftingChicken = (bool) stream.ReceiveNext();
			IsEating = (bool) stream.ReceiveNext();
		}
	}
}
