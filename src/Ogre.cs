/*
 * Controls a walking enemy that moves along x until it is within attack range of the gate, then
 * alternates between an attack and an idle wait of attackDelay seconds. Attack applies the castle
 * damage, and AttackEnd returns the enemy to idle. A hit that leaves it at 1 HP swaps in the naked
 * animator and stops it. Reaching 0 HP leads to a single death, which the master client broadcasts
 * by RPC when online. Honey and buffs move speeds by percentages of the starting values, and the
 * state is streamed through Photon until death.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;

public class Ogre : Enemy {

    public enum EnemyStates
    {
        isWalking,
        isAttacking,
        isTakingDamage,
        isDead,
        isIdle,        
        isVictorious,
        none
    };

    public EnemyStates EnemyState { get; set; }

    public RuntimeAnimatorController nakedAnimatorController;

    private float _attackTimer;

    public float attackRange;

    public float attackDamage;
    public float attackDelay;
    /// <summary>
    /// Baseline for all attack speed changes. Each change adds or removes a percentage of it, and
    /// NormalAttackSpeed restores it exactly.
    /// </summary>
    private float _startAttackDelay;

    public GameObject honeyDripParticle;

    public override void Awake()
    {
        base.Awake();
        _startAttackDelay = attackDelay;
        // Varies each ogre's reach by up to 0.2 units either way.
        attackRange = attackRange + Random.Range(0.2f,-0.2f);
    }
    public override void Start()
    {
        base.Start();
    }

    void Update() {

        // isAttacking and isTakingDamage have no step here. The enemy waits for AttackEnd or
        // another state change.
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
                // The dead state lasts one frame. Offline Death runs locally, online the master
                // sends the Death RPC to all, and every client then sets none so nothing repeats.
                if(PhotonNetwork.connectionState == ConnectionState.Disconnected) {
                    Death();
                }
                else if(PhotonNetwork.isMasterClient)
                    PhotonView.RPC("Death", PhotonTargets.All);
                EnemyState = EnemyStates.none;
                break;
        }
    }

    public override void LateUpdate()
    {
        // Skips the base late update once the state is none, after death, surrender or
        // pre-surrender.
        if (EnemyState != EnemyStates.none)
        {
            base.LateUpdate();
        }
    }

    void Walk()
    {

        // With no gate assigned, the ogre never attacks and keeps walking.
        if(Gate != null && Vector3.Distance(Gate.position, Tr.position) <= attackRange) {
            EnemyState = EnemyStates.isAttacking;
            Rb.velocity = Vector2.zero;
            Anim.SetBool("isAttacking", true);
        }
        else {
            _footstepstimer += Time.deltaTime;
            if(_footstepstimer > _footstepsInterval) {
                if(!IsNerfedByHoney) {
                    // HP 2 plays the armoured step sound, and any other HP plays the naked one.
                    if(currentHP == 2) {
                        AudioManager.Instance.PlayEvent("Ogre_Walk", gameObject);
                    }
                    else {
                        AudioManager.Instance.PlayEvent("Ogre_Naked_Walk", gameObject);
                    }
                }
                else {
                    AudioManager.Instance.PlayEvent("HoneyFlask_Enemy_Slowed", gameObject);
                }

                _footstepstimer = 0;
            }
            Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
        }
    }

    /// <summary>
    /// With attackDelay 2 and 0.5 s frames, the next attack starts on the fourth idle frame.
    /// </summary>
    private void Idle()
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
        AudioManager.Instance.PlayEvent("Ogre_Attack", gameObject);
        OnEnemyAttack();
        FindObjectOfType<LevelStatistics>().AddDamageToMiniBoss(attackDamage);
        // A buffed attack also credits half the damage to the bannerman statistic.
        if(IsBuffed)
            FindObjectOfType<LevelStatistics>().AddBannermanDamage(attackDamage/2);

        var shakes = FindObjectsOfType<CameraShake>();
        foreach (CameraShake shake in shakes)
        {
            shake.Shake(0.235f, 0.01f);
        }
    }

    public void AttackEnd()
    {
        Anim.SetBool("isAttacking", false);
        // Only an ongoing attack reverts to idle, so a hit or death set during the swing is kept.
        if (EnemyState == EnemyStates.isAttacking)
        {
            EnemyState = EnemyStates.isIdle;
        }
    }

    public void OnEnemyAttack()
    {
        // Offline the castle takes damage directly. Otherwise the LevelManager master-client path
        // is used.
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected) {
            LevelManager.Instance.CastleTakeDamage(attackDamage, Tr.position);
        }
        else {
            LevelManager.Instance.MasterClientRpcTakeDamage(attackDamage, Tr.position);
        }
    }

    public override void BuffedAttackSpeed(float percentage) {
        // With a base of 2 s, a 20% buff subtracts 0.4, and a later 25% nerf adds 0.5, giving 2.1.
        attackDelay -= _startAttackDelay * (percentage * 0.01f); 
    }

    public override void NormalAttackSpeed() {
        attackDelay = _startAttackDelay;
    }

    public override void NerfedAttackSpeed(float percentage) {
        attackDelay += _startAttackDelay * (percentage * 0.01f);
    }

    public override void BuffedMoveSpeed(float percentage) {
        base.BuffedMoveSpeed( percentage );
        moveSpeed += StartMoveSpeed * (percentage * 0.01f);
    }

    public override void NormalMoveSpeed() {
        // Restores the starting magnitude but keeps the current sign, so the direction of travel
        // is unchanged.
        moveSpeed = Mathf.Abs(StartMoveSpeed) * Mathf.Sign(moveSpeed);
    }
    
    public override void NerfedMoveSpeed(float percentage) {
        moveSpeed -= StartMoveSpeed * (percentage * 0.01f);
    }

    [PunRPC]
    public override void HoneyNerf(float atkSpeedPercentage, float moveSpeedPercentage) {
        base.HoneyNerf(atkSpeedPercentage, moveSpeedPercentage);
        NerfedAttackSpeed(atkSpeedPercentage);     
        NerfedMoveSpeed(moveSpeedPercentage);   

        HoneyDrip();
    }

    public override void MasterClientNerfAll(float atkSpeedPercentage, float moveSpeedPercentage)
    {        
        if(PhotonNetwork.isMasterClient)         
            PhotonView.RPC("HoneyNerf", PhotonTargets.All, atkSpeedPercentage, moveSpeedPercentage);
        
    }

    public override void Cheer()
    {
        EnemyState = EnemyStates.isVictorious;
        Anim.SetBool("isCheering", true);
        Rb.velocity = Vector2.zero;
    }

    [PunRPC]
    public override void Death () {
        base.Death();
        Anim.SetBool("isDead", true);
        AudioManager.Instance.PlayEvent("Ogre_Death");
        EnemyState = EnemyStates.none;
        IsDead = true;
    }

    public override void PreSurrender()
    {
        Anim.runtimeAnimatorController = nakedAnimatorController;
        // Forces 1 HP and the naked animator, freezes the state and mirrors the sprite before the
        // base logic runs.
        currentHP = 1;
        EnemyState = EnemyStates.none;
        Spr.flipX = Spr.flipX ? false: true;
        base.PreSurrender();
    }

    public override void Surrender()
    {       
        base.Surrender();
    }

    private void DeathEnd()
    {
        Rb.velocity = Vector2.zero;
        Spr.DOFade(0, 1).SetDelay(1).OnComplete(FadeDeathEnd);
    }

    void FadeDeathEnd()
    {
        DestroyImmediate(gameObject);
    }

    public override void TakeDamage(int hpLost, PlayerShot shot)
    {
        base.TakeDamage(hpLost, shot);
        // Landing on exactly 1 HP strips the armour and halts the ogre.
        if (currentHP == 1)
        {
            AudioManager.Instance.PlayEvent("Ogre_First_Hit");
            EnemyState = EnemyStates.isTakingDamage;
            Anim.runtimeAnimatorController = nakedAnimatorController;
            Rb.velocity = Vector2.zero;
        }
        if (currentHP <= 0)
        {
            UpdateStatistics(shot);
            EnemyState = EnemyStates.isDead;
        }
    }

    [PunRPC]
    public override void TakeDamage(int hpLost, int shotId) {
        base.TakeDamage(hpLost, shotId);
        var shots = GameManager.Instance.players.SelectMany(p => p.PlayerStatistics.PlayerShots);
        // When no shot matches the ID, null is passed to UpdateStatistics.
        var shot = shots.FirstOrDefault(s => s.Id == shotId);

        if (currentHP == 1) {
            AudioManager.Instance.PlayEvent("Ogre_First_Hit");
            EnemyState = EnemyStates.isTakingDamage;
            Anim.runtimeAnimatorController = nakedAnimatorController;
            Rb.velocity = Vector2.zero;
        }
        if (currentHP <= 0) {
            UpdateStatistics(shot);
            EnemyState = EnemyStates.isDead;
        }
    }

    private void DamageRecovery()
    {
        EnemyState = EnemyStates.isWalking;
    }

    public override void HoneyDrip() {
        honeyDripParticle.SetActive(true);
        // Kills tweens running on the sprite so they cannot override the honey tint.
        DOTween.Kill(Spr);
        Spr.DOColor(new Color(1, 0.72f, 0), 0.5f);
    }

    public override void UnHoney() {
        base.UnHoney();
        honeyDripParticle.SetActive(false);
        // Fades the tint back to white over one second.
        Spr.DOColor(Color.white, 1);
    }

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        // Stops streaming once dead. Otherwise only the state is written or read, before the base
        // class fields.
        if(IsDead) {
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
