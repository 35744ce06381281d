/*
 * An enemy that floats in, walks toward a targeted area-of-effect marker and then keeps a spell on
 * a randomly chosen active brazier until it dies. Start raycasts along the facing direction to
 * choose a stopping X, and Update runs a small state machine of walking, casting and dying.
 * Offline, GetBrazier picks the brazier locally; online, only the master client picks and mirrors
 * the result to everyone through RpcSetBrazier or RpcStopCast, and death, freeze and unfreeze are
 * broadcast the same way. _braziers is a shrinking pool of candidates refilled from the snapshot
 * taken in Start, and BrazierExtinguished clears the current target so a new one is chosen.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using UniLinq;

public class IceWitch : EnemyTrollmeria {
	/// <summary>
	/// isWalking is the zero value, so a new witch starts walking; none is a resting state that the
	/// Update switch ignores.
	/// </summary>
	public enum EnemyStates {
		isWalking = 0,
		isCastingSpell,
		isDead,
		Surrender,
		none
	}

	public EnemyStates EnemyState { get; set; }
	private Vector3 aoePosition;
	private float minDistance;
	/// <summary>
	/// Candidate pool: entries are removed as they prove unusable, and the pool is refilled from
	/// _braziersOnScene whenever it runs empty.
	/// </summary>
	private List<Brazier> _braziers = new List<Brazier>();
	private Brazier[] _braziersOnScene;
	/// <summary>
	/// Online "already casting" guard. Clients only get it through RpcSetBrazier, while the offline
	/// path checks _brazier instead.
	/// </summary>
	private int? _brazierId;
	private Brazier _brazier;

	public ParticleSystem defrostParticle;
	public ParticleSystem spellParticle;
	public GameObject spellParticle2;

	private float endPositionX;
	/// <summary>
	/// One unit below the floated height, so it matches the spawn height: a witch spawned at y 0
	/// floats at 1 and freezes or dies at 0.
	/// </summary>
	private float frozenYPosition;
	private float floatHeight = 1f;
	public float spellMultiplier = 1.5f;

	public override void Start() {
		base.Start ();
		_brazier = null;
		_brazierId = null;

		// Runs before the float lift, so the ray starts at spawn height.
		GetClosestTargetedAreaOfEffect ();
		// Must be filled before ResetBraziersList below copies from it.
		_braziersOnScene = FindObjectsOfType<Brazier> ();

		//Float
		Tr.position = new Vector3 (Tr.position.x, Tr.position.y + floatHeight, Tr.position.z);

		//Brazier
		ResetBraziersList();

		//Freeze
		frozenYPosition = Tr.position.y - 1f;

		//Particle
		if(IsFacingLeft) {
			// Both spell particles are mirrored only for a left-facing witch, and only there is
			// the second one hidden at spawn.
			spellParticle.transform.localPosition = new Vector3 (-0.4f, 0.5f, 0f);
			spellParticle2.transform.localPosition = new Vector3 (-0.4f, 0.5f, 0f);
			spellParticle2.SetActive (false);
		}
	}
		
	private void Update() {
		// Always add State where the enemy moves in the Update
		if (IsFrozen) {
			// While frozen, the state machine is skipped entirely, so Walk never sets a velocity.
			return;
		}

		switch (EnemyState) {
		case EnemyStates.isWalking:
			Walk ();
			break;
		case EnemyStates.isCastingSpell:
			// A disconnected client counts as a local game. Online, non-master clients return
			// early inside GetBrazierOnline.
			if(PhotonNetwork.connectionState == ConnectionState.Disconnected) //local game
				GetBrazier ();
			else
				GetBrazierOnline ();
			break;
		case EnemyStates.isDead:
			if(PhotonNetwork.connectionState == ConnectionState.Disconnected) //local game
				Death ();
			else if (PhotonNetwork.isMasterClient)
				PhotonView.RPC ("Death", PhotonTargets.All);
			// Setting none right away keeps Death from being started again on the next frame;
			// non-master clients only wait for the RPC.
			EnemyState = EnemyStates.none;
			break;
		}

	}

	/// <summary>
	/// In the none state, after death, the base sprite logic is skipped.
	/// </summary>
	public override void LateUpdate() {
		// Always add the Sprite Logic in the Late Update
		if (EnemyState != EnemyStates.none) 
			base.LateUpdate ();
	}
		
	private void Walk () {
		//Schaut ob sie cast entfernung ist
		if(Mathf.Abs(Tr.position.x - endPositionX) < 0.3f) {
			// Casting starts within 0.3 units of endPositionX. If the raycast found no targeted
			// area, endPositionX keeps its default of 0.
			EnemyState = EnemyStates.isCastingSpell;
			Rb.velocity = Vector2.zero;
			return;
		}

		// Effect
		_footstepstimer += Time.deltaTime;
		if (_footstepstimer > _footstepsInterval) {
			// PLAY SOUND
			AudioManager.Instance.PlayEvent("Ice_Witch_Walk", this.gameObject);

			_footstepstimer = 0f;
		}

		// The sign of moveSpeed sets the direction, and the vertical velocity is kept.
		Rb.velocity = new Vector2 (moveSpeed, Rb.velocity.y);
	}

	private void GetClosestTargetedAreaOfEffect() {
		RaycastHit2D[] hitObject;
		if(!IsFacingLeft) {
			// HIT RIGHT
			hitObject = Physics2D.RaycastAll (Tr.position, Vector2.right, Mathf.Infinity);
		} else {
			// HIT LEFT
			hitObject = Physics2D.RaycastAll (Tr.position, Vector2.left, Mathf.Infinity);
		}

		// Takes the first hit in the returned array whose AreaOfEffect is being targeted, then
		// stops.
		for(int i  = 0; i < hitObject.Length; i++) {
			if(hitObject[i].transform.GetComponent<AreaOfEffect>()
				&& hitObject[i].transform.GetComponent<AreaOfEffect>().isBeingTargeted) {
				aoePosition = hitObject[i].transform.position;

				//Cast Spell schon hier starten
				if(Mathf.Abs (Tr.position.x - aoePosition.x) < 1.5f) {
					EnemyState = EnemyStates.isCastingSpell;
					Rb.velocity = Vector2.zero;
				}

				//Entfernung zu Spell Cast Distance
				endPositionX = aoePosition.x + Random.Range(-1.5f, 1.5f);
				break;
			}
		}
	}

	//Start Callbacks
	private void GetBrazier () {
		// Called every frame in the casting state, so this guard keeps a brazier that is already
		// enchanted.
		if (_brazier != null) {
			return;
		}

		// With an empty pool, the witch refills it and idles; the selection is retried next frame.
		if (this._braziers.Count <= 0) {
			ResetBraziersList();

			Anim.SetBool ("isIdle", true);

			return;
		}

		// Each pass either picks a brazier or removes one, and i-- cancels the i++ after a
		// removal. So the loop ends only by a break: a brazier is found or the pool runs out.
		// Example: with 3 candidates where index 1 is already under a spell, that entry is removed
		// and a new random pick is made among the remaining 2.
		for (int i = 0; i < this._braziers.Count; i++) {
			int idx = Random.Range (0, this._braziers.Count);
			Brazier currentBrazier = this._braziers [idx];

			//Check ob eines unter Spell ist
			if (!currentBrazier.IsUnderSpell && currentBrazier.IsActive) {
				// PLAY SOUND
				AudioManager.Instance.PlayEvent("Ice_Witch_Attack", this.gameObject);

				currentBrazier.SpellEffect (spellMultiplier);
				_brazier = currentBrazier;
				// Hands the brazier a reference to this witch.
				_brazier.IceWitch = this;

				Anim.SetBool ("isIdle", false);
				Anim.SetTrigger ("isCasting");
				spellParticle.Play ();
				spellParticle2.SetActive(true);
				break;
			} else if (currentBrazier.IsUnderSpell || !currentBrazier.IsActive) {
				this._braziers.RemoveAt (idx);

				Anim.SetBool ("isIdle", true);

				if (this._braziers.Count <= 0) {
					// PLAY SOUND
					AudioManager.Instance.PlayEvent("Stop_Ice_Witch_Attack", this.gameObject);

					// Everything is taken, so the pool is refilled and the cast visuals stop; the
					// next frame tries again.
					ResetBraziersList();

					Anim.SetBool ("isIdle", true);

					spellParticle.Stop ();	
					spellParticle2.SetActive(false);
					break;
				}

				i--;
			}
		}
	}

	[PunRPC]
	public void RpcSetBrazier(int brazierViewId) {
		// Each client resolves its own copy of the brazier from the shared view ID.
		_brazier = PUN_PhotonObjectFinder.FindViewWithComponent<Brazier> (brazierViewId);
		// A non-null id makes GetBrazierOnline stop selecting.
		_brazierId = brazierViewId;
		_brazier.IceWitch = GetComponent<IceWitch>();
		_brazier.IceWitchId = PhotonView.viewID;
		_brazier.SpellEffect (spellMultiplier);

		Anim.SetBool ("isIdle", false);
		Anim.SetTrigger ("isCasting");
		spellParticle.Play ();
		spellParticle2.SetActive(true);

		AudioManager.Instance.PlayEvent("Ice_Witch_Attack", this.gameObject);
	}

	[PunRPC]
	public void RpcStopCast() {
		// PLAY SOUND
		AudioManager.Instance.PlayEvent("Stop_Ice_Witch_Attack", this.gameObject);
		// The refilled pool lets the master try again on a later frame.
		ResetBraziersList();

		Anim.SetBool ("isIdle", true);
		spellParticle.Stop ();	
		spellParticle2.SetActive(false);
	}

	private void GetBrazierOnline() {
		if (_brazierId != null) {
			return;
		}

		// Only the master chooses; clients wait for RpcSetBrazier.
		if (!PhotonNetwork.isMasterClient) {
			return;
		}

		if (this._braziers.Count <= 0) {
			ResetBraziersList();

			Anim.SetBool ("isIdle", true);

			return;
		}

		//Einziger der ausführt
		if (PhotonNetwork.isMasterClient && _brazierId == null) {
			FindOrRemoveBrazier ();
		}
	}

	//MasterClient Only
	private void FindOrRemoveBrazier() {
		// Unlike GetBrazier, there is no i-- here, so the loop can end with no pick. Because
		// _brazierId is still null, the next frame tries again.
		for (int i = 0; i < this._braziers.Count; i++) {
			int idx = Random.Range (0, this._braziers.Count);
			Brazier currentBrazier = this._braziers [idx];

			//Check ob eines unter Spell ist
			if (!currentBrazier.IsUnderSpell && currentBrazier.IsActive) {
				_brazier = currentBrazier;
				// The master runs the setup directly and sends it to the others, so every peer
				// applies the same brazier.
				RpcSetBrazier(_brazier.PhotonView.viewID);
				PhotonView.RPC("RpcSetBrazier", PhotonTargets.Others, _brazier.PhotonView.viewID);
				break;
			} else if (currentBrazier.IsUnderSpell || !currentBrazier.IsActive) {
				this._braziers.RemoveAt (idx);

				if (this._braziers.Count <= 0) {
					RpcStopCast();
					PhotonView.RPC("RpcStopCast", PhotonTargets.Others);
					break;
				}
			}
		}
	}
		
	private void ResetBraziersList(){
		// Clearing first keeps a refill from adding duplicates.
		_braziers.Clear();

		for(int i = 0; i < _braziersOnScene.Length; i++) {
			_braziers.Add (_braziersOnScene[i]);
		}
	}

	public void BrazierExtinguished() {
		// Clearing both guards lets the next casting frame, offline or online, choose a new
		// brazier.
		_brazier = null;
		_brazierId = null;

		LevelStatistics levelStatistics = GameObject.FindObjectOfType<LevelStatistics> ();
		levelStatistics.UnlitBrazierByWitch ();
	}

	public override void TakeDamage(int hpLost, PlayerShot shot) {
		base.TakeDamage (hpLost, shot);

		// Any hit thaws a frozen witch.
		if (Anim.GetBool ("isFrozen")) {
			defrostParticle.Play ();
			Anim.SetBool ("isFrozen", false);
			IsFrozen = false;
		}

		if (currentHP <= 0) {
			UpdateStatistics (shot);
			// Update turns this state into the local or broadcast Death call on the next frame.
			EnemyState = EnemyStates.isDead;
		}
	}

	[PunRPC]
	public override void TakeDamage(int hpLost, int shotId)
	{
		base.TakeDamage (hpLost, shotId);

		if (Anim.GetBool ("isFrozen")) {
			defrostParticle.Play ();
			Anim.SetBool ("isFrozen", false);
			IsFrozen = false;
		}

		// Finds the shot by id across all players' shot lists; s is null when no shot matches.
		IEnumerable<PlayerShot> shots = GameManager.Instance.players.SelectMany (p => p.PlayerStatistics.PlayerShots);
		PlayerShot s = shots.FirstOrDefault (p => p.Id == shotId);

		if (currentHP <= 0) {
			UpdateStatistics (s);
			EnemyState = EnemyStates.isDead;
		}
	}
		
	[PunRPC]
	public override void Death() {
		LevelManager.Instance.EnemyManagerInstance.EnemyDied ();
		shadow.SetActive (false);

		// PLAY SOUND
		AudioManager.Instance.PlayEvent("Stop_Ice_Witch_Attack", this.gameObject);
		AudioManager.Instance.PlayEvent("Ice_Witch_Death", this.gameObject);

		// Ends the spell on the brazier being held.
		if (this._brazier != null) {
			this._brazier.DispellEffect ();
		}

		Anim.SetBool ("isDead", true);
		Anim.SetBool ("isFrozen", false);
		Anim.SetBool ("isFleeing", false);
		spellParticle.Stop ();	
		spellParticle2.SetActive(false);

		// The integer overload excludes the upper bound, so the sideways offset is -5 to 4.
		int randomX = Random.Range (-5, 5);
		float randomY = Random.Range (3f, 5f);
		float randomR = Random.Range (0.6f, 0.8f);
		int randomDirection = Random.Range (0, 2);

		Rb.isKinematic = false;
		Col.enabled = false;

		float deathYpos = frozenYPosition;
		// Tween timeline: rise 0–0.35 s, fall to 0.2 below the ground height by 0.7 s, bounce
		// until 0.85 s, then settle on the ground at 1.0 s, which calls DeathEnd. The bounce
		// target uses Tr.position.y as read now, at the start of death.
		Tr.DOLocalMoveX (Tr.position.x + randomX, 1.1f);
		Tr.DOLocalMoveY (Tr.position.y + randomY, 0.35f).SetEase(Ease.OutCubic);
		Tr.DOLocalMoveY (deathYpos - 0.2f, 0.35f).SetEase (Ease.InCubic).SetDelay(0.35f);
		Tr.DOLocalMoveY (Tr.position.y + 0.5f, 0.15f).SetEase(Ease.OutCubic).SetDelay(0.7f);
		Tr.DOLocalMoveY (deathYpos, 0.15f).SetEase(Ease.InCubic).SetDelay(0.85f).OnComplete (DeathEnd);
		if (randomDirection == 0) {
			Tr.DORotate (new Vector3 (0f, 0f, 1080f), randomR, RotateMode.LocalAxisAdd).SetEase (Ease.Linear);
		} else {
			Tr.DORotate (new Vector3 (0f, 0f, -1080f), randomR, RotateMode.LocalAxisAdd).SetEase (Ease.Linear);
		}
		Rb.velocity = Vector2.zero;
		Spr.sortingLayerName = "Castle";
		Spr.sortingOrder = -50;
		Rb.freezeRotation = false;

		EnemyState = EnemyStates.none;
		IsDead = true;

		// Each piece rolls 0–100, and the first roll above debrisPercentile stops all further
		// spawning, so pieces spawn strictly in array order.
		for (int i = 0; i < debris.Length; i++) {			
			int randomPercentile = RandomGenerator.Range (0, 101);
			if(randomPercentile > debrisPercentile) {
				break;
			}

			int debrisRandomX = Random.Range (-5, 5);
			float debrisRandomY = Random.Range (3, 3.5f);
			float debrisRandomR = Random.Range (0.8f, 1f);
			int debrisRandomDirection = Random.Range (0, 2);

			GameObject copy = Instantiate (debris[i].gameObject);
			copy.transform.position = this.transform.position;
			copy.transform.DOLocalMoveX (Tr.position.x + debrisRandomX, 1.1f);
			copy.transform.DOLocalMoveY (Tr.position.y + debrisRandomY, 0.35f).SetEase(Ease.OutCubic);
			copy.transform.DOLocalMoveY (deathYpos - 0.2f, 0.35f).SetEase (Ease.InCubic).SetDelay(0.35f);
			copy.transform.DOLocalMoveY (Tr.position.y + 0.5f, 0.15f).SetEase(Ease.OutCubic).SetDelay(0.7f);
			copy.transform.DOLocalMoveY (deathYpos - 0.2f, 0.15f).SetEase(Ease.InCubic).SetDelay(0.85f);
			// Each debris copy waits 2 s, fades over 1 s, then destroys itself.
			copy.GetComponent<SpriteRenderer>().DOFade (0f, 1f).SetDelay(2f).OnComplete(() => Destroy(copy));
			copy.GetComponent<SpriteRenderer>().sortingLayerName = "Castle";
			copy.GetComponent<SpriteRenderer>().sortingOrder = -50;
			if (debrisRandomDirection == 0) {
				copy.transform.DORotate (new Vector3 (0f, 0f, 720f), debrisRandomR, RotateMode.LocalAxisAdd).SetEase (Ease.Linear);
			} else {
				copy.transform.DORotate (new Vector3 (0f, 0f, -720f), debrisRandomR, RotateMode.LocalAxisAdd).SetEase (Ease.Linear);
			}
		}
	}

	//Death Callback
	private void DeathEnd() {
		// Waits 1 s after landing, fades over 1 s, then removes the witch.
		Spr.DOFade (0f, 1f).SetDelay(1f).OnComplete (FadeDeathEnd);
	}
	
	private void FadeDeathEnd() {
		Destroy (this.gameObject);
	}

	public override void Freeze() {
		if(PhotonNetwork.connectionState == ConnectionState.Disconnected) //local game
			OnEnemyFreezed ();
		else if (PhotonNetwork.isMasterClient)
			PhotonView.RPC ("OnEnemyFreezed", PhotonTargets.All);
	}

	[PunRPC]
	public void OnEnemyFreezed() {
		// PLAY SOUND
		AudioManager.Instance.PlayEvent("Stop_Ice_Witch_Attack", this.gameObject);

		Rb.velocity = Vector2.zero;
		IsFrozen = true;

		if (this._brazier != null) {
			this._brazier.DispellEffect ();
			spellParticle.Stop ();    
			spellParticle2.SetActive(false);
		}

		// Sinks to ground height over 0.5 s.
		Tr.DOMoveY (frozenYPosition, 0.5f);
		Anim.SetBool ("isFrozen", true);
		shadow.SetActive(false);

		if (Anim.GetBool ("isFleeing")) {
			Anim.SetBool ("isFleeing", false);
		}
	}

	public override void Unfreeze() {
		if(PhotonNetwork.connectionState == ConnectionState.Disconnected) { //local game
			OnEnemyUnfreezed ();
		} else if (PhotonNetwork.isMasterClient) {
			PhotonView.RPC ("OnEnemyUnfreezed", PhotonTargets.All);
		}
	}

	[PunRPC]
	public void OnEnemyUnfreezed() {
		// Nur wenn noch nicht defrostet
		if(IsDead) {
			return;
		}

		IsFrozen = false;

		if (this._brazier != null) {
			// Reapplies the spell to the brazier held before freezing.
			this._brazier.SpellEffect (spellMultiplier);
			Anim.SetBool ("isIdle", false);
			Anim.SetTrigger ("isCasting");
			spellParticle.Play ();
			spellParticle2.SetActive (true);
		}

		// Rises one unit from where it is now, undoing the freeze drop.
		Tr.DOMoveY (Tr.position.y + 1f, 0.5f);
		Anim.SetBool ("isFrozen", false);
		defrostParticle.Play ();
		shadow.SetActive (true);

		// A surrender that started while frozen resumes here. Otherwise the walking speed is
		// restored.
		if (EnemyState == EnemyStates.Surrender) {
			// Nach dem Defrost surrendern
			Anim.SetBool ("isFleeing", true);
			Surrender ();
		} else {
			moveSpeed = StartMoveSpeed;
		}
	}

	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		if (IsDead) {
			return;
		}

		// The state is written before the base data, so the reader must read in the same order.
		if (stream.isWriting){
			stream.SendNext(EnemyState);
		} else {
			EnemyState = (EnemyStates)stream.ReceiveNext();
		}

		base.OnPhotonSerializeView (stream, info);
	}

	public override void Surrender() {
		IsFacingLeft = true;
		Spr.flipX = true;
		// Four times the start speed, always to the left: a start speed of 2 becomes -8. Update
		// has no Surrender case, so this velocity is set only here.
		moveSpeed = Mathf.Abs (StartMoveSpeed * 4f) * -1f;
		EnemyState = EnemyStates.Surrender;
		Rb.velocity = new Vector2 (moveSpeed, Rb.velocity.y);
		Anim.SetBool ("isFleeing", true);
		Anim.SetBool ("isFrozen", false);

		if (this._brazier != null) {
			this._brazier.DispellEffect ();
		}
	}
}
