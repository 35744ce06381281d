using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using Steamworks;
using UniLinq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// This script manages listing the rooms that are currently active for the current game version.
/// </summary>
public class RoomListManager : Photon.PunBehaviour
{
    #region Public IsHost Field
    /// <summary>
    /// Is the player a host?
    /// </summary>
    public bool IsHost { get; set; }
    #endregion

    #region Private Serializable Fields
    private RectTransform _content;
    private UniversalInputModule _module;
    #endregion

    #region Public Serializable Fields
    /// <summary>
    /// This is the UI Panel to hide the room list when filtering or updating room list.
    /// </summary>
    /// <value>
    /// The panel.
    /// </value>
    public GameObject FilterPanel, RefreshPanel;
    /// <summary>
    /// This is the game object used for filtering or keeping the same selection between refreshes.
    /// </summary>
    /// <value>
    /// The current room go.
    /// </value>
    public GameObject CurrentRoomGO;
    /// <summary>
    /// The current room information.
    /// </summary>
    private RoomInfo currentRoom;
    /// <summary>
    /// The room button prefab.
    /// </summary>
    /// <value>
    /// The room prefab.
    /// </value>
    public RoomButton roomPrefab;
    /// <summary>
    /// This is the scroll rect for the room list.
    /// </summary>
    /// <value>
    /// The scroll rect.
    /// </value>
    public ScrollRect scrollRect;
    /// <summary>
    /// This is the bool that is used to set whether or not the filter is on.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [filter on]; otherwise, <c>false</c>.
    /// </value>
    public bool FilterOn;
    /// <summary>
    /// Gets or sets the rooms.
    /// </summary>
    /// <value>
    /// The rooms.
    /// </value>
    public List<RoomButton> Rooms { get; set; }

    #endregion

    #region MonoBehaviour CallBacks

    /// <summary>
    /// MonoBehaviour method called on GameObject by Unity when the script instance is loaded.
    /// </summary>
    private void Awake()
    {
        _content = scrollRect.content;
        _module = FindObjectOfType<UniversalInputModule>();
        Rooms = new List<RoomButton>();
    }


    /// <summary>
    /// MonoBehaviour method called on GameObject by Unity when this object is enabled.
    /// </summary>
    private void OnEnable()
    {
        OnReceivedRoomListUpdate();
        GameManager.Instance.ResetSlotId();
        if(PopupManager.Instance.yesOrNoPopup.activeSelf)  PopupManager.Instance.DefaultAction();
    }

    private void Update()
    {
        if (_module.UiKeyboardSecondaryActionInput() || _module.UiSecondaryActionInput(_module.UiDevice))
        {
            if (!FilterOn)
            {
                Refresh();
            }
        }

        if (_module.UiKeyboardTerciaryActionInput() || _module.UiDeleteInput(_module.UiDevice) || ((_module.UiCancelInput(_module.UiDevice) || _module.UiKeyboardCancelInput()) && FilterPanel.activeSelf) )
        {
            ToggleFilterPanel();
        }
    }

    #endregion

    /// <summary>
    /// Called after the list of rooms available has been updated
    /// </summary>
    public override void OnReceivedRoomListUpdate()
    {
        base.OnReceivedRoomListUpdate();
        RefreshRoomList();
    }

    /// <summary>
    /// Refreshes this instance.
    /// </summary>
    public void Refresh()
    {
        RefreshPanel.SetActive(true);
        RefreshRoomList();
        Invoke("CloseRefreshPanel", 1f);
    }


    /// <summary>
    /// Refreshes the room list.
    /// </summary>
    public void RefreshRoomList()
    {
        CurrentRoomGO = EventSystem.current.currentSelectedGameObject;

        Rooms.Clear();
        Rooms = new List<RoomButton>();

        var rooms = PhotonNetwork.GetRoomList();

        foreach (var content in scrollRect.content)
        {
            var rt = (RectTransform)content;

            Destroy(rt.gameObject);
        }

        foreach (var room in rooms)
        {
            var playerCount = room.PlayerCount;
            var maxPlayers = room.MaxPlayers;
            var ping = (string)room.CustomProperties["PingName"] + " ms";
            var status = (string)room.CustomProperties["GameStatus"];
            var levelName = (string)room.CustomProperties["LevelName"];
            var gameMode = (GameMode)room.CustomProperties["GameMode"];
            var privacy = (Privacy)room.CustomProperties["Privacy"];
            var hostId = Convert.ToUInt64((string)room.CustomProperties["OwnerSteamId"]);

            if (playerCount >= maxPlayers || status != "Lobby" || privacy == Privacy.Private) continue;

            if (gameMode == GameMode.Hardcore && !DataManager.Instance.VerifyMainPathComplete(Realm.Punsylvania)) continue;

            if (privacy != Privacy.Public && !IsRoomOwnerMyFriend(hostId)) continue;

            AddRoomToScroll(room.Name, ping, status, levelName, playerCount, maxPlayers, gameMode.ToString());
        }

        if (!Rooms.Any()) return;

        Rooms = Rooms.OrderByDescending(rb => rb.interactable).ToList();

        if (CurrentRoomGO == null)
        {
            SelectFirstRoom();
        }

        if (CurrentRoomGO == null) return;

        if (CurrentRoomGO.GetComponent<RoomButton>() != null)
        {
            var room = Rooms.Find(x => x.GetComponent<RoomButton>().textRoomName.text == CurrentRoomGO.GetComponent<RoomButton>().textRoomName.text);

            if (room == null) SelectFirstRoom();
            else if (!FilterOn) EventSystem.current.SetSelectedGameObject(room.gameObject);
        }
        else
        {
            SelectFirstRoom();
        }

    }

