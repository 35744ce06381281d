/*
 * Drives a thrown egg item that, once upgraded, acts as a walking chicken. Awake keeps the
 * Animator off until OnItemUpgraded turns it on. Each FixedUpdate casts 2D rays to read the
 * ground, treadmill, wall and foot-level state. When the chicken is grounded, off a treadmill and
 * tangible, it gets a constant horizontal velocity and footstep sounds. Turn flips the sprite and
 * the speed sign together under a half-second cooldown, and Tangible and Intangible switch physics
 * and layers as the item is dropped or grabbed.
 */
using UnityEngine;

public class EggIten : ItemBullet {

    [Header("Chicken Variables")]
    public float chickenSpeed;
    public float footstepsInterval;

    public Animator Anim { get; set; }

    public LayerMask groundLayer;

    /// <summary>
    /// isGrounded is written only inside the UpgradesIndex == 1 block, so before the upgrade it
    /// stays false and the walking block in FixedUpdate never runs.
    /// </summary>
    private bool isGrounded, isTurning;
    /// <summary>
    /// turnTime counts seconds since the last Turn; while isTurning is set, further turns are
    /// blocked until turnTime reaches 0.5.
    /// </summary>
    private float turnTime;

    private bool isTreadmill;


    /// <summary>
    /// Accumulates fixed-step time between footstep sounds and is reset to 0 each time one plays.
    /// </summary>
    private float _footstepsTimer;


    public override void Awake()
    {
        base.Awake();
        Anim = GetComponent<Animator>();
        // The Animator stays disabled until OnItemUpgraded, so the plain egg plays no chicken
        // animation; later SetBool calls check Anim.enabled first.
        Anim.enabled = false;
    }

    public override void FixedUpdate()
	{
        base.FixedUpdate();

        // The head probe sits 0.2 above the pivot for side checks; the two foot probes sit 0.6 to
        // each side and 0.7 below.
        var raycastHeadPosition = new Vector3(tr.position.x, tr.position.y + .2f, tr.position.z);
        var raycastLeftPosition = new Vector3(tr.position.x - 0.6f, tr.position.y - .7f, tr.position.z);
        var raycastRightPosition = new Vector3(tr.position.x + 0.6f, tr.position.y - .7f, tr.position.z);

        RaycastHit2D[] hits = Physics2D.RaycastAll(tr.position, Vector2.down, 0.5f);

        // Uses isGrounded from the previous step. Any TreadmillEffector hit stops the loop with
        // isTreadmill true; a hit list without one leaves it false, and an empty list leaves it
        // unchanged.
        if(isGrounded)
        {
            for (int i = 0; i < hits.Length; ++i)
            {
                if (hits[i].transform.GetComponent<TreadmillEffector>())
                {
                    isTreadmill = true;
                    Anim.SetBool("isWalking", false);
                    break;
                }
                else
                {
                    isTreadmill = false;
                }
            }
        }

        // Only the upgraded form (index 1) senses ground and turns.
        if (UpgradesIndex == 1)
        {
            if (Physics2D.Raycast(tr.position, Vector2.down, 0.5f, groundLayer))
            {
                isGrounded = true;
            }
            else
            {
                isGrounded = false;
            }

            // A ground-layer collider within 0.6 at head height on either side, or no ground-layer
            // collider within 0.1 outward from a foot probe, calls Turn; several of these in one
            // step still flip once, because Turn returns while isTurning is set.
            if (Physics2D.Raycast(raycastHeadPosition, Vector2.right, 0.6f, groundLayer))
            {
                Turn();
            }
            if (Physics2D.Raycast(raycastHeadPosition, Vector2.left, 0.6f, groundLayer))
            {
                Turn();
            }
            if (!Physics2D.Raycast(raycastRightPosition, Vector2.right, 0.1f, groundLayer))
            {
                Turn();
            }
            if (!Physics2D.Raycast(raycastLeftPosition, Vector2.left, 0.1f, groundLayer))
            {
                Turn();
            }

            Debug.DrawRay(raycastHeadPosition, Vector2.right * 0.6f, Color.red);
            Debug.DrawRay(raycastHeadPosition, Vector2.left * 0.6f, Color.red);
            Debug.DrawRay(raycastRightPosition, Vector2.right * 0.1f, Color.red);
            Debug.DrawRay(raycastLeftPosition, Vector2.right * 0.1f, Color.red);

            if (isTurning)
            {
                // Inside FixedUpdate Time.deltaTime returns the fixed step, so with a 0.02 s step
                // the cooldown ends after about 25 steps.
                turnTime += Time.deltaTime;
                if (turnTime >= 0.5f)
                {
                    isTurning = false;
                    turnTime = 0;
                }
            }
        }

        // Intangible disables trig, so a grabbed chicken never drives its own velocity.
        if (isGrounded && !isTreadmill && trig.enabled)
		{
            // Replaces the whole velocity, which zeroes any vertical speed while walking.
            rb.velocity = new Vector2(chickenSpeed, 0);

            _footstepsTimer += Time.fixedDeltaTime;
            // Example: with footstepsInterval 0.4 and 0.02 s steps, "Chicken_Walk" plays every 20
            // walking steps.
            if(_footstepsTimer >= footstepsInterval)
            {
                AudioManager.Instance.PlayEvent("Chicken_Walk", gameObject);
                _footstepsTimer = 0;
            }

            if(Anim.enabled)
                Anim.SetBool("isWalking", isGrounded);
        }

	}

    private void Turn()
    {
        if (isTurning)
        {
            return;
        }

        // Flipping the sprite and negating chickenSpeed together keeps the facing and the
        // direction of travel in step.
        Spr.flipX = !Spr.flipX;
        chickenSpeed *= -1;
        isTurning = true;
    }

    [PunRPC]
    public override void OnItemUpgraded()
    {
        base.OnItemUpgraded();

        // Turns on the chicken animations that Awake disabled.
        Anim.enabled = true;
    }

    public override void Tangible()
    {
        trig.enabled = true;
        rb.gravityScale = 3;
        rb.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
        // Index 0 puts the egg on the "Item" layer with sorting order 5; the upgraded chicken uses
        // "Chicken" and order 6, so it draws above.
        if(UpgradesIndex == 0)
            gameObject.layer = LayerMask.NameToLayer("Item");
        else
            gameObject.layer = LayerMask.NameToLayer("Chicken");

        Spr.sortingLayerName = "Player";
        if (UpgradesIndex == 0)
            Spr.sortingOrder = 5;
        else
            Spr.sortingOrder = 6;
    }

    public override void Intangible()
    {

        // While held it has zero gravity and continuous detection, and the "GrabbedItem" layer
        // keeps it apart from loose items.
        trig.enabled = false;
        rb.gravityScale = 0;
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        gameObject.layer = LayerMask.NameToLayer("GrabbedItem");
    }

    [PunRPC]
    public override void OnPlayerInteract(int playerId)
    {
        base.OnPlayerInteract(playerId);
        // Picking it up stops the walk animation when the Animator is on.
        if (Anim.enabled)
            Anim.SetBool("isWalking", false);
    }

    public override void Interact(PlayerInteractions player)
    {
        base.Interact(player);
        if (Anim.enabled)
            Anim.SetBool("isWalking", false);
    }
    [PunRPC]
    public override void OnItemDropped(int playerId, float horizontalThrowSpeed, float verticalThrowSpeed)
    {
        base.OnItemDropped(playerId, horizontalThrowSpeed, verticalThrowSpeed);
    }
}
