/*
 * Gives the zombie bear its three attacks: a bipedal ranged throw, a bipedal melee swing and a
 * feral attack. Start picks one set of timings and damage values by player count. Each attack sets
 * the state back to Idle, plays an animation, waits a short delay and then damages the castle.
 * Offline the castle is damaged directly; online the damage goes through the master client's RPC.
 * Every hit is also added to the level statistics. Online, the master client creates the ranged
 * projectile as a networked object, and an RPC has every client animate it toward the gate.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class ZombieBearAttack : MonoBehaviour
{
    [System.Serializable]
    public class AttackVariables
    {
        public float bipedalAttackTime;
        public float feralAttackTime;

        public float bipedalMeleeAttackDamage;
        public float bipedalRangedAttackDamage;
        public float feralAttackDamage;
    }

    public GameObject projectilePrefab;
    /// <summary>
    /// Resources path used online, where the projectile must be a networked scene object rather
    /// than a local copy of projectilePrefab.
    /// </summary>
    private const string PREFAB_PATH = "Prefabs/Enemies/Punsylvania/Zombie Bear/PFAB_ZombieProjectile";

    /// <summary>
    /// These values are set once in Start from one of the four per-player-count sets, and the
    /// attacks read them from then on.
    /// </summary>
    public float currentBipedalAttackTime { get; set; }
    public float currentFeralAttackTime { get; set; }
    public float currentBipedalMeleeAttackDamage { get; set; }
    public float currentBipedalRangedAttackDamage { get; set; }
    public float crurentFeralAttackDamage { get; set; }

    public AttackVariables attackVariables1p;
    public AttackVariables attackVariables2p;
    public AttackVariables attackVariables3p;
    public AttackVariables attackVariables4p;

    private ZombieBear _bear;
    private ZombieBearStateManager _state;

    void Awake()
    {
        _bear = GetComponent<ZombieBear>();
    }

    void Start()
    {
        _state = _bear.StateManager;

        // Online, the count comes from Photon's player list. Offline, it is the number of selected
        // characters.
        int playerAmount = PhotonNetwork.connectionState != ConnectionState.Disconnected ? PhotonNetwork.playerList.Count() : GameManager.Instance.selectedCharacters.Count;

        // A count outside 1 to 4 matches no branch, and every value then stays at its default of
        // zero.
        if (playerAmount == 1)
        {
            currentBipedalAttackTime = attackVariables1p.bipedalAttackTime;
            currentFeralAttackTime = attackVariables1p.feralAttackTime;
            currentBipedalMeleeAttackDamage = attackVariables1p.bipedalMeleeAttackDamage;
            currentBipedalRangedAttackDamage = attackVariables1p.bipedalRangedAttackDamage;
            crurentFeralAttackDamage = attackVariables1p.feralAttackDamage;
        }
        else if (playerAmount == 2)
        {
            currentBipedalAttackTime = attackVariables2p.bipedalAttackTime;
            currentFeralAttackTime = attackVariables2p.feralAttackTime;
            currentBipedalMeleeAttackDamage = attackVariables2p.bipedalMeleeAttackDamage;
            currentBipedalRangedAttackDamage = attackVariables2p.bipedalRangedAttackDamage;
            crurentFeralAttackDamage = attackVariables2p.feralAttackDamage;
        }
        else if (playerAmount == 3)
        {
            currentBipedalAttackTime = attackVariables3p.bipedalAttackTime;
            currentFeralAttackTime = attackVariables3p.feralAttackTime;
            currentBipedalMeleeAttackDamage = attackVariables3p.bipedalMeleeAttackDamage;
            currentBipedalRangedAttackDamage = attackVariables3p.bipedalRangedAttackDamage;
            crurentFeralAttackDamage = attackVariables3p.feralAttackDamage;
        }
        else if (playerAmount == 4)
        {
            currentBipedalAttackTime = attackVariables4p.bipedalAttackTime;
            currentFeralAttackTime = attackVariables4p.feralAttackTime;
            currentBipedalMeleeAttackDamage = attackVariables4p.bipedalMeleeAttackDamage;
            currentBipedalRangedAttackDamage = attackVariables4p.bipedalRangedAttackDamage;
            crurentFeralAttackDamage = attackVariables4p.feralAttackDamage;
        }
    }

    /// <summary>
    /// The state returns to Idle right away, while the throw itself lands later in the coroutine.
    /// </summary>
    public void BipedalRangedAttack() 
    {
        StartCoroutine(RangedAttackCoroutine());
        _state.ChangeBipedalState(BipedalStates.Idle);

    }

    public IEnumerator RangedAttackCoroutine()
    {
        _bear.Anim.SetTrigger("attack");

        // The 0.4 second wait lets the attack animation reach its throw before the projectile
        // appears.
        yield return new WaitForSeconds(0.4f);

        SpawnProjectile();
    }

    public void SpawnProjectile()
    {
        // The landing point is scattered by up to 0.6 units vertically and 0.2 units horizontally
        // around the current gate.
        float endPosY = Random.Range(-0.1f, 0.5f);
        float randomX = Random.Range(-0.2f, 0.0f);
        // The target is pulled 0.4 units against the bear's horizontal travel. Example: gate at x
        // = 10 and a positive velocity give Sign = 1, so endPosX falls between 9.4 and 9.6.
        // Unity's Mathf.Sign returns 1 for zero.
        float endPosX = _bear.Movement.CurrentGate.transform.position.x - Mathf.Sign(_bear.Movement.BipedalVelocity.x) * 0.4f + randomX;

        var arrowEndPos = new Vector2(endPosX, _bear.Movement.CurrentGate.transform.position.y + endPosY);

        // Offline, a plain local instance is animated straight away.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            GameObject projectile = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
            OnProjectileSpawned(projectile, arrowEndPos);
        }
        else
        {
            // Only the master client creates the networked projectile. The RPC then has every
            // client, the master included, run the flight animation.
            if (PhotonNetwork.isMasterClient)
            {
                var projectile = PhotonNetwork.InstantiateSceneObject(PREFAB_PATH, transform.position, Quaternion.identity, 0, null);
                var projectileId = projectile.GetComponent<PhotonView>().viewID;

                _bear.PhotonView.RPC("OnProjectileSpawned", PhotonTargets.All, projectileId, arrowEndPos);
            }
        }
    }

    /// <summary>
    /// This is the local overload. The RPC overload below does the same work, starting from a view
    /// id.
    /// </summary>
    public void OnProjectileSpawned(GameObject projectile, Vector2 arrowEndPos)
    {
        // The horizontal move takes 0.5 seconds and the vertical drop, to 0.3 below the target,
        // takes 0.45 seconds. The hit fires when the horizontal move finishes.
        projectile.transform.DOMoveX(arrowEndPos.x, 0.5f).SetEase(Ease.OutSine).OnComplete(OnProjectileHit);
        projectile.transform.DOMoveY(arrowEndPos.y - 0.3f, 0.45f).SetEase(Ease.Linear);
        AudioManager.Instance.PlayEvent("Teddy_Bear_Bipedal_Attack", gameObject);

        // The projectile's scale and spin direction follow the bear's sprite flip, so it tumbles
        // toward the side the bear faces.
        if (_bear.Sprite.flipX == false)
        {
            projectile.transform.localScale = new Vector3(1, 1, 1);
            projectile.transform.DORotate(new Vector3(0, 0, -720), 0.45f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
        }
        else
        {
            projectile.transform.localScale = new Vector3(-1, 1, 1);
            projectile.transform.DORotate(new Vector3(0, 0, 720), 0.45f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
        }

        // Offline, the projectile is destroyed 2 seconds after launch, well after its 0.5 second
        // flight.
        Destroy(projectile.gameObject, 2f);
    }

    [PunRPC]
    public void OnProjectileSpawned(int projectileViewId, Vector2 arrowEndPos)
    {
        var projectile = PUN_PhotonObjectFinder.FindViewGameObject(projectileViewId);

        projectile.transform.DOMoveX(arrowEndPos.x, 0.5f).SetEase(Ease.OutSine).OnComplete(OnProjectileHit);
        projectile.transform.DOMoveY(arrowEndPos.y - 0.3f, 0.45f).SetEase(Ease.Linear);
        AudioManager.Instance.PlayEvent("Teddy_Bear_Bipedal_Attack", gameObject);

        if (_bear.Sprite.flipX == false)
        {
            projectile.transform.localScale = new Vector3(1, 1, 1);
            projectile.transform.DORotate(new Vector3(0, 0, -720), 0.45f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
        }
        else
        {
            projectile.transform.localScale = new Vector3(-1, 1, 1);
            projectile.transform.DORotate(new Vector3(0, 0, 720), 0.45f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
        }

        // Networked objects are removed through PhotonNetwork.Destroy, so only the master client
        // schedules the cleanup.
        if (PhotonNetwork.isMasterClient)
        {
            StartCoroutine(DestroyOnline(projectile));
        }
    }

    /// <summary>
    /// Waits the same 2 seconds as the offline path before removing the projectile across the
    /// network.
    /// </summary>
    IEnumerator DestroyOnline(GameObject projectile)
    {
        yield return new WaitForSeconds(2.0f);
        PhotonNetwork.Destroy(projectile);
    }

    /// <summary>
    /// Called when the horizontal flight tween completes. It applies the ranged damage at the
    /// bear's position and records it in the level statistics.
    /// </summary>
    public void OnProjectileHit()
    {
        AudioManager.Instance.PlayEvent("Archer_Arrow_Impact", gameObject);

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            LevelManager.Instance.CastleTakeDamage(currentBipedalRangedAttackDamage, transform.position);
        }
        else LevelManager.Instance.MasterClientRpcTakeDamage(currentBipedalRangedAttackDamage, transform.position);

        FindObjectOfType<LevelStatistics>().AddDamageToBear(currentBipedalRangedAttackDamage);;
    }

    /// <summary>
    /// The state goes back to Idle before the swing, and the damage arrives 0.5 seconds later in
    /// the coroutine.
    /// </summary>
    public void BipedalMeleeAttack()
    {
        AudioManager.Instance.PlayEvent("Teddy_Bear_Feral_Attack", gameObject, 0.15f);
        _state.ChangeBipedalState(BipedalStates.Idle);
        StartCoroutine(BipedalMeleeAttackCoroutine());
    }

    private IEnumerator BipedalMeleeAttackCoroutine()
    {
        _bear.Anim.SetTrigger("attack");

        yield return new WaitForSeconds(0.5f);

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            LevelManager.Instance.CastleTakeDamage(currentBipedalMeleeAttackDamage, transform.position);
        }
        else LevelManager.Instance.MasterClientRpcTakeDamage(currentBipedalMeleeAttackDamage, transform.position);

        FindObjectOfType<LevelStatistics>().AddDamageToBear(currentBipedalMeleeAttackDamage);
    }

    /// <summary>
    /// The feral state is set to Idle right after the coroutine starts. The damage lands 0.5
    /// seconds later, while the animator shows attacking instead of walking.
    /// </summary>
    public void FeralAttack()
    {
        AudioManager.Instance.PlayEvent("Teddy_Bear_Feral_Attack", gameObject, 0.15f);
        StartCoroutine(FeralAttackCoroutine());
        _state.ChangeFeralState(FeralStates.Idle);
    }

    private IEnumerator FeralAttackCoroutine()
    {
        _bear.Anim.SetBool("isAttacking", true);
        _bear.Anim.SetBool("isWalking", false);

        yield return new WaitForSeconds(0.5f);

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            LevelManager.Instance.CastleTakeDamage(crurentFeralAttackDamage, transform.position);
        }
        else LevelManager.Instance.MasterClientRpcTakeDamage(crurentFeralAttackDamage, transform.position);

        FindObjectOfType<LevelStatistics>().AddDamageToBear(crurentFeralAttackDamage);

        // Clearing the flag lets the animator leave the attacking pose once the damage is applied.
        _bear.Anim.SetBool("isAttacking", false);
    }

    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting == true)
        {
        }
    }
}
