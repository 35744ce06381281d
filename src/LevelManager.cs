/*
 * Keeps a level's castle health and the player roster in step across Photon clients. The master
 * client picks a starting health from the player count and sends it as a buffered RPC. Damage goes
 * through the master, which relays CastleTakeDamage to all clients; gates break at 75, 50 and 25
 * percent and at zero, and zero ends the game. When a player leaves, the master destroys their
 * object, and every client drops them from the list and hands their items to the master. Loading a
 * scene spawns players, and unloading it clears RPCs and removes both scene handlers.
 */
using DG.Tweening;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : Photon.PunBehaviour
{
    #region Properties
    public EnemyManager EnemyManagerInstance { get; set; }

    public UIManager uiManager;


    [SerializeField]
    private float _castleHealth;

    private float startCastleHealth;

    public PhotonView PhotonView { get; set; }
    #endregion

    #region Fields
    public bool isGameOver { get; set; }
    public bool isComplete { get; set; }

    /// <summary>
    /// Starting castle health for one to four players; OnCastleHealthSet copies one of these into
    /// startCastleHealth.
    /// </summary>
    public float p1Health;
    public float p2Health;
    public float p3Health;

    public float p4Health;
    #endregion

    #region Public Members

    public List<Gate> Gates { get; set; }

    public PlayerNumber Pauser { get; set; }
    #endregion

    #region private members
    /// <summary>
    /// When true, CastleTakeDamage ignores all damage.
    /// </summary>
    private bool _invincibility;
    /// <summary>
    /// Counts gate breaks. The 75/50/25 percent checks match index 0, 1 and 2 in turn, so each
    /// stage fires only once.
    /// </summary>
    private int _gateStateIndex = 0;
    public static LevelManager Instance;
    #endregion

    #region Unity Messages
    void Awake()
    {
        Gates = new List<Gate>();

        Instance = this;

        PhotonView = GetComponent<PhotonView>();

        // Both handlers unsubscribe themselves in OnSceneUnloaded.
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    // Use this for initialization
    void Start()
    {
        // Scenes with this name skip setup here; in Autojoin scenes OnJoinedRoom sets health
        // instead.
        if (SceneHelper.GetCurrentScene().Contains("Edu Autojoin"))
            return;

        SetCastleHealth();

        if (PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.room != null)
        {
            // The room property is unboxed straight to int, so it must exist and hold an int
            // before Start runs.
            var realm = (Realm)((int)PhotonNetwork.room.CustomProperties["RealmName"]);
            LevelStatistics.Instance.PhotonSetRealmStatistics(realm);
        }
    }

    private void OnApplicationQuit()
    {
        // Quitting during hardcore mode sets the shame achievement, relocks hardcore levels in all
        // three realms, and resets hardcore progress to level 0 of Noobland.
        if(GameManager.Instance.IsHardcoreMode)
        {
            Prefs.Instance.ShameAchievement = true;
            DataManager.Instance.LockAllRealmLevels(Realm.Punsylvania, GameMode.Hardcore);
            DataManager.Instance.LockAllRealmLevels(Realm.Trollmeria, GameMode.Hardcore);
            DataManager.Instance.LockAllRealmLevels(Realm.Noobland, GameMode.Hardcore);

            Prefs.Instance.LastPlayedLevelHardcore = 0;
            Prefs.Instance.LastPlayedRealmHardcore = Realm.Noobland;
        }
    }

    #endregion

    #region Photon Messages

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();

        // Only the first player in the room sets health. As master, that player's buffered RPC
        // then reaches anyone who joins later.
        if (SceneHelper.GetCurrentScene().Contains("Autojoin") && PhotonNetwork.room.PlayerCount == 1)
            SetCastleHealth();
    }

    public override void OnDisconnectedFromPhoton()
    {
        base.OnDisconnectedFromPhoton();

        GameManager.Instance.SelectedPlayerCharacterOnline = null;
        SteamLobbyManager.Instance.LeaveSteamLobby();
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        base.OnPhotonPlayerDisconnected(otherPlayer);


        // First checks GameManager's player list, then any PlayerBase in the scene.
        var player = GameManager.Instance.players.FirstOrDefault(p => p.PhotonView.ownerId == otherPlayer.ID);

        if (player == null)
        {
            player = Object.FindObjectsOfType<PlayerBase>().FirstOrDefault(p => p.PhotonView.ownerId == otherPlayer.ID);

            if (player == null)
            {
                Debug.LogError("Player who left couldn't be found.");
                return;
            }
        }

        // Only the master removes the leaver's buffered RPCs, destroys their object and broadcasts
        // removal, so all of this happens once.
        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.RemoveRPCs(otherPlayer);
            PhotonNetwork.Destroy(player.gameObject);
            PhotonView.RPC("RemovePlayerAndTransferItems", PhotonTargets.All, otherPlayer.ID);
        }
    }

    [PunRPC]
    public void RemovePlayerAndTransferItems(int playerId)
    {
        // If the player is not in the list, FirstOrDefault yields null and Remove just returns
        // false.
        var player = GameManager.Instance.players.FirstOrDefault(p => p.PhotonView.ownerId == playerId);
        
        GameManager.Instance.players.Remove(player);

        var masterClientId = PhotonNetwork.masterClient.ID;
        // Runs on every client, so each one updates its copy of the items to be owned by the
        // current master.
        var items = GetAllItemsFromPlayer(playerId);

        foreach(var item in items)
        {
            item.PhotonView.TransferOwnership(masterClientId);
            if(item is UpgradableItem)
            {
                UpgradableItem upgradable = (UpgradableItem)item;
                // An upgradable item sitting in a Workshop has that workshop disabled and then
                // re-enabled, in that order.
                if(upgradable.CurrentWorkstation != null || upgradable.IsUpgrading)
                {
                    if(upgradable.CurrentWorkstation is Workshop)
                    {
                        var workshop = (Workshop)upgradable.CurrentWorkstation;
                        workshop.Disable();
                        workshop.Enable();
                    }
                }
            }

        }
    }

    public List<Item> GetAllItemsFromPlayer(int playerId)
    {
        // Scans every Item in the scene, so the cost grows with the item count.
        return Object.FindObjectsOfType<Item>().Where(p => p.PhotonView.ownerId == playerId).ToList();
    }
    #endregion

    #region private Methods

    private void SetCastleHealth()
    {
        // Offline uses the local selected characters. Online uses the room's MaxPlayers, not how
        // many have joined, so a four-slot room with two players gets p4Health.
        var numberOfPlayers = (PhotonNetwork.connectionState == ConnectionState.Disconnected) ? GameManager.Instance.selectedCharacters.Count : PhotonNetwork.room.MaxPlayers;

        // Offline applies directly. Online only the master sends it, AllBuffered, so clients who
        // join later replay it.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            OnCastleHealthSet(numberOfPlayers);
        else if (PhotonNetwork.isMasterClient)
            PhotonView.RPC("OnCastleHealthSet", PhotonTargets.AllBuffered, numberOfPlayers);

    }

    [PunRPC]
    public void OnCastleHealthSet(int numberOfPlayers)
    {
        // Any count outside 1 to 4 leaves startCastleHealth at its previous value.
        if (numberOfPlayers == 4)
            startCastleHealth = p4Health;
        else if (numberOfPlayers == 3)
            startCastleHealth = p3Health;
        else if (numberOfPlayers == 2)
            startCastleHealth = p2Health;
        else if (numberOfPlayers == 1)
            startCastleHealth = p1Health;

        _castleHealth = startCastleHealth;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        SpawnPlayers();
    }

    private void OnSceneUnloaded(Scene scene)
    {
        // Clears RPCs before removing the handlers, while the scene's network state still exists.
        RemoveAllRPCs();
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }


    public void RemoveAllRPCs()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            // Only the master client may remove other players' RPCs.
            if (PhotonNetwork.isMasterClient == false)
                return;

            var players = PhotonNetwork.playerList;
            foreach (var player in players)
            {
                PhotonNetwork.RemoveRPCs(player);
                PhotonNetwork.DestroyAll();
            }
        }
    }
    #endregion

    public void SpawnPlayers()
    {
        // In this scene, spawning waits until auto-join has created a room.
        if (SceneHelper.GetCurrentScene().Contains("ST Edu Autojoin") && !GameManager.Instance.AutoJoinHasCreatedRoom)
        {
            return;
        }

        GameManager.Instance.SpawnCharacters();
    }

    private void OnEnable()
    {
        uiManager = FindObjectOfType<UIManager>();
        EnemyManagerInstance = GetComponent<EnemyManager>();
    }

    // Update is called once per frame
    void Update()
    {
        if (isGameOver == true)
            return;
    }

    [PunRPC]
    public void RpcLevelComplete()
    {
        GameManager.Instance.LevelComplete();
    }


    [PunRPC]
    public void RpcGameOver()
    {
        GameManager.Instance.GameOver();
    }

    /// <summary>
    /// Calls on non-master clients are dropped. AllViaServer sends the hit back through the server
    /// to every client, the master too, so all apply it in one order.
    /// </summary>
    public void MasterClientRpcTakeDamage(float amount, Vector2 damageSource)
    {
        if (PhotonNetwork.isMasterClient)
            PhotonView.RPC("CastleTakeDamage", PhotonTargets.AllViaServer, amount, damageSource);
    }

    [PunRPC]
    public void CastleTakeDamage(float amount, Vector2 damageSource)
    {
        if (_invincibility)
            return;

        _castleHealth -= amount;
        // The UI gets the fraction left, from 1 down to 0 or below.
        uiManager.LoseHealth(_castleHealth / startCastleHealth);

        // Example: start 100, health falls from 80 to 40 in one hit, ratio 0.4. Only the first
        // branch fires (index 0 to 1), because these are else-ifs; the 50 percent stage waits for
        // the next hit.
        if (_castleHealth / startCastleHealth <= 0.75f && _gateStateIndex == 0)
        {
            BreakCastleGate();
            AudioManager.Instance.LowIntensity();
        }
        else if (_castleHealth / startCastleHealth <= 0.50f && _gateStateIndex == 1)
        {
            BreakCastleGate();
            AudioManager.Instance.MidIntensity();
        }
        else if (_castleHealth / startCastleHealth <= 0.25f && _gateStateIndex == 2)
        {
            BreakCastleGate();
            AudioManager.Instance.HighIntensity();
        }

        // At zero or below the gates break once more and the game-over flow starts.
        if (_castleHealth <= 0)
        {
            BreakCastleGate();
            GameManager.Instance.GameOver();
            isGameOver = true;
        }

        // The gate nearest the damage source lights its particle.
        MinDistanceGate(damageSource).LightParticle();
    }

    public void CastleHealDamage(float amount)
    {
        // Already at or above the maximum: clamp and add nothing.
        if (_castleHealth >= startCastleHealth)
        {
            _castleHealth = startCastleHealth;
            return;
        }

        _castleHealth += amount;
        // Clamp, so healing 30 at 90 out of 100 gives 100.
        if (_castleHealth > startCastleHealth)
            _castleHealth = startCastleHealth;
    }

    private Gate MinDistanceGate(Vector2 damageSource)
    {
        Gate closestGate = null;

        // The start value acts as a search radius: a gate 100 or more units away is never chosen,
        // and with none closer the result is null.
        float closestDistance = 100f;

        for (int i = 0; i < Gates.Count; i++)
        {
            // Compares the gate's localPosition with damageSource, so both must be in the same
            // space.
            var distance = Vector2.Distance(Gates[i].transform.localPosition, damageSource);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestGate = Gates[i];
            }
        }
        return closestGate;
    }

    public void BreakCastleGate()
    {
        // Every gate breaks together, and the stage index moves up by one per call.
        for (int i = 0; i < Gates.Count; i++) Gates[i].BreakGate();
        _gateStateIndex++;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // The owner writes its current health, and other clients overwrite theirs with the
            // received value.
            stream.SendNext(_castleHealth);
        }
        else
        {
            _castleHealth = (float)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// Returns the starting (maximum) health, not the current value.
    /// </summary>
    public float GetCastleHealth()
    {
        return startCastleHealth;
    }

}
