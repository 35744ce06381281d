/*
 * A ranged enemy that walks to the Gate and lobs harpoons at it, dealing damage when each harpoon
 * lands. Update does nothing while frozen. Otherwise it drives walking and idle, and turns isDead
 * into a single Death call or RPC before switching to none. Attack delay and move speed buffs add
 * or subtract percentages of the starting values, and freeze, unfreeze and move speed changes go
 * through master-client RPCs when Photon is connected. EnemyState is synced through
 * OnPhotonSerializeView.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UniLinq;

public class WhaleHunter : EnemyTrollmeria
{
	private float _attackTimer;

	/// <summary>
	/// public variables
	/// </summary>
	public float attackRange;
	public float attackDamage;
	public float attackDelay;
	/// <summary>
	/// Unbuffed attack delay captured in Awake; every buff and nerf is a percentage of this, not of
	/// the current delay.
	/// </summary>
	private float _startAttackDelay;
	public Transform harpoonPrefab;
	public ParticleSystem defrostParticle;

	/// <summary>
	/// Properties
	/// </summary>
	public EnemyStates EnemyState {get;set;}

	public enum EnemyStates
	{
		isWalking,//0
		isAttacking,//1
		isTakingDamage,//2
		isDead,//3
		isIdle,//4
		isVictorious,//5
		Surrender,//6
		none//7
	}

	public override void Awake ()
	{
		base.Awake ();

		_startAttackDelay = attackDelay;

		// randomize it so they won't attack at the same time
		attackRange += Random.Range( -0.8f, 0.8f );
	}

	public override void Start ()
	{
		base.Start ();
	}

	void Update()
	{
		if (IsFrozen)
			return;

		switch (EnemyState)
		{
			case EnemyStates.isWalking: 
				Walk(); 
				break;

			case EnemyStates.isIdle: 
				Idle();
				break;

			case EnemyStates.isDead:
				// Online only the master sends Death to all clients; the state becomes none at
				// once either way, so the call or RPC happens once.
				if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
				{
					Death();
				}
				else
				{
					if (PhotonNetwork.isMasterClient)
						PhotonView.RPC("Death", PhotonTargets.All);
				}

				EnemyState = EnemyStates.none;
			break;
		}
	}

	void Walk()
	{
		if (Vector3.Distance(Gate.position, Tr.position) <= attackRange)
		{
			EnemyState = EnemyStates.isAttacking;       // change state
			Rb.velocity = Vector2.zero;


			Anim.SetBool("isAttacking", true);  // play attack animation

			// Sliding is cleared when the attack begins so the attack animation is not mixed with
			// the water slide.
			if (Anim.GetBool("isSliding")) 
				Anim.SetBool("isSliding", false);   // always false when attacking
		}
		else
		{
			/* play walk sound */ 
			_footstepstimer += Time.deltaTime;
			if (_footstepstimer > _footstepsInterval)
			{
				AudioManager.Instance.PlayEvent("Whale_Hunter_Walk", gameObject);	
				_footstepstimer = 0f;
			}

			/* walk */
			Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
		}
	}

	/// <summary>
	/// Waits attackDelay seconds after EndAttack before starting the next throw, so a lower buffed
	/// delay shortens this wait.
	/// </summary>
	void Idle()
	{
		_attackTimer += Time.deltaTime;

		if (_attackTimer >= attackDelay)
		{	
			_attackTimer = 0f;

			Anim.SetBool("isAttacking", true);

			EnemyState = EnemyStates.isAttacking;
		}
	}

	public void Attack() // Called in attack animation
	{
		AudioManager.Instance.PlayEvent("Whale_Hunter_Attack", gameObject);

		Transform harpoon = Instantiate(harpoonPrefab, Tr.position, Quaternion.identity);
		SpriteRenderer s_rend = (harpoon.GetComponent<SpriteRenderer>());

		/* projectiles offset when attacking an item * */
		float y = Random.Range(-0.35f, 0.8f);
		float x = Random.Range(-0.2f, 0.2f);

		float pos = this.Gate.position.x - Mathf.Sign (moveSpeed) * 0.4f + x;

		Vector3 p = new Vector3(
			pos,
			this.Gate.position.y + y,
			this.Gate.position.z);

		// One 0.5-high arc lasting 0.5 s; damage is applied only on completion through
		// DelayedDamage. The sprite fades after 2 s.
		harpoon.DOJump(p, .5f, 1, .5f).SetEase(Ease.Linear).OnComplete(DelayedDamage);
		s_rend.DOFade(0f, 1f).SetDelay(2f);

		s_rend.flipX = Spr.flipX;


		// Damage is counted in statistics at launch, before the harpoon lands.
		FindObjectOfType<LevelStatistics>().AddDamageToRanged(attackDamage);
	}

	public void EndAttack() // called when attack animation is finished
	{
		Anim.SetBool("isAttacking", false);

		if (EnemyState == EnemyStates.isAttacking)
		{
			EnemyState = EnemyStates.isIdle;
		}
	}

	public override void BuffedAttackSpeed(float percentage)
	{
		// Linear and additive: with a start delay of 2 s, a 25% buff removes 0.5 s to give 1.5 s,
		// and a matching 25% nerf adds it back.
		attackDelay -= _startAttackDelay * (percentage * 0.01f);
	}

	public override void NerfedAttackSpeed(float percentage)
	{
		attackDelay += _startAttackDelay * (percentage * 0.01f);
	}

	[PunRPC]
	public override void BuffedMoveSpeed(float percentage) // Called when on a whale drifter water
	{
		// The slide sound plays only when sliding starts, not on each extra buff.
		if (!Anim.GetBool("isSliding")) 
			AudioManager.Instance.PlayEvent("WaterBalloon_Enemies_Slide");

		// A 50% buff with StartMoveSpeed 1 adds 0.5; the matching nerf subtracts the same amount.
		moveSpeed += StartMoveSpeed * (percentage * 0.01f);
		Anim.SetBool("isSliding", true);
	}

	[PunRPC]
	public override void NerfedMoveSpeed(float percentage)
	{
		moveSpeed -= StartMoveSpeed * (percentage * 0.01f);
		Anim.SetBool("isSliding", false);
	}

	public override void MasterClientBuffMoveSpeed(float moveSpeedPercentage)
	{
		if (PhotonNetwork.isMasterClient) PhotonView.RPC("BuffedMoveSpeed", PhotonTargets.All, moveSpeedPercentage);
	}

	public override void MasterClientNerfMoveSpeed(float moveSpeedPercentage)
	{
		if (PhotonNetwork.isMasterClient) PhotonView.RPC("NerfedMoveSpeed", PhotonTargets.All, moveSpeedPercentage);
	}

	/// <summary>
	/// Damage the castle.
	/// </summary>
	public void DelayedDamage() // called when projectile touches the target
	{
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			LevelManager.Instance.CastleTakeDamage(attackDamage, Tr.position);
		}
		else
		{
			LevelManager.Instance.MasterClientRpcTakeDamage(attackDamage, Tr.position);
		}
		AudioManager.Instance.PlayEvent("Archer_Arrow_Impact", gameObject);
	}

    public override void Cheer()
    {
		EnemyState = EnemyStates.isVictorious;
		Rb.velocity = Vector2.zero;

		Anim.SetBool("isCheering", true);   
    }

	[PunRPC]
    public override void Death()
	{
		base.Death();

        AudioManager.Instance.PlayEvent("Whale_Hunter_Death");

		Anim.SetBool("isDead", true);
		Anim.SetBool("isFrozen", false);
		Anim.SetBool("isFleeing", false);

		EnemyState = EnemyStates.none; //change to none so sprite wont flip.
		
        IsDead = true;
	}

    public override void LateUpdate()
    {
        if (EnemyState != EnemyStates.none)
            base.LateUpdate();
    }

    void DeathEnd()
	{
		Rb.velocity = Vector2.zero;
		Spr.DOFade(0f,1f).SetDelay(1f).OnComplete(FadeDeathEnd);
	}

	void FadeDeathEnd()
	{
		Destroy(gameObject);
	}

	public override void Freeze()
	{
		// Offline the freeze applies locally; online only the master broadcasts it so every client
		// freezes once.
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			OnEnemyFreezed();
		}
		else
		{
			if (PhotonNetwork.isMasterClient)
				PhotonView.RPC("OnEnemyFreezed", PhotonTargets.All);
		}
	}

	[PunRPC]
	public void OnEnemyFreezed()
	{
		IsFrozen = true;
		Rb.velocity = Vector2.zero;
        Anim.SetBool("isFrozen", true);

		if (Anim.GetBool("isFleeing")) Anim.SetBool("isFleeing", false);
	}

	public override void Unfreeze()
	{
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			OnEnemyUnfreezed();
		}
		else
		{
			if (PhotonNetwork.isMasterClient)
				PhotonView.RPC("OnEnemyUnfreezed", PhotonTargets.All);
		}
	}

	[PunRPC]
	public void OnEnemyUnfreezed()
	{
		// An attack interrupted by the freeze resumes its animation on thaw.
		if (EnemyState == EnemyStates.isAttacking)
        {
			Anim.SetBool("isAttacking", true);
        }

		Anim.SetBool("isFrozen", false);
		IsFrozen = false;
		defrostParticle.Play();

		// A hunter frozen while surrendering resumes fleeing; otherwise speed is reset to
		// StartMoveSpeed, dropping any water-slide buff.
		if(EnemyState == EnemyStates.Surrender)
		{
			Anim.SetBool("isFleeing", true);
			Surrender();
		}
		else
		{
			moveSpeed = StartMoveSpeed;
		}
	}

	public override void TakeDamage(int hpLost, PlayerShot shot)
	{
		base.TakeDamage(hpLost, shot);

		// A hit thaws the hunter so Update runs again.
		if(IsFrozen)
		{
			defrostParticle.Play();
			IsFrozen = false;
		}

		// Only death changes state here, and Update then performs the Death call or RPC.
		if (currentHP <= 0)
		{
			UpdateStatistics(shot);
			EnemyState = EnemyStates.isDead;
		}
		else
			return;
	}

	[PunRPC]
	public override void TakeDamage(int hpLost, int shotId)
	{
		base.TakeDamage(hpLost, shotId);

		if(IsFrozen)
		{
			defrostParticle.Play();
			IsFrozen = false;
		}

		// The shot is looked up by id across all players; with no match the value passed on is
		// null.
		IEnumerable<PlayerShot> shots = GameManager.Instance.players.SelectMany(p => p.PlayerStatistics.PlayerShots);
		PlayerShot shot = shots.FirstOrDefault(s => s.Id == shotId);

		if (currentHP <= 0)
		{
			UpdateStatistics(shot);
			EnemyState = EnemyStates.isDead;
		}
		else
			return;
	}

	public override void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info)
	{
		if (IsDead)
			return;

		if (stream.isWriting)
		{
			stream.SendNext(EnemyState);
		}
		else
		{
			EnemyState = (EnemyStates)stream.ReceiveNext();
		}

		base.OnPhotonSerializeView (stream, info);
	}

	public override void Surrender()
	{
		IsFacingLeft = true;
		Spr.flipX = true;
		// The hunter always flees left at four times its starting speed. Abs keeps the result
		// negative whatever the sign of StartMoveSpeed, so 1.5 gives -6.
		moveSpeed = Mathf.Abs(StartMoveSpeed * 4f) * -1f;
		EnemyState = EnemyStates.Surrender;
		Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
		Anim.SetBool("isFleeing", true);
		Anim.SetBool("isFrozen", false);
	}
}
