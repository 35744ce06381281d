/*
 * Drives a zombie enemy through a state machine: Update runs the routine for the current state,
 * and public methods such as the attack callbacks, Lured, Fog, Surrender, Cheer and the damage
 * handlers switch states from outside. The zombie walks toward Gate or a lured chicken and stops
 * within a randomized attack range. It then alternates between attack animations and idle waits of
 * attackDelay. A second animator on frenzyEffectGO gets the same parameters as the main one so the
 * frenzy overlay stays in step, and fog swaps in the frenzy speed, damage and delay. In networked
 * play, chicken hits go through the master client, castle damage goes through LevelManager's
 * master-client call, and EnemyState is streamed with Photon.
 */
using DG.Tweening;
using Photon;
using System.Linq;
using UnityEngine;

public class Zombie : EnemyPunsylvania
{
    /// <summary>
    /// Update acts only on isWalking, isLured, isIdle, isChickenIdle and isDead. In any other state
    /// the zombie keeps its current velocity until an outside call moves it on.
    /// </summary>
    public enum EnemyStates { isWalking, isLured, isSpawning, isIdle, isChickenIdle, isTakingDamage, isAttacking, isDead, isVictorious, isSurrender, none }
    private EnemyStates EnemyState { get; set; }

    /// <summary>
    /// Time accumulated during idle waits. Gate and chicken attacks share it.
    /// </summary>
    private float _attackTimer;
    public float baseAttackRange;
    private float _attackRange;
    public float attackDamage;
    private float startAttackDamage;
    public float attackDelay;
    private float startAttackDelay;

    [Header("Frenzy Variables")]
    public float frenzyMovespeed;
    public float frenzyAttackDamage;
    public float frenzyAttackDelay;
    public GameObject frenzyEffectGO;
    private Animator _frenzyEffectAnim;
    private SpriteRenderer _frenzyEffectSpr;

    [Header("Animator Controllers")]
    public RuntimeAnimatorController greenZombieAnimController;
    public RuntimeAnimatorController purpleZombieAnimController;
    public RuntimeAnimatorController yellowZombieAnimController;

    public Sprite greenZombieHead;
    public Sprite purpleZombieHead;
    public Sprite yellowZombieHead;

    private Transform chicken;

    public override void Awake()
    {
        base.Awake();

        // Each zombie gets its own range in [base - 0.2, base + 0.2]. With baseAttackRange 1, a
        // zombie stops somewhere from 0.8 to 1.2 units from its target.
        _attackRange = Random.Range(baseAttackRange - 0.2f, baseAttackRange + 0.2f);
        // Captured before any fog change so Fog(false) can restore the normal damage and delay.
        startAttackDamage = attackDamage;
        startAttackDelay = attackDelay;

        _frenzyEffectAnim = frenzyEffectGO.GetComponent<Animator>();
        _frenzyEffectSpr = frenzyEffectGO.GetComponent<SpriteRenderer>();
    }
    public override void Start()
    {
        base.Start();

        if (!onFog)
        {
            // Outside fog the frenzy overlay starts fully transparent, and Fog fades it in and out
            // later.
            _frenzyEffectSpr.color = new Color(1f, 1f, 1f, 0f);
        }
    }

    public override void LateUpdate()
    {
        // After Death sets state none, the base late update and the overlay sorting stop, but the
        // overlay still mirrors the sprite's flip.
        if (EnemyState != EnemyStates.none)
        {
            base.LateUpdate();
            _frenzyEffectSpr.sortingOrder = Spr.sortingOrder + 1;
        }
        
        _frenzyEffectSpr.flipX = Spr.flipX;
    }
    private void Update()
    {
        switch (EnemyState)
        {
            case EnemyStates.isWalking:
                Walk();
                break;
            case EnemyStates.isLured:
                ChaseLure();
                break;
            case EnemyStates.isIdle:
                Idle();
                break;
            case EnemyStates.isChickenIdle:
                ChickenIdle();
                break;
            case EnemyStates.isDead:
                Death();
                break;
        }
    }

