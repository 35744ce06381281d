/*
 * Periodically spawns game items at this object's position. Each item is chosen at random from a
 * list that is built once at startup. AddItemsToList picks one of four ItensProbability tables by
 * player count, copies that table's timer and per-item values into fields, and builds ItemsToSpawn
 * from five shared entries plus two that depend on the current realm. Start builds the list and
 * then runs one of two self-restarting coroutines: a local one that uses Unity Instantiate with
 * prefab references, or, on the master client only, an online one that uses
 * PhotonNetwork.Instantiate with Resources paths. Upgraded variants are made by spawning a base
 * prefab and calling UpgradeItem on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemSpawner : MonoBehaviour
{
    /// <summary>
    /// Built by AddItemsToList and null until then, so both spawn coroutines depend on Start
    /// calling it first. Each entry pairs an ItemID with the value copied from the selected table.
    /// </summary>
    private List<ItemToSpawn> ItemsToSpawn { get; set; }

    /// <summary>
    /// There is one table for each player count from 1 to 4, and AddItemsToList copies from exactly
    /// one of them per call.
    /// </summary>
    public ItensProbability Players1Probabilty; 
    
    public ItensProbability Players2Probabilty;
    
    public ItensProbability Players3Probabilty;
    
    public ItensProbability Players4Probabilty;

    /// <summary>
    /// Seconds between spawns, copied from the selected table. It is an int and is converted to
    /// float when passed to WaitForSeconds.
    /// </summary>
    private int Timer ;

    /// <summary>
    /// Per-item values copied from the selected table and later paired with ItemIDs. When the
    /// player count is not 1 to 4 they keep their previous values, which are zero before the first
    /// call.
    /// </summary>
    private int RawPowderProbability;
    private int BlackPowderProbability;
    private int OreProbability;
    private int MeltedOreProbability;
    private int CannonballProbability;
    private int HoneycombProbability;
    private int HoneyflaskProbability;
    private int TorchProbability;
    private int WaterBalloonProbability;
    private int EggProbability;
    private int ChickenProbability;
    
    /// <summary>
    /// Prefabs for the local path. One prefab serves a base item and its upgraded forms: orePrefab
    /// yields Ore, MeltedOre after one UpgradeItem, and CannonBall after two.
    /// </summary>
    public UpgradableItem powderPrefab;

    public ItemBullet orePrefab , honeycombPrefab;

    public ItemBullet waterBalloonPrefab;
    public Item torchPrefab;

    public ItemBullet eggPrefab;

    public PhotonView PhotonView { get; set; }

    /// <summary>
    /// Must run before either spawn coroutine. Calling it again rebuilds ItemsToSpawn from scratch
    /// with the current player count and realm.
    /// </summary>
    public void AddItemsToList()
    {
        Realm realm = SceneHelper.GetCurrentRealm();
        int playerAmount;

        // Offline, the count is the number of selected characters. Online, it is the room's
        // MaxPlayers, which is its capacity rather than how many players have joined, so a 4-slot
        // room with 2 players uses the 4-player table.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            playerAmount = GameManager.Instance.selectedCharacters.Count;
        }
        else
        {
            playerAmount = PhotonNetwork.room.MaxPlayers;
        }

        // Each case copies the same eleven values from its own table. A count outside 1 to 4
        // matches no case and changes nothing.
        switch (playerAmount)
        {
            case 1:
                Timer = Players1Probabilty.timer;

                RawPowderProbability = Players1Probabilty.rawPowderProbability;
                BlackPowderProbability = Players1Probabilty.blackPowderProbability;
                OreProbability = Players1Probabilty.oreProbability;
                MeltedOreProbability = Players1Probabilty.meltedOreProbability;
                CannonballProbability = Players1Probabilty.cannonballProbability;
                HoneycombProbability = Players1Probabilty.honeycombProbability;
                HoneyflaskProbability = Players1Probabilty.honeyflaskProbability;
                TorchProbability = Players1Probabilty.torchProbability;
                WaterBalloonProbability = Players1Probabilty.waterBalloonProbability;
                EggProbability = Players1Probabilty.eggProbability;
                ChickenProbability = Players1Probabilty.chickenProbability;
                break;
            case 2:
                Timer = Players2Probabilty.timer;

                RawPowderProbability = Players2Probabilty.rawPowderProbability;
                BlackPowderProbability = Players2Probabilty.blackPowderProbability;
                OreProbability = Players2Probabilty.oreProbability;
                MeltedOreProbability = Players2Probabilty.meltedOreProbability;
                CannonballProbability = Players2Probabilty.cannonballProbability;
                HoneycombProbability = Players2Probabilty.honeycombProbability;
                HoneyflaskProbability = Players2Probabilty.honeyflaskProbability;
                TorchProbability = Players2Probabilty.torchProbability;
                WaterBalloonProbability = Players2Probabilty.waterBalloonProbability;
                EggProbability = Players2Probabilty.eggProbability;
                ChickenProbability = Players2Probabilty.chickenProbability;
                break;
            case 3:
                Timer = Players3Probabilty.timer;

                RawPowderProbability = Players3Probabilty.rawPowderProbability;
                BlackPowderProbability = Players3Probabilty.blackPowderProbability;
                OreProbability = Players3Probabilty.oreProbability;
                MeltedOreProbability = Players3Probabilty.meltedOreProbability;
                CannonballProbability = Players3Probabilty.cannonballProbability;
                HoneycombProbability = Players3Probabilty.honeycombProbability;
                HoneyflaskProbability = Players3Probabilty.honeyflaskProbability;
                TorchProbability = Players3Probabilty.torchProbability;
                WaterBalloonProbability = Players3Probabilty.waterBalloonProbability;
                EggProbability = Players3Probabilty.eggProbability;
                ChickenProbability = Players3Probabilty.chickenProbability;
                break;
            
            case 4:
                Timer = Players4Probabilty.timer;

                RawPowderProbability = Players4Probabilty.rawPowderProbability;
                BlackPowderProbability = Players4Probabilty.blackPowderProbability;
                OreProbability = Players4Probabilty.oreProbability;
                MeltedOreProbability = Players4Probabilty.meltedOreProbability;
                CannonballProbability = Players4Probabilty.cannonballProbability;
                HoneycombProbability = Players4Probabilty.honeycombProbability;
                HoneyflaskProbability = Players4Probabilty.honeyflaskProbability;
                TorchProbability = Players4Probabilty.torchProbability;
                WaterBalloonProbability = Players4Probabilty.waterBalloonProbability;
                EggProbability = Players4Probabilty.eggProbability;
                ChickenProbability = Players4Probabilty.chickenProbability;
                break;
        }
        
        // These five entries are present in every realm; the switch below appends realm-specific
        // pairs.
        ItemsToSpawn = new List<ItemToSpawn>
        {
            new ItemToSpawn(ItemID.RawBlackPowder, RawPowderProbability),
            new ItemToSpawn(ItemID.BlackPowder, BlackPowderProbability),
            new ItemToSpawn(ItemID.Ore, OreProbability),
            new ItemToSpawn(ItemID.MeltedOre, MeltedOreProbability),
            new ItemToSpawn(ItemID.CannonBall, CannonballProbability)
        };

        // Noobland adds Honeycomb and Honeyflask, Trollmeria adds Torch and WaterBalloon, and
        // Punsylvania adds Egg and Chicken. Any other realm value leaves the list at five entries.
        switch (realm)
        {
            case Realm.Noobland:
                ItemsToSpawn.Add(new ItemToSpawn(ItemID.Honeycomb, HoneycombProbability));
                ItemsToSpawn.Add(new ItemToSpawn(ItemID.Honeyflask, HoneyflaskProbability));
                break;
            
            case Realm.Trollmeria:
                ItemsToSpawn.Add(new ItemToSpawn(ItemID.Torch, TorchProbability));
                ItemsToSpawn.Add(new ItemToSpawn(ItemID.WaterBalloon, WaterBalloonProbability));
                break;
            case Realm.Punsylvania:
                ItemsToSpawn.Add(new ItemToSpawn(ItemID.Egg, EggProbability));
                ItemsToSpawn.Add(new ItemToSpawn(ItemID.Chicken, ChickenProbability));
                break;
        }

    }

    /// <summary>
    /// Caches the PhotonView on this GameObject for the PhotonView property.
    /// </summary>
    private void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
    }

    private void Start()
    {
        // The list is built first because both coroutines read ItemsToSpawn on their first step.
        AddItemsToList();

        // se tiver num jogo local
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(GenerateRandomItem());
        }
        // se estiver num jogo online
        else
        {
            // Only the master client runs the online loop. PhotonNetwork.Instantiate creates each
            // spawned object on every client in the room, so the other clients receive these items
            // without spawning their own.
            if (PhotonNetwork.isMasterClient) StartCoroutine(GenerateRandomItemOnline());
        }
    }

    /// <summary>
    /// Spawns immediately, waits Timer seconds, then starts a fresh copy of itself instead of
    /// looping. It keeps going until coroutines on this component are stopped, for example by
    /// deactivating or destroying the GameObject.
    /// </summary>
    private IEnumerator GenerateRandomItem() 
    {
        ItemToSpawn item = RandomGenerator.GetRandomItem(ItemsToSpawn);
        InstantiateNewItem(item);
        yield return new WaitForSeconds(Timer);
        StartCoroutine(GenerateRandomItem());
    }

    private IEnumerator GenerateRandomItemOnline()
    {        
        // Checked on every cycle, so if this client stops being master the loop ends at its next
        // step.
        if (!PhotonNetwork.isMasterClient) yield break;
        
        ItemToSpawn item = RandomGenerator.GetRandomItem(ItemsToSpawn);
        
        Debug.LogError(item.ItemId.ToString());
        
        // Called directly rather than sent as an RPC; the PhotonNetwork.Instantiate call inside it
        // is what replicates the object.
        InstantiateNewItemOnline(item.ItemId);
        yield return new WaitForSeconds(Timer);
        StartCoroutine(GenerateRandomItemOnline());
    }

    /// <summary>
    /// Spawns locally at this object's position with no rotation and returns the new GameObject. An
    /// id with no case here, such as IceBullet, returns null.
    /// </summary>
    public GameObject InstantiateNewItem(ItemToSpawn item)
    {
        switch (item.ItemId)
        {
            case ItemID.RawBlackPowder:
                GameObject rawPowder = Instantiate(powderPrefab.gameObject,
                    transform.position, Quaternion.identity);
                return rawPowder;
            // BlackPowder has no prefab of its own: the powder prefab is spawned and upgraded
            // once.
            case ItemID.BlackPowder:
                GameObject blackPowder = Instantiate(powderPrefab.gameObject,
                    transform.position, Quaternion.identity);
                var blackPowderScript =  blackPowder.GetComponent<UpgradableItem>();
                blackPowderScript.UpgradeItem();
                return blackPowder;
            case ItemID.Ore:
                GameObject ore = Instantiate(orePrefab.gameObject,
                    transform.position, Quaternion.identity);
                return ore;
            case ItemID.MeltedOre:
                GameObject meltedOre = Instantiate(orePrefab.gameObject,
                    transform.position, Quaternion.identity);
                var meltedOrePrefab = meltedOre.GetComponent<UpgradableItem>();
                meltedOrePrefab.UpgradeItem();
                return meltedOre;
            // CannonBall is the ore prefab upgraded twice, one step past MeltedOre.
            case ItemID.CannonBall:
                GameObject cannonBall = Instantiate(orePrefab.gameObject,
                    transform.position, Quaternion.identity);
                var cannonBallScript = cannonBall.GetComponent<UpgradableItem>();
                cannonBallScript.UpgradeItem();
                cannonBallScript.UpgradeItem();
                return cannonBall;
            case ItemID.Honeycomb:
                GameObject honeycomb = Instantiate(honeycombPrefab.gameObject,
                    transform.position, Quaternion.identity);
                return honeycomb;
            case ItemID.Honeyflask:
                GameObject honeyflask = Instantiate(honeycombPrefab.gameObject,
                    transform.position, Quaternion.identity);
                var honeyflaskScript = honeyflask.GetComponent<UpgradableItem>();
                honeyflaskScript.UpgradeItem();
                return honeyflask;

            case ItemID.Torch:
                GameObject torch = Instantiate(torchPrefab.gameObject,
                    transform.position, Quaternion.identity);
                return torch;
            case ItemID.WaterBalloon:
                GameObject waterBalloon = Instantiate(waterBalloonPrefab.gameObject,
                    transform.position, Quaternion.identity);
                return waterBalloon;
            case ItemID.Egg:
                GameObject egg = Instantiate(eggPrefab.gameObject,
                    transform.position, Quaternion.identity);
                return egg;
            // Chicken is the egg prefab with its EggIten component upgraded and then made
            // Tangible.
            case ItemID.Chicken:
                GameObject chicken = Instantiate(eggPrefab.gameObject,
                    transform.position, Quaternion.identity);
                var chickenEgg = chicken.GetComponent<EggIten>();
                chickenEgg.UpgradeItem();
                chickenEgg.Tangible();
                return chicken;

            default:
                return null;
        }
    }
    
    /// <summary>
    /// Online counterpart of InstantiateNewItem. It uses Resources paths from PUN_PrefabFinder and
    /// PhotonNetwork.Instantiate in group 0, which creates the object for all clients in the room.
    /// </summary>
    [PunRPC]
    public GameObject InstantiateNewItemOnline(ItemID itemId)
    {
        string scene = SceneHelper.GetCurrentScene();
        // This path is used as-is only for ids that have their own prefab; the upgraded ids below
        // replace it with their base id's path.
        string path = PUN_PrefabFinder.FindPrefab(itemId, scene);

        switch (itemId)
        {
            case ItemID.RawBlackPowder:
                GameObject rawPowder = PhotonNetwork.Instantiate(path, transform.position, Quaternion.identity, 0);
                return rawPowder;
            
            case ItemID.BlackPowder:
                // FindPrefab returns only the items folder for BlackPowder, so the raw powder
                // prefab is loaded and then upgraded once.
                path = PUN_PrefabFinder.FindPrefab(ItemID.RawBlackPowder, scene);

                GameObject blackPowder = PhotonNetwork.Instantiate(path, transform.position, Quaternion.identity, 0);
                var blackPowderScript = blackPowder.GetComponent<UpgradableItem>();
                blackPowderScript.UpgradeItem();

                return blackPowder;
            
            case ItemID.Ore:
                GameObject ore = PhotonNetwork.Instantiate(path, transform.position, Quaternion.identity, 0);
                return ore;
            
            case ItemID.MeltedOre:
                path = PUN_PrefabFinder.FindPrefab(ItemID.Ore, scene);

                GameObject meltedOre = PhotonNetwork.Instantiate(path, transform.position, Quaternion.identity, 0);
                var meltedOreScript = meltedOre.GetComponent<UpgradableItem>();
                meltedOreScript.UpgradeItem();

                return meltedOre;
            
            case ItemID.CannonBall:
                // Like MeltedOre, this spawns the Ore prefab, but it upgrades it twice.
                path = PUN_PrefabFinder.FindPrefab(ItemID.Ore, scene);

                GameObject cannonBall = PhotonNetwork.Instantiate(path, transform.position, Quaternion.identity, 0);
                var cannonBallScript = cannonBall.GetComponent<UpgradableItem>();
                cannonBallScript.UpgradeItem();
                cannonBallScript.UpgradeItem();

                return cannonBall;
            
            case ItemID.Honeycomb:
                GameObject honeycomb = PhotonNetwork.Instantiate(path, transform.position, Quaternion.identity, 0);
                return honeycomb;
            
            case ItemID.Honeyflask:
                path = PUN_PrefabFinder.FindPrefab(ItemID.Honeycomb, scene);

                GameObject honeyflask = PhotonNetwork.Instantiate(path, transform.position, Quaternion.identity, 0);
                var honeyflaskScript = honeyflask.GetComponent<UpgradableItem>();
                honeyflaskScript.UpgradeItem();
                
                return honeyflask;
            
            case ItemID.Torch:
                GameObject torch = PhotonNetwork.Instantiate(path, transform.position, Quaternion.identity, 0);
                return torch;
            
            case ItemID.WaterBalloon:
                GameObject waterBalloon = PhotonNetwork.Instantiate(path, transform.position, Quaternion.identity, 0);
                return waterBalloon;
            
            case ItemID.Egg:
                GameObject egg = PhotonNetwork.Instantiate(path, transform.position, Quaternion.identity, 0);
                return egg;
            
            case ItemID.Chicken:
                // Spawns the Egg prefab rather than the ammo path FindPrefab gives for Chicken,
                // then upgrades it and makes it Tangible, matching the local path.
                path = PUN_PrefabFinder.FindPrefab(ItemID.Egg, scene);
                
                GameObject chickenEgg = PhotonNetwork.Instantiate(path, transform.position, Quaternion.identity, 0);
                var chickenEggScript = chickenEgg.GetComponent<EggIten>();
                chickenEggScript.UpgradeItem();
                chickenEggScript.Tangible();
                return chickenEgg;

            default:
                return null;
        }
    }
}
