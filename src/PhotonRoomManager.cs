/*
 * The main menu's link to Photon. Connect signs in under the Steam name, to the chosen region or,
 * before one is chosen, to the one in the settings; arriving in the lobby hides the waiting screen
 * and selects the current menu's first button. HostRoom keeps the host form's choices in
 * GameManager and opens level select, whose chosen level brings the menu back to CreateRoom: a
 * room with the properties the room list and the room lobby read, and a Steam lobby for invites.
 * JoinRoom joins by name. SwitchRegion and a Steam invite to a room of another region reconnect
 * through a disconnect; OverrideRegionAndJoinRoom then joins SteamRoomName on arrival. A player
 * who joins a room is taken to the room lobby; leaving a room returns to the online menu.
 */
using ExitGames.Client.Photon;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class PhotonRoomManager : Photon.PunBehaviour
{
    public const string GameVersion = "1.0";

    /// <summary>
    /// The room properties the room list sees without joining.
    /// </summary>
    private static readonly string[] LobbyProperties =
    {
        "PingName", "GameStatus", "LevelName", "GameMode", "Privacy", "OwnerSteamId", "RealmName", "MinimumLevelIndex"
    };

    [Header("Host form")]
    public RealmSelector realmSelector;
    public GameModeDropdown gameModeDropdown;
    /// <summary>
    /// Options for two, three and four players.
    /// </summary>
    public Dropdown playersDropdown;
    /// <summary>
    /// Options in the order of Privacy.
    /// </summary>
    public Dropdown privacyDropdown;

    public bool OverrideRegionAndJoinRoom { get; set; }
    public CloudRegionCode RegionCode { get; set; }
    public string SteamRoomName { get; set; }

    private bool _reconnect;

    private void Awake()
    {
        RegionCode = CloudRegionCode.none;
    }

    public void Connect()
    {
        PhotonNetwork.playerName = SteamFriends.GetPersonaName();
        MenuManager.Instance.ToggleWaitingScreen("CONNECTING", true);

        if (RegionCode == CloudRegionCode.none)
        {
            PhotonNetwork.ConnectUsingSettings(GameVersion);
        }
        else
        {
            PhotonNetwork.ConnectToRegion(RegionCode, GameVersion);
        }
    }

    public void SwitchRegion(CloudRegionCode region)
    {
        RegionCode = region;

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            Connect();
            return;
        }

        _reconnect = true;
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// The host form's submit: level select follows, connected and outside a room.
    /// </summary>
    public void HostRoom()
    {
        GameManager.Instance.SelectedRealm = realmSelector.CurrentSelectedRealm;
        GameManager.Instance.SelectedGameMode = gameModeDropdown.CurrentSelectedGameMode;
        GameManager.Instance.SelectedNumberOfPlayers = playersDropdown.value + 2;
        GameManager.Instance.Privacy = (Privacy)privacyDropdown.value;

        PhotonNetwork.LoadLevel("SCN_Level Select");
    }

    public void CreateRoom(int numberOfPlayers, Realm realm, int levelIndex, string levelName, string canonicalLevelName, GameMode gameMode, Privacy privacy)
    {
        Hashtable properties = new Hashtable
        {
            { "PingName", PhotonNetwork.GetPing().ToString() },
            { "GameStatus", "Lobby" },
            { "LevelName", canonicalLevelName },
            { "SceneName", levelName },
            { "PreviewSpritePath", GameManager.Instance.FormatPreviewPath(levelName, levelIndex) },
            { "RealmName", (int)realm },
            { "MinimumLevelIndex", levelIndex },
            { "GameMode", (int)gameMode },
            { "Privacy", (int)privacy },
            { "OwnerSteamId", SteamUser.GetSteamID().m_SteamID.ToString() }
        };

        RoomOptions options = new RoomOptions
        {
            MaxPlayers = (byte)numberOfPlayers,
            CustomRoomProperties = properties,
            CustomRoomPropertiesForLobby = LobbyProperties
        };

        // The host's name and a number tell rooms of the same host apart.
        string roomName = PhotonNetwork.playerName + " #" + Random.Range(1000, 10000);

        PhotonNetwork.CreateRoom(roomName, options, TypedLobby.Default);
    }

    public void JoinRoom(string roomName)
    {
        MenuManager.Instance.ToggleWaitingScreen(LocalizationText.GetText("lblJoiningRoom") + roomName, true);
        PhotonNetwork.JoinRoom(roomName);
    }

    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();

        if (OverrideRegionAndJoinRoom)
        {
            OverrideRegionAndJoinRoom = false;
            JoinRoom(SteamRoomName);
            return;
        }

        // A Steam lobby joined while offline: its room is joined once connected.
        CSteamID lobbyId = SteamLobbyManager.Instance.LobbyId;
        if (lobbyId.m_SteamID != 0L)
        {
            JoinRoom(SteamMatchmaking.GetLobbyData(lobbyId, "RoomName"));
            return;
        }

        MenuManager.Instance.waitingScreen.SetActive(false);
        MenuManager.Instance.CurrentSelectedGameObject = MenuManager.Instance.GetFirstChildButton(MenuManager.Instance.CurrentMenu);
    }

    public override void OnDisconnectedFromPhoton()
    {
        base.OnDisconnectedFromPhoton();

        if (_reconnect || OverrideRegionAndJoinRoom)
        {
            _reconnect = false;
            Connect();
        }
    }

    public override void OnCreatedRoom()
    {
        base.OnCreatedRoom();

        if (!SteamManager.Initialized)
            return;

        Privacy privacy = (Privacy)PhotonNetwork.room.CustomProperties["Privacy"];
        ELobbyType lobbyType = privacy == Privacy.Public ? ELobbyType.k_ELobbyTypePublic
            : privacy == Privacy.FriendsOnly ? ELobbyType.k_ELobbyTypeFriendsOnly
            : ELobbyType.k_ELobbyTypePrivate;

        SteamMatchmaking.CreateLobby(lobbyType, PhotonNetwork.room.MaxPlayers);
    }

    /// <summary>
    /// The room's creator fills its own slot from RoomLobby.OnCreatedRoom; a player joining an
    /// existing room is taken to the lobby here.
    /// </summary>
    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();

        MenuManager.Instance.waitingScreen.SetActive(false);

        if (PhotonNetwork.isMasterClient)
            return;

        MenuManager.Instance.NextMenu(MenuManager.Instance.roomLobbyScreen);
        RoomLobby.Instance.LobbyLoadedEvents();
    }

    public override void OnLeftRoom()
    {
        base.OnLeftRoom();

        SteamLobbyManager.Instance.LeaveSteamLobby();

        if (RoomLobby.Instance != null)
        {
            RoomLobby.Instance.OnRoomLeftEvents();
        }

        MenuManager.Instance.NextMenu(MenuManager.Instance.onlineJoinScreen);
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        base.OnPhotonPlayerDisconnected(otherPlayer);

        // The host frees the leaver's lobby slot for everyone.
        if (PhotonNetwork.isMasterClient && MenuManager.Instance.CurrentMenu.GetComponent<RoomLobby>() != null)
        {
            RoomLobby.Instance.UnfillSlot(otherPlayer.ID);
        }
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonCreateRoomFailed(codeAndMsg);
        MenuManager.Instance.ToggleErrorScreen(LocalizationText.GetText("lblErrorOccured"));
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonJoinRoomFailed(codeAndMsg);
        MenuManager.Instance.ToggleErrorScreen(LocalizationText.GetText("lblErrorOccured"));
    }
}