    /// <summary>
    /// Closes the refresh panel.
    /// </summary>
    public void CloseRefreshPanel()
    {
        RefreshPanel.SetActive(false);
    }
    /// <summary>
    /// Selects the first room on room list.
    /// </summary>
    public void SelectFirstRoom()
    {
        if (FilterOn) return;

        if (Rooms.Any())
        {
            CurrentRoomGO = Rooms[0].gameObject;
            EventSystem.current.SetSelectedGameObject(Rooms[0].gameObject);
        }
    }

    /// <summary>
    /// Adds the room to serollview.
    /// </summary>
    /// <param name="roomName">Name of the room.</param>
    /// <param name="ping">The ping.</param>
    /// <param name="status">The status.</param>
    /// <param name="levelName">Name of the level.</param>
    /// <param name="playerCount">The player count.</param>
    /// <param name="maxPlayers">The maximum players.</param>
    /// <param name="gameMode">The game mode.</param>
    private void AddRoomToScroll(string roomName, string ping, string status, string levelName, int playerCount,
        int maxPlayers, string gameMode)
    {
        var rbGO = Instantiate(roomPrefab.gameObject, Vector3.zero, Quaternion.identity);
        rbGO.transform.SetParent(_content);
        rbGO.transform.localScale = new Vector3(1f, 1f, 1f);

        var roomBtn = rbGO.GetComponent<RoomButton>();
        roomBtn.SetRoomProperties(roomName, ping, status, levelName, playerCount,
            maxPlayers, gameMode);
        roomBtn.interactable = playerCount < maxPlayers && status == "Lobby";
        roomBtn.onClick.AddListener(() =>
        {
            JoinRoom(roomName);
        });
        Rooms.Add(roomBtn);
    }

    /// <summary>
    /// Joins the room.
    /// </summary>
    /// <param name="roomName">Name of the room.</param>
    public void JoinRoom(string roomName)
    {
        MenuManager.Instance.ToggleWaitingScreen(LocalizationText.GetText("lblJoiningRoom") + roomName, true);
        if (!JoinRoomAssertions(roomName)) return;

        //Join the Room
        if (!PhotonNetwork.JoinRoom(roomName))
        {
            MenuManager.Instance.ToggleWaitingScreen(LocalizationText.GetText("lblErrorOccured"), false);
        }
    }

    /// <summary>
    /// Joins the room assertions.
    /// </summary>
    /// <param name="roomName">Name of the room.</param>
    public bool JoinRoomAssertions(string roomName)
    {
        LevelProperties level = DataManager.Instance.LevelProperties;
        var roomInformation = PhotonNetwork.GetRoomList().FirstOrDefault(r => r.Name == roomName);

        if (roomInformation == null)
        {
            MenuManager.Instance.ToggleWaitingScreen(LocalizationText.GetText("lblJoiningRoom") + roomName, false);
            return false;
        }

        Realm realm = (Realm)roomInformation.CustomProperties["RealmName"];
        GameMode mode = (GameMode)roomInformation.CustomProperties["GameMode"];
        int leveltoReach = (int)roomInformation.CustomProperties["MinimumLevelIndex"];
        string levelName = (string)roomInformation.CustomProperties["LevelName"];
   
        if (realm != Realm.None && level.FurthestUnlockedRealm < realm)
        {
            MenuManager.Instance.ToggleWaitingScreen(LocalizationText.GetText("lblJoiningRoom") + roomName, false);
            MenuManager.Instance.CanNavigate = false;
            GameObject firstRoom = Rooms[0].gameObject;
            PopupManager.Instance.ToggleOkPopup(LocalizationText.GetText("lblHaveNotUnlocked") + realm,
                () => { EventSystem.current.SetSelectedGameObject(firstRoom); MenuManager.Instance.CanNavigate = true; });
            return false;
        }
        else if (level.FurthestUnlockedRealm == realm && !level.IsRealmLevelUnlocked(mode, realm, leveltoReach))
        {
            MenuManager.Instance.ToggleWaitingScreen(LocalizationText.GetText("lblJoiningRoom") + roomName, false);
            GameObject firstRoom = Rooms[0].gameObject;
            MenuManager.Instance.CanNavigate = false;
            PopupManager.Instance.ToggleOkPopup(LocalizationText.GetText("lblHaveNotUnlocked") + levelName,
                () => { EventSystem.current.SetSelectedGameObject(firstRoom); MenuManager.Instance.CanNavigate = true; });
            return false;
        }

        return true;
    }

