/*
 * Handles cannonball hits on the bear; other bullets are ignored. In bipedal mode a hit spawns
 * zombies (except when the bear is vulnerable while rising graves) and shows a one-second shield.
 * In feral mode the hit only shows an immune sign that floats up and fades, and it can send the
 * bear digging.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ZombieBearCollisions : MonoBehaviour {

	public ZombieBear bear;
	
	private ZombieBearStateManager _state;

	private PhotonView photonView;

	private void Awake() {
		photonView = GetComponent<PhotonView>();
	}

	private void Start() {
		_state = bear.StateManager;
	}

	private void OnTriggerEnter2D(Collider2D other) {
		if (other.GetComponent<Bullet>()) {
			if (other.GetComponent<CannonBallBullet>()) {
				CannonBallBullet bullet = other.GetComponent<CannonBallBullet>();
				bullet.BulletHit();

				if (_state.IsInBipedalMode) {
					// Spawns zombies unless the bear is vulnerable while rising graves
					if (!(_state.IsVulnerable && _state.CurrentBipedalState == BipedalStates.RisingGraves)) {
						bear.Spawn.BearHitSpawnZombies();
					}

					// Offline the shield plays locally; online the master sends it through the
					// server to all clients.
					if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
						StartCoroutine(ShieldFX());
					} else if (PhotonNetwork.isMasterClient) {
						photonView.RPC("ShieldFX", PhotonTargets.AllViaServer);
					}
				} else if (_state.IsInFeralMode) {
					AudioManager.Instance.PlayEvent("Teddy_Bear_Feral_Immune_Hit", gameObject);
					bear.immuneSign.gameObject.SetActive(true);
					bear.immuneSign.DOLocalMoveY(2f, 1f);
					// When the fade ends, ResetImmuneSign hides the sign and restores its position
					// and full alpha, so the next hit starts from the same look.
					bear.immuneSign.GetComponent<SpriteRenderer>().DOFade(0f, 2f).OnComplete(ResetImmuneSign);

					// In feral mode a cannonball can trigger a dig when DigAfterShot is set.
					if (_state.DigAfterShot) {
						_state.ChangeFeralState(FeralStates.Digging);
					}
				}
			}
		}
	}

	[PunRPC]
	public IEnumerator ShieldFX() {
		AudioManager.Instance.PlayEvent("Teddy_Bear_Bipedal_Defending", gameObject);

		bear.Life.shieldFX.SetActive(true);
		bear.Anim.SetBool("isDefending", true);

		yield return new WaitForSeconds(1f);
		bear.Life.shieldFX.SetActive(false);
		bear.Anim.SetBool("isDefending", false);
	}

	private void ResetImmuneSign() {
		bear.immuneSign.gameObject.SetActive(false);
		bear.immuneSign.localPosition = Vector2.zero;
		bear.immuneSign.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
	}
}
