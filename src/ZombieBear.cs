/*
 * Acts as the hub of the zombie bear boss. Awake gathers the sibling components so the others can
 * reach each other through this one. Each frame it flips the sprite and, outside feral mode, casts
 * rays for cannonballs. A ray in front of the body switches the bear to defending while it is not
 * vulnerable. While it is vulnerable, a diagonal ray lets a cannonball damage it and spawn
 * zombies. It also toggles physics and colliders, and it fans Photon serialization out to each
 * component in a fixed order.
 */
using DG.Tweening;
using UnityEngine;

public class ZombieBear : MonoBehaviour
{
    public PhotonView PhotonView { get; set; }
    public Rigidbody2D Rigidbody2D { get; set; }
    public SpriteRenderer Sprite { get; set; }
    public Animator Anim { get; set; }
    public ZombieBearMovement Movement { get; set; }
    public ZombieBearStateManager StateManager { get; set; }
    public ZombieBearAttack Attack { get; set; }
    public ZombieBearDig Dig { get; set; }
    public ZombieBearLife Life { get; set; }
    public ZombieBearTransformation Transformation { get; set; }
    public ZombieBearSpawn Spawn { get; set; }
    public ZombieBearChicken Chicken { get; set; }
    public ZombieBearRage Rage { get; set; }
    public ZombieBearGraveSpawner GraveSpawner { get; set; }

    public LayerMask layersToCast;
    public Transform bearRaycastTr;

    public Sprite bipedalSprite;
    public Sprite feralSprite;

    public TeddyBearEnd teddyBearEnd;
    public Animator lightningBear;

    public Transform immuneSign;
    public GameObject whiteAura;

    /// <summary>
    /// This mirrors with facing: (-1.1, -2) when facing right and (1.1, -2) otherwise, aiming down
    /// and to one side of bearRaycastTr.
    /// </summary>
    public Vector2 RaycastDirection
    {
        get
        {
            if (Movement.isFacingRight) return new Vector2(-1.1f, -2.0f);
            else return new Vector2(1.1f, -2.0f);
        }
    }

    private void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
        Rigidbody2D = GetComponent<Rigidbody2D>();
        Sprite = GetComponent<SpriteRenderer>();
        Anim = GetComponent<Animator>();
        Movement = GetComponent<ZombieBearMovement>();
        StateManager = GetComponent<ZombieBearStateManager>();
        Attack = GetComponent<ZombieBearAttack>();
        Life = GetComponent<ZombieBearLife>();
        Dig = GetComponent<ZombieBearDig>();
        Transformation = GetComponent<ZombieBearTransformation>();
        Spawn = GetComponent<ZombieBearSpawn>();
        Chicken = GetComponent<ZombieBearChicken>();
        Rage = GetComponent<ZombieBearRage>();
        GraveSpawner = GetComponent<ZombieBearGraveSpawner>();
    }

    void Start()
    {
        // Registers this boss as one enemy with the level's enemy manager.
        LevelManager.Instance.EnemyManagerInstance.AddEnemy(1);
    }

    public void Intro()
    {
        StateManager.StartBoss();
    }

    void Update()
    {
        Sprite.flipX = !Movement.isFacingRight;

        // In feral mode neither cannonball check runs.
        if (StateManager.IsInFeralMode) return;

        Vector3 bipedalRayPos;
        // The 3-unit rightward ray starts 2 units above the bear. When facing left its start
        // shifts 2 units left, so it spans x-2 to x+1 instead of x to x+3.
        if (Movement.isFacingRight) bipedalRayPos = new Vector3(transform.position.x, transform.position.y + 2f, transform.position.z);
        else bipedalRayPos = new Vector3(transform.position.x - 2, transform.position.y + 2f, transform.position.z);
        RaycastHit2D bipedalHit = Physics2D.Raycast(bipedalRayPos, Vector2.right, 3f, layersToCast);

        Debug.DrawRay(bipedalRayPos, Vector2.right * 3f, Color.green);

        if (bipedalHit.collider != null && StateManager.IsVulnerable == false)
        {
            CannonBallBullet cb = bipedalHit.collider.GetComponent<CannonBallBullet>();

            // Any collider that is not a cannonball returns from Update here, so the
            // vulnerable-phase check below is also skipped this frame.
            if (cb == null)
                return;

            else if (StateManager.CurrentBipedalState == BipedalStates.RisingGraves)
                return;

            else if (StateManager.CurrentBipedalState == BipedalStates.TakingDamage)
                return;

            else
            {
                // A cannonball in front switches the bear to defending, unless it is rising graves
                // or already taking damage.
                StateManager.ChangeBipedalState(BipedalStates.Defending);
                AudioManager.Instance.PlayEvent("Teddy_Bear_Bipedal_Defending", gameObject);
            }
        }

        // The damage ray below runs only while the bear is vulnerable.
        if (StateManager.IsVulnerable == false)
            return;

        // Physics2D normalizes the direction, so the cast length is the vector's magnitude times
        // 5. That is sqrt(1.1² + 2²) ≈ 2.28, giving about 11.4 units. DrawRay with
        // RaycastDirection * 5 shows the same length.
        RaycastHit2D feralHit = Physics2D.Raycast(bearRaycastTr.position, RaycastDirection, RaycastDirection.magnitude * 5f, layersToCast);
        Debug.DrawRay(bearRaycastTr.position, RaycastDirection * 5, Color.red);

        if (feralHit.collider != null)
        {
            CannonBallBullet cb = feralHit.collider.GetComponent<CannonBallBullet>();

            if (cb == null)
                return;

            // A hit is ignored while the animator is heading back to bipedal form.
            if (Anim.GetBool("toBipedal"))
                return;

            CannonBallBullet bullet = feralHit.collider.GetComponent<CannonBallBullet>();
            bullet.BulletHit();

            Life.TakeDamage();
            Spawn.BearHitSpawnZombies();

            // After the bullet is consumed and the damage and zombie spawn are applied, the bear's
            // motion is halted.
            Rigidbody2D.velocity = Vector2.zero;
            AudioManager.Instance.PlayEvent("Teddy_Bear_Bipedal_Hit", gameObject);
        }
    }

    public void DisableCollisions()
    {
        // Kinematic mode stops physics from moving the body, and both form colliders are switched
        // off together.
        Rigidbody2D.isKinematic = true;
        StateManager.bipedalCollider2D.gameObject.SetActive(false);
        StateManager.feralCollider2D.gameObject.SetActive(false);
    }

    public void EnableCollisions()
    {
        Rigidbody2D.isKinematic = false;
        // The state manager chooses which form's collider becomes active again.
        StateManager.ActivateBearModeColliders();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // PhotonStream is written and read in sequence. Every client must call these components in
        // this same order, or the values are read into the wrong fields.
        Attack.SerializeState(stream, info);
        Chicken.SerializeState(stream, info);
        Dig.SerializeState(stream, info);
        Life.SerializeState(stream, info);
        Movement.SerializeState(stream, info);
        StateManager.SerializeState(stream, info);
        Spawn.SerializeState(stream, info);
        GraveSpawner.SerializeState(stream, info);
        Rage.SerializeState(stream, info);
        Transformation.SerializeState(stream, info);
    }
}
