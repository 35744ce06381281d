/*
 * Controls a mini-boss enemy that walks to the gate, then loops between an attack and an idle wait
 * of attackDelay seconds; each attack damages the castle and shakes every CameraShake. Hits that
 * leave two or one HP stop it in a hit reaction until DamageRecovery resumes walking, and zero HP
 * moves it to isDead, which Update turns into Death. Freezing, speed changes and death are applied
 * locally offline and broadcast by the master client online. While frozen, Update does nothing and
 * any hit kills the troll. Surrender sends it fleeing left at four times its start speed, and
 * unfreezing resumes that flight.
 */
using DG.Tweening;
using UniLinq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Troll : EnemyTrollmeria
{
    public enum EnemyStates
    {
        isWalking,
        isAttacking,
        isTakingDamage,
        isDead,
        isIdle,
        isVictorious,
        Surrender,
        none,
        isFrozen
    }

    public EnemyStates EnemyState { get; set; }
    private EnemyStates previousState;

    private float _attackTimer;
    public float attackRange;
    public float attackDamage;
    public float attackDelay;
    private float _startAttackDelay;
    public ParticleSystem defrostParticle;
    public override void Awake()
    {
        base.Awake();

        _startAttackDelay = attackDelay;
        // Shifts the range by a random amount between -0.2 and 0.2 for each troll.
        attackRange += Random.Range(0.2f, -0.2f);
    }


    public override void Start()
    {
        base.Start();
    }





    void Update()
    {
        // A frozen troll runs no state logic, including the isDead case. Hits on a frozen troll
        // clear IsFrozen before setting isDead, so death still runs on the next frame.
        if (IsFrozen) return;
        switch (EnemyState)
        {
            case EnemyStates.isAttacking:
                
                break;
            case EnemyStates.isWalking:
                Walk();
                break;

            case EnemyStates.isTakingDamage:

                break;
            case EnemyStates.isIdle:
                Idle();
                break;
            case EnemyStates.isDead:
                // Offline, Death runs locally; online, only the master broadcasts it. The state
                // then becomes none, so this branch runs once.
                if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                {
                    Death();
                }
                else if(PhotonNetwork.isMasterClient)
                {
                    PhotonView.RPC("Death", PhotonTargets.All);
                }
                
             
                EnemyState = EnemyStates.none;

                break;
        }
    }

    public override void LateUpdate()
    {
        if (EnemyState != EnemyStates.none)
        {
            base.LateUpdate();
        }


    }



    void Walk()
    {
        if (Vector3.Distance(Gate.position, Tr.position) <= attackRange)
        {
            EnemyState = EnemyStates.isAttacking;
            Rb.velocity = Vector2.zero;
            Anim.SetBool("isAttacking", true);
            // Reaching the gate ends any slide started by a move-speed buff.
            if (Anim.GetBool("isSliding"))
            {
                Anim.SetBool("isSliding", false);
            }

        }
        else
        {
            Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
        }
    }

    void Idle()
    {
        _attackTimer += Time.deltaTime;

        if (_attackTimer >= attackDelay)
        {
            _attackTimer = 0;

            Anim.SetBool("isAttacking", true);
            EnemyState = EnemyStates.isAttacking;
        }
    }

    public void Attack()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            LevelManager.Instance.CastleTakeDamage(attackDamage, Tr.position);
        }
        else
        {
            LevelManager.Instance.MasterClientRpcTakeDamage(attackDamage, Tr.position);
        }
        AudioManager.Instance.PlayEvent("Troll_Attack", this.gameObject);
        // Every CameraShake in the scene is shaken, not only one camera's.
        var cameraShakes = FindObjectsOfType<CameraShake>();
        foreach (var shake in cameraShakes)
        {
            shake.Shake(0.235f, 0.01f);
        }

        FindObjectOfType<LevelStatistics>().AddDamageToMiniBoss(attackDamage);
    }

    //Called in Animation
    public void EndAttack()
    {
        Anim.SetBool("isAttacking", false);

        // Leaves states set during the swing, such as isDead or isTakingDamage, unchanged.
        if (EnemyState == EnemyStates.isAttacking)
        {
            EnemyState = EnemyStates.isIdle;
        }
    }

    public override void BuffedAttackSpeed(float percentage)
    {
        // Changes are percentages of the start delay and they stack; with a 3 s start, each 20%
        // nerf adds 0.6 s.
        attackDelay -= _startAttackDelay * (percentage * 0.01f);
    }

    public override void NormalAttackSpeed()
    {
        attackDelay = _startAttackDelay;
    }

    public override void NerfedAttackSpeed(float percentage)
    {
        attackDelay += _startAttackDelay * (percentage * 0.01f);
    }

    [PunRPC]
    public override void BuffedMoveSpeed(float percentage)
    {
        // The slide sound plays only when a slide starts, not again for stacked buffs.
        if (!Anim.GetBool("isSliding"))
        {
            AudioManager.Instance.PlayEvent("WaterBalloon_Enemies_Slide");
        }
      
        moveSpeed += StartMoveSpeed * (percentage * 0.01f);
        Anim.SetBool("isSliding", true);
    }

    public override void NormalMoveSpeed()
    {
        // Keeps the sign of the current speed: StartMoveSpeed 2 with moveSpeed -3 gives -2.
        moveSpeed = StartMoveSpeed * Mathf.Sign(moveSpeed);
    }

    [PunRPC]
    public override void NerfedMoveSpeed(float percentage)
    {
        // Ignored while frozen; moveSpeed and the sliding flag stay as they were.
        if (IsFrozen) return;

        moveSpeed -= StartMoveSpeed * (percentage * 0.01f);
        Anim.SetBool("isSliding", false);
       
    }

    public override void MasterClientBuffMoveSpeed(float moveSpeedPercentage)
    {
        // Only the master client broadcasts, so every client, including the master, applies the
        // buff once through the RPC.
        if (PhotonNetwork.isMasterClient)
        {
            PhotonView.RPC("BuffedMoveSpeed", PhotonTargets.All, moveSpeedPercentage);
        }
    }

    public override void MasterClientNerfMoveSpeed(float moveSpeedPercentage)
    {
        if (PhotonNetwork.isMasterClient)
        {
            PhotonView.RPC("NerfedMoveSpeed", PhotonTargets.All, moveSpeedPercentage);
        }
    }

    public override void Cheer()
    {

        EnemyState = EnemyStates.isVictorious;
        Anim.SetBool("isCheering", true);
        Rb.velocity = Vector2.zero;
    }

    [PunRPC]
    public override void Death()
    {
        base.Death();
        AudioManager.Instance.PlayEvent("Troll_Death");
        Anim.SetTrigger("isDead");
        Anim.SetBool("isFrozen",false);
        Anim.SetBool("isFleeing",false);
        EnemyState = EnemyStates.none;
        IsDead = true;


    }

    void DeathEnd()
    {
        Rb.velocity = Vector2.zero;
        Spr.DOFade(0f, 1f).SetDelay(1f).OnComplete(FadeDeathEnd);
    }

    void FadeDeathEnd()
    {
        Destroy(gameObject);
    }

    public override void TakeDamage(int hpLost, PlayerShot shot)
    {
        base.TakeDamage(hpLost, shot);


        // A frozen troll dies from any hit, whatever its HP; the early return skips the hit
        // reactions.
        if (IsFrozen)
        {
            IsFrozen = false;

            UpdateStatistics(shot);

            EnemyState = EnemyStates.isDead;

            Anim.SetBool("isFrozen", false);
            defrostParticle.Play();
            return;
        }

        // hitIndex is set to the remaining HP, 2 or 1, before the hit trigger. isTakingDamage has
        // no Update work, so the troll stays still until DamageRecovery.
        if (currentHP == 2)
        {

            EnemyState = EnemyStates.isTakingDamage;

            Anim.SetInteger("hitIndex", currentHP);
            Anim.SetTrigger("isHit");
            Rb.velocity = Vector2.zero;

            AudioManager.Instance.PlayEvent("Troll_First_Hit", this.gameObject);
        }

        else if (currentHP == 1)
        {

            EnemyState = EnemyStates.isTakingDamage;

            Anim.SetInteger("hitIndex", currentHP);
            Anim.SetTrigger("isHit");
            Rb.velocity = Vector2.zero;
            AudioManager.Instance.PlayEvent("Troll_First_Hit", this.gameObject);
        }

        // Checked after the hit branches, so a hit that leaves HP at 0 or below takes no reaction
        // branch and goes straight to isDead.
        if (currentHP <= 0)
        {

            UpdateStatistics(shot);

            EnemyState = EnemyStates.isDead;
        }
    }

    [PunRPC]
    public override void TakeDamage(int hpLost, int shotId)
    {
        base.TakeDamage(hpLost, shotId);

        // Finds the shot by id across all players; the result is null when none matches.
        var enumerable = GameManager.Instance.players.SelectMany(p => p.PlayerStatistics.PlayerShots);

        var bulletShot = enumerable
            .FirstOrDefault(s => s.Id == shotId);

        if (IsFrozen)
        {
            IsFrozen = false;

            UpdateStatistics(bulletShot);

            EnemyState = EnemyStates.isDead;

            Anim.SetBool("isFrozen", false);
            defrostParticle.Play();
            return;
        }
        if (currentHP == 2)
        {

            EnemyState = EnemyStates.isTakingDamage;

            Anim.SetInteger("hitIndex", currentHP);
            Anim.SetTrigger("isHit");
            Rb.velocity = Vector2.zero;

            AudioManager.Instance.PlayEvent("Troll_First_Hit", this.gameObject);
        }

        else if (currentHP == 1)
        {

            EnemyState = EnemyStates.isTakingDamage;

            Anim.SetInteger("hitIndex", currentHP);
            Anim.SetTrigger("isHit");
            Rb.velocity = Vector2.zero;
            AudioManager.Instance.PlayEvent("Troll_First_Hit", this.gameObject);
        }

        if (currentHP <= 0)
        {

            UpdateStatistics(bulletShot);

            EnemyState = EnemyStates.isDead;

        }
    }

    void DamageRecovery()
    {
        // Returns to walking, where Walk checks the range again before moving.
        EnemyState = EnemyStates.isWalking;
    }

    public override void Freeze()
    {
        // Offline the freeze applies locally; online only the master sends it to all clients.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnEnemyFreezed();
        }
        else if(PhotonNetwork.isMasterClient)
        {
            PhotonView.RPC("OnEnemyFreezed", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void OnEnemyFreezed()
    {
        // IsFrozen halts Update, and the velocity is zeroed because Walk no longer drives it.
        IsFrozen = true;
        
        Rb.velocity = Vector2.zero;
        Anim.SetBool("isFrozen", true);
        // Passes the current HP to the animator alongside the frozen flag, and any fleeing pose is
        // cleared.
        Anim.SetInteger("hitIndex", currentHP);
        if (Anim.GetBool("isFleeing"))
        {
            Anim.SetBool("isFleeing",false); 
        }
        
        
    }

    public override void Unfreeze()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnEnemyUnfreezed();
        }
        else if(PhotonNetwork.isMasterClient)
        {
            PhotonView.RPC("OnEnemyUnfreezed", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void OnEnemyUnfreezed()
    {
        IsFrozen = false;

        Anim.SetBool("isFrozen", false);
        defrostParticle.Play();

        // Restores the attack animation if the troll froze mid-attack.
        if (EnemyState == EnemyStates.isAttacking)
            Anim.SetBool("isAttacking", true);
        // A surrendering troll resumes its flight. Any other troll gets its start speed back,
        // which also drops any buff or nerf applied before freezing.
        if (EnemyState == EnemyStates.Surrender)
        {
            Anim.SetBool("isFleeing", true);
            Surrender();
        }
        else
            moveSpeed = StartMoveSpeed;
    }

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)

    {
        if (IsDead)
        {
            return;
        }

        if (stream.isWriting)
        {
            stream.SendNext(EnemyState);
        }
        else
        {
            EnemyState = (EnemyStates)stream.ReceiveNext();
        }
        base.OnPhotonSerializeView(stream, info);
    }

    public override void Surrender()
    {
        IsFacingLeft = true;
        Spr.flipX = true;
        // Always flees left at four times the magnitude of the start speed: a StartMoveSpeed of
        // 1.5 gives -6.
        moveSpeed = Mathf.Abs(StartMoveSpeed * 4) * (-1);
        // HP becomes 1, the last value the hit reactions handle before the currentHP <= 0 death
        // check.
        currentHP = 1;
        EnemyState = EnemyStates.Surrender;
        Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
        Anim.SetBool("isFleeing", true);
        Anim.SetBool("isFrozen", false);
    }
}
