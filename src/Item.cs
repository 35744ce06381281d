/*
 * A carriable object that players pick up, hold and throw, both offline and over Photon. Picking
 * it up parents it under the player's itemHolder and makes it intangible. Dropping it detaches it,
 * makes it tangible and sets a throw velocity. Each action has a local method for offline play and
 * an RPC version that every client runs, finding the player by view ID. While free, its trigger
 * offers it to nearby players, its physics state is streamed, and collisions with players' bodies
 * are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Item : InteractableObject
{
    public ItemID itemID;

    /// <summary>
    /// View ID of the carrying player; only the networked pickup sets it, and it is null again
    /// after a drop.
    /// </summary>
    public int? PlayerId { get; set; }
    public PlayerInteractions Player { get; set; }

    public Rigidbody2D rb { get; set; }
    public Transform tr { get; set; }
    public Collider2D trig {  get; set; }
    public Collider2D Collider2D { get; set; }

    public bool IsPicked { get; set; }

    public override void Awake()
    {
        base.Awake();

        rb = GetComponent<Rigidbody2D>();
        tr = GetComponent<Transform>();

        PhotonView.ownershipTransfer = OwnershipOption.Request;

        PlayerId = null;
        Player = null;

        // The trigger collider detects nearby players and the solid one does physics; if there is
        // more than one of either kind, the last one found is kept.
        Collider2D[] colliders = GetComponents<Collider2D>();
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].isTrigger)
            {
                trig = colliders[i];
            }
            else
            {
                Collider2D = colliders[i];
            }
        }
    }

    public override void Start()
    {
        base.Start();

        if (itemID == ItemID.Battery)
        {
            IsPicked = false;
        }
        // Players' colliders are ignored so the item cannot push or block them.
        foreach (PlayerBase p in GetCurrentPlayers())
        {
            Physics2D.IgnoreCollision(Collider2D, p.GetComponent<Collider2D>());
        }
        StartCoroutine(LateStart());
    }
    
    /// <summary>
    /// Polls once per frame until at least one player exists, then repeats the ignore step for
    /// players that appeared after Start.
    /// </summary>
    IEnumerator LateStart()
    {
        PlayerBase[] players = GetCurrentPlayers().ToArray();
        while (players.Length <= 0)
        {
            players = GetCurrentPlayers().ToArray();
            yield return new WaitForEndOfFrame();
        }
        foreach (PlayerBase p in players)
        {
            Physics2D.IgnoreCollision(Collider2D, p.GetComponent<Collider2D>());
        }
    }

    public virtual void FixedUpdate()
    {
        // While carried, the body is moved to the holder's position on each physics step.
        if (IsPicked && transform.parent != null)
        {
            rb.MovePosition(transform.parent.position);
        }
    }

    /// <summary>
    /// Free state: trigger on, gravity scale 3, discrete collision, Item layer and sorting order 5.
    /// </summary>
    public virtual void Tangible()
    {
        trig.enabled = true;
        rb.gravityScale = 3f;
        rb.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
        gameObject.layer = LayerMask.NameToLayer("Item");
        Spr.sortingLayerName = "Player";
        Spr.sortingOrder = 5;
        foreach (PlayerBase p in GetCurrentPlayers())
        {
            Physics2D.IgnoreCollision(Collider2D, p.GetComponent<Collider2D>());
        }
    }

    public virtual void Intangible()
    {
        // Held state: trigger off, no gravity, continuous collision and the GrabbedItem layer. A
        // battery is also raised 0.195 units within its holder.
        trig.enabled = false;
        rb.gravityScale = 0f;
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        if (itemID == ItemID.Battery)
        {
            transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y + 0.195f);
        }
        gameObject.layer = LayerMask.NameToLayer("GrabbedItem");
    }

    public override void Interact(int playerId)
    {
        // The caller takes ownership of the view before all clients run the pickup.
        PhotonView.TransferOwnership(PhotonNetwork.player);
        
        PhotonView.RPC("OnPlayerInteract", PhotonTargets.All, playerId);
    }

    public override void Interact(PlayerInteractions player)
    {
        // Ignored if the item is already held, so a second pickup cannot take it from its holder.
        if (IsPicked)
        {
            return;
        }

        tr.SetParent(player.itemHolder);
        IsPicked = true;
        Player = player;

        Spr.sortingLayerName = "Player";
        Spr.sortingOrder = -5;
        gameObject.layer = LayerMask.NameToLayer("GrabbedItem");

        player.IsCarrying = true;
        player.RemoveInteractivity(this);
        player.Item = this;

        PlayGrabSound();

        Intangible();
        Deselect();
    }

    [PunRPC]
    public virtual void OnPlayerInteract(int playerId)
    {
        if (IsPicked)
        {
            return;
        }

        PlayerInteractions player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);
        // Resets the holder to its fixed position before parenting, so the item lands at the same
        // hold point on every client.
        Physics2D.IgnoreCollision(Collider2D, player.GetComponent<Collider2D>());

        Transform itemHolder = player.itemHolder;

        Transform holder = player.itemHolder;
        holder.transform.localPosition = player.GetHolderFixedPosition();

        tr.SetParent(itemHolder);
        IsPicked = true;
        PlayerId = playerId;
        Player = player;

        Spr.sortingLayerName = "Player";
        Spr.sortingOrder = -5;
        gameObject.layer = LayerMask.NameToLayer("GrabbedItem");

        player.IsCarrying = true;
        player.RemoveInteractivity(this);
        player.Item = this;

        // The carrying player also receives the item's view ID.
        player.SetItem(ItemViewId);

        PlayGrabSound();

        Intangible();
        Deselect();
    }
    
    public void Drop(int playerId, float horizontalThrowSpeed, float verticalThrowSpeed)
    {
            // Online drop: every client runs OnItemDropped(int,...) with the same speeds.
            PhotonView.RPC("OnItemDropped", PhotonTargets.All, playerId, horizontalThrowSpeed, verticalThrowSpeed);
    }

    public void Drop(PlayerInteractions interactions, float horizontalThrowSpeed, float verticalThrowSpeed)
    {
        OnItemDropped(interactions, horizontalThrowSpeed, verticalThrowSpeed);
    }

    public virtual void OnItemDropped(PlayerInteractions interactions, float horizontalThrowSpeed, float verticalThrowSpeed)
    {
        Tangible();
        Deselect();
        tr.parent = null;
        IsPicked = false;
        Player = null;
        // Throw speeds become the velocity directly, e.g. (4, 2) sends the item right and up; the
        // gravity scale of 3 set by Tangible then pulls it down.
        rb.velocity = new Vector2(horizontalThrowSpeed, verticalThrowSpeed);
        transform.localScale = new Vector3(1, 1, 1);

        if (itemID == ItemID.Chicken)
        {
            AudioManager.Instance.PlayEvent("Chicken_Drop", gameObject);
        }
        else
        {
            AudioManager.Instance.PlayEvent("Throw", gameObject);
        }

        // DetachChildren frees everything under the holder, not only this item. CanDrop stays
        // false until a later pickup path such as DelayedStorage sets it again.
        interactions.itemHolder.DetachChildren();
        interactions.Item = null;
        interactions.CanDrop = false;
        interactions.IsCarrying = false;
        PlayerId = null;
    }

    [PunRPC]
    public virtual void OnItemDropped(int playerId, float horizontalThrowSpeed, float verticalThrowSpeed)
    {
        Tangible();
        Deselect();
        tr.parent = null;
        IsPicked = false;
        Player = null;
        rb.velocity = new Vector2(horizontalThrowSpeed, verticalThrowSpeed);
        transform.localScale = new Vector3(1, 1, 1);

        if (itemID == ItemID.Chicken)
        {
            AudioManager.Instance.PlayEvent("Chicken_Drop", gameObject);
        }
        else
        {
            AudioManager.Instance.PlayEvent("Throw", gameObject);
        }

        // Each client finds the dropping player by view ID.
        PlayerInteractions player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);
        player.itemHolder.DetachChildren();
        player.Item = null;
        player.CanDrop = false;
        player.IsCarrying = false;
        PlayerId = null;
    }



    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {

    }

    /// <summary>
    /// Offline, returns the GameManager's player list. Online, it matches each Photon player to a
    /// PlayerBase by owner ID and skips players whose object does not exist yet.
    /// </summary>
    public List<PlayerBase> GetCurrentPlayers()
    {
        bool isOffline = PhotonNetwork.connectionState == ConnectionState.Disconnected;
        if (isOffline)
        {
            return GameManager.Instance.players.ToList();
        }
        else
        {
            List<int> idPlayers = PhotonNetwork.playerList.Select(p => p.ID).ToList();
            List<PlayerBase> players = new List<PlayerBase>();

            foreach (int id in idPlayers)
            {
                // FindObjectsOfType runs once per player, so the cost grows with the player count
                // times the scene's PlayerBase objects.
                PlayerBase player = FindObjectsOfType<PlayerBase>().FirstOrDefault(p => p.PhotonView.ownerId == id);

                if (player == null)
                {
                    continue;
                }

                players.Add(player);
            }

            return players;
        }
    }

    public void PlayGrabSound()
    {
        switch (itemID)
        {
            case ItemID.RawBlackPowder:
                AudioManager.Instance.PlayEvent("PowderKeg_Grab_Item", gameObject);
                break;
            case ItemID.Honeycomb:
                AudioManager.Instance.PlayEvent("Beehive_Grab_Item", gameObject);
                break;
            case ItemID.Ore:
                AudioManager.Instance.PlayEvent("Mine_Grab_Item", gameObject);
                break;
            case ItemID.Torch:
                AudioManager.Instance.PlayEvent("FirePit_Grab_Item", gameObject);
                break;
            case ItemID.IceBullet:
                AudioManager.Instance.PlayEvent("Water_Tap_Grab_Item", gameObject);
                break;
            // The egg case requires an UpgradableItem component; at upgrade index 1 it plays the
            // chicken sound instead.
            case ItemID.Egg:
                if (GetComponent<UpgradableItem>().UpgradesIndex == 1)
                {
                    AudioManager.Instance.PlayEvent("Chicken_Grab", gameObject);
                }
                else
                {
                    AudioManager.Instance.PlayEvent("Henhouse_Get_Egg", gameObject);
                }
                break;
            default:
                AudioManager.Instance.PlayEvent("Grab", gameObject);
                break;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("ItemTransfer"))
        {
            // An ItemTransfer trigger snaps the item to its x position while keeping the item's
            // height and depth.
            tr.position = new Vector3(other.transform.position.x, tr.position.y, tr.position.z);
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Offered only while free and while the player is empty-handed; a held item is also
        // deselected.
        if (other.GetComponent<PlayerInteractions>())
        {
            PlayerInteractions playerInteractions = other.GetComponent<PlayerInteractions>();
            if (IsPicked)
            {
                Deselect();
                playerInteractions.RemoveInteractivity(this);

                return;
            }

            if (playerInteractions.IsCarrying)
            {
                playerInteractions.RemoveInteractivity(this);
                return;
            }

            playerInteractions.CheckInteractivity(this);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            PlayerInteractions playerInteractions = other.GetComponent<PlayerInteractions>();
            playerInteractions.RemoveInteractivity(this);

            Deselect();
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Nothing is written or read while the item is held on this client. Writer and reader must
        // keep the same seven values in the same order.
        if(IsPicked)
        {
            return;
        }

        if (stream.isWriting)
        {
            stream.SendNext(IsPicked);
            stream.SendNext(trig.enabled);
            stream.SendNext(transform.position);
            stream.SendNext(rb.velocity);
            stream.SendNext(Spr.sortingOrder);
            stream.SendNext(Spr.sortingLayerName);
            stream.SendNext(gameObject.layer);
        }
        else
        {
            IsPicked = (bool)stream.ReceiveNext();
            trig.enabled = (bool)stream.ReceiveNext();
            transform.position = (Vector3)stream.ReceiveNext();
            rb.velocity = (Vector2)stream.ReceiveNext();
            Spr.sortingOrder = (int)stream.ReceiveNext();
            Spr.sortingLayerName = (string)stream.ReceiveNext();
            gameObject.layer = (int)stream.ReceiveNext();
        }
    }
}