    public override void SpawnOnGrave(Grave g)
    {
        Vector3 pos = g.transform.position;
        // Takes the grave's x but starts one unit below the zombie's current height, keeping its
        // z.
        Vector3 later = new Vector3(pos.x, Tr.position.y - 1, Tr.position.z);
        Tr.position = later;

        EnemyState = EnemyStates.isSpawning;
        // Graves under a spell produce the yellow controller and all others the purple one. Death
        // later picks the head sprite by comparing this controller.
        if (!g.UnderSpell)
        {
            Anim.runtimeAnimatorController = purpleZombieAnimController;
        }
        else
        {
            Anim.runtimeAnimatorController = yellowZombieAnimController;
        }
        Anim.SetTrigger("isGraveSpawning");
        _frenzyEffectAnim.SetTrigger("isGraveSpawning");
    }
    private void OnGraveSpawnEnd()
    {
        // Lured may have set chicken while the spawn animation played, so spawning then ends in
        // the chase instead of the walk to the gate.
        if (chicken != null)
        {
            EnemyState = EnemyStates.isLured;
        }
        else
        {
            EnemyState = EnemyStates.isWalking;
        }
    }
    private void Walk()
    {
        // Without a gate the zombie keeps whatever velocity it already had.
        if (Gate == null)
        {
            return;
        }

        // Distance is measured in 3D. Reaching the range zeroes velocity and starts the gate
        // attack on both animators.
        if (Vector3.Distance(Gate.position, Tr.position) <= _attackRange)
        {
            EnemyState = EnemyStates.isAttacking;
            Rb.velocity = Vector2.zero;
            Anim.SetBool("isAttacking", true);
            Anim.SetBool("isWalking", false);
            _frenzyEffectAnim.SetBool("isAttacking", true);
            _frenzyEffectAnim.SetBool("isWalking", false);
        }
        else
        {
            // The footstep sound plays each time the accumulated time passes _footstepsInterval,
            // and then the timer restarts.
            _footstepstimer += Time.deltaTime;
            if (_footstepstimer > _footstepsInterval)
            {
                AudioManager.Instance.PlayEvent("Zombie_Walk", gameObject);
                _footstepstimer = 0.0f;
            }
            // Only x is driven, and y keeps its physics value. The sign of moveSpeed sets the
            // direction, and Turn flips it.
            Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
        }
    }
    private void ChaseLure()
    {
        Anim.SetBool("isWalking", true);
        _frenzyEffectAnim.SetBool("isWalking", true);
        Anim.SetBool("isAttackingChicken", false);
        _frenzyEffectAnim.SetBool("isAttackingChicken", false);

        // A destroyed chicken compares equal to null in Unity, which sends the zombie back to
        // walking.
        if (chicken == null)
        {
            EnemyState = EnemyStates.isWalking;
            return;
        }

        if (Vector3.Distance(chicken.position, Tr.position) <= _attackRange)
        {
            EnemyState = EnemyStates.isAttacking;
            Rb.velocity = Vector2.zero;
            Anim.SetBool("isAttackingChicken", true);
            Anim.SetBool("isWalking", false);
            _frenzyEffectAnim.SetBool("isAttackingChicken", true);
            _frenzyEffectAnim.SetBool("isWalking", false);
        }
        else
        {
            _footstepstimer += Time.deltaTime;
            if (_footstepstimer > _footstepsInterval)
            {
                AudioManager.Instance.PlayEvent("Zombie_Walk", gameObject);
                _footstepstimer = 0.0f;
            }
            Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
        }
    }
    public void Attack()
    {
        AudioManager.Instance.PlayEvent("Eskimo_Warrior_Attack", gameObject);

        // FindObjectOfType searches the scene on every attack to record melee damage before the
        // castle is hit.
        FindObjectOfType<LevelStatistics>().AddDamageToMelee(attackDamage);

        OnEnemyAttack();
    }

