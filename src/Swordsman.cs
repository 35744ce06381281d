/*
 * Runs a melee enemy through a walk, attack and idle cycle, driven by a state enum in Update and
 * closed out by animation calls. Each swing reports damage to LevelStatistics and hits the castle
 * at once, directly offline or through the master client online. Attack delay and move speed are
 * raised or lowered by percentages of their start values. The honey nerf combines both slowdowns
 * with a tint and drip effect, sent to all clients by RPC. Death is decided in Update, and online
 * the master client broadcasts it.
 */
using DG.Tweening;
using UniLinq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Swordsman : Enemy
{

    public enum EnemyStates
    {
        isWalking,
        isAttacking,
        isTakingDamage,
        isDead,
        isIdle,
        isVictorius,
        none

    }

    private EnemyStates EnemyState { get; set; }

    private EnemyStates previousState;


    private bool _rotate;

    private float _attackTimer;
    public float baseAttackRange;
    private float _attackRange;
    public float attackDamage;
    public float attackDelay;
    private float _startAttackDelay;

    public GameObject honeyDripParticle;

    public override void Awake()
    {
        base.Awake();

        _startAttackDelay = attackDelay;
        // Randomized once per enemy: a baseAttackRange of 1 yields a range between 0.8 and 1.2.
        _attackRange = Random.Range(baseAttackRange - .2f, baseAttackRange + .2f);
    }


    public override void Start()
    {
        base.Start();
    }

    void Update()
    {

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
                // Offline, Death runs locally; online, only the master broadcasts it, and every
                // client then moves from isDead to none, so this branch runs once.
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

        if(_rotate)
        {
            // Spins around the z axis at 1000 degrees per second while _rotate is set.
            Tr.Rotate(Vector3.forward * 1000 * Time.deltaTime);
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
        if (Gate != null &&Vector3.Distance(Gate.position, Tr.position) <= _attackRange)
        {
            EnemyState = EnemyStates.isAttacking;
            Rb.velocity = Vector2.zero;
            Anim.SetBool("isAttacking", true);

        }
        else
        {
            _footstepstimer += Time.deltaTime;
            if(_footstepstimer > _footstepsInterval)
            {
                // A honey-slowed swordsman plays the slowed sound in place of the normal footstep.
                if (!IsNerfedByHoney)
                {
                    AudioManager.Instance.PlayEvent("Swordsman_Walk", this.gameObject);
                }
                else
                {
                    AudioManager.Instance.PlayEvent("HoneyFlask_Enemy_Slowed", this.gameObject);
                }
               
                _footstepstimer = 0;
            }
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
        AudioManager.Instance.PlayEvent("Swordsman_Attack", this.gameObject);
        FindObjectOfType<LevelStatistics>().AddDamageToMelee(attackDamage);
        if (IsBuffed)
        {
            // A buffed swing also credits half its damage to the bannerman statistic, so 10 damage
            // adds 5.
            FindObjectOfType<LevelStatistics>().AddBannermanDamage(attackDamage / 2f);
        }
        OnEnemyAttack();
    }

    public void OnEnemyAttack()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            LevelManager.Instance.CastleTakeDamage(attackDamage, Tr.position);
        }
        else
        {
            LevelManager.Instance.MasterClientRpcTakeDamage(attackDamage, Tr.position);
        }
    }

    //Called in Animation
    public void AttackEnd()
    {
        Anim.SetBool("isAttacking", false);

        // Keeps any state set mid-swing, such as dead or victorious, instead of forcing idle.
        if (EnemyState == EnemyStates.isAttacking)
        {
            EnemyState = EnemyStates.isIdle;
        }
    }

    public override void BuffedAttackSpeed(float percentage)
    {
        // Percentages are of the start delay and they stack: with a 2 s start, each 25% buff takes
        // off 0.5 s, so two calls leave 1 s until NormalAttackSpeed resets it.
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

    public override void BuffedMoveSpeed(float percentage)
    {
        base.BuffedMoveSpeed(percentage);

        // Adds a percentage of StartMoveSpeed: a start of 2 with 50% adds 1.
        moveSpeed += StartMoveSpeed * (percentage * 0.01f);
    }

    public override void NormalMoveSpeed()
    {
        // Resets the magnitude while keeping the current direction: with StartMoveSpeed 1.5 and
        // moveSpeed -2 the result is -1.5. Mathf.Sign treats 0 as positive.
        moveSpeed = Mathf.Abs(StartMoveSpeed) * Mathf.Sign(moveSpeed);
    }

    public override void NerfedMoveSpeed(float percentage)
    {
        moveSpeed -= StartMoveSpeed * (percentage * 0.01f);
    }

    [PunRPC]
    public override void HoneyNerf(float atkSpeedPercentage, float moveSpeedPercentage)
    {
        base.HoneyNerf(atkSpeedPercentage, moveSpeedPercentage);

        // Applies both slowdowns and the visual on every client that receives the RPC.
        NerfedAttackSpeed(atkSpeedPercentage);
        NerfedMoveSpeed(moveSpeedPercentage);
        HoneyDrip();
    }

    public override void MasterClientNerfAll(float atkSpeedPercentage, float moveSpeedPercentage)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // Only the master client broadcasts the nerf, so each client applies it once rather
            // than once per sender.
            PhotonView.RPC("HoneyNerf", PhotonTargets.All, atkSpeedPercentage, moveSpeedPercentage);
        }
    }

    public override void Cheer()
    {
        EnemyState = EnemyStates.isVictorius;
        Rb.velocity = Vector2.zero;
        Anim.SetBool("isCheering", true);
    }

    [PunRPC]
    public override void Death()
    {
        base.Death();

        Anim.SetBool("isDead", true);


        // State none stops Update's cases and the base LateUpdate from running for this enemy.
        EnemyState = EnemyStates.none;
        IsDead = true;
        AudioManager.Instance.PlayEvent("Swordsman_Death");
    }


    public override void PreSurrender()
    {
        base.PreSurrender();

        EnemyState = EnemyStates.none;

        // Turns the sprite to face the opposite way.
        Spr.flipX = Spr.flipX ? false : true;
    }

    public override void Surrender()
    {
        base.Surrender();
    }


    public override void TakeDamage(int hpLost, PlayerShot shot)
    {
        base.TakeDamage(hpLost, shot);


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

        // Resolves the shot id against all players' shot lists; a missing id passes null to
        // UpdateStatistics.
        var enumerable = GameManager.Instance.players.SelectMany(p => p.PlayerStatistics.PlayerShots);

        var bulletShot = enumerable
            .FirstOrDefault(s => s.Id == shotId);

        if (currentHP <= 0)
        {

            UpdateStatistics(bulletShot);


            EnemyState = EnemyStates.isDead;
        }
    }

    public override void HoneyDrip()
    {
        honeyDripParticle.SetActive(true);
        // Kills running sprite tweens first, so an earlier colour or fade tween does not fight the
        // tint.
        DOTween.Kill(Spr);
        Spr.DOColor(new Color(1, 0.72f, 0), 0.5f);
    }
    public override void UnHoney()
    {
        base.UnHoney();

        honeyDripParticle.SetActive(false);
        // Fades back to white over one second, twice as long as the tint took.
        Spr.DOColor(Color.white, 1f);
    }
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // After death neither side sends or reads state, and the base view is skipped too.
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

}
