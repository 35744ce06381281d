/*
 * Hands out items from a supply point that players walk up to. Offline, Interact(player)
 * instantiates the local prefab under the player and hands it over directly. Online,
 * Interact(position, playerId) network-instantiates the prefab found by item ID and scene and
 * attaches it to the player's item holder. It then broadcasts an RPC so every client counts the
 * spawn in that player's statistics. Trigger callbacks offer interaction only while the storage is
 * enabled and the player is not carrying anything.
 */
using System.Linq;
using UnityEngine;


[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(PhotonView))]
public class Storage : InteractableObject
{
    public GameObject objectPrefab;
    public ItemID StorageItemId;

    private Animator _anim; 

    /// <summary>
    /// Resolved on each use from the storage's item ID and the active scene name.
    /// </summary>
    private string PrefabName => PUN_PrefabFinder.FindPrefab(StorageItemId, SceneManagerHelper.ActiveSceneName);

    public override void Awake()
    {
        base.Awake();
        _anim = GetComponent<Animator>();
    }
    
    public override void Interact(Vector3 position, int playerId)
    {
        
        PlayerInteractions player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);
        
        // Requests are ignored while the player still awaits an earlier RPC reply, so a pending
        // request does not spawn a second item.
        if(player.WaitingForRpcResponse) return;

        InstantiateStorageItem(position, playerId);
    }

    public override void Start()
    {
        base.Start();
        if (StorageItemId == ItemID.Egg)
        {
            AudioManager.Instance.PlayEvent("Henhouse_Idle", gameObject);
        }else if (StorageItemId == ItemID.Honeycomb)
        {
            AudioManager.Instance.PlayEvent("Beehive_Idle_Sounds", gameObject);            
        }
    }

    [PunRPC]
    public void InstantiateStorageItem(Vector3 position, int playerId)
    {
        
        GameObject tempGameObject = PhotonNetwork.Instantiate(PrefabName,
            position,
            Quaternion.identity,
            0);
        int viewId = tempGameObject.GetComponent<PhotonView>().viewID;
        // The spawned object's PhotonView ID is passed as the item argument, so the item can be
        // looked up by its view.
        OnStorageItemSpawned(position, playerId, viewId);
        
        if(_anim != null)
            _anim.SetTrigger("grabbedItem");
    }
    
    public override void Interact(PlayerInteractions player)
    {
        if(IsDisabled) return;
        
        // Creating the object under the player and then zeroing its local position places it
        // exactly at the player's origin.
        GameObject storageObject = Instantiate(objectPrefab, Vector3.zero, Quaternion.identity, player.transform);

        AddStorageStatistics(player);
        
        storageObject.transform.localPosition = Vector3.zero;
        
        storageObject.GetComponent<InteractableObject>().Interact(player);
        player.RemoveInteractivity(this);
        Deselect();

        if(_anim != null)
            _anim.SetTrigger("grabbedItem");
    }

    public void OnStorageItemSpawned(Vector3 position, int playerId, int itemId)
    {
        
        // Searches every PhotonView in the scene for the player's view ID.
        var tempGo = FindObjectsOfType<PhotonView>().FirstOrDefault(p => p.viewID == playerId);
        var player = tempGo.GetComponent<PlayerInteractions>();
        Item item = PUN_PhotonObjectFinder.FindViewWithComponent<Item>(itemId);
        item.Player = player;
        item.PlayerId = playerId;
        item.transform.parent = player.itemHolder;
        item.transform.localPosition = Vector3.zero;

        item.GetComponent<InteractableObject>().Interact(playerId);
        player.CanDrop = true;
        player.RemoveInteractivity(this);
        Deselect();
        // Statistics are added by RPC on all clients here, unlike the offline path, which adds
        // them locally in Interact.
        PhotonView.RPC("AddStorageStatistics", PhotonTargets.All, playerId);
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            PlayerInteractions player = other.GetComponent<PlayerInteractions>();
            if (IsDisabled)
            {
                player.RemoveInteractivity(this);
                return;
            }
            
            // A carrying player cannot take another item, so interactivity is withdrawn rather
            // than offered.
            if (player.IsCarrying)
            {
                player.RemoveInteractivity(this);
                return;
            }

            player.CheckInteractivity(this);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            PlayerInteractions player = other.GetComponent<PlayerInteractions>();
            player.RemoveInteractivity(this);
            Deselect();
        }
    }
    
    public void AddStorageStatistics(PlayerInteractions interactions)
    {
        // Item types without a case add no statistic.
        switch (StorageItemId)
        {
            case ItemID.Ore:
                interactions.PlayerStatistics.AddSpawnedOre();
                break;
            case ItemID.RawBlackPowder:
                interactions.PlayerStatistics.AddSpawnedPowder();
                break;
            case ItemID.Honeycomb:
                interactions.PlayerStatistics.AddSpawnedHoneycomb();
                break;
            case ItemID.Torch:
                interactions.PlayerStatistics.AddSpawnedTorch();
                break;
            case ItemID.Egg:
                interactions.PlayerStatistics.AddSpawnedEgg();
                break;
        }
    }

    [PunRPC]
    public void AddStorageStatistics(int playerId)
    {
        var player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);
        switch (StorageItemId)
        {
            case ItemID.Ore:
                player.PlayerStatistics.AddSpawnedOre();
                break;
            case ItemID.RawBlackPowder:
                player.PlayerStatistics.AddSpawnedPowder();
                break;
            case ItemID.Honeycomb:
                player.PlayerStatistics.AddSpawnedHoneycomb();
                break;
            case ItemID.Torch:
                player.PlayerStatistics.AddSpawnedTorch();
                break;
            case ItemID.Egg:
                player.PlayerStatistics.AddSpawnedEgg();
                break;
        }
    }
}
