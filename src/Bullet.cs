/*
 * Drives a fired projectile: it spins while in flight and starts its travel sound on the first
 * frame. On reaching the liquid-surface layer it stops physics, hides itself and shows its hit
 * particle, placed at the last area of effect it overlapped. Offline, destruction goes straight
 * through Unity; online, the owning client runs a delayed PhotonNetwork.Destroy. Velocity,
 * position and rotation are streamed over Photon.
 */
using UnityEngine;
using System.Collections;

public class Bullet : MonoBehaviour
{
    public ItemID itemId;
    public GameObject hitParticle;
    public GameObject cannonDirtyParticle;
    public Sprite cannonDirtySprite;
    public Sprite iconSprite;
    public RuntimeAnimatorController readySpriteAnim;

    public PhotonView PhotonView { get; set; }
    /// <summary>
    /// Reads the PhotonView cached in Awake, so it is only valid after Awake has run.
    /// </summary>
    public int BulletViewId => PhotonView.viewID;
    public int BulletOwnerId { get; set; }

    public SpriteRenderer spr { get; set; }
    protected Collider2D col { get; set; }
    public Rigidbody2D rb { get; set; }
    public Weapon Weapon { get; set; }
    public AreaOfEffect aoe { get; set; }
    protected bool _rotate = true;
    private bool IsPlayingTravelSound { get; set; }
    public bool IsBeingDestroyed { get; set; }

    public virtual void Awake () {
        
        PhotonView = GetComponent<PhotonView>();
        rb = GetComponent<Rigidbody2D> ();
        spr = GetComponent<SpriteRenderer> ();
        iconSprite = spr.sprite;
        col = GetComponent<Collider2D> ();
        hitParticle.SetActive(false);
        iconSprite = spr.sprite;
        
        IsPlayingTravelSound = false;
    }

    public virtual void Start () {
    }

    void Update ()
    {
        if (_rotate) {
            // Spins clockwise at 1000 degrees per second, scaled by frame time.
            transform.Rotate(Vector3.back * Time.deltaTime * 1000.0f);
        }

        if (!IsPlayingTravelSound)
        {
            IsPlayingTravelSound = true;
            PlayTravelSound();
        }
    }

    public virtual void BulletHit ()
    {
        PlayHitSound();
        // Turning off simulation and the collider freezes the bullet in place so it cannot trigger
        // again; the GameObject itself is not destroyed here.
        rb.isKinematic = true;
        rb.simulated = false;
        rb.velocity = Vector2.zero;
        spr.enabled = false;
        _rotate = false;
        transform.eulerAngles = Vector3.zero;
        col.enabled = false;

        // aoe is only set by OnTriggerStay2D; without one, the particle keeps its own position
        // relative to the bullet.
        if( aoe != null) {
            hitParticle.transform.position = aoe.transform.position;
        }
        hitParticle.SetActive(true);
    }

    public void PlayTravelSound()
    {
        AudioManager.Instance.PlayEvent("Cannonball_Travel", gameObject);
    }

    public void PlayHitSound()
    {
        switch (itemId)
        {
            case ItemID.CannonBall:
                AudioManager.Instance.PlayEvent("Cannonball_Hit_Ground", gameObject);
                break;
            case ItemID.Honeyflask:
                AudioManager.Instance.PlayEvent("HoneyFlask_Hit_Ground", gameObject);
                break;
            case ItemID.IceBullet:
                AudioManager.Instance.PlayEvent("WaterBalloon_Hit_Ground", gameObject);
                break;
            case ItemID.Chicken:
                AudioManager.Instance.PlayEvent("Chicken_Hit_Ground", gameObject);
                break;
        }

        // The travel sound is stopped for every item type, including types with no hit sound case.
        AudioManager.Instance.PlayEvent("Stop_Cannonball_Travel", this.gameObject);
    }

    public virtual void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.layer == 8) { //liquidsurface layer is 8, this prevents wall triggers (effect will not be trigger when hit a wall)
            BulletHit();
        }
    }

    public void OnTriggerStay2D(Collider2D other) {
        if ( other.GetComponent<AreaOfEffect>() ) {
            aoe = other.GetComponent<AreaOfEffect>();
        }
    }

    public void DestroySelf(float seconds)
    {   
        //IMPORTANT: Single player doesn't have PhotonView.isMine to gain ownership of the object
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            Destroy(gameObject, seconds);
            return;
        }

        if (IsBeingDestroyed) return;
        //IMPORTANT: Otherwise multiple PhotonViews will be subscribing to the coroutine, delaying destruction by (seconds * numberSubscribed)
        if (PhotonNetwork.player.ID == BulletOwnerId && PhotonView.isMine)
        {
            // IsBeingDestroyed is set inside the coroutine before the wait, so later calls return
            // early and only one destruction is queued.
            StartCoroutine (DestroySelfOnline (seconds));
        }
    }

    IEnumerator DestroySelfOnline (float seconds) {
        IsBeingDestroyed = true;
        yield return new WaitForSeconds( seconds );
        PhotonNetwork.Destroy (gameObject);
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // Values are read back in the same order they are written: velocity, position,
            // rotation. Changing one side without the other breaks the casts.
            stream.SendNext(rb.velocity);
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
        } else
        {
            rb.velocity = (Vector2)stream.ReceiveNext();
            transform.position = (Vector3)stream.ReceiveNext();
            transform.rotation = (Quaternion)stream.ReceiveNext();
        }
    }
}

/// <summary>
/// Pairs a launch velocity with a time value; both fields are fixed at construction.
/// </summary>
public struct BulletLaunchData
{
    public readonly Vector2 InitialVelocity;
    public readonly float Time;
    
    public BulletLaunchData(Vector2 initialVelocity, float time)
    {
        InitialVelocity = initialVelocity;
        Time = time;
    }
}
