/*
 * Base behaviour for networked enemies. Awake caches components and fills HP, ForceStart sets the
 * walking direction and gate after spawning, and LateUpdate keeps the draw order tied to on-screen
 * height. The buff, nerf, honey and attack hooks are virtual, and most are empty here, left for
 * subclasses to fill. Death runs locally or as a Photon RPC: it tosses the body and optional
 * debris in a spinning arc, then DeathEnd fades the body and FadeDeathEnd destroys it.
 * OnPhotonSerializeView streams movement, physics and sprite state from the writing side to the
 * others.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins.Options;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Animator))]
public class Enemy : MonoBehaviour {
    //ENEMY ID IS TO BE SETUP IN THE INSPECTOR, WHILE WE CAN IDENTIFY INSTANCES OF THE VARIOUS CLASSES, ID'S CANNOT BE RETRIEVED USING THIS METHOD
    public EnemyID enemyId;

    //INSTANCE VARIABLES
    public GameObject previewGO;
    public RuntimeAnimatorController gameOverCheerAnim;
    public float spawnCooldown;

    [Header("Debris Variables")]
    [Range(0, 100)]
    public int debrisPercentile;
    /// <summary>
    /// Prefabs tried in array order on death. Each one needs a SpriteRenderer, because Death fades
    /// it and changes its sorting.
    /// </summary>
    public GameObject[] debris;

    //START MOVESPEED IS USED TO RESTORE MOVEMENT SPEED AFTER AN ATTACK. 
    public float StartMoveSpeed {
        get;
        set;
    }
    /// <summary>
    /// Signed speed. It becomes negative after ForceStart for enemies facing left.
    /// </summary>
    public float moveSpeed;
    // HORDE STATUS VARIABLES
    public int currentHP {
        get;
        set;
    }
    public int maxHP;
    public bool IsBuffed = false;
    public bool IsFacingLeft {
        get;
        set;
    }
    public bool IsDead {
        get;
        set;
    }
    public bool IsNerfedByHoney {
        get;
        set;
    }
    //COMPONENT GETTERS
    public PhotonView PhotonView {
        get;
        set;
    }

    public Transform Gate {
        get;
        set;
    }

    //ALL BELOW SHOULD BE ACCESSED USING AN UPPER CASE 
    protected Rigidbody2D Rb {
        get;
        set;
    }
    protected Collider2D Col {
        get;
        set;
    }
    public Animator Anim {
        get;
        set;
    }
    protected Transform Tr {
        get;
        set;
    } //For use of transform.position, normal transform getter is used for flipping position.
    protected SpriteRenderer Spr {
        get;
        set;
    }
    public GameObject shadow {
        get;
        set;
    }
    //END GETTERS

    //MOVEMENT VARIABLES
    // FOOTSTEP COUNTER
    protected const float _footstepsInterval = 0.25f;
    protected float _footstepstimer;

    public float BuffTime;

    public virtual void Awake() {
        Physics2D.IgnoreLayerCollision(11, 11, true);    //Gets rid of friendly fire

        //SETTERS
        this.PhotonView = GetComponent<PhotonView>();
        Rb = GetComponent<Rigidbody2D>();
        Anim = GetComponent<Animator>();
        Col = GetComponent<Collider2D>();
        Spr = GetComponent<SpriteRenderer>();
        Tr = transform;

        //HORDE STATUS
        currentHP = maxHP;
    }

    public virtual void Start() {

    }

    /// <summary>
    /// Called after spawning. A left-facing enemy gets its speed negated and its sprite mirrored.
    /// StartMoveSpeed then stores the signed value, so a later restore keeps the walking direction.
    /// </summary>
    public void ForceStart(bool isFacingLeft, Transform gate) {
        IsFacingLeft = isFacingLeft;
        Gate = gate;

        if(IsFacingLeft) {
            moveSpeed *= -1;
            Spr.flipX = true;
        }

        StartMoveSpeed = moveSpeed;

        //ORDER BY Y POSITION TO ACHIEVE ISOMETRIC VIEW
        Spr.sortingOrder = Mathf.Abs(Mathf.RoundToInt((transform.position.y - 100) * 100));
    }

    /// <summary>
    /// Skipped once dead so that the "Castle" layer and order -50 set by Death are not overwritten
    /// every frame.
    /// </summary>
    public virtual void LateUpdate() {
        if (IsDead) {
            return;
        }
        //ORDER BY Y POSITION TO ACHIEVE ISOMETRIC VIEW
        Spr.sortingOrder = Mathf.Abs(Mathf.RoundToInt((transform.position.y - 100) * 100));
    }

    //MOVE SPEED
    public virtual void BuffedMoveSpeed(float percentage) {
        // The base version only plays the buff sound; overrides change the actual speed.
        AudioManager.Instance.PlayEvent("Bannerman_Buff_Allies", gameObject);
    }
    public virtual void NormalMoveSpeed() {
    }
    public virtual void NerfedMoveSpeed(float percentage) {
    }

    //ATTACK SPEED
    public virtual void BuffedAttackSpeed(float percentage) {
    }
    public virtual void NormalAttackSpeed() {
    }
    public virtual void NerfedAttackSpeed(float percentage) {
    }

    public virtual void MasterClientNerfAll(float atkSpeedPercentage, float moveSpeedPercentage) {
    }
    public virtual void MasterClientNerfMoveSpeed(float moveSpeedPercentage) {

    }
    public virtual void MasterClientBuffMoveSpeed(float moveSpeedPercentage) {

    }
    //honey
    public virtual void HoneyNerf(float atkSpeedPercentage, float moveSpeedPercentage) {
        // The flag stays set until UnHoney clears it.
        IsNerfedByHoney = true;
        AudioManager.Instance.PlayEvent("HoneyFlask_Enemy_Slowed", gameObject);
    }

    //END OF BUFFS / STATUS

    public virtual void Cheer() {
        Anim.SetBool("isCheering", true);
    }


    /// <summary>
    /// The base version only subtracts. HP is not clamped and can go below zero, and no death is
    /// triggered here.
    /// </summary>
    public virtual void TakeDamage(int hpLost, PlayerShot shot) {
        currentHP -= hpLost;
    }

    [PunRPC]
    public virtual void TakeDamage(int hpLost, int shotId) {
        currentHP -= hpLost;
    }

    public void UpdateStatistics(PlayerShot shot) {
        if (shot == null) {
            return;
        }

        // Exact runtime type comparison, so subclasses of the listed types and unlisted enemy
        // types add no statistic.
        System.Type type = GetType();
        // Unranged
        if (type == typeof(Swordsman) || type == typeof(Eskimo) || type == typeof(Zombie)) {
            shot.AddMeleeEnemyKilled();
        }
        // Ranged
        if (type == typeof(Archer) || type == typeof(WhaleHunter) || type == typeof(Skeleton)) {
            shot.AddRangedEnemyKilled();
        }
        // Bosses
        if (type == typeof(Ogre) || type == typeof(Troll) || type == typeof(Werewolf)) {
            shot.AddMiniBossKilled();
        }
        // Special
        if (type == typeof(Bannerman) || type == typeof(IceWitch) || type == typeof(MadScientist)) {
            shot.AddSpecialEnemyKilled();
        }
    }

    [PunRPC]
    public virtual void Death() {
        LevelManager.Instance.EnemyManagerInstance.EnemyDied();
        if (shadow != null) {
            shadow.SetActive(false);
        }

        //MAIN OBJECT
        int randNum = UnityEngine.Random.Range(-5, 5);
        float randMoveY = UnityEngine.Random.Range(3, 3.5f);
        float randDelay = UnityEngine.Random.Range(.8f, 1);
        int randClockWise = UnityEngine.Random.Range(0, 2); //0 = Clockwise, 1 = Anticlockwise

        // Physics is handed back and the collider is turned off so the falling body can no longer
        // be hit.
        Rb.isKinematic = false;
        Col.enabled = false;

        // The landing height is fixed before any tween moves the transform.
        float origY = Tr.position.y;

        // Timeline: X drifts for 1.1 s. Y rises over 0 to 0.35 s, falls to 0.2 below the start by
        // 0.7 s, bounces 0.5 up by 0.85 s and lands again at 1.0 s, which then starts DeathEnd.
        Tr.DOLocalMoveX(Tr.position.x + randNum, 1.1f);
        Tr.DOLocalMoveY(Tr.position.y + randMoveY, 0.35f).SetEase(Ease.OutQuad);
        Tr.DOLocalMoveY(origY - .2f, .35f).SetDelay(0.35f).SetEase(Ease.InQuad);
        Tr.DOLocalMoveY(Tr.position.y + 0.5f, 0.15f).SetDelay(0.7f).SetEase(Ease.OutQuad);
        Tr.DOLocalMoveY(origY - .2f, .15f).SetDelay(0.85f).SetEase(Ease.InQuad).OnComplete(DeathEnd);

        // The loop ends at the first failed roll, so the debris entries after it are never tried.
        for(int i = 0; i < debris.Length; i++) {
            int debrisTriggerChance = RandomGenerator.Range(0, 101);
            if(debrisTriggerChance > debrisPercentile) {
                break;
            }

            int _randNum = UnityEngine.Random.Range(-5, 5);
            float _randMoveY = UnityEngine.Random.Range(3, 3.5f);
            float _randDelay = UnityEngine.Random.Range(.8f, 1);
            int _randClockWise = UnityEngine.Random.Range(0, 2); //0 = Clockwise, 1 = Anticlockwise

            // Each piece follows the same arc shape as the body, with its own random offset, lift
            // and spin.
            GameObject d = Instantiate(debris[i].gameObject);
            d.transform.position = transform.position;
            d.transform.DOLocalMoveX(Tr.position.x + _randNum, 1.1f);
            d.transform.DOLocalMoveY(Tr.position.y + _randMoveY, 0.35f).SetEase(Ease.OutQuad);
            d.transform.DOLocalMoveY(origY - .2f, .35f).SetDelay(0.35f).SetEase(Ease.InQuad);
            d.transform.DOLocalMoveY(Tr.position.y + 0.5f, 0.15f).SetDelay(0.7f).SetEase(Ease.OutQuad);
            d.transform.DOLocalMoveY(origY - .2f, .15f).SetDelay(0.85f).SetEase(Ease.InQuad);

            // The piece fades over 1 s after a 2 s delay and is destroyed at about 3 s.
            d.GetComponent<SpriteRenderer>().DOFade(0f, 1f).SetDelay(2f).OnComplete(() => Destroy(d));
            d.GetComponent<SpriteRenderer>().sortingLayerName = "Castle";
            d.GetComponent<SpriteRenderer>().sortingOrder = -50;

            if (_randClockWise == 0) {
                d.transform.DORotate(new Vector3(0, 0, 720), _randDelay, RotateMode.FastBeyond360).SetEase(Ease.Linear);
            } else {
                d.transform.DORotate(new Vector3(0, 0, -720), _randDelay, RotateMode.FastBeyond360).SetEase(Ease.Linear);
            }
        }
        

        //MAIN ANIM
        if (randClockWise == 0) {
            // Two full turns either way. FastBeyond360 keeps the full 720 degrees instead of
            // taking the shortest path.
            Tr.DORotate(new Vector3(0, 0, 720), randDelay, RotateMode.FastBeyond360).SetEase(Ease.Linear);
        } else {
            Tr.DORotate(new Vector3(0, 0, -720), randDelay, RotateMode.FastBeyond360).SetEase(Ease.Linear);
        }
        Spr.sortingLayerName = "Castle";
        Spr.sortingOrder = -50;
        // Set only after the tweens are started; LateUpdate and other checks see the enemy as dead
        // from here on.
        IsDead = true;
        Rb.freezeRotation = false;
        Rb.velocity = Vector2.zero;
    }

    private void DeathEnd() {
        // Waits 1 s after landing, then fades the body over 1 s.
        Spr.DOFade(0f, 1f).SetDelay(1f).OnComplete(FadeDeathEnd);
    }

    private void FadeDeathEnd() {
        // Stops any tweens still targeting the sprite before the object goes away.
        DOTween.Kill(Spr);
        // Offline, the object is removed at once. Online, only the master client destroys it
        // through Photon, and other clients do nothing here.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
            DestroyImmediate(gameObject);
        }
        else if (PhotonNetwork.isMasterClient) {
            PhotonNetwork.Destroy(gameObject);
        }
    }

    public virtual void HoneyDrip() {

    }

    public virtual void UnHoney() {
        IsNerfedByHoney = false;
    }

    public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        // Values are read in exactly the order they are written; adding or reordering one field on
        // only one side breaks every later cast.
        if (stream.isWriting) {
            stream.SendNext(moveSpeed);
            stream.SendNext(Rb.velocity);
            stream.SendNext(Rb.isKinematic);
            stream.SendNext(Rb.freezeRotation);
            stream.SendNext(Col.enabled);
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            stream.SendNext(Spr.flipX);
            stream.SendNext(IsFacingLeft);
        }
        else {
            moveSpeed = (float)stream.ReceiveNext();
            Rb.velocity = (Vector2)stream.ReceiveNext();
            Rb.isKinematic = (bool)stream.ReceiveNext();
            Rb.freezeRotation = (bool)stream.ReceiveNext();
            Col.enabled = (bool)stream.ReceiveNext();
            transform.position = (Vector3)stream.ReceiveNext();
            transform.rotation = (Quaternion)stream.ReceiveNext();
            Spr.flipX = (bool)stream.ReceiveNext();
            IsFacingLeft = (bool)stream.ReceiveNext();
        }
    }

    public virtual void Surrender() {
        Anim.SetTrigger("isSurrender");
        // Resets any tint so the surrender animation shows in normal colours.
        Spr.color = Color.white;
    }

    public virtual void PreSurrender() {
        Anim.SetTrigger("isSurrendering");
        // Stops the enemy in place while the surrendering animation plays.
        Rb.velocity = Vector2.zero;
    }
}
