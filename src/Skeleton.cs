/*
 * Drives a ranged enemy with a state enum read in Update. It walks toward the gate until it is
 * within a randomized range, then alternates between an attack animation and an idle wait of
 * attackDelay seconds. Each throw tweens a projectile in an arc to a point near the gate, and
 * castle damage lands when that tween completes. A separate frenzy overlay animator and sprite
 * receive the same animation calls, and Fog fades the overlay in while swapping movement and
 * attack values for the frenzy ones. The state is synchronized over Photon until death.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UniLinq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Skeleton : EnemyPunsylvania
{
    public enum EnemyStates
    {
        isWalking,
        isAttacking,
        isSpawning,
        isTakingDamage,
        isDead,
        isIdle,
        isVictorious,
        none

    }

    public EnemyStates EnemyState { get; set; }

    private float _attackTimer;
    public float attackRange;
    public float attackDamage;
    public float attackDelay;

    public Transform projectilePrefab;

    private float startAttackDamage;
    private float startAttackDelay;

    [Header("Frenzy Variables")]
    public float frenzyMovespeed;
    public float frenzyAttackDelay;
    public float frenzyAttackDamage;
    public GameObject frenzyEffectGO;
    private Animator _frenzyEffectAnim;
    private SpriteRenderer _frenzyEffectSpr;

    public override void Awake()
    {
        base.Awake();

        // Gives each skeleton its own range: a base of 3 becomes somewhere between 2.2 and 3.8, so
        // skeletons in a group stop at different distances.
        attackRange += Random.Range(-0.8f, 0.8f);

        startAttackDamage = attackDamage;
        startAttackDelay = attackDelay;

        _frenzyEffectAnim = frenzyEffectGO.GetComponent<Animator>();
        _frenzyEffectSpr = frenzyEffectGO.GetComponent<SpriteRenderer>();
        _frenzyEffectSpr.color = new Color(1,1,1,0);
    }

    public override void Start()
    {
        base.Start();
    }

    void Update()
    {
        // isDead runs Death only once, because Death sets the state to none and the next frame
        // matches no case.
        switch (EnemyState)
        {
            case EnemyStates.isWalking:
                Walk();
                break;
            case EnemyStates.isIdle:
                Idle();
                break;
            case EnemyStates.isDead:
                Death();
                break;
        }

    }

    public override void LateUpdate()
    {
        if (EnemyState != EnemyStates.none)
        {
            base.LateUpdate();
            _frenzyEffectSpr.sortingOrder = Spr.sortingOrder + 1;
        }

        // Flip is copied even in state none, so the overlay keeps matching the body after death or
        // surrender.
        _frenzyEffectSpr.flipX = Spr.flipX;
    }

    public override void SpawnOnGrave(Grave g)
    {
        Vector3 graveVector = g.transform.position;
        // Places the skeleton at the grave's x, one unit below its current height, keeping z.
        // isSpawning has no Update work, so the skeleton waits until OnGraveSpawnEnd sets walking.
        Vector3 destination = new Vector3(graveVector.x, Tr.position.y - 1f, Tr.position.z);
        Tr.position = destination;

        EnemyState = EnemyStates.isSpawning;
        Anim.SetTrigger("isGraveSpawning");
        _frenzyEffectAnim.SetTrigger("isGraveSpawning");
    }

    void OnGraveSpawnEnd()
    {
        EnemyState = EnemyStates.isWalking;
    }

    public void Walk()
    {
        // With no gate the skeleton keeps walking; within range it stops and starts the attack on
        // both animators.
        if (Gate != null && Vector3.Distance(Gate.position, Tr.position) <= attackRange)
        {
            EnemyState = EnemyStates.isAttacking;
            Rb.velocity = Vector2.zero;
            Anim.SetBool("isAttacking", true);
            _frenzyEffectAnim.SetBool("isAttacking", true);
        }
        else
        {
            _footstepstimer += Time.deltaTime;
            if (_footstepstimer > _footstepsInterval)
            {
                AudioManager.Instance.PlayEvent("Skeleton_Walk", this.gameObject);
                _footstepstimer = 0;
            }
            Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
        }
    }

    public void Idle()
    {
        // At an attackDelay of 1.5 s and 60 fps this is about 90 frames of idle before the next
        // attack animation.
        _attackTimer += Time.deltaTime;

        if (_attackTimer >= attackDelay)
        {
            _attackTimer = 0;

            Anim.SetBool("isAttacking", true);
            _frenzyEffectAnim.SetBool("isAttacking", true);
            EnemyState = EnemyStates.isAttacking;
        }
    }
    public void Attack()
    {
        AudioManager.Instance.PlayEvent("Skeleton_Attack", this.gameObject);
        Transform projectile = Instantiate(projectilePrefab, Tr.position, Quaternion.identity);
        SpriteRenderer projectileSpr = projectile.GetComponent<SpriteRenderer>();

        // Example: moving right with the gate at x = 10 and distanceOffset 0.1 gives 10 - 0.4 +
        // 0.1 = 9.7, just short of the gate on the approach side, between 0.35 below and 0.8 above
        // its height.
        float heightOffset = Random.Range(-0.35f, 0.8f);
        float distanceOffset = Random.Range(-0.2f, 0.2f);
        float targetX = Gate.position.x - Mathf.Sign(moveSpeed) * 0.4f + distanceOffset;
        Vector3 target = new Vector3(targetX, Gate.position.y + heightOffset, Gate.position.z);

        FindObjectOfType<LevelStatistics>().AddDamageToRanged(attackDamage);

        // Damage comes from DelayedDamage when the half-second arc ends, not at throw time; the
        // spin is three full turns over that same half second.
        projectile.DOJump(target, 0.5f, 1, 0.5f).SetEase(Ease.Linear).OnComplete(DelayedDamage);
        projectile.DORotate(new Vector3(0, 0, 1080), 0.5f, RotateMode.FastBeyond360);
        projectileSpr.flipX = Spr.flipX;
        projectileSpr.DOFade(0, 1f).SetDelay(2f);
    }

    //Called in Animation
    public void EndAttack()
    {
        Anim.SetBool("isAttacking", false);
        _frenzyEffectAnim.SetBool("isAttacking", false);
        // Only an attacking skeleton returns to idle, so a state set during the swing, such as
        // dead or victorious, is kept.
        if (EnemyState == EnemyStates.isAttacking)
        {
            EnemyState = EnemyStates.isIdle;
        }
    }
    
    public void DelayedDamage()
    {
        AudioManager.Instance.PlayEvent("Skeleton_Attack_Hit", this.gameObject);
        OnEnemyAttack();
    }

    public void OnEnemyAttack()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            // Offline the castle is damaged locally; online the damage goes through LevelManager's
            // master-client call.
            LevelManager.Instance.CastleTakeDamage(attackDamage, Tr.position);
        }
        else
        {
            LevelManager.Instance.MasterClientRpcTakeDamage(attackDamage, Tr.position);
        }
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

        // Looks up the shot by id across every player's shot list; FirstOrDefault gives null when
        // none matches.
        var enumerable = GameManager.Instance.players.SelectMany(p => p.PlayerStatistics.PlayerShots);

        var bulletShot = enumerable
            .FirstOrDefault(s => s.Id == shotId);

        if (currentHP <= 0)
        {

            UpdateStatistics(bulletShot);

            EnemyState = EnemyStates.isDead;
        }
    }

    [PunRPC]
    public override void Death()
    {
        base.Death();

        Anim.SetBool("isDead", true);
        Anim.SetBool("isSurrender", false);
        _frenzyEffectAnim.SetBool("isDead", true);

        AudioManager.Instance.PlayEvent("Skeleton_Death");

        // State none ends Update's cases and the base LateUpdate call, and IsDead stops state
        // synchronization.
        EnemyState = EnemyStates.none;
        IsDead = true;
    }

    void DeathEnd()
    {
        Rb.velocity = Vector2.zero;
        // Waits one second, fades the body over one more, then FadeDeathEnd kills its tweens and
        // destroys the object.
        Spr.DOFade(0f, 1f).SetDelay(1f).OnComplete(FadeDeathEnd);
    }

    void FadeDeathEnd()
    {
        DOTween.Kill(Spr);
        DestroyImmediate(gameObject);
    }

    public override void Fog(bool inside)
    {
        onFog = inside;
        if (inside)
        {
            // Keeps the current direction: moveSpeed -2 with frenzyMovespeed 3 becomes -3.
            moveSpeed = frenzyMovespeed *  Mathf.Sign(moveSpeed);
            attackDelay = frenzyAttackDelay;
            attackDamage = frenzyAttackDamage;
            _frenzyEffectSpr.DOFade(1, 0.5f);
        }
        else
        {
            moveSpeed = StartMoveSpeed;
            attackDelay = startAttackDelay;
            attackDamage = startAttackDamage;
            _frenzyEffectSpr.DOFade(0, 0.5f);
        }
    }

    public override void Cheer()
    {
        base.Cheer();

        Rb.velocity = Vector2.zero;
        EnemyState = EnemyStates.isVictorious;

    }

    public override void Surrender()
    {
        base.Surrender();

        EnemyState = EnemyStates.none;
        _frenzyEffectAnim.SetBool("isSurrender", true);
        Rb.velocity = Vector2.zero;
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



}