    /// <summary>
    /// Toggles the filter panel.
    /// </summary>
    public void ToggleFilterPanel()
    {
        FilterOn = !FilterPanel.activeSelf;
        FilterPanel.SetActive(!FilterPanel.activeSelf);

        FilterPanel.GetComponent<FilterController>().GameModeDropdown.GetComponent<Dropdown>().Hide();
        FilterPanel.GetComponent<FilterController>().RealmDropdown.GetComponent<Dropdown>().Hide();

        if (FilterPanel.activeSelf)
        {
            FindObjectOfType<MenuManager>().CanNavigate = false;
            _module.MainEventSystem.SetSelectedGameObject(FilterPanel.GetComponent<FilterController>().RealmDropdown.gameObject);
            _module.MainEventSystem.SetSelectedGameObject(FilterPanel.GetComponent<FilterController>().GameModeDropdown.gameObject);
            _module.MainEventSystem.SetSelectedGameObject(FilterPanel.GetComponent<FilterController>().RealmDropdown.gameObject);
            
        }
        else
        {
            Invoke("ResetNavigate", 0.1f);
            SelectFirstRoom();
        }
    }

    /// <summary>
    /// Resets the navigate.
    /// </summary>
    public void ResetNavigate()
    {
        FindObjectOfType<MenuManager>().CanNavigate = true;
    }

    /// <summary>
    /// This method is called from filter panel button.
    /// </summary>
    public void FilterRooms(FilterController filter)
    {
        List<RoomInfo> filteredRealms = null;
        List<RoomInfo> filteredGameModes = null;

        Rooms.Clear();
        Rooms = new List<RoomButton>();

        var rooms = PhotonNetwork.GetRoomList().ToList();
        foreach (var content in scrollRect.content)
        {
            var rt = (RectTransform)content;

            Destroy(rt.gameObject);
        }

        if (filter.RealmDropdown.CurrentSelectedRealm != Realm.None)
        {
            filteredRealms = rooms.FindAll(x => (Realm)x.CustomProperties["RealmName"] == filter.RealmDropdown.CurrentSelectedRealm);
        }
        else
        {
            filteredRealms = rooms.ToList();
        }
        if (filter.GameModeDropdown.CurrentSelectedGameMode != GameMode.Unfiltered)
        {
            filteredGameModes = filteredRealms.FindAll(x => (int)x.CustomProperties["GameMode"] == (int)filter.GameModeDropdown.CurrentSelectedGameMode);
        }
        else
        {
            filteredGameModes = filteredRealms.ToList();
        }

        rooms = filteredGameModes;

        foreach (var room in rooms)
        {
            var playerCount = room.PlayerCount;
            var maxPlayers = room.MaxPlayers;
            var ping = (string)room.CustomProperties["PingName"] + " ms";
            var status = (string)room.CustomProperties["GameStatus"];
            var levelName = (string)room.CustomProperties["LevelName"];
            var gameMode = (GameMode)room.CustomProperties["GameMode"];
            var privacy = (Privacy)room.CustomProperties["Privacy"];
            var hostId = Convert.ToUInt64((string)room.CustomProperties["OwnerSteamId"]);

            if (playerCount >= maxPlayers || status != "Lobby" || privacy == Privacy.Private) continue;

            if (gameMode == GameMode.Hardcore && !DataManager.Instance.VerifyMainPathComplete(Realm.Punsylvania)) continue;

            if (privacy != Privacy.Public && !IsRoomOwnerMyFriend(hostId)) continue;

            AddRoomToScroll(room.Name, ping, status, levelName, room.PlayerCount,
            room.MaxPlayers, gameMode.ToString());
        }

        Rooms = Rooms.OrderByDescending(rb => rb.interactable).ToList();

        SelectFirstRoom();
        ToggleFilterPanel();
    }

    public bool IsRoomOwnerMyFriend(ulong roomOwnerId)
    {
        var room = new CSteamID(roomOwnerId);

        return SteamFriends.HasFriend(room, EFriendFlags.k_EFriendFlagImmediate);
    }
}
