/*
 * Handles what a player does with objects in the scene: choosing the nearest interactable, routing
 * the interact button to furnaces, workshops, storages, items, braziers, battery holders and
 * cannons, starting the work and cannon-cleaning poses, throwing the carried item, and entering or
 * leaving stairs through trigger contacts. FixedUpdate runs the selection pass, which narrows the
 * interactable list to the single closest object stored in ObjectSelected. Interact and DropItem
 * read that selection and the held Item. When connected to Photon, most actions pass the player's
 * view id so the objects can sync over the network. WaitForRpc sets WaitingForRpcResponse, which
 * blocks most interactions and drops until it clears.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerInteractions : MonoBehaviour
{
    /// <summary>
    /// Components are cached once in Awake from PlayerBase, so PlayerBase must have them set before
    /// this Awake runs.
    /// </summary>
    private PlayerInput _pInput;
    private PlayerMove _pMove;

    public Transform itemHolder;
    public GameObject playerWings;
    public GameObject rpcActionText;
    public Transform defaultItemHolder;
    public Transform waitressItemHolder;

    /// <summary>
    /// Start position of the active holder, captured by SetItemHolder; the battery position is
    /// derived from it.
    /// </summary>
    public Vector2 ItemHolderStartLocalPosition { get; set; }
    public Vector2 ItemHolderBatteryLocalPosition { get; set; }

    public PlayerBase PlayerBase { get; private set; }
    public PlayerController PlayerController { get; private set; }
    public PlayerStatistics PlayerStatistics { get; private set; }

    public Animator _animator { get; set; }

    public CannonBase Cannon { get; set; }
    public bool IsCarrying { get; set; }
    public bool CanDrop { get; set; }
    public bool StairsIgnoreCollision { get; set; }
    /// <summary>
    /// Set for a ping-based interval by WaitForRpc. While true, Interact stops after the
    /// treadmill-switch check and DropItem does nothing.
    /// </summary>
    public bool WaitingForRpcResponse { get; set; }

    private SpriteRenderer _renderer;
    private Collider2D _col;
    private Rigidbody2D _rb;
    
    private float _rbInitialGravity;
    private Collider2D _stairsCollider;

    public InteractableObject ObjectSelected { get; set; }
    public Item Item { get; set; }

    /// <summary>
    /// Transforms are removed from this list when their trigger is exited or when the matching item
    /// is dropped.
    /// </summary>
    private readonly List<Transform> interactables = new List<Transform>();
    /// <summary>
    /// Candidate objects for selection. CheckInteractivity adds entries without duplicates, and
    /// ObjectSelection trims the list to the chosen object on each physics step.
    /// </summary>
    private List<InteractableObject> interactableObjects = new List<InteractableObject>();

    public float RpcTimer { get; set; }

    void Awake()
    {
        PlayerBase = GetComponent<PlayerBase>();
        PlayerController = PlayerBase.PlayerController;
        PlayerStatistics = PlayerBase.PlayerStatistics;
        _pInput = PlayerBase.PlayerInput;
        _pMove = PlayerBase.PlayerMove;
        _renderer = PlayerBase.SpriteRenderer;
        _col = PlayerBase.Collider2D;
        _rb = PlayerBase.Rigidbody;
        _animator = PlayerBase.Animator;
    }

    void Start()
    {
        // Kept so that Work, CleanCannon and leaving stairs can restore normal gravity after
        // climbing set it to zero.
        _rbInitialGravity = _rb.gravityScale;
    }

    public void SetItemHolder()
    {
        // Character ID 11 uses the alternate holder transform; every other ID uses the default
        // one.
        itemHolder = PlayerBase.CharacterID != 11 ? defaultItemHolder : waitressItemHolder;
        PlayerBase.PlayerMove.HolderPosition = new Vector3(itemHolder.localPosition.x, itemHolder.localPosition.y, itemHolder.localPosition.z);
        ItemHolderStartLocalPosition = itemHolder.localPosition;
        // The battery position sits 0.185 units above the start position, so a start of (0.2, 0.5)
        // gives (0.2, 0.685).
        ItemHolderBatteryLocalPosition = new Vector2(ItemHolderStartLocalPosition.x, ItemHolderStartLocalPosition.y + 0.185f);
    }

    public Vector3 GetHolderFixedPosition()
    {
        // Mirrors the stored holder offset when the sprite faces left. For example, HolderPosition
        // (0.3, 0.5, 0) becomes (-0.3, 0.5, 0) when flipX is set.
        int xMultiplier = PlayerBase.SpriteRenderer.flipX ? -1 : 1;
        Vector3 holderPosition = _pMove.HolderPosition;
        return new Vector3(holderPosition.x * xMultiplier, _pMove.HolderPosition.y, _pMove.HolderPosition.z);
    }

    private void FixedUpdate()
    {
        ObjectSelection();
    }

    public void SetItem(int itemViewId)
    {
        // Searches every PhotonView in the scene for the matching view id. If a view is found but
        // has no Item, the current Item is left as it was.
        var view = FindObjectsOfType<PhotonView>().FirstOrDefault(i => i.viewID == itemViewId);

        if (view == null)
            Debug.LogError("Item wasn't found.");
        else if (view.GetComponent<Item>())
            Item = view.GetComponent<Item>();
    }

    public void Interact()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            // The treadmill switch is handled before the WaitingForRpcResponse check, so it still
            // reacts while a response is pending. There is no return, so later type checks still
            // run.
            if (ObjectSelected is TreadmillSwitch)
            {
                ObjectSelected.Interact(this);
            }

            if (WaitingForRpcResponse)
                return;

            if (ObjectSelected is Workstation)
            {
                if (ObjectSelected is Furnace)
                {
                    var furnace = (Furnace)ObjectSelected;

                    // Holding an item next to an empty furnace puts it in. Being empty-handed next
                    // to a full furnace takes the furnace's item. Any other combination does
                    // nothing but still returns.
                    if (Item != null && furnace.Item == null)
                    {
                        var itemViewId = Item.ItemViewId;
                        furnace.Interact(PlayerBase.PlayerViewId, itemViewId);
                    }
                    else if (Item == null && furnace.Item != null)
                    {
                        var itemViewId = furnace.Item.ItemViewId;
                        furnace.Interact(PlayerBase.PlayerViewId, itemViewId);
                    }
                    return;
                }

                if (ObjectSelected is Workshop)
                {
                    var workshop = (Workshop)ObjectSelected;

                    if (workshop.Item == null && Item != null)
                    {
                        // Only the millisecond part of the current time (0–999) is sent as the
                        // timing value.
                        float timingSync = System.DateTime.Now.Millisecond;
                        var itemViewId = Item.ItemViewId;
                        workshop.Interact(PlayerBase.PlayerViewId, itemViewId, timingSync);
                    }
                    else if (workshop.Item != null && Item == null)
                    {
                        float timingSync = System.DateTime.Now.Millisecond;
                        var itemViewId = workshop.Item.ItemViewId;
                        workshop.Interact(PlayerBase.PlayerViewId, itemViewId, timingSync);
                    }
                    return;
                }
            }

            // A Workstation that is neither a Furnace nor a Workshop skips the block above and
            // reaches these checks.
            if (ObjectSelected is Storage)
            {
                ObjectSelected.Interact(transform.position, PlayerBase.PlayerViewId);
            
                return;
            }

            if (ObjectSelected is DelayedStorage)
            {
                ObjectSelected.Interact(PlayerBase.PlayerViewId);
            
                return;
            }

            if (ObjectSelected is Item)
            {
                ObjectSelected.Interact(PlayerBase.PlayerViewId);
                return;
            }

            if (ObjectSelected is Brazier)
            {
                ObjectSelected.Interact(PlayerBase.PlayerViewId);
                return;
            }

            if (ObjectSelected is BatteryHolder)
            {
                ObjectSelected.Interact(PlayerBase.PlayerViewId);
                return;
            }

            if (ObjectSelected is CannonBase)
            {
                ObjectSelected.Interact(this);
                return;
            }

        }
        else if (ObjectSelected != null)
        {
            // When the state is anything other than Connected, the selected object is handed this
            // component directly instead of view ids.
            ObjectSelected.Interact(this);
        }
    }

    public void InteractWithCannon()
    {
        if (Cannon != null)
            Cannon.Interact(this);
    }

    public void Work()
    {
        // Calls the out overload and discards the sound index it picks.
        int soundId = Random.Range(0, 3);
        Work(out soundId);
    }

    public void Work(out int soundId)
    {
        if (ObjectSelected != null)
        {
            // A static flying object turns on wings, which makes the body kinematic so gravity
            // does not pull the player away while working.
            if (ObjectSelected.GetComponent<StaticFlyingObject>() != null)
            {
                ToggleWings(true);
            }

            if (ObjectSelected.GetComponent<FlyingObject>() != null && ObjectSelected is Workshop)
            {
                ToggleWings(true);
                // Parenting to a flying workshop makes the player move along with it during the
                // work animation.
                transform.SetParent(ObjectSelected.transform);
            }
        }

        // Stops motion, cancels any stair climb and blocks input, so the player stays in the craft
        // pose until other code unblocks input.
        _rb.velocity = Vector2.zero;
        _rb.gravityScale = _rbInitialGravity;

        _pMove.IsClimbingStairs = false;
        _renderer.sortingOrder = 2;

        _pInput.IsBlocked = true;
        _pMove.runEffect.Stop();

        _animator.SetBool("Craft", true);
        _animator.SetBool("StairsUp", false);
        _animator.SetBool("StairsDown", false);
        _animator.SetBool("JumpUp", false);

        // Random.Range with int arguments excludes the upper bound, so this is 0, 1 or 2. The same
        // value drives the animation variant and the returned sound id.
        int randomCraft = Random.Range(0, 3);
        _animator.SetInteger("randomCraft", randomCraft);
        soundId = randomCraft;
    }

    public void ToggleWings(bool active)
    {
        // Kinematic mode keeps physics forces off the body while the wings are shown.
        _rb.isKinematic = active;
        playerWings.SetActive(active);
    }
    
    public IEnumerator WaitForRpc(float itemUpgradeTime)
    {
        WaitingForRpcResponse = true;
        // Half the ping in seconds, bounded below by ping/2.5 and above by itemUpgradeTime. For a
        // 100 ms ping and an upgrade time of 2, the wait is 0.05 s. With an upgrade time of 0.02,
        // it is capped at 0.02 s.
        var pingInSeconds = Mathf.Clamp(((PhotonNetwork.GetPing() / 2f) / 1000), ((PhotonNetwork.GetPing() / 2.5f) / 1000), itemUpgradeTime);
        yield return new WaitForSeconds(pingInSeconds);
        WaitingForRpcResponse = false;
    }

    public void CleanCannon()
    {
        // Mirrors the start of Work but targets the Cannon and counts the cleaning in the player's
        // statistics. Unlike Work, it leaves the run effect playing.
        if (Cannon != null && Cannon.GetComponent<StaticFlyingObject>() != null)
        {
            ToggleWings(true);
        }

        _rb.velocity = Vector2.zero;
        _rb.gravityScale = _rbInitialGravity;
        _pMove.IsClimbingStairs = false;

        _renderer.sortingOrder = 2;

        _pInput.IsBlocked = true;
        
        _animator.SetBool("StairsUp", false);
        _animator.SetBool("StairsDown", false);
        _animator.SetBool("JumpUp", false);
        _animator.SetBool("CleaningCannon", true);
        PlayerStatistics.AddCannonCleaned();
    }

    public void CheckInteractivity(InteractableObject obj)
    {
        // An object already in the list is ignored, so each candidate appears at most once.
        for (var i = 0; i < interactableObjects.Count; i++)
        {
            if (obj == interactableObjects[i])
            {
                return;
            }
        }

        interactableObjects.Add(obj);
    }

    public void RemoveInteractivity(InteractableObject obj)
    {
        // Removal does not stop the loop, but CheckInteractivity keeps entries unique, so at most
        // one entry matches.
        for (var i = 0; i < interactableObjects.Count; i++)
        {
            if (obj == interactableObjects[i])
            {
                interactableObjects[i].Deselect();
                interactableObjects.RemoveAt(i);
            }
        }
    }

    public void DropItem()
    {
        // An item is only thrown when nothing is selected, so the interact button takes priority
        // over dropping.
        if (Item == null || ObjectSelected != null)
            return;

        if (WaitingForRpcResponse)
        {
            return;
        }

        IsCarrying = false;
        CanDrop = false;
        // The horizontal throw speed is 1.5 times the current walk velocity, and its sign follows
        // the stick direction.
        var horizontalSpeed = _pMove.MoveSpeed * _pMove.HorizontalSpeedMultiplier * 1.5f;
        float verticalSpeed;

        // Holding up past 0.3 boosts the throw. For example, a stick value of 0.4 gives ThrowForce
        // × 1.4, and 0.45 or more gives ThrowForce × 2.
        if(_pMove.VerticalSpeedMultiplier > .3f)
        {
            verticalSpeed = _pMove.characterSettings.ThrowForce * (1 + GetFixexThrowSpeed());
        }
        else if(_pMove.VerticalSpeedMultiplier < .2f && Mathf.Abs(_pMove.HorizontalSpeedMultiplier)<.1f)
        {
            verticalSpeed = 0;
        }
        else
        {
            verticalSpeed = _pMove.characterSettings.ThrowForce;

        }

        // This branch tests for Disconnected, while Interact tests for Connected. Any in-between
        // connection state takes the view-id path here.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            Item.Drop(this, horizontalSpeed, verticalSpeed);
        }
        else
        {
            var playerViewId = PlayerBase.PlayerViewId;
            Item.Drop(playerViewId, horizontalSpeed, verticalSpeed);
        }

        // The dropped item's transform is removed from the tracked interactables before the
        // reference is cleared.
        for (int i = 0; i < interactables.Count; i++)
        {
            if (Item.transform == interactables[i])
            {
                interactables.RemoveAt(i);
                break;
            }
        }

        if(Item is UpgradableItem)
        {
            var item = (UpgradableItem)Item;
            // A cursed upgradable item has its spell removed when it leaves the player's hands.
            if(item.IsUnderSpell) { item.UncurseItem(); }
        }

        Item = null;
    }

    private float GetFixexThrowSpeed()
    {
        // Caps the boost factor at 1 once the stick reaches 0.45. Below that, the raw vertical
        // input is used.
        if (_pMove.VerticalSpeedMultiplier >= .45f) { return 1; }

        return _pMove.VerticalSpeedMultiplier;
    }

    private void ObjectSelection()
    {
        // With no candidates left, the selection is cleared. The loops below then do nothing.
        if (interactableObjects.Count <= 0)
        {
            ObjectSelected = null;
        }

        float objDistance = Mathf.Infinity;
        for (var i = 0; i < interactableObjects.Count; i++)
        {
            if (interactableObjects[i] != null && interactableObjects[i].GetComponent<Item>())
            {
                var item = interactableObjects[i] as Item;

                // A candidate that was already picked up is deselected and removed, and the pass
                // ends early. The remaining entries are handled on the next physics step.
                if (item.IsPicked)
                {
                    interactableObjects[i].Deselect();
                    interactableObjects.RemoveAt(i);
                    return;
                }
            }

            if (interactableObjects[i] == null)
            {
                interactableObjects.RemoveAt(i);
                return;
            }

            // Select is called every time a closer object is found, so farther objects seen
            // earlier may also be selected. The second loop deselects them.
            var distance = Vector3.Distance(transform.position, interactableObjects[i].transform.position);
            if (distance < objDistance)
            {
                objDistance = distance;
                ObjectSelected = interactableObjects[i];

                ObjectSelected.Select();
            }
        }

        // Walks backwards so that RemoveAt does not shift entries still to be visited. After a
        // full pass, only the selected object remains in the list.
        for (var i = interactableObjects.Count - 1; i >= 0; i--)
        {
            if (ObjectSelected == null)
            {
                interactableObjects.RemoveAt(i);
                return;
            }

            if (ObjectSelected != interactableObjects[i])
            {
                interactableObjects[i].Deselect();
                interactableObjects.RemoveAt(i);
            }
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.GetComponent<Stairs>())
        {
            // Stairs contact is ignored while input is disabled.
            if (PlayerBase.PlayerInput.isDisabled) return;

            var stairs = other.GetComponent<Stairs>();
            _stairsCollider = stairs.col;
            // On the ladder body, a vertical input of at least 0.7 starts a climb. Pressing down
            // while grounded and blocked input are both ignored.
            if (!stairs.isTip)
            {
                if (Mathf.Abs(_pMove.VerticalSpeedMultiplier) >= .7f)
                {
                    if (_pMove.VerticalSpeedMultiplier <= -.7f && _pMove.IsGrounded)
                    {
                        return;
                    }
                    if (_pInput.IsBlocked)
                    {
                        return;
                    }
                    _pMove.IsClimbingStairs = true;
                    // Sorting order 0 draws the player behind the ladder. Zero gravity lets
                    // ClimbStairs control vertical speed, and the x position snaps to the ladder's
                    // center.
                    _renderer.sortingOrder = 0;
                    _rb.gravityScale = 0;
                    transform.position = new Vector3(other.transform.position.x, transform.position.y, transform.position.z);
                }
            }
            else
            {
                // At the top tip, pressing down (−0.4 or lower) turns off collision with the tip
                // collider so the player can pass through it.
                if (_pMove.VerticalSpeedMultiplier <= -.4f)
                {
                    StairsIgnoreCollision = true;

                    if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                    {
                        Physics2D.IgnoreCollision(_col, _stairsCollider, StairsIgnoreCollision);
                    }
                    else
                    {
                        // When online, the RPC makes every client ignore the collision against its
                        // own stored stairs collider.
                        PlayerBase.PhotonView.RPC("GoDownStairs", PhotonTargets.All, StairsIgnoreCollision);
                    }

                    _rb.gravityScale = 0;
                    _pMove.IsClimbingStairs = true;
                    _renderer.sortingOrder = 0;
                    // Clearing IsGrounded here keeps the player from being treated as standing on
                    // the tip right after starting down.
                    _pMove.IsGrounded = false;
                    transform.position = new Vector3(other.transform.position.x, transform.position.y, transform.position.z);
                }
            }

        }
    }

    [PunRPC]
    public void GoDownStairs(bool ignoreCollision)
    {
        // Remote clients may not have touched the stairs yet, so a missing collider skips the
        // call.
        if(_stairsCollider != null)
        {
            Physics2D.IgnoreCollision(_col, _stairsCollider, ignoreCollision);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        for (var i = 0; i < interactables.Count; i++)
        {
            if (other.transform == interactables[i])
            {
                interactables.RemoveAt(i);
                break;
            }
        }

        if (other.GetComponent<Stairs>())
        {
            var stairs = other.GetComponent<Stairs>();
            _stairsCollider = stairs.col;
            // Exiting a stairs platform keeps the current climb state.
            if (stairs.isStairsPlatform)
            {
                return;
            }
            if (stairs.isTip)
            {
                // Leaving the tip turns collision with it back on and forgets the collider, so
                // later GoDownStairs calls on this client have no effect until new stairs are
                // touched.
                StairsIgnoreCollision = false;
                if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                {

                    Physics2D.IgnoreCollision(_col, _stairsCollider, StairsIgnoreCollision);
                }
                else
                {
                    PlayerBase.PhotonView.RPC("GoDownStairs", PhotonTargets.All, StairsIgnoreCollision);

                }

                _stairsCollider = null;
                return;
            }
            else
            {
                // Leaving the ladder body restores gravity, draw order and the stair animation
                // flags.
                _rb.gravityScale = _rbInitialGravity;
                _pMove.IsClimbingStairs = false;
                _renderer.sortingOrder = 2;
                _animator.SetBool("StairsUp", false);
                _animator.SetBool("StairsDown", false);
                _animator.enabled = true;
            }
        }
    }

    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        // Reads must follow the same order and types as the writes. The holder position is
        // included only when itemHolder is set on both sides, otherwise the stream misaligns.
        if (stream.isWriting)
        {
            //bool
            stream.SendNext(IsCarrying);
            stream.SendNext(CanDrop);
            stream.SendNext(StairsIgnoreCollision);

            if (itemHolder != null)
                stream.SendNext(itemHolder.localPosition);
        }
        else
        {

            //bool
            IsCarrying = (bool)stream.ReceiveNext();
            CanDrop = (bool)stream.ReceiveNext();
            StairsIgnoreCollision = (bool)stream.ReceiveNext();

            if (itemHolder != null)
                itemHolder.localPosition = (Vector3)stream.ReceiveNext();
        }
    }
}
