/*
 * Runs the networked pre-game room screen. It puts the local player in one of the on-screen slots,
 * sends that player's name, progress and level data to every client, and starts a shared countdown
 * once every visible slot reports ready. Slot changes go out as buffered RPCs on each slot's
 * PhotonView, so clients that join later replay them. The master client writes room properties
 * such as GameStatus and starts the countdown when asked. It is also the one that calls StartGame
 * when the countdown ends. A disconnect or a departure during the countdown cancels it on every
 * client.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class RoomLobby : PunBehaviour
{
    public Sprite NooblandPreview;
    public Sprite TrollmeriaPreview;
    public Sprite PunsylvaniaPreview;
    public Image ImagePreview;
    public Text RoomName;
    public Selectable startButton;

    public List<PlayerSlot> slots;

    public UniversalInputModule Module;

    bool bCounter;

    float currentTimer;

    float counterStartTime = 5;

    public GameObject CounterPanel;

    /// <summary>
    /// Holds the countdown enumerator started by OnCountdownStarted. CancelCountdown stops it with
    /// StopAllCoroutines, not through this reference.
    /// </summary>
    System.Collections.IEnumerator _counterCoroutine;

    public Text Timer;

    /// <summary>
    /// Awake sets this, so if several RoomLobby components wake, the last one wins.
    /// </summary>
    public static RoomLobby Instance
    {
        get;
        set;
    }

    public PhotonPlayer MyPlayer
    {
        get
        {
            return PhotonNetwork.player;
        }
    }

    /// <summary>
    /// Returns the slot whose PlayerId matches the local Photon player's ID, or null when the local
    /// player holds no slot.
    /// </summary>
    public PlayerSlot MySlot
    {
        get
        {
            return slots.FirstOrDefault(sl => sl.PlayerId == MyPlayer.ID);
        }
    }

    public PhotonView PhotonView
    {
        get;
        set;
    }

    /// <summary>
    /// ToList builds a new list from PhotonNetwork.playerList on every access.
    /// </summary>
    public List<PhotonPlayer> PlayersInRoom
    {
        get { return PhotonNetwork.playerList.ToList(); }
    }

    public int PlayerCount
    {
        get { return PhotonNetwork.playerList.Length; }
    }

    public Room Room
    {
        get;
        set;
    }

    public bool IsGameStarting
    {
        get;
        set;
    }

    /// <summary>
    /// Caches the PhotonView on the same GameObject. Every RPC this class sends goes through it, so
    /// the component must be present before Start or OnCreatedRoom runs.
    /// </summary>
    void Awake()
    {
        Instance = this;
        PhotonView = gameObject.GetComponent<PhotonView>();
    }

    /// <summary>
    /// Goes on only when GameManager asked to reopen the lobby on load and the client is connected.
    /// A disconnected client returns early and leaves that flag set. The slot comes from the stored
    /// SlotId rather than a fresh search. The master also resets GameStatus to Lobby and
    /// rebroadcasts the room info.
    /// </summary>
    void Start()
    {
        if (!GameManager.Instance.LoadRoomLobbyScreenOnStart)
            return;

        if (PhotonNetwork.connectionState != ConnectionState.Connected)
            return;

        var room = PhotonNetwork.room;

        if (room != null)
        {
            slots.ForEach(s => s.LockSlot());
            // Only the master client sees the start button.
            startButton.gameObject.SetActive(PhotonNetwork.isMasterClient);

            DisableSlots();

            Module = FindObjectOfType<UniversalInputModule>();

            FillSlotsOnLevelOrCharacterCancel();

            if (PhotonNetwork.isMasterClient)
            {
                var customRoomProperties = PhotonNetwork.room.CustomProperties;
                customRoomProperties["GameStatus"] = "Lobby";
                PhotonNetwork.room.SetCustomProperties(customRoomProperties);

                // AllBuffered keeps this call on the server, so players who join afterwards also
                // get the room name and preview.
                PhotonView.RPC("MasterClientFillInfo", PhotonTargets.AllBuffered);
            }
        }

        GameManager.Instance.LoadRoomLobbyScreenOnStart = false;
    }

    /// <summary>
    /// Shows all slots, then hides each slot from index MaxPlayers upward. For example, MaxPlayers
    /// 2 with four slots leaves slots 0 and 1 visible and hides 2 and 3. UpdateReadyStatus looks
    /// only at visible slots.
    /// </summary>
    public void DisableSlots()
    {
        var maxPlayers = PhotonNetwork.room.MaxPlayers;

        slots.ForEach(s => s.gameObject.SetActive(true));

        for (int i = maxPlayers; i < slots.Count; i++)
        {
            var slot = slots[i];
            slot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Picks a free slot for the local player and announces it. The first player in the room takes
    /// slot 0. Otherwise it starts from indices 0 to 3, removes each SlotId stored in players'
    /// custom properties, and takes the lowest one left. For example, taken SlotIds 0 and 2 leave
    /// [1, 3], so the player gets slot 1.
    /// </summary>
    public void FillSlot()
    {
        int furthestRealm = (int)DataManager.Instance.LevelProperties.FurthestUnlockedRealm;
        int maxUnlockedLevelInThatRealm = DataManager.Instance.LevelProperties.GetRealmMainPathMaxUnlockedLevel((Realm)furthestRealm);

        LevelData[] noobLandLevels = DataManager.Instance.GetRealmData(Realm.Noobland);
        LevelData[] trollmeriaLevels = DataManager.Instance.GetRealmData(Realm.Trollmeria);
        LevelData[] punsylvaniaLevels = DataManager.Instance.GetRealmData(Realm.Punsylvania);

        // Each realm's level data goes through CustomStream.ObjectToByteArray so it can be passed
        // as RPC arguments.
        var noobLandData = CustomStream.ObjectToByteArray(noobLandLevels);
        var trollmeriaData = CustomStream.ObjectToByteArray(trollmeriaLevels);
        var puynsylvaniaData = CustomStream.ObjectToByteArray(punsylvaniaLevels);

        int i = PlayerCount - 1;

        var playerName = PhotonNetwork.playerName;

        PlayerSlot slot;

        if (PlayerCount == 1)
        {
            slot = slots[i];
        }
        else
        {
            var ii = new List<int>() { 0, 1, 2, 3 };

            PlayersInRoom.ForEach(p =>
            {
                // The (int?) cast yields null for a player whose SlotId is unset or was reset to
                // null, and that player frees no index.
                var slotId = (int?)p.CustomProperties["SlotId"];

                if (slotId.HasValue)
                {
                    ii.Remove((int)slotId);
                    ii = ii.OrderBy(a => a).ToList();
                }
            });

            i = ii[0];
            slot = slots[i];
        }

        slot.SlotButton.interactable = true;
        slot.playerReadyToggle.interactable = true;
        // The listener sends the local player's ready state whenever the toggle changes.
        // LeaveRoomLobby removes all listeners from this toggle.
        slot.playerReadyToggle.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<bool>(a => SetPlayerReady(MyPlayer.ID)));

        // AllBufferedViaServer routes the join through the server, so every client applies it in
        // server order, and buffers it for later joiners.
        slot.PhotonView.RPC("OnPlayerJoined", PhotonTargets.AllBufferedViaServer, playerName, MyPlayer.ID, i, furthestRealm, maxUnlockedLevelInThatRealm,
        noobLandData, trollmeriaData, puynsylvaniaData);

        slot.toggleActionText.text = "READY";

        // Gives keyboard or gamepad focus to the player's own slot button.
        EventSystem.current.SetSelectedGameObject(slot.SlotButton.gameObject);

        // A non-master's slot button gets navigation mode None, so directional input cannot move
        // focus off it. OnMasterClientSwitched sets it back to Explicit when this client becomes
        // master.
        if (!PhotonNetwork.isMasterClient)
        {
            Navigation nav = slot.SlotButton.navigation;
            nav.mode = Navigation.Mode.None;

            slot.SlotButton.navigation = nav;
        }
    }

    /// <summary>
    /// Sends the same announcement as FillSlot, but uses the slot index in the local player's
    /// SlotId property instead of searching for a free one. The int cast throws if SlotId holds
    /// null, so that property must already be set.
    /// </summary>
    public void FillSlotsOnLevelOrCharacterCancel()
    {
        int furthestRealm = (int)DataManager.Instance.LevelProperties.FurthestUnlockedRealm;
        int maxUnlockedLevelInThatRealm = DataManager.Instance.LevelProperties.GetRealmMainPathMaxUnlockedLevel((Realm)furthestRealm);

        LevelData[] noobLandLevels = DataManager.Instance.GetRealmData(Realm.Noobland);
        LevelData[] trollmeriaLevels = DataManager.Instance.GetRealmData(Realm.Trollmeria);
        LevelData[] punsylvaniaLevels = DataManager.Instance.GetRealmData(Realm.Punsylvania);

        var noobLandData = CustomStream.ObjectToByteArray(noobLandLevels);
        var trollmeriaData = CustomStream.ObjectToByteArray(trollmeriaLevels);
        var puynsylvaniaData = CustomStream.ObjectToByteArray(punsylvaniaLevels);

        var playerName = PhotonNetwork.playerName;

        var playerSlot = (int)PhotonNetwork.player.CustomProperties["SlotId"];

        PlayerSlot slot = slots[playerSlot];

        slot.SlotButton.interactable = true;
        slot.playerReadyToggle.interactable = true;
        slot.playerReadyToggle.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<bool>(a => SetPlayerReady(MyPlayer.ID)));

        slot.PhotonView.RPC("OnPlayerJoined", PhotonTargets.AllBufferedViaServer, playerName, MyPlayer.ID, playerSlot, furthestRealm, maxUnlockedLevelInThatRealm,
        noobLandData, trollmeriaData, puynsylvaniaData);

        slot.toggleActionText.text = "READY";

        EventSystem.current.SetSelectedGameObject(slot.SlotButton.gameObject);

        if (!PhotonNetwork.isMasterClient)
        {
            Navigation nav = slot.SlotButton.navigation;
            nav.mode = Navigation.Mode.None;

            slot.SlotButton.navigation = nav;
        }
    }

    /*---------Room Lobby logic----------------*/
    public void SetPlayerReady(int playerId)
    {
        var slot = slots.FirstOrDefault(sl => sl.PlayerId == playerId);

        if (slot != null)
            slot.PhotonView.RPC("OnPlayerReady", PhotonTargets.AllBuffered, slot.playerReadyToggle.isOn);
    }

    /// <summary>
    /// Broadcasts that this player's slot is being left. The player passed in must own a slot.
    /// </summary>
    public void UnfillSlot(int playerId)
    {
        var slot = slots.FirstOrDefault(sl => sl.PlayerId == playerId);
        slot.PhotonView.RPC("OnPlayerLeftRoomLobby", PhotonTargets.AllBuffered);
    }

    /// <summary>
    /// When this client becomes the master, its own slot button gets explicit navigation again. The
    /// room's OwnerSteamId property is then set to this client's Steam ID.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        base.OnMasterClientSwitched(newMasterClient);

        PlayerSlot slot = slots.FirstOrDefault(s => s.PlayerId == newMasterClient.ID);

        if (PhotonNetwork.player.IsMasterClient)
        {
            Navigation nav = slot.SlotButton.navigation;
            nav.mode = Navigation.Mode.Explicit;
            slot.SlotButton.navigation = nav;

            string steamId = Steamworks.SteamUser.GetSteamID().m_SteamID.ToString();
            PhotonNetwork.room.SetCustomProperties(new Hashtable() { { "OwnerSteamId", steamId } });
        }
    }

    /// <summary>
    /// If any player disconnects while the countdown runs, the countdown is cancelled on every
    /// client.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        base.OnPhotonPlayerDisconnected(otherPlayer);

        if (IsGameStarting)
        {
            PhotonView.RPC("CancelCountdown", PhotonTargets.All);
        }
    }

    /// <summary>
    /// Clears the local slot's toggle listeners and then removes this player's buffered RPCs from
    /// the server, so later joiners do not replay this player's join and ready calls. After that it
    /// cancels any running countdown and leaves the room.
    /// </summary>
    public void LeaveRoomLobby()
    {
        var mySlot = slots.FirstOrDefault(sl => sl.PlayerId == MyPlayer.ID);
        mySlot.playerReadyToggle.onValueChanged.RemoveAllListeners();

        PhotonNetwork.RemoveRPCs(PhotonNetwork.player);

        if (IsGameStarting)
        {
            PhotonView.RPC("CancelCountdown", PhotonTargets.All);
        }

        PhotonNetwork.LeaveRoom();
    }

    /// <summary>
    /// Clears the local SlotId and resets every slot's UI. It also cancels a countdown that is
    /// still marked as running.
    /// </summary>
    public void OnRoomLeftEvents()
    {
        ResetSlotId();
        slots.ForEach(s => s.ResetSlot());

        if (IsGameStarting)
        {
            PhotonView.RPC("CancelCountdown", PhotonTargets.All);
        }
    }

    /// <summary>
    /// Stores null under SlotId; in Photon, setting a custom property to null deletes it. A new
    /// table is built if the player has no properties.
    /// </summary>
    public void ResetSlotId()
    {
        var myProperties = PhotonNetwork.player.CustomProperties;

        if (myProperties == null)
            myProperties = new Hashtable() { { "SlotId", null } };
        else
            myProperties["SlotId"] = null;

        MyPlayer.SetCustomProperties(myProperties);
    }

    /// <summary>
    /// Marks the room In-game, then has every current client load character selection. The RPC is
    /// not buffered, so later joiners do not replay the scene load.
    /// </summary>
    public void StartGame()
    {
        var room = PhotonNetwork.room.CustomProperties;
        room["GameStatus"] = "In-game";
        PhotonNetwork.room.SetCustomProperties(room);

        PhotonView.RPC("LoadCharacterSelect", PhotonTargets.All);
    }

    [PunRPC]
    public void LoadCharacterSelect()
    {
        GameManager.Instance.WasLobbyPreviousScreen = true;

        GameManager.Instance.LoadCharacterScreenOnStart = true;
        GameManager.Instance.LoadHostScreenOnStart = false;
        GameManager.Instance.LoadRoomListScreenOnStart = false;
        GameManager.Instance.LoadRoomLobbyScreenOnStart = false;

        PhotonNetwork.LoadLevel("SCN_Main Menu");
    }

    /// <summary>
    /// Checks only visible slots. Any unready slot cancels the countdown on all clients. When all
    /// of them are ready, the master starts the countdown directly, while any other client asks the
    /// master by RPC. Both ways end with OnCountdownStarted running on each client.
    /// </summary>
    public void UpdateReadyStatus()
    {
        if (PhotonNetwork.isMasterClient)
        {
            if (slots.Where(s => s.gameObject.activeSelf).Any(slot => !slot.IsReady))
            {
                PhotonView.RPC("CancelCountdown", PhotonTargets.All);
            }
            else
            {
                MasterClientStartCountdown();
            }

            return;
        }

        if (slots.Where(s => s.gameObject.activeSelf).Any(slot => !slot.IsReady))
        {
            PhotonView.RPC("CancelCountdown", PhotonTargets.All);
        }
        else
        {
            PhotonView.RPC("MasterClientStartCountdown", PhotonTargets.MasterClient);
        }
    }

    [PunRPC]
    public void CancelCountdown()
    {
        IsGameStarting = false;
        StopAllCoroutines();
        CounterPanel.SetActive(false);
    }

    [PunRPC]
    public void MasterClientStartCountdown()
    {
        if (PhotonNetwork.isMasterClient)
        {
            PhotonView.RPC("OnCountdownStarted", PhotonTargets.AllViaServer);
        }
    }

    [PunRPC]
    public void OnCountdownStarted()
    {
        _counterCoroutine = StartCharacterSelectCounter(3);
        IsGameStarting = true;

        CounterPanel.SetActive(true);
        StartCoroutine(_counterCoroutine);
    }

    /// <summary>
    /// Shows the seconds counting down, one per second (3, 2, 1 for an input of 3), then shows the
    /// loading screen. After one more second, only the master calls StartGame. The whole run takes
    /// seconds + 1 of scaled time.
    /// </summary>
    System.Collections.IEnumerator StartCharacterSelectCounter(int seconds)
    {
        var time = seconds;

        while (time > 0)
        {
            var text = time.ToString();

            Timer.text = text;

            yield return new WaitForSeconds(1);
            time--;
        }

        MenuManager.Instance.ToggleWaitingScreen("LOADING CHARACTER SELECT", true);

        yield return new WaitForSeconds(1);

        if (PhotonNetwork.isMasterClient)
            StartGame();
    }

    [PunRPC]
    public void MasterClientFillInfo()
    {
        var sceneName = (string)PhotonNetwork.room.CustomProperties["SceneName"];
        RoomName.text = (string)PhotonNetwork.room.CustomProperties["LevelName"];
        var previewSpritePath = (string)PhotonNetwork.room.CustomProperties["PreviewSpritePath"];

        GameManager.Instance.SelectedLevelName = sceneName;

        ImagePreview.sprite = Resources.Load<Sprite>(previewSpritePath);
    }

    /// <summary>
    /// When this client creates the room, it broadcasts the room info as a buffered RPC and then
    /// sets up and claims its slot through LobbyLoadedEvents.
    /// </summary>
    public override void OnCreatedRoom()
    {
        base.OnCreatedRoom();

        slots.ForEach(s => s.LockSlot());

        PhotonView.RPC("MasterClientFillInfo", PhotonTargets.AllBuffered);

        LobbyLoadedEvents();
    }

    /// <summary>
    /// Gets the slot grid ready for a newly joined local player. It locks all slots, shows the
    /// start button to the master only, hides slots beyond MaxPlayers, and claims a slot with
    /// FillSlot.
    /// </summary>
    public void LobbyLoadedEvents()
    {
        slots.ForEach(s => s.LockSlot());
        startButton.gameObject.SetActive(PhotonNetwork.isMasterClient);

        DisableSlots();

        FillSlot();

        Module = FindObjectOfType<UniversalInputModule>();
    }
}
