/*
 * Lets a player inside its trigger run a timed action that ends with them holding a new item,
 * while a progress bar fills. Interact(PlayerInteractions) starts the action locally, and
 * Interact(int) sends an RPC so every client runs OnPlayerInteracted. While _isGettingItem is set,
 * Update advances the timer. When the timer is full, the offline path builds the item locally
 * through OnActionFinished(float). Online, the master network-instantiates the item and broadcasts
 * OnActionFinished(float,int). _player and _isGettingItem are shared by all these paths and are
 * cleared when the action finishes or the object is disabled.
 */
using UnityEngine;

public class DelayedStorage : InteractableObject
{
    /// <summary>
    /// Prefab key used only by SpawnItem, so the online path spawns the prefab found for
    /// ItemID.WaterBalloon while the offline path clones objectPrefab.
    /// </summary>
    public string PrefabName
    {
        get { return PUN_PrefabFinder.FindPrefab(ItemID.WaterBalloon, string.Empty); }
    }

    /// <summary>
    /// Cloned on the offline path and parented directly under the acting player.
    /// </summary>
    public GameObject objectPrefab;

    /// <summary>
    /// Seconds the action takes at full speed; it is also the divisor for the bar, so it must be
    /// above zero.
    /// </summary>
    public float timeToGetItem;
    private float _Timer = 0;

    public bool isSlowed;
    /// <summary>
    /// Share of speed removed while isSlowed is set: 0 gives full speed and 100 stops the timer.
    /// </summary>
    [Range(0f, 100f)]
    public int slowPercentage;

    public Transform bar;
    public GameObject barParent;

    private bool _isGettingItem = false;
    private PlayerInteractions _player = null;
    private Animator Anim;

    public override void Awake()
    {
        base.Awake();
        Anim = GetComponent<Animator>();
    }

    private void Update()
    {
        if(_isGettingItem)
        {
            if(isSlowed)
            {
                // Example: slowPercentage 25 scales each frame's deltaTime by (100-25)/100 = 0.75,
                // so a 2 s action takes about 2.67 s. The 100f divisor keeps the division in
                // floating point.
                _Timer += Time.deltaTime * ((100 - slowPercentage) / 100f);
            }
            else
            {
                _Timer += Time.deltaTime;
            }

            float scaleX = bar.localScale.x;
            // The bar's x scale is the fraction done, e.g. 1.5 s of a 3 s action gives 0.5. It can
            // pass 1 slightly on the last frame because the timer overshoots.
            scaleX = _Timer / timeToGetItem;
            bar.localScale = new Vector3(scaleX, bar.localScale.y, bar.localScale.z);

            if (_Timer >= timeToGetItem)
            {
                // Offline there is no master client, so the item is built locally. Online,
                // SpawnItem returns at once on every client but the master.
                bool isOffline = PhotonNetwork.connectionState == ConnectionState.Disconnected;

                if (isOffline)
                {
                    OnActionFinished(scaleX);
                }
                else
                {
                    SpawnItem(scaleX);
                }
            }
        }
    }

    public override void Interact(PlayerInteractions player)
    {
        // Ignored while disabled or while an action is running, so a second press cannot restart
        // the timer or replace _player.
        if(IsDisabled || _isGettingItem)
        {
            return;
        }

        AudioManager.Instance.PlayEvent("Water_Tap_Grab_Item", gameObject);

        _player = player;
        _isGettingItem = true;

        barParent.SetActive(true);
        _player.Work();

        // CraftBalloon is cleared again on the acting player when the action completes.
        _player._animator.SetBool("CraftBalloon", true);
        Anim.enabled = true;
        Anim.SetBool("isBeingUsed", true);
    }

    public override void Interact(int playerId)
    {
        if (IsDisabled || _isGettingItem)
        {
            return;
        }

        // Online entry point: the start is routed through the server to all clients, so each
        // client's OnPlayerInteracted sets up the same state.
        PhotonView.RPC("OnPlayerInteracted", PhotonTargets.AllViaServer, playerId);
    }

    [PunRPC]
    public void OnPlayerInteracted(int playerId)
    {
        // Rechecked on each receiving client, because two start requests can be sent before either
        // arrives; the later one is dropped.
        if (IsDisabled || _isGettingItem)
        {
            return;
        }

        PlayerInteractions player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);

        AudioManager.Instance.PlayEvent("Water_Tap_Grab_Item", gameObject);
        _player = player;
        _player._animator.SetBool("CraftBalloon", true);
        _isGettingItem = true;