    public void AttackChicken()
    {
        // Offline the hit is applied locally. Online, only the master client sends the RPC, and
        // AllViaServer makes every client, the master included, run OnAttackChicken. Other clients
        // do nothing here.
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnAttackChicken();
        }
        else if (PhotonNetwork.isMasterClient)
        {
            PhotonView.RPC("OnAttackChicken", PhotonTargets.AllViaServer);
        }
    }

    [PunRPC]
    public void OnAttackChicken()
    {
        // If the chicken is gone when the hit lands, the zombie turns back toward the gate
        // instead.
        if (chicken == null)
        {
            ReturnTargetToGate();
            return;
        }

        chicken.GetComponent<RoastedChicken>().TakeDamage(attackDamage);
        AudioManager.Instance.PlayEvent("Zombie_Chicken_Effect", gameObject);
    }

    public void OnEnemyAttack()
    {
        // Offline the castle is damaged directly. Online the damage is routed through
        // LevelManager's master-client call.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            LevelManager.Instance.CastleTakeDamage(attackDamage, Tr.position);
        }
        else
        {
            LevelManager.Instance.MasterClientRpcTakeDamage(attackDamage, Tr.position);
        }
    }
    public void AttackEnd()
    {
        Anim.SetBool("isAttacking", false);
        _frenzyEffectAnim.SetBool("isAttacking", false);
        // Only an ongoing attack becomes idle, so a state set meanwhile, such as dead or
        // surrender, is not overwritten.
        if (EnemyState == EnemyStates.isAttacking)
        {
            EnemyState = EnemyStates.isIdle;
        }
    }
    public void ChickenAttackEnd()
    {
        Anim.SetBool("isAttackingChicken", false);
        _frenzyEffectAnim.SetBool("isAttackingChicken", false);
        if (EnemyState == EnemyStates.isAttacking)
        {
            // As in AttackEnd, a state changed during the animation is kept.
            EnemyState = EnemyStates.isChickenIdle;
        }
    }
    private void Idle()
    {
        // Example: with attackDelay 2, the next swing starts on the first frame where the summed
        // frame times reach 2 seconds. The timer then restarts at 0 and drops any overshoot.
        _attackTimer += Time.deltaTime;
        if (_attackTimer >= attackDelay)
        {
            _attackTimer = 0;
            Anim.SetBool("isAttacking", true);
            _frenzyEffectAnim.SetBool("isAttacking", true);
            EnemyState = EnemyStates.isAttacking;
        }
    }
    private void ChickenIdle()
    {
        // Same wait as Idle, but it restarts the chicken attack. The timer is shared, so a partial
        // wait can carry over between the two.
        _attackTimer += Time.deltaTime;
        if (_attackTimer >= attackDelay)
        {
            _attackTimer = 0;
            Anim.SetBool("isAttackingChicken", true);
            _frenzyEffectAnim.SetBool("isAttackingChicken", true);
            EnemyState = EnemyStates.isAttacking;
        }
    }
    public override void TakeDamage(int hpLost, PlayerShot shot)
    {
        base.TakeDamage(hpLost, shot);
        
        // Death is not run here. Setting isDead lets the next Update call it.
        if(currentHP <= 0)
        {
            UpdateStatistics(shot);
            EnemyState = EnemyStates.isDead;
        }
    }

    [PunRPC]
    public override void TakeDamage(int hpLost, int shotId)
    {
        base.TakeDamage(hpLost, shotId);

        // The RPC carries only the shot id, so the shot is looked up among every player's recorded
        // shots. FirstOrDefault yields null when no shot has that id, and that null is passed to
        // UpdateStatistics.
        var shots = GameManager.Instance.players.SelectMany(p => p.PlayerStatistics.PlayerShots);
        var shot = shots.FirstOrDefault(s => s.Id == shotId);

        if (currentHP <= 0)
        {
            UpdateStatistics(shot);
            EnemyState = EnemyStates.isDead;
        }
    }
    public override void Death()
    {
        //Cambiar la cabeza en Death

        if (Anim.runtimeAnimatorController == greenZombieAnimController)
        {
            // Matches debris[0]'s head sprite to the controller in use before base.Death runs. If
            // none of the three matches, the sprite is left as it is.
            debris[0].GetComponent<SpriteRenderer>().sprite = greenZombieHead;
        }
        else if (Anim.runtimeAnimatorController == purpleZombieAnimController)
        {
            debris[0].GetComponent<SpriteRenderer>().sprite = purpleZombieHead;
        }
        else if (Anim.runtimeAnimatorController == yellowZombieAnimController)
        {
            debris[0].GetComponent<SpriteRenderer>().sprite = yellowZombieHead;
        }

        base.Death();

        Anim.SetBool("isDead", true);
        Anim.SetBool("isSurrender", false);
        _frenzyEffectAnim.SetBool("isDead", true);
        AudioManager.Instance.PlayEvent("Zombie_Death");

        // State none keeps Update from calling Death again and stops the base late update. IsDead
        // also ends network state sync.
        EnemyState = EnemyStates.none;
        IsDead = true;
    }
    public override void Fog(bool inside)
    {
        onFog = inside;

        if (inside)
        {
            // Keeps the current direction: moveSpeed -1.5 with frenzyMovespeed 3 becomes -3.
            moveSpeed = (frenzyMovespeed * Mathf.Sign(moveSpeed));
            attackDelay = frenzyAttackDelay;
            attackDamage = frenzyAttackDamage;
            // The overlay fades over half a second with DOTween.
            _frenzyEffectSpr.DOFade(1f, 0.5f);
        }
        else
        {
            // Direction is rebuilt from IsFacingLeft rather than from the current sign, using
            // StartMoveSpeed's magnitude.
            if (IsFacingLeft)
            {
                moveSpeed = -Mathf.Abs(StartMoveSpeed);
            }
            else
            {
                moveSpeed = Mathf.Abs(StartMoveSpeed);
            }
            attackDelay = startAttackDelay;
            attackDamage = startAttackDamage;
            _frenzyEffectSpr.DOFade(0f, 0.5f);
        }
    }

    public override void Lured(Transform[] chickens)
    {
        // A surrendered zombie ignores lures.
        if(EnemyState == Zombie.EnemyStates.isSurrender)
        {
            return;
        }

        //Busco el chicken mas cercano
        float closestDistance = Mathf.Infinity;
        // Picks the nearest chicken, and ties keep the earlier one. With an empty array chicken
        // keeps its previous value; if that value is null, ChaseLure sends the zombie back to
        // walking.
        for (int i = 0; i < chickens.Length; i++)
        {
            float distance = Vector3.Distance(Tr.position, chickens[i].position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                chicken = chickens[i];
            }
        }

        EnemyState = EnemyStates.isLured;

        // Turns only when the chicken lies on the other side. Turn flips the sprite and speed but
        // not IsFacingLeft, so IsFacingLeft is set here.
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
    public override void ReturnTargetToGate()
    {
        // Faces the gate the same way Lured faces a chicken, then clears the target and resets the
        // walk and attack flags on both animators.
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
        _frenzyEffectAnim.SetBool("isWalking", true);
        Anim.SetBool("isAttackingChicken", false);
        _frenzyEffectAnim.SetBool("isAttackingChicken", false);
        Anim.SetBool("isAttacking", false);
        _frenzyEffectAnim.SetBool("isAttacking", false);
    }
    public void Turn()
    {
        // The sprite flip and the speed sign change together. Callers update IsFacingLeft
        // themselves.
        Spr.flipX = !Spr.flipX;
        moveSpeed *= -1;
    }

    public override void Cheer()
    {
        base.Cheer();
        // Update has no branch for isVictorious, so zeroing velocity leaves the zombie standing.
        Rb.velocity = Vector2.zero;
        EnemyState = EnemyStates.isVictorious;
    }
    public override void Surrender()
    {
        base.Surrender();
        _frenzyEffectAnim.SetBool("isSurrender", true);
        // Surrender blocks Lured, and Update has no branch for it, so the zombie stays put.
        EnemyState = EnemyStates.isSurrender;
        Rb.velocity = Vector2.zero;
    }
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // After death, neither this state nor the base data is written or read.
        if (IsDead)
        {
            return;
        }

        if (stream.isWriting)
        {
            // State goes out before the base data and is read back in the same order.
            stream.SendNext(EnemyState);
        }
        else
        {
            // Receivers take the sender's state, so their Update follows the same branch.
            EnemyState = (EnemyStates)stream.ReceiveNext();
        }

        base.OnPhotonSerializeView(stream, info);
    }
}
