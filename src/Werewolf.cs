/*
 * A two-form boss enemy that walks to the Gate and attacks it, chases the nearest chicken lure,
 * and switches between human and feral forms when fog enters or leaves. Update runs only the
 * walking, idle, lured, chicken-idle and dead states. Attacking, taking damage and transforming
 * end through animation events (AttackEnd, ChickenAttackEnd, DamageRecovery) or through the
 * ChangeForm coroutine. ChangeForm swaps the per-form range, damage, delay and speed into the
 * private fields that the rest of the class reads. Damage goes to the castle through LevelManager,
 * or to the chicken directly or by RPC when Photon is connected, and EnemyState is synced in
 * OnPhotonSerializeView.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UniLinq;

public class Werewolf : EnemyPunsylvania
{
	/// <summary>
	///  public variables
	/// </summary>
	[Header("Human variables")]
	public Transform projectilePrefab;
	/// <summary>
	/// Range, damage, delay and speed used while IsHumanForm is true; ChangeForm copies them into
	/// the private working fields below.
	/// </summary>
	public float humanAttackRange;
	public float humanAttackDamage;
	public float humanAttackDelay;
	public float humanMoveSpeed;
	/// <summary>
	/// Counted in hits, not damage points: TakeDamage removes exactly one per hit whatever hpLost
	/// is.
	/// </summary>
	public int humanHP;

	[Header("Feral variables")]
	public float feralAttackRange;
	public float feralAttackDamage;
	public float feralAttackDelay;
	public float feralMoveSpeed;
	public int feralHP;

	/// <summary>
	/// private variables
	/// </summary>   
	private float _attackTimer;
	/// <summary>
	/// Nearest lure picked by Lured; null means the werewolf targets the Gate, and
	/// ReturnTargetToGate or a destroyed chicken sets it back to null.
	/// </summary>
	private Transform chicken;

	/// <summary>
	/// Working stats for the current form; every attack and distance check reads these rather than
	/// the public per-form values.
	/// </summary>
	private float _attackRange;
	private float _attackDamage;
	private float _attackDelay;

	/// <summary>
	/// Properties
	/// </summary>
	public EnemyStates EnemyState {get;set;}
	public bool IsHumanForm {get;set;}

	public enum EnemyStates
	{
		isWalking,//0
		isIdle,//1
		isAttacking,//2
		isTakingDamage//3
		,isDead,//4
		isTransforming,//5
		isLured,//6
		isChickenIdle,//7
		isVictorious,//8
		isSurrender,//9
		none//10
	}

	public override void Awake ()
	{
		base.Awake ();

		// Feral stats are loaded first, so the werewolf starts in feral form until Fog changes it.
		_attackRange += Random.Range(0.2f,-0.2f);
		_attackRange = feralAttackRange;
        _attackDamage = feralAttackDamage;
        _attackDelay = feralAttackDelay;

        moveSpeed = feralMoveSpeed;
    }

	public override void Start ()
	{
		base.Start ();
	}

	void Update()
	{
		switch ((EnemyStates)EnemyState)
		{
			case EnemyStates.isWalking:
				Walk();
				break;
			case EnemyStates.isIdle:
				Idle();
				break;
			case EnemyStates.isLured:
				ChaseLure();
				break;
			case EnemyStates.isDead:
				Death();
				break;
			case EnemyStates.isChickenIdle:
				ChickenIdle();
				break;
		}
	}

    public override void LateUpdate ()
    {
        if (EnemyState != EnemyStates.none)
            base.LateUpdate();
    }

    void Walk()
	{
		// Reaching attack range stops the body and hands control to the attack animation, whose
		// AttackEnd event moves the state on to isIdle.
		if (Gate != null && Vector3.Distance(Gate.position, Tr.position) <= _attackRange)
		{
			EnemyState = EnemyStates.isAttacking;       // if the enemy arrived to target, attack  
			Rb.velocity = Vector2.zero;

			Anim.SetBool("isAttacking", true);  
			Anim.SetBool("isWalking", false);
		}
		else
		{
			/* play walk sound */
			_footstepstimer += Time.deltaTime;
			// Footstep sounds fire once per _footstepsInterval seconds of walking, with the event
			// matching the current form.
			if (_footstepstimer > _footstepsInterval)
            {
                if (IsHumanForm)
				    AudioManager.Instance.PlayEvent("Werewolf_Human_Walk", gameObject);
                else
                    AudioManager.Instance.PlayEvent("Werewolf_Monster_Walk", gameObject);      
                _footstepstimer = 0f;
			}

            /* walk * */
            Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
		}
	}

	void ChaseLure()
	{
		Anim.SetBool("isWalking", true);

		// The lure may be destroyed while being chased, so a null chicken drops straight back to
		// walking toward the Gate.
		if (chicken == null)
		{
			EnemyState = EnemyStates.isWalking;
		}
		else
		{
			if (Vector3.Distance(chicken.position, Tr.position) <= _attackRange) 	// if the enemy arrived to target, attack  
			{
				EnemyState = EnemyStates.isAttacking;      						// change state
				Rb.velocity = Vector2.zero;


				Anim.SetBool("isAttackingChicken", true);
				Anim.SetBool("isWalking", false);
			}
			else
			{
				/* play walk sound */
				_footstepstimer += Time.deltaTime;
				if (_footstepstimer > _footstepsInterval)
				{
					AudioManager.Instance.PlayEvent("Werewolf_Monster_Walk", gameObject);
					_footstepstimer = 0f;
				}

				/* walk */
				Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
			}
		}
	}

	/// <summary>
	/// Repeats the attack cycle: isAttacking, then AttackEnd sets isIdle, then this waits
	/// _attackDelay seconds. With a delay of 1.5 s at 60 fps that is about 90 frames between
	/// attacks.
	/// </summary>
	void Idle()
	{
		_attackTimer += Time.deltaTime;

		if (_attackTimer >= _attackDelay)
		{	
			_attackTimer = 0f;

			Anim.SetBool("isAttacking", true);

			EnemyState = EnemyStates.isAttacking;
		}
	}

	/// <summary>
	/// Human form throws a projectile whose damage lands only when the tween finishes; feral form
	/// damages at once and shakes every CameraShake in the scene.
	/// </summary>
	public void Attack() // called from werewolf animation
	{
		if (IsHumanForm)
		{
			Transform projectile = Instantiate(projectilePrefab, Tr.position, Quaternion.identity);
			SpriteRenderer s_rend = (projectile.GetComponent<SpriteRenderer>());

			/* projectiles offset when attacking an item * */
			float offset = Random.Range(-.2f, .2f);

			// Aims just in front of the Gate on the approach side. Walking right (moveSpeed > 0)
			// toward a gate at x 10 gives 9.6, plus a random offset of up to 0.2 either way.
			float pos = this.Gate.position.x - Mathf.Sign (moveSpeed) * 0.4f + offset;

			AudioManager.Instance.PlayEvent("Werewolf_Human_Attack", gameObject);


			projectile.DOMoveX(pos ,0.2f).SetEase(Ease.Linear).OnComplete(DelayedDamage);

			s_rend.flipX = Spr.flipX;

			// The thrown sprite stays visible for 1 s, then fades over the next 1 s; it is not
			// destroyed here.
			s_rend.DOFade(0f,1f).SetDelay(1f);
		}
		else
		{
			foreach( CameraShake cs in FindObjectsOfType(typeof(CameraShake)) )
			{
				cs.Shake(0.235f, 0.01f);
			}

			OnEnemyAttack();
			AudioManager.Instance.PlayEvent("Werewolf_Monster_Attack", gameObject);
		}

        // Statistics are credited when the attack animation event fires, before a human-form
        // projectile has landed.
        FindObjectOfType<LevelStatistics>().AddDamageToMiniBoss(_attackDamage);
    }

    /// <summary>
    /// Called from animation.
    /// </summary>
    public void AttackChicken()
    {
	    // Offline the bite applies locally; online only the master client sends it, so each client
	    // runs OnAttackChicken once through the RPC.
	    if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
	    {
		    OnAttackChicken();
	    }
	    else
	    {
		    if (PhotonNetwork.isMasterClient)
			    PhotonView.RPC("OnAttackChicken", PhotonTargets.AllViaServer);
	    }
    }

    [PunRPC]
    public void OnAttackChicken()
    {
	    // The chicken can vanish between the animation starting and this event, in which case the
	    // werewolf turns back to the Gate.
	    if (chicken == null)
	    {
		    ReturnTargetToGate();
		    return;
	    }

	    chicken.GetComponent<RoastedChicken>().TakeDamage(_attackDamage);


	    AudioManager.Instance.PlayEvent("Werewolf_Monster_Attack", gameObject);
    }

    /// <summary>
    /// Same timing loop as Idle, but it re-triggers the chicken attack animation instead of the
    /// gate attack.
    /// </summary>
    void ChickenIdle()
	{
		_attackTimer += Time.deltaTime;

		if (_attackTimer >= _attackDelay)
		{	
			_attackTimer = 0f;

			Anim.SetBool("isAttackingChicken", true);

			EnemyState = EnemyStates.isAttacking;
		}
	}

	public void ChickenAttackEnd()
	{
		Anim.SetBool("isAttackingChicken", false);

		// Only an attack still in progress returns to chicken idle, so a hit, death or
		// transformation that changed the state meanwhile is not overwritten.
		if (EnemyState == EnemyStates.isAttacking)
		{
			EnemyState = EnemyStates.isChickenIdle;
		}
	}

	public void DelayedDamage()
	{
		OnEnemyAttack();
	}

	public void OnEnemyAttack()
	{
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			LevelManager.Instance.CastleTakeDamage(_attackDamage, Tr.position);
		}
		else
		{
			LevelManager.Instance.MasterClientRpcTakeDamage(_attackDamage, Tr.position);
		}
	}

	public void AttackEnd() // called when animation is over
	{
		Anim.SetBool("isAttacking", false);

		if (EnemyState == EnemyStates.isAttacking)
		{
			EnemyState = EnemyStates.isIdle;
		}
	}

	public override void TakeDamage(int hpLost, PlayerShot shot)
	{
		base.TakeDamage(hpLost, shot);

		// The base call runs first, then currentHP is replaced with the per-form hit count.
		Anim.SetTrigger("isHit");

		if (IsHumanForm)
		{ 
			humanHP--;
			currentHP = humanHP;
			Anim.SetInteger("humanLife", humanHP);

			if (humanHP > 0)
				AudioManager.Instance.PlayEvent("Werewolf_Human_Hit_01", gameObject);
		}
		else
		{
			feralHP--;
			currentHP = feralHP;
			Anim.SetInteger("feralLife", feralHP);

			// The hit sound escalates as the feral counter falls: 3 plays Hit_01, 2 plays Hit_02,
			// 1 plays Hit_03. Zero plays none, because death plays its own sound.
			switch (feralHP)
			{
				case 3:
					AudioManager.Instance.PlayEvent("Werewolf_Monster_Hit_01", gameObject);
					break;
				case 2:
					AudioManager.Instance.PlayEvent("Werewolf_Monster_Hit_02", gameObject);
					break;
				case 1:
					AudioManager.Instance.PlayEvent("Werewolf_Monster_Hit_03", gameObject);
					break;
			}
		}

		if (currentHP <= 0)
		{
			UpdateStatistics(shot);
			EnemyState = EnemyStates.isDead;
		}
		else
		{
			// Taking damage stops movement until the hit animation calls DamageRecovery.
			EnemyState = EnemyStates.isTakingDamage;
			Rb.velocity = Vector2.zero;
		}
	}

	[PunRPC]
	public override void TakeDamage(int hpLost, int shotId)
	{
		base.TakeDamage(hpLost, shotId);

		Anim.SetTrigger("isHit");

		// Unlike the local overload, this one also restarts the attack timer.
		_attackTimer = 0f;

		IEnumerable<PlayerShot> shots = GameManager.Instance.players.SelectMany(p => p.PlayerStatistics.PlayerShots);
		// The shot is found by id across every player's recorded shots; with no match
		// FirstOrDefault gives null, and that null is what UpdateStatistics receives.
		PlayerShot shot = shots.FirstOrDefault(s => s.Id == shotId);

		if (IsHumanForm)
		{ 
			humanHP--;
			currentHP = humanHP;
			Anim.SetInteger("humanLife", humanHP);

			if (humanHP > 0)
				AudioManager.Instance.PlayEvent("Werewolf_Human_Hit_01", gameObject);
		}
		else
		{
			feralHP--;
			currentHP = feralHP;
			Anim.SetInteger("feralLife", feralHP);

			switch (feralHP)
			{
				case 3:
					AudioManager.Instance.PlayEvent("Werewolf_Monster_Hit_01", gameObject);
					break;
				case 2:
					AudioManager.Instance.PlayEvent("Werewolf_Monster_Hit_02", gameObject);
					break;
				case 1:
					AudioManager.Instance.PlayEvent("Werewolf_Monster_Hit_03", gameObject);
					break;
			}
		}

		if (currentHP <= 0)
		{
			UpdateStatistics(shot);
			EnemyState = EnemyStates.isDead;
		}
		else
		{
			EnemyState = EnemyStates.isTakingDamage;
			Rb.velocity = Vector2.zero;
		}
	}

	public void DamageRecovery() // called when TakingDamage animation is finish
	{
		// Only the feral form goes back to a remembered lure; the human form ignores chickens and
		// walks.
		if (chicken != null && !IsHumanForm)
		{
			EnemyState = EnemyStates.isLured;
		}
		else
		{
			EnemyState = EnemyStates.isWalking;
		}
	}

	public override void Death()
	{
		// Update calls Death while the state is isDead, so switching to none below makes this run
		// once.
		IsDead = true;
		base.Death();

		Anim.SetTrigger("isDead");
		Anim.SetBool("isSurrender", false);

		AudioManager.Instance.PlayEvent((IsHumanForm) ? "Werewolf_Human_Death" : "Werewolf_Monster_Death", gameObject);		

		EnemyState = EnemyStates.none; //change to none so sprite wont flip.
	}

	void DeathEnd()
	{
		Rb.velocity = Vector2.zero;
		// The sprite stays visible for 1 s after the death animation, fades for 1 s, and is then
		// destroyed.
		Spr.DOFade(0f,1f).SetDelay(1f).OnComplete(FadeDeathEnd);
	}

	void FadeDeathEnd()
	{
		DestroyImmediate(gameObject);
	}

	public override void Fog (bool inside)
	{
		if(IsDead)
			return;
		
		// Entering fog turns the werewolf human and leaving it turns it feral. isTransforming has
		// no Update case, so the body stands still until the coroutine sets a new state.
		StartCoroutine(ChangeForm (inside));
		Rb.velocity = Vector2.zero;
		EnemyState = EnemyStates.isTransforming;
	}

	public override void Lured (Transform[] chickens)
	{
		// A surrendering werewolf ignores lures.
		if (EnemyState == EnemyStates.isSurrender) return;

		// look for closest chicken
		float distance = Mathf.Infinity;

		// The nearest chicken is stored even in human form, so a later change to feral form can
		// pick the chase up in ChangeForm. An empty array leaves the previous target unchanged.
		for (int i = 0; i < chickens.Length; i++) 
		{
			float targetDistance = Vector3.Distance(Tr.position, chickens[i].position);
			if (targetDistance < distance) 
			{
				distance = targetDistance;
				chicken = chickens[i];
			}
		}

		if (IsHumanForm) 
			return;

		EnemyState = EnemyStates.isLured;

		Anim.SetBool("isAttacking", false); // set this to false
		Anim.SetBool("isAttackingChicken", false); // set this to false

		// turn if looking the opposite way
		if (IsFacingLeft)
		{
			if (chicken.position.x > Tr.position.x)
			{
				Turn();
				IsFacingLeft = false;
			}
		}
		else
		{
			if (chicken.position.x < Tr.position.x)
			{
				Turn();
				IsFacingLeft = true;
			}
		}
	}

	IEnumerator ChangeForm(bool human)
	{
		if(IsDead)
			yield break;
		
		_attackTimer = 0f;

		Anim.SetBool("isAttacking", false);

		if (human)
		{
			// Carry-over of damage: if feral HP is down to 3 or less, the human form gets a single
			// hit point. If human HP is 1 when turning feral, feral HP is capped at 3. For
			// example, feralHP 2 gives humanHP 1.
			if (feralHP <= 3)
				humanHP = 1;

			Anim.SetTrigger("toHuman");
			Anim.SetInteger("feralLife", feralHP);
			Anim.SetInteger("humanLife", humanHP);
			Anim.SetBool("isHuman", true);

			AudioManager.Instance.PlayEvent("Werewolf_Monster_Transformation", gameObject);
		}
		else
		{
			if (humanHP == 1 && feralHP >= 3)
				feralHP = 3;

			Anim.SetTrigger("toFeral");
			Anim.SetInteger("feralLife", feralHP);
			Anim.SetBool("isHuman", false);

			AudioManager.Instance.PlayEvent("Werewolf_Human_Transformation", gameObject);
		}

		// Stats change only after the 1 s transformation animation, so a hit during it still uses
		// the old form's counter.
		yield return new WaitForSeconds(1.0f);

		if (human) // turn to human
		{
			_attackRange = humanAttackRange;
			_attackDamage = humanAttackDamage;
			_attackDelay = humanAttackDelay;

			// Keeps the walking direction and takes the new magnitude: moveSpeed -2 with
			// humanMoveSpeed 3 gives -3.
			moveSpeed = humanMoveSpeed * Mathf.Sign(moveSpeed);

			currentHP = humanHP;

			IsHumanForm = true;

			// Within 3 units of the Gate the human first faces it, then back-dashes 2.5 units away
			// from it. Facing left gives +2.5. The dash starts after 0.4 s and lasts 0.5 s.
			if (Vector3.Distance(Gate.position, Tr.position) <= 3)
			{
				float dist = Gate.position.x - Tr.position.x;

				if (dist < 0) // flip, the gate is behind
				{
					if (!IsFacingLeft)
					{
						Turn ();
						IsFacingLeft = true;
					}
				}
				else 
				{
					if (IsFacingLeft)
					{
						Turn ();
						IsFacingLeft = false;
					}
				}

				yield return new WaitForSeconds(0.2f);

				float newPosX= (IsFacingLeft) ? Tr.localPosition.x + 2.5f : Tr.localPosition.x - 2.5f;
				Tr.DOLocalMoveX(newPosX, 0.5f).OnComplete(DashEnd).SetDelay(0.4f);

				Anim.SetBool("isBackDash", true);
				AudioManager.Instance.PlayEvent("Werewolf_Human_Dash", gameObject);
			}

			// Speed is then set to StartMoveSpeed, and facing is set toward the Gate through flipX
			// and IsFacingLeft directly, without Turn.
			moveSpeed = StartMoveSpeed;

			// flip to the side with the gate
			if (Gate.position.x < Tr.position.x)
			{
				IsFacingLeft = true;
				Spr.flipX = true;
			}
			else
			{
				IsFacingLeft = false;
				Spr.flipX = false;
			}
		}
		else // turn to feral
		{
			_attackRange = feralAttackRange;
			_attackDamage = feralAttackDamage;
			_attackDelay = feralAttackDelay;

			moveSpeed = feralMoveSpeed * Mathf.Sign(moveSpeed);

			currentHP = feralHP;

			IsHumanForm = false;

			// if chickens menu is still up, chase lure
			if (chicken != null)
			{
				EnemyState = EnemyStates.isLured;

				// turn if looking the opposite way
				if (IsFacingLeft)
				{
					if (chicken.position.x > Tr.position.x)
					{
						Turn();
						IsFacingLeft = false;
					}
				}
				else
				{
					if (chicken.position.x < Tr.position.x)
					{
						Turn();
						IsFacingLeft = true;
					}
				}

				_attackTimer = 0f;

				// stop this process
				yield break;
			}
		}

		_attackTimer = 0f;
		EnemyState = EnemyStates.isWalking;
	}

    void DashEnd()
    {
        Anim.SetBool("isBackDash", false);
    }

	/// <summary>
	/// Every facing change goes through here so the sprite and the sign of moveSpeed flip together;
	/// callers set IsFacingLeft themselves.
	/// </summary>
	public void Turn()
	{
		Spr.flipX = !Spr.flipX;
		moveSpeed *= -1f;
	}

	/// <summary>
	/// Faces the Gate, forgets the lure and clears both attack flags so no gate or chicken attack
	/// animation carries over.
	/// </summary>
	public override void ReturnTargetToGate()
	{
		// turn if needed
		if (IsFacingLeft)
		{
			if (Gate.position.x > Tr.position.x)
			{
				Turn();
				IsFacingLeft = false;
			}
		}
		else
		{
			if (Gate.position.x < Tr.position.x)
			{
				Turn();
				IsFacingLeft = true;
			}

		}

		EnemyState = EnemyStates.isWalking;
		chicken = null;

		Anim.SetBool("isWalking", true);
		Anim.SetBool("isAttacking", false);
		Anim.SetBool("isAttackingChicken", false);
	}

    public override void Cheer()
    {
        base.Cheer();
        Rb.velocity = Vector2.zero;
        // isVictorious and isSurrender have no Update case, so the body stays stopped.
        EnemyState = EnemyStates.isVictorious;
    }

    public override void Surrender()
	{
		base.Surrender();
		EnemyState = EnemyStates.isSurrender;
		Rb.velocity = Vector2.zero;
	}

	public override void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info)
	{
		// Once dead, syncing stops so the local none state is not overwritten by a remote value.
		if (IsDead)
			return;

		if (stream.isWriting)
		{
			// The owner writes EnemyState before the base data, and readers must read in that same
			// order.
			stream.SendNext(EnemyState);
		}
		else
		{
			EnemyState = (EnemyStates)stream.ReceiveNext();
		}

		base.OnPhotonSerializeView (stream, info);
	}
}
