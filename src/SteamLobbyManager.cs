/*
 * Links Steam lobbies to Photon rooms. When a Steam lobby is created, it stores the Photon region,
 * room name and room settings as lobby data. When a player accepts an invite or starts with
 * +connect_lobby, it reads that data back and checks the player has unlocked the room's content.
 * It then connects, joins, or switches region to reach the matching Photon room. One instance
 * persists across scenes and registers its Steam callbacks on the first scene load. A lobby id
 * from the command line, or from a request in another scene, is held until the main menu scene
 * loads.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using Steamworks;
using Photon;

public class SteamLobbyManager : PunBehaviour
{
    private static SteamLobbyManager _instance;

    private Steamworks.Callback<LobbyCreated_t> _lobbyCreatedCallback;
    private Steamworks.Callback<GameLobbyJoinRequested_t> _lobbyJoinRequestCallback;
    private Steamworks.Callback<LobbyEnter_t> _lobbyJoinedCallback;
    private Steamworks.Callback<LobbyInvite_t> _inviteToLobbyCallback;

    /// <summary>
    /// Creates a GameObject with this component when none exists. AddComponent runs Awake at once,
    /// which registers the new instance and keeps it across scene loads.
    /// </summary>
    public static SteamLobbyManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("Steam Lobby Manager");
                SteamLobbyManager manager = go.AddComponent<SteamLobbyManager>();

                _instance = manager;
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    public CSteamID LobbyId
    {
        get;
        set;
    }

    public bool WasGameLoaded
    {
        get;
        set;
    }

    public bool JoinLobbyOnSceneLoad
    {
        get;
        set;
    }

    public PhotonRoomManager RoomManager
    {
        get;
        private set;
    }

    /// <summary>
    /// Keeps a single instance: a second copy destroys its whole GameObject. The one that stays
    /// survives scene loads and subscribes OnSceneLoaded.
    /// </summary>
    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            _instance = this;
            DontDestroyOnLoad(_instance);
        }
        JoinLobbyOnSceneLoad = false;

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>
    /// Reads the launch arguments once. A nonzero lobby id is stored and joined on the next load of
    /// the main menu scene.
    /// </summary>
    void Start()
    {
        if (WasGameLoaded)
            return;

        ulong lobbyId = GetLobbyIdFromCommandLine();

        if (lobbyId != 0L)
        {
            CSteamID steamLobbyId = new CSteamID(lobbyId);
            LobbyId = steamLobbyId;

            JoinLobbyOnSceneLoad = true;
        }

        WasGameLoaded = true;
    }

    /// <summary>
    /// The four Steam callbacks are created once, on the first scene load, and kept in fields. Only
    /// the main menu scene goes further: it finds the PhotonRoomManager and joins any pending
    /// lobby, then clears the flag so the join happens once.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (_lobbyCreatedCallback == null)
        {
            _lobbyCreatedCallback = Steamworks.Callback<LobbyCreated_t>.Create(OnLobbyCreated);
            _lobbyJoinRequestCallback = Steamworks.Callback<GameLobbyJoinRequested_t>.Create(OnLobbyJoinRequest);
            _lobbyJoinedCallback = Steamworks.Callback<LobbyEnter_t>.Create(OnLobbyJoined);
            _inviteToLobbyCallback = Steamworks.Callback<LobbyInvite_t>.Create(OnInvitedUserToLobby);
        }

        if (SceneHelper.GetCurrentScene() != "SCN_Main Menu")
            return;

        if (RoomManager == null)
            RoomManager = FindObjectOfType<PhotonRoomManager>();

        if (JoinLobbyOnSceneLoad)
        {
            SteamMatchmaking.JoinLobby(LobbyId);
            JoinLobbyOnSceneLoad = false;
        }
    }

    /// <summary>
    /// Looks for +connect_lobby followed by a number. For example, the arguments [game.exe,
    /// +connect_lobby, 12345] return 12345. The loop stops one item short of the end, so i + 1 is
    /// always in range. TryParse writes 0 when it fails and the scan goes on, so the result is 0
    /// when no valid pair exists.
    /// </summary>
    ulong GetLobbyIdFromCommandLine()
    {
        var arguments = Environment.GetCommandLineArgs();

        ulong lobbyId = 0L;

        for (int i = 0; i < arguments.Length - 1; i++)
        {
            if (arguments[i] == "+connect_lobby" && ulong.TryParse(arguments[i + 1], out lobbyId))
                break;
        }

        return lobbyId;
    }

    /// <summary>
    /// On the online lobby menu, the master client's tertiary action or delete input opens the
    /// Steam invite dialog for the current lobby. It does nothing once the countdown has started.
    /// </summary>
    void Update()
    {
        if (!SteamManager.Initialized) return;

        if (MenuManager.Instance == null)
            return;

        if (MenuManager.Instance.CurrentMenu.name == "00 Panel Online Lobby")
        {
            if (PhotonNetwork.isMasterClient)
            {
                if (MenuManager.Instance.MainModule.UiKeyboardTerciaryActionInput() || MenuManager.Instance.MainModule.UiDeleteInput(MenuManager.Instance.MainModule.UiDevice))
                {
                    if (MenuManager.Instance.CurrentMenu.GetComponent<RoomLobby>() != null &&
                    !MenuManager.Instance.CurrentMenu.GetComponent<RoomLobby>().IsGameStarting)
                    {
                        SteamFriends.ActivateGameOverlayInviteDialog(LobbyId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A LobbyId of zero means no lobby. Leaving resets it to zero, so a second call does nothing.
    /// </summary>
    public void LeaveSteamLobby()
    {
        if (LobbyId.m_SteamID == 0L)
            return;

        SteamMatchmaking.LeaveLobby(LobbyId);
        LobbyId = new CSteamID(0L);
    }

    /// <summary>
    /// Writes the current Photon room's region, name, realm, game mode and minimum level as lobby
    /// data. Enum values are stored as integer strings, so a realm value of 2 is stored as "2".
    /// OnLobbyJoined reads the same keys back. A Photon room with these integer custom properties
    /// must already exist.
    /// </summary>
    public void OnLobbyCreated(LobbyCreated_t lobbyCreated)
    {
        CSteamID lobbyId = new CSteamID(lobbyCreated.m_ulSteamIDLobby);

        LobbyId = lobbyId;

        var region = ((int)PhotonNetwork.CloudRegion).ToString();
        var room = PhotonNetwork.room.Name;
        var realm = ((int)PhotonNetwork.room.CustomProperties["RealmName"]).ToString();
        var gameMode = ((int)PhotonNetwork.room.CustomProperties["GameMode"]).ToString();
        var minimumLevel = ((int)PhotonNetwork.room.CustomProperties["MinimumLevelIndex"]).ToString();

        SteamMatchmaking.SetLobbyData(lobbyId, "CloudRegionCode", region);
        SteamMatchmaking.SetLobbyData(lobbyId, "RoomName", room);
        SteamMatchmaking.SetLobbyData(lobbyId, "Realm", realm);
        SteamMatchmaking.SetLobbyData(lobbyId, "GameMode", gameMode);
        SteamMatchmaking.SetLobbyData(lobbyId, "MinimumLevel", minimumLevel);
    }

    public void OnInvitedUserToLobby(LobbyInvite_t lobbyInvite)
    {
    }

    /// <summary>
    /// Handles an accepted invite based on the current scene. In the main menu, it joins the lobby
    /// when not in a room, first going back to the first menu if disconnected. If the player is in
    /// a room, it shows a popup instead. In level select, splash, or a level scene while
    /// disconnected, it stores the lobby id and loads the main menu so OnSceneLoaded joins it.
    /// While connected in those scenes, it only shows a popup.
    /// </summary>
    public void OnLobbyJoinRequest(GameLobbyJoinRequested_t lobbyJoinRequest)
    {
        CSteamID lobbyId = lobbyJoinRequest.m_steamIDLobby;

        if (SceneHelper.GetCurrentScene() == "SCN_Main Menu")
        {
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                MenuManager.Instance.NextMenu(MenuManager.Instance.firstMenu.GetComponent<UIObject>());
                SteamMatchmaking.JoinLobby(lobbyId);
            }
            else
            {
                if (PhotonNetwork.room != null)
                {
                    PopupManager.Instance.ToggleOkPopup("Please leave the current room before joining a new one.", ReturnFocusToGameObject);
                }
                else
                {
                    SteamMatchmaking.JoinLobby(lobbyId);
                }
            }
        }
        else if (SceneHelper.GetCurrentScene() == "SCN_Level Select" || SceneHelper.GetCurrentScene() == "Splash")
        {
            if (PhotonNetwork.connectionState == ConnectionState.Connected)
            {
                PopupManager.Instance.ToggleOkPopup("Please leave the current room before joining a new one.");
            }
            else
            {
                JoinLobbyOnSceneLoad = true;
                LobbyId = lobbyId;

                SceneManager.LoadScene("SCN_Main Menu");
            }
        }
        else if (SceneHelper.IsLevelScene(SceneHelper.GetCurrentScene()))
        {
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                JoinLobbyOnSceneLoad = true;
                LobbyId = lobbyId;

                SceneManager.LoadScene("SCN_Main Menu");
            }

            else if (PhotonNetwork.connectionState == ConnectionState.Connected)
            {
                PopupManager.Instance.ToggleOkPopup("Please leave the current match before joining a new one.");
            }
        }
    }

    /// <summary>
    /// Returns early when connected and already master or in a room, so a client already in the
    /// Photon room does not join again.
    /// </summary>
    public void OnLobbyJoined(LobbyEnter_t lobbyEnter)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            if (PhotonNetwork.isMasterClient || PhotonNetwork.room != null)
                return;
        }

        CSteamID lobbyId = new CSteamID(lobbyEnter.m_ulSteamIDLobby);
        LobbyId = lobbyId;

        string room = SteamMatchmaking.GetLobbyData(lobbyId, "RoomName");

        // The integer strings written by OnLobbyCreated are parsed back and cast to their enums.
        int cloudRegionCode = System.Convert.ToInt32(SteamMatchmaking.GetLobbyData(lobbyId, "CloudRegionCode"));
        int realmCode = System.Convert.ToInt32(SteamMatchmaking.GetLobbyData(lobbyId, "Realm"));
        int gameModeCode = System.Convert.ToInt32(SteamMatchmaking.GetLobbyData(lobbyId, "GameMode"));

        var cloudRegion = (CloudRegionCode)cloudRegionCode;
        var realm = (Realm)realmCode;
        var gameMode = (GameMode)gameModeCode;

        int minimumLevel = System.Convert.ToInt32(SteamMatchmaking.GetLobbyData(lobbyId, "MinimumLevel"));

        // A player who has not unlocked the realm, level or game mode gets a popup, unless one is
        // already open, and then leaves the Steam lobby.
        if (!DataManager.Instance.LevelProperties.IsRealmLevelUnlocked(gameMode, realm, minimumLevel))
        {
            if (!PopupManager.Instance.okPopup.activeInHierarchy)
            {
                PopupManager.Instance.ToggleOkPopup("You haven't unlocked the room's realm, level or game mode yet.");
            }

            LeaveSteamLobby();

            return;
        }

        // If disconnected, it starts connecting to the lobby's region. In the same region, it
        // joins the room by name. In a different region, it gives the region and room name to
        // RoomManager with OverrideRegionAndJoinRoom set, then disconnects.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            PhotonNetwork.ConnectToRegion(cloudRegion, "1.0");
            MenuManager.Instance.ToggleWaitingScreen("Connecting to region: " + cloudRegion, true);
        }
        else
        {
            if (PhotonNetwork.CloudRegion == cloudRegion)
            {
                PhotonNetwork.JoinRoom(room);
            }
            else
            {
                // If the current menu is the connection screen, it moves to the room list first.
                if (MenuManager.Instance.CurrentMenu.GetComponent<ConnectionManager>() != null)
                {
                    MenuManager.Instance.NextMenu(MenuManager.Instance.roomListScreen);
                }

                RoomManager.OverrideRegionAndJoinRoom = true;
                RoomManager.RegionCode = cloudRegion;
                RoomManager.SteamRoomName = room;

                PhotonNetwork.Disconnect();
            }
        }
    }

    /// <summary>
    /// Gives UI focus back to PopupManager's PreviousSelectedGameObject, if there is one. It is
    /// passed as the OK callback of the main menu's in-room popup.
    /// </summary>
    public void ReturnFocusToGameObject()
    {
        GameObject prev = PopupManager.Instance.PreviousSelectedGameObject;

        if (prev != null)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(prev);
        }
    }
}