        barParent.SetActive(true);
        _player.Work();

        Anim.enabled = true;
        Anim.SetBool("isBeingUsed", true);
    }

    public override void Disable()
    {
        base.Disable();
        // Cancels a running action: the player regains movement, the timer returns to zero and the
        // bar is hidden, so the next Interact starts fresh.
        if(_player != null)
        {
            _player.PlayerController.EnableMovement();
            _player = null;
            _isGettingItem = false;
            _Timer = 0;
            barParent.SetActive(false);
            Anim.SetBool("isBeingUsed", false);
        }

        // The animator is switched off whether or not a player was using the storage.
        Anim.enabled = false;
    }

    public override void Enable()
    {
        base.Enable();

        // Turns the animator back on only if isBeingUsed is clear, which Disable has already
        // ensured for a cancelled action.
        if (!Anim.GetBool("isBeingUsed"))
        {
            Anim.enabled = true;
        }
    }

    private void OnActionFinished(float scaleX)
    {
        // Offline completion: the clone sits at the player's origin and is handed to the player
        // through its own Interact, which makes it the carried item.
        GameObject instance = Instantiate(objectPrefab, 
            Vector3.zero, Quaternion.identity, _player.transform);
        instance.transform.localPosition = Vector3.zero;
        instance.GetComponent<InteractableObject>().Interact(_player);

        // Clearing the flag first keeps Update from firing completion again on the next frame.
        _isGettingItem = false;
        _Timer = 0;

        barParent.SetActive(false);
        // The bar keeps its final scale while hidden; the next action overwrites it on its first
        // frame.
        bar.localScale = new Vector3(scaleX, bar.localScale.y, bar.localScale.z);
        Anim.SetBool("isBeingUsed", false);

        // The player stops offering this storage as a target, gets movement back and may drop
        // again.
        _player.RemoveInteractivity(this);
        _player.PlayerController.EnableMovement();
        _player.CanDrop = true;

        _player.PlayerStatistics.AddSpawnedWaterBalloon();
        _player._animator.SetBool("CraftBalloon", false);
        _player = null;

        Deselect();
    }

    public void SpawnItem(float scaleX)
    {
        // Other clients keep waiting and finish only when the master's RPC arrives.
        if(!PhotonNetwork.isMasterClient)
        {
            return;
        }

        GameObject item = PhotonNetwork.Instantiate(PrefabName, Vector3.zero, 
            Quaternion.identity, 0);
        // The view ID lets every client find the same spawned object.
        int itemId = item.GetComponent<PhotonView>().viewID;

        // With the timer back at zero, the master's next Update cannot pass the completion check
        // again.
        _Timer = 0;
        PhotonView.RPC("OnActionFinished", PhotonTargets.All, scaleX, itemId);
    }

    [PunRPC]
    public void OnActionFinished(float scaleX, int itemId)
    {
        // Networked completion on each client: the spawned item is found by view ID, started by
        // hand, parented to the player's itemHolder and picked up through its Interact.
        Item item = PUN_PhotonObjectFinder.FindViewWithComponent<Item>(itemId);
        item.Start();
        item.transform.SetParent(_player.itemHolder);
        item.transform.localPosition = Vector3.zero;
        item.Interact(_player);

        _player.RemoveInteractivity(this);
        _player.PlayerController.EnableMovement();

        _player.PlayerStatistics.AddSpawnedWaterBalloon();
        _player.CanDrop = true;
        _player._animator.SetBool("CraftBalloon", false);
        _player = null;

        Deselect();

        // Runs the same cleanup as the offline path on every client, so all clients agree the
        // storage is free.
        _isGettingItem = false;
        _Timer = 0;

        barParent.SetActive(false);
        bar.localScale = new Vector3(scaleX, bar.localScale.y, bar.localScale.z);
        Anim.SetBool("isBeingUsed", false);
    }

    void OnTriggerStay2D(Collider2D other)
    {
        // While a player stands inside, the storage is offered only when no action is running, it
        // is enabled and the player is empty-handed; otherwise it is withdrawn.
        if(other.GetComponent<PlayerInteractions>())
        {
            PlayerInteractions playerInteractions = other.GetComponent<PlayerInteractions>();

            if(_isGettingItem)
            {
                playerInteractions.RemoveInteractivity(this);
                return;
            }

            if (IsDisabled)
            {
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
}
