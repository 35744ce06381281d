/*
 * Runs the main-menu online flows with Steam and Photon: hosting, the room list with its filters
 * and joins, the lobby's slots, readiness and countdown, a player or the master leaving, and the
 * Steam lobby's data, invites and join requests. BuildScene builds the menus, popups, room list,
 * lobby and PhotonRoomManager inactive and switches them on together. BuildMainMenu runs it
 * directly, while LoadMainMenu registers it as the main-menu scene builder. ConnectToLobby must
 * come before hosting or joining. RemoteRoom, SendRpc and RemovePlayer play the other clients.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class OnlineTests : World
    {
        private MenuManager menu;
        private PhotonRoomManager rooms;
        private RoomLobby lobby;
        private PopupManager popup;
        private UIObject onlineJoin;
        private RoomListManager roomList;
        private FilterController filter;

        /// <summary>
        /// Adds a dropdown with a "Template" child set as its template, which the filter code uses
        /// as its item rect.
        /// </summary>
        private static Dropdown Dropdown(GameObject parent, string name)
        {
            var dropdown = Child<Dropdown>(parent, name);
            dropdown.template = Child<RectTransform>(dropdown.gameObject, "Template");
            return dropdown;
        }

        /// <summary>
        /// Counts down from 900 and is static, so each PhotonView made through View in this class
        /// gets a new id.
        /// </summary>
        private static int viewIds = 900;

        private static T View<T>(GameObject go) where T : Component
        {
            go.AddComponent<PhotonView>().viewID = viewIds--;
            return go.AddComponent<T>();
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// The panel's menuTitle is its own name.
        /// </summary>
        private static UIObject Panel(GameObject canvas, string name)
        {
            var panel = Inactive(name, canvas).AddComponent<UIObject>();
            panel.menuTitle = name;
            return panel;
        }

        /// <summary>The main menu scene's objects that the online menus touch, Steam running.</summary>
        private void BuildMainMenu()
        {
            // Two frames let the managers and menus start before the saved progression is read.
            BuildScene();
            Frames(2);
            // The host form's realm selector reads the saved progression.
            DataManager.Instance.LevelProperties.ReadData(GameMode.Normal);
        }

        private void BuildScene()
        {
            // The scene needs Steam to be initialized before anything is built.
            Assert.True(SteamManager.Initialized);
            var game = InactiveGameManager().gameObject;
            game.AddComponent<DataManager>();
            var events = InactiveEventSystem();
            var canvas = Inactive("Canvas");
            // The title text sits under Title and Title Background, and both are switched on here.
            var titleBlock = Inactive("Title Background", Inactive("Title", canvas));
            var title = Child<Text>(titleBlock, "Title Text");
            titleBlock.SetActive(true);
            titleBlock.transform.parent.gameObject.SetActive(true);
            var waiting = Inactive("Waiting Screen", canvas);
            Child<Text>(waiting, "Message");
            var ok = Child<Button>(waiting, "OK");

            var popups = Inactive("Popups", canvas);
            var okPopup = Inactive("Ok Popup", popups);
            var yesNo = Inactive("Yes No Popup", popups);
            popup = popups.AddComponent<PopupManager>();
            popup.okPopup = okPopup;
            popup.okText = Child<Text>(okPopup, "Text");
            popup.okButton = Child<Button>(okPopup, "OK");
            popup.yesOrNoPopup = yesNo;
            popup.yesOrNoText = Child<Text>(yesNo, "Text");
            popup.yesButton = Child<Button>(yesNo, "Yes");
            popup.noButton = Child<Button>(yesNo, "No");
            popups.SetActive(true);

            var main = Panel(canvas, "Main Menu");
            Child<Button>(main.gameObject, "Play");
            onlineJoin = Panel(canvas, "Online");
            Child<Button>(onlineJoin.gameObject, "Host");

            var listPanel = Panel(canvas, "Room List");
            var list = Inactive("List", listPanel.gameObject);
            var filterPanel = Inactive("Filter", listPanel.gameObject);
            filter = filterPanel.AddComponent<FilterController>();
            filter.GameModeDropdown = Dropdown(filterPanel, "Mode").gameObject.AddComponent<GameModeDropdown>();
            filter.GameModeDropdown.itemRectTr = filter.GameModeDropdown.GetComponent<Dropdown>().template;
            filter.RealmDropdown = Dropdown(filterPanel, "Realm").gameObject.AddComponent<HostRealmDropdown>();
            filter.RealmDropdown.itemRectTr = filter.RealmDropdown.GetComponent<Dropdown>().template;
            // An "All" entry is added to the realm dropdown's options.
            filter.RealmDropdown.GetComponent<Dropdown>().options.Add(new Dropdown.OptionData("All"));
            // The room button is built as a prefab and registered under "UI/Room Button", so the
            // room list can make one button per listed room.
            var roomButton = new GameObject("Room Button", typeof(RectTransform)).AddComponent<RoomButton>();
            roomButton.textRoomName = Child<Text>(roomButton.gameObject, "Name");
            roomButton.textPing = Child<Text>(roomButton.gameObject, "Ping");
            roomButton.textStatus = Child<Text>(roomButton.gameObject, "Status");
            roomButton.textLevelName = Child<Text>(roomButton.gameObject, "Level");
            roomButton.textPlayers = Child<Text>(roomButton.gameObject, "Players");
            roomButton.textGameMode = Child<Text>(roomButton.gameObject, "Mode");
            Resources.Register("UI/Room Button", roomButton.gameObject);
            roomList = list.AddComponent<RoomListManager>();
            roomList.scrollRect = list.AddComponent<ScrollRect>();
            roomList.scrollRect.content = Child<RectTransform>(list, "Content");
            roomList.roomPrefab = roomButton;
            roomList.FilterPanel = filterPanel;
            // The Refreshing panel shows while the list refreshes.
            roomList.RefreshPanel = Inactive("Refreshing", listPanel.gameObject);
            list.SetActive(true);

            // The lobby panel and each slot get PhotonViews, because hosts and guests talk through
            // RPCs on them.
            var lobbyPanel = Panel(canvas, "00 Panel Online Lobby");
            lobby = View<RoomLobby>(lobbyPanel.gameObject);
            lobby.RoomName = Child<Text>(lobbyPanel.gameObject, "Room Name");
            lobby.ImagePreview = Child<Image>(lobbyPanel.gameObject, "Preview");
            lobby.startButton = Child<Button>(lobbyPanel.gameObject, "Start");
            lobby.CounterPanel = Inactive("Counter", lobbyPanel.gameObject);
            lobby.Timer = Child<Text>(lobby.CounterPanel, "Timer");
            lobby.slots = new List<PlayerSlot>();
            for (int i = 0; i < 2; i++)
            {
                var slot = View<PlayerSlot>(Inactive("Slot " + i, lobbyPanel.gameObject));
                slot.SlotButton = Child<Button>(slot.gameObject, "Button");
                slot.playerReadyToggle = Child<Toggle>(slot.gameObject, "Ready");
                slot.toggleActionText = Child<Text>(slot.gameObject, "Action");
                slot.playerNameText = Child<Text>(slot.gameObject, "Name");
                slot.gameObject.SetActive(true);
                lobby.slots.Add(slot);
            }

            // The menu manager tracks the current menu and shows the waiting screen between steps.
            menu = canvas.AddComponent<MenuManager>();
            menu.firstMenu = main.gameObject;
            menu.menuTitle = title;
            menu.waitingScreen = waiting;
            menu.waitingScreenOkButton = ok.gameObject;
            menu.onlineJoinScreen = onlineJoin;
            menu.roomLobbyScreen = lobbyPanel;
            menu.roomListScreen = listPanel;
            main.gameObject.SetActive(true);

            var photon = Inactive("Photon");
            rooms = photon.AddComponent<PhotonRoomManager>();

            game.SetActive(true);
            events.SetActive(true);
            canvas.SetActive(true);
            photon.SetActive(true);
        }

        /// <summary>
        /// Three frames let the connection reach the lobby, which is then asserted.
        /// </summary>
        private void ConnectToLobby()
        {
            rooms.Connect();
            Frames(3);
            Assert.True(PhotonNetwork.insideLobby);
        }

        /// <summary>
        /// The lobby screen is opened before CreateRoom, as the hosting test does, so it is current
        /// when the room comes up.
        /// </summary>
        private void HostRoom()
        {
            ConnectToLobby();
            menu.NextMenu(menu.roomLobbyScreen);
            rooms.CreateRoom(2, Realm.Noobland, 1, "NL_Level 01", "Green Fields", GameMode.Normal, Privacy.Public);
            Frames(3);
        }

        /// <summary>
        /// Hosting creates a two-player room named after the Steam user. The lobby shows its name,
        /// puts the host in slot 0 with the start button and buffers the join and fill RPCs.
        /// </summary>
        [Fact]
        public void HostingCreatesARoomTheLobbyListsAndFillsTheHostSlot()
        {
            BuildMainMenu();
            SteamBackend.PersonaName = "Alice";
            ConnectToLobby();
            Assert.False(menu.waitingScreen.activeSelf);
            menu.NextMenu(menu.roomLobbyScreen);

            rooms.CreateRoom(2, Realm.Noobland, 1, "NL_Level 01", "Green Fields", GameMode.Normal, Privacy.Public);
            Frames(3);

            Room room = PhotonNetwork.room;
            // The room name starts with the persona name and "#".
            Assert.StartsWith("Alice #", room.Name);
            Assert.Equal(2, room.MaxPlayers);
            Assert.True(PhotonNetwork.isMasterClient);
            Assert.Equal("Green Fields", lobby.RoomName.text);
            Assert.Equal("NL_Level 01", GameManager.Instance.SelectedLevelName);
            Assert.Equal(PhotonNetwork.player.ID, lobby.slots[0].PlayerId);
            Assert.Equal("Alice", lobby.slots[0].playerNameText.text);
            // The host takes SlotId 0.
            Assert.Equal(0, PhotonNetwork.player.CustomProperties["SlotId"]);
            Assert.True(lobby.startButton.gameObject.activeSelf);

            // Buffered RPCs keep the lobby state for players who join later.
            var listed = PhotonServer.GetBufferedRpcs(room).Select(r => r.MethodName).ToList();
            Assert.Contains("OnPlayerJoined", listed);
            Assert.Contains("MasterClientFillInfo", listed);
        }
        /// <summary>Another player's room, with the properties PhotonRoomManager.CreateRoom gives it.</summary>
        private static Room RemoteRoom(string name, Realm realm, GameMode mode, Privacy privacy = Privacy.Public)
        {
            // These are the properties PhotonRoomManager.CreateRoom gives a room, set here for
            // another player's room. Only the keys in CustomRoomPropertiesForLobby reach the room
            // list in Photon's lobby, so SceneName and PreviewSpritePath are seen only inside the
            // room.
            var properties = new Hashtable
            {
                { "PingName", "30" }, { "GameStatus", "Lobby" }, { "LevelName", name + " level" }, { "SceneName", "NL_Level 01" },
                { "PreviewSpritePath", "UI/Screenshots/NL/NL_00" }, { "RealmName", (int)realm }, { "MinimumLevelIndex", 0 },
                { "GameMode", (int)mode }, { "Privacy", (int)privacy }, { "OwnerSteamId", "76561197960265999" }
            };
            var options = new RoomOptions
            {
                MaxPlayers = 2, CustomRoomProperties = properties,
                CustomRoomPropertiesForLobby = new[] { "PingName", "GameStatus", "LevelName", "GameMode", "Privacy", "OwnerSteamId", "RealmName", "MinimumLevelIndex" }
            };
            // Bob creates the room and is its only player, in slot 0.
            return PhotonServer.CreateRemoteRoom(name, options, "Bob", new Hashtable { { "SlotId", 0 } });
        }

        /// <summary>
        /// Names of the rooms the list shows, in list order.
        /// </summary>
        private List<string> Listed => roomList.Rooms.Select(r => r.textRoomName.text).ToList();

        /// <summary>
        /// The list shows the public rooms only, refreshes, filters by realm and closes the filter
        /// panel. Joining a room that fails ends in an OK popup, and a click on a room button
        /// enters its lobby as slot 1.
        /// </summary>
        [Fact]
        public void RoomListShowsPublicRoomsFiltersAndJoins()
        {
            BuildMainMenu();
            ConnectToLobby();
            RemoteRoom("Castle", Realm.Noobland, GameMode.Normal);
            RemoteRoom("Swamp", Realm.Trollmeria, GameMode.Normal);
            RemoteRoom("Any", Realm.Noobland, GameMode.Any);
            // Private rooms stay off the list, so "Secret" is missing below.
            RemoteRoom("Secret", Realm.Noobland, GameMode.Normal, Privacy.Private);
            menu.NextMenu(menu.roomListScreen);
            Frames(2);

            Assert.Equal(new[] { "Castle", "Swamp", "Any" }, Listed);
            var castle = roomList.Rooms[0];
            Assert.Equal("Castle level", castle.textLevelName.text);
            // 1/2 is Bob alone in a two-player room; the ping comes from the PingName property.
            Assert.Equal("1/2", castle.textPlayers.text);
            Assert.Equal("Normal", castle.textGameMode.text);
            Assert.Equal("30 ms", castle.textPing.text);

            // Carol fills "Full" to two players, and it never shows in the filtered lists below.
            PhotonServer.AddRemotePlayer("Carol", null, RemoteRoom("Full", Realm.Noobland, GameMode.Normal));
            roomList.Refresh();
            // The refresh panel shows at once and hides again about a second later.
            Assert.True(roomList.RefreshPanel.activeSelf);
            Seconds(1.1f);
            Assert.False(roomList.RefreshPanel.activeSelf);

            roomList.ToggleFilterPanel();
            Frames();
            // Realm value 1 leaves only "Castle"; "Any", whose game mode is Any, is dropped too.
            filter.RealmDropdown.GetComponent<Dropdown>().value = 1;
            // FilterRooms also closes the filter panel, as the next assert checks.
            roomList.FilterRooms(filter);
            Assert.Equal(new[] { "Castle" }, Listed);
            Assert.False(roomList.FilterPanel.activeSelf);
            filter.RealmDropdown.GetComponent<Dropdown>().value = 0;
            roomList.FilterRooms(filter);
            Assert.Equal(new[] { "Castle", "Swamp" }, Listed);

            // Joining "Swamp" shows the OK popup and leaves Alice outside any room.
            roomList.JoinRoom("Swamp");
            Frames(2);
            Assert.True(popup.okPopup.activeSelf);
            Assert.Null(PhotonNetwork.room);

            popup.Ok();
            // The list is read again after the popup is closed, and the first button is "Castle".
            castle = roomList.Rooms[0];
            castle.onClick.Invoke();
            Frames(3);
            Assert.Equal("Castle", PhotonNetwork.room.Name);
            Assert.Same(menu.roomLobbyScreen.gameObject, menu.CurrentMenu);
            Assert.Equal("Bob", PhotonNetwork.masterClient.NickName);
            // Bob holds slot 0, so Alice joins into slot 1.
            Assert.Equal(1, PhotonNetwork.player.CustomProperties["SlotId"]);
        }

        /// <summary>
        /// On joining, the lobby shows Bob in slot 0 and the room's level name, replayed from the
        /// RPCs that Bob's client buffered.
        /// </summary>
        [Fact]
        public void JoiningFromTheRoomListShowsTheHostsSlotAndLevel()
        {
            BuildMainMenu();
            ConnectToLobby();
            var bob = PhotonServer.GetPlayers(RemoteRoom("Castle", Realm.Noobland, GameMode.Normal))[0];
            // Bob's client filled its lobby on creating the room, as RoomLobby.OnCreatedRoom does there.
            PhotonServer.SendRpc(bob, lobby.GetComponent<PhotonView>(), "MasterClientFillInfo", PhotonTargets.AllBuffered);
            // The arguments give Bob's name, actor id and slot 0, then empty level data for the
            // three realms.
            PhotonServer.SendRpc(bob, lobby.slots[0].GetComponent<PhotonView>(), "OnPlayerJoined", PhotonTargets.AllBufferedViaServer, "Bob", bob.ID, 0, 0, 0, new byte[0], new byte[0], new byte[0]);
            menu.NextMenu(menu.roomListScreen);
            Frames(2);

            roomList.Rooms[0].onClick.Invoke();
            Frames(3);
            Assert.Equal(bob.ID, lobby.slots[0].PlayerId);
            Assert.Equal("Bob", lobby.slots[0].playerNameText.text);
            Assert.Equal("Castle level", lobby.RoomName.text);
        }

        /// <summary>
        /// Adds Bob to Alice's room. His client fills slot 1 and sets properties holding Noobland's
        /// data for all three realms, so his progress matches the host's.
        /// </summary>
        private PhotonPlayer SecondPlayerJoins()
        {
            var bob = PhotonServer.AddRemotePlayer("Bob");
            var slot = lobby.slots[1];
            // Bob's client fills its slot and records its progress, as RoomLobby.FillSlot and PlayerSlot do there.
            var levels = CustomStream.ObjectToByteArray(DataManager.Instance.NooblandData);
            PhotonServer.SendRpc(bob, slot.PhotonView, "OnPlayerJoined", PhotonTargets.AllBufferedViaServer, "Bob", bob.ID, 1, 0, 0, levels, levels, levels);
            bob.SetCustomProperties(new Hashtable { { "SlotId", 1 }, { "PlayerName", "Bob" }, { "FurthestRealm", 0 }, { "RealmFurthestLevel", 0 },
                { "NooblandLevelData", levels }, { "TrollmeriaLevelData", levels }, { "PunsylvaniaLevelData", levels } });
            Frames(2);
            return bob;
        }

        /// <summary>
        /// Alice ticks her ready toggle, Bob's slot sends ready, and Bob asks the master client,
        /// Alice, to start the countdown.
        /// </summary>
        private void BothReady(PhotonPlayer bob)
        {
            lobby.slots[0].playerReadyToggle.isOn = true;
            PhotonServer.SendRpc(bob, lobby.slots[1].PhotonView, "OnPlayerReady", PhotonTargets.AllBuffered, true);
            PhotonServer.SendRpc(bob, lobby.PhotonView, "MasterClientStartCountdown", PhotonTargets.MasterClient);
            Frames(3);
        }

        [Fact]
        public void LobbyFillsSecondSlotAndBothReadyLoadsCharacterSelect()
        {
            BuildMainMenu();
            HostRoom();
            var bob = SecondPlayerJoins();
            Assert.Equal(bob.ID, lobby.slots[1].PlayerId);
            Assert.Equal("Bob", lobby.slots[1].playerNameText.text);

            // One ready player is not enough to start the countdown.
            lobby.slots[0].playerReadyToggle.isOn = true;
            Frames(2);
            Assert.False(lobby.IsGameStarting);

            // Alice's toggle is reset first, so that BothReady turning it on is a real change.
            lobby.slots[0].playerReadyToggle.isOn = false;
            BothReady(bob);
            Assert.True(lobby.IsGameStarting);
            Assert.True(lobby.CounterPanel.activeSelf);
            // The countdown starts from 3.
            Assert.Equal("3", lobby.Timer.text);

            // 4.2 seconds covers the countdown; the room is then marked in game and the main-menu
            // scene is loaded with character select to open.
            Seconds(4.2f);
            Assert.Equal("In-game", PhotonNetwork.room.CustomProperties["GameStatus"]);
            Assert.True(GameManager.Instance.LoadCharacterScreenOnStart);
            Assert.Equal("SCN_Main Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Bob leaving after both are ready frees slot 1 (id -1, empty name) and stops the
        /// countdown.
        /// </summary>
        [Fact]
        public void PlayerLeavingTheLobbyFreesTheSlotAndStopsTheCountdown()
        {
            BuildMainMenu();
            HostRoom();
            var bob = SecondPlayerJoins();
            BothReady(bob);

            PhotonServer.RemovePlayer(bob);
            Frames(2);
            // -1 is a slot with no player.
            Assert.Equal(-1, lobby.slots[1].PlayerId);
            Assert.Equal("", lobby.slots[1].playerNameText.text);
            Assert.False(lobby.IsGameStarting);
            Assert.False(lobby.CounterPanel.activeSelf);
        }

        /// <summary>
        /// Alice joins Bob's room into slot 1. When Bob leaves she becomes master, her slot's
        /// navigation is set explicitly and the room's OwnerSteamId becomes her Steam id.
        /// </summary>
        [Fact]
        public void MasterLeavingHandsTheLobbyToTheOther()
        {
            BuildMainMenu();
            ConnectToLobby();
            RemoteRoom("Castle", Realm.Noobland, GameMode.Normal);
            menu.NextMenu(menu.roomListScreen);
            rooms.JoinRoom("Castle");
            Frames(2);
            var bob = PhotonNetwork.masterClient;
            PhotonServer.SendRpc(bob, lobby.slots[0].PhotonView, "OnPlayerJoined", PhotonTargets.AllBufferedViaServer, "Bob", bob.ID, 0, 0, 0, new byte[0], new byte[0], new byte[0]);
            Frames(2);
            // Alice fills slot 1 because Bob's buffered join holds slot 0.
            Assert.Equal(PhotonNetwork.player.ID, lobby.slots[1].PlayerId);

            PhotonServer.RemovePlayer(bob);
            Frames(2);
            Assert.True(PhotonNetwork.isMasterClient);
            Assert.Equal(Navigation.Mode.Explicit, lobby.slots[1].SlotButton.navigation.mode);
            Assert.Equal(SteamBackend.LocalUser.m_SteamID.ToString(), PhotonNetwork.room.CustomProperties["OwnerSteamId"]);
        }
        /// <summary>The main menu scene loaded, so the Steam lobby manager registers its callbacks.</summary>
        private void LoadMainMenu()
        {
            // Started before: Start reads no lobby id from the test runner's numeric arguments.
            SteamLobbyManager.Instance.WasGameLoaded = true;
            // The builder makes the loaded main-menu scene rebuild the same objects, so the Steam
            // lobby manager runs through a real scene load.
            UnityEngine.SceneManagement.SceneManager.RegisterBuilder("SCN_Main Menu", BuildScene);
            UnityEngine.SceneManagement.SceneManager.LoadScene("SCN_Main Menu");
            Frames(2);
            // The saved progression is read again after the scene load.
            DataManager.Instance.LevelProperties.ReadData(GameMode.Normal);
        }

        /// <summary>
        /// Hosting writes the room name, region code and minimum level into the Steam lobby. The V
        /// key opens Steam's invite overlay, and leaving the room leaves the Steam lobby and goes
        /// back to the online menu.
        /// </summary>
        [Fact]
        public void HostingWritesTheSteamLobbyInvitesAndLeavesIt()
        {
            LoadMainMenu();
            var latency = Child<Text>(menu.gameObject, "Latency");
            // The latency label shows the region and ping, as asserted below.
            latency.gameObject.AddComponent<ShowLatency>();
            HostRoom();
            Frames(2);
            var steamLobby = SteamLobbyManager.Instance.LobbyId;
            Assert.Equal(PhotonNetwork.room.Name, SteamMatchmaking.GetLobbyData(steamLobby, "RoomName"));
            Assert.Equal(((int)PhotonNetwork.CloudRegion).ToString(), SteamMatchmaking.GetLobbyData(steamLobby, "CloudRegionCode"));
            Assert.Equal("1", SteamMatchmaking.GetLobbyData(steamLobby, "MinimumLevel"));
            Assert.Equal("Region: eu\r\nPing: 0 ms", latency.text);

            // V opens the invite overlay for the current Steam lobby.
            Tap(KeyCode.V);
            Assert.Equal(new[] { steamLobby }, SteamBackend.OverlayInviteDialogs);

            // Leaving clears the lobby manager's lobby id, the Steam lobby has no members left and
            // the menu returns to the online screen.
            lobby.LeaveRoomLobby();
            Frames(3);
            Assert.Equal(0UL, SteamLobbyManager.Instance.LobbyId.m_SteamID);
            Assert.Equal(0, SteamMatchmaking.GetNumLobbyMembers(steamLobby));
            Assert.Same(onlineJoin.gameObject, menu.CurrentMenu);
        }

        /// <summary>
        /// Two friends-only lobbies of the same friend point at one Photon room, one with
        /// MinimumLevel 5 and one with 0. The first request is refused with a popup; the second
        /// joins the room and its Steam lobby.
        /// </summary>
        [Fact]
        public void SteamJoinRequestJoinsTheLobbysRoomOnceTheLevelIsUnlocked()
        {
            LoadMainMenu();
            ConnectToLobby();
            RemoteRoom("Castle", Realm.Noobland, GameMode.Normal);
            var friend = new CSteamID(76561197960265999UL);
            var data = new Dictionary<string, string>
            {
                { "CloudRegionCode", ((int)PhotonNetwork.CloudRegion).ToString() }, { "RoomName", "Castle" },
                { "Realm", "0" }, { "GameMode", "1" }, { "MinimumLevel", "5" }
            };
            var locked = SteamBackend.CreateLobbyAs(friend, ELobbyType.k_ELobbyTypeFriendsOnly, 2, data);
            // The second lobby differs only in its minimum level.
            data["MinimumLevel"] = "0";
            var open = SteamBackend.CreateLobbyAs(friend, ELobbyType.k_ELobbyTypeFriendsOnly, 2, data);

            // The request for MinimumLevel 5 shows the popup and joins neither lobby nor room: the
            // lobby still has just the friend, and there is no Photon room.
            SteamBackend.RequestJoin(friend, locked);
            Frames(3);
            Assert.True(popup.okPopup.activeSelf);
            Assert.Equal(1, SteamMatchmaking.GetNumLobbyMembers(locked));
            Assert.Null(PhotonNetwork.room);

            popup.Ok();
            // The request for MinimumLevel 0 joins room "Castle" and takes the lobby as the
            // current one.
            SteamBackend.RequestJoin(friend, open);
            Frames(4);
            Assert.Equal("Castle", PhotonNetwork.room.Name);
            Assert.Equal(open, SteamLobbyManager.Instance.LobbyId);
            Assert.Same(menu.roomLobbyScreen.gameObject, menu.CurrentMenu);
        }
    }
}
