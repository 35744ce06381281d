/*
 * Runs a level scene, built in code, inside a two-player Photon room and checks what the local
 * client (Alice) shows while PhotonServer plays Bob's side with RPCs, serialization and a
 * disconnect. Play connects, creates or joins the room and sets each SlotId. It then registers
 * BuildLevel as the builder for the level scene and loads it; BuildLevel fills the ui, pause,
 * menusView and level fields that the tests read. BobsObjects needs the bob handle that Play sets,
 * so it must come after Play. Each test sends its RPCs in game order: spawns, then pause and
 * resume or game over, and last Bob's removal to check the master handover.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>A level played online by the local player (Alice) and Bob, whose client is the server stand-in's calls.</summary>
    public class OnlineGameTests : World
    {
        /// <summary>
        /// One scene name is passed to SetLevel, RegisterBuilder and LoadScene, so loading it runs
        /// BuildLevel for the level the game manager was told about.
        /// </summary>
        private const string Level = "NB_01_ST_L1";
        /// <summary>
        /// RegisterCharacterPrefab registers the character under this path and BobsObjects loads it
        /// back by the same path.
        /// </summary>
        private const string Prefab = "Prefabs/Characters/PFAB_GenericCharacter";
        /// <summary>
        /// Play sets game, and BuildLevel sets ui, pause, menusView and level while the scene
        /// loads, so those four are null until LoadScene has run.
        /// </summary>
        private GameManager game;
        private LevelManager level;
        private UIManager ui;
        private PauseScreen pause;
        private PhotonView menusView;
        /// <summary>
        /// Bob's room handle: the master client when Alice joins his room, or a remote player added
        /// after her when she hosts.
        /// </summary>
        private PhotonPlayer bob;

        /// <summary>
        /// Gives the object a fixed PhotonView id before adding T, so RPCs that PhotonServer
        /// addresses to view 1 (level manager) or 2 (level menu) reach these components; the object
        /// stays inactive until BuildLevel switches it on.
        /// </summary>
        private static T Scene<T>(string name, int viewId) where T : Component
        {
            var go = Inactive(name);
            go.AddComponent<PhotonView>().viewID = viewId;
            return go.AddComponent<T>();
        }

        /// <summary>Alice and Bob in one room, Bob's in it first unless Alice hosts; the level scene is loaded.</summary>
        private void Play(bool aliceHosts)
        {
            game = On(InactiveGameManager());
            // Index 3 is Alice's character; the guest test gives Bob index 5, so the two bodies
            // can be told apart.
            var mine = game.characterDatabase.Characters[3];
            game.SelectedPlayerCharacterOnline = new PlayerCharacter(mine.Id, mine.CharacterName, mine.CharacterId, mine.Color, null, null, null, null, 0, "ALI", null);
            game.SetLevel(Level, "Noobland Castle 2", 0, 1);
            RegisterCharacterPrefab();

            // The three frames give the connection time to become ready for creating or joining a
            // room.
            PhotonNetwork.ConnectUsingSettings("1");
            Frames(3);
            var options = new RoomOptions { MaxPlayers = 2, CustomRoomProperties = new Hashtable { { "RealmName", 0 } } };
            if (aliceHosts)
                PhotonNetwork.CreateRoom("Alice #1", options, null);
            else
            {
                // In the guest case Bob's room exists first with Bob in slot 0, so he is master
                // client and Alice joins into slot 1.
                PhotonServer.CreateRemoteRoom("Bob #1", options, "Bob", new Hashtable { { "SlotId", 0 } });
                PhotonNetwork.JoinRoom("Bob #1");
            }
            Frames(2);
            // When Alice hosts, Bob is added after her with SlotId 1; otherwise he is the master
            // client of the room she joined.
            bob = aliceHosts ? PhotonServer.AddRemotePlayer("Bob", new Hashtable { { "SlotId", 1 } }) : PhotonNetwork.masterClient;
            // The host takes slot 0 and the guest slot 1. The slot selects the spawn point: slot 1
            // gives x = -6 + 4*1 = -2 in the guest test, slot 0 gives -6 in the host test.
            PhotonNetwork.player.SetCustomProperties(new Hashtable { { "SlotId", aliceHosts ? 0 : 1 } });
            // The builder must be registered before LoadScene, or loading would not create the
            // objects the tests read.
            SceneManager.RegisterBuilder(Level, BuildLevel);
            SceneManager.LoadScene(Level);
            // Zero gravity keeps the spawned bodies and the ore from falling between frames, so
            // the position asserts hold.
            Physics2D.gravity = Vector2.zero;
            Frames();
        }

        /// <summary>
        /// Builds the character prefab that the level and BobsObjects instantiate. PlayerName,
        /// PlayerInput, PlayerController, PlayerMove and PlayerInteractions are fetched with
        /// GetComponent after PlayerBase is added, so the code relies on them already being on the
        /// object; their references are then filled so spawning finds every field set.
        /// </summary>
        private static void RegisterCharacterPrefab()
        {
            var p = Inactive("PFAB_GenericCharacter");
            p.AddComponent<BoxCollider2D>();
            p.AddComponent<PlayerStatistics>();
            p.AddComponent<PlayerBase>();
            var name = p.GetComponent<PlayerName>();
            name.MainTextMesh = Add<TextMesh>("Name", p);
            name.ShadowTextMesh = Add<TextMesh>("Shadow", p);
            p.GetComponent<PlayerInput>().Particle = Inactive("Particle", p);
            var control = p.GetComponent<PlayerController>();
            control.groundCheck = p.transform;
            control.playerIndication = Inactive("Marker", p).transform;
            control.indications = new List<Transform> { control.playerIndication };
            var move = p.GetComponent<PlayerMove>();
            move.characterSettings = ScriptableObject.CreateInstance<CharacterSettings>();
            move.runEffect = Add<ParticleSystem>("Run", p);
            // A single transform serves as both run-effect positions and the effect holder.
            move.runEffectRightPos = move.runEffectLeftPos = move.effectHolder = p.transform;
            var hands = p.GetComponent<PlayerInteractions>();
            // The default and waitress holders share one object.
            hands.defaultItemHolder = hands.waitressItemHolder = Inactive("Holder", p).transform;
            hands.playerWings = Inactive("Wings", p);
            Resources.Register(Prefab, p);
        }

        /// <summary>
        /// Adds a CanvasGroup and one active CustomButton per name, returned in argument order, so
        /// index 0 is the first name (for example "Restart" in the game-over panel).
        /// </summary>
        private static CustomButton[] Panel(GameObject panel, params string[] buttons)
        {
            panel.AddComponent<CanvasGroup>();
            return buttons.Select(b => { var button = Add<CustomButton>(b, panel); button.gameObject.SetActive(true); return button; }).ToArray();
        }

        /// <summary>The level scene: spawn points, the level and spawn managers, the level menu with its pause
        /// screen and the UI manager's end panels and popups.</summary>
        private void BuildLevel()
        {
            // Everything is created inactive and switched on at the end, so each reference is
            // assigned before any component on these objects is enabled.
            var events = InactiveEventSystem();
            var spawns = Add<CharacterSpawnPoint>("Spawn Points");
            // Two spawn points: i = 0 at x = -6 and i = 1 at x = -4*... specifically -6 + 4 = -2.
            // The tests assert exactly these x values for slots 0 and 1.
            for (int i = 0; i < 2; i++) Inactive("Spawn " + i, spawns.gameObject).transform.position = new Vector3(-6 + 4 * i, 0.6f, 0);
            var stats = Add<LevelStatistics>("Statistics");

            ui = Add<UIManager>("UI");
            ui.timerText = Add<Text>("Timer", ui.gameObject);
            ui.gameOverPanel = Inactive("Game Over");
            var over = Panel(ui.gameOverPanel, "Restart", "Exit");
            ui.gameOverRestartButton = over[0];
            ui.gameOverExitButton = over[1];
            ui.gameOverFirstButton = over[0].gameObject;
            ui.levelCompletePanel = Inactive("Level Complete");
            var complete = Panel(ui.levelCompletePanel, "Next", "Restart", "Exit");
            ui.levelCompleteNextButton = complete[0];
            ui.levelCompleteRestartButton = complete[1];
            ui.levelCompleteExitButton = complete[2];
            ui.levelCompleteFirstButton = complete[0].gameObject;
            var popups = ui.popUpManger = Add<PopupManager>("Popups");
            popups.okPopup = Inactive("Ok");
            popups.yesOrNoPopup = Inactive("Yes No");
            // One Button object serves as the OK, Yes and No buttons.
            popups.okButton = popups.yesButton = popups.noButton = Add<Button>("Button", popups.gameObject);

            pause = Add<PauseScreen>("Pause");
            pause.restartButton = Add<Button>("Restart", pause.gameObject);
            pause.levelSelectButton = Add<Button>("Level Select", pause.gameObject);
            pause.firstButton = pause.restartButton.gameObject;
            pause.masterClientPausedScreen = Inactive("Host Paused");
            // View id 2 is the id the tests target for the pause RPCs through menusView.
            var menus = Scene<LevelMenuManager>("Level Menu", 2);
            menus.pauseScreenGo = pause.gameObject;
            menusView = menus.GetComponent<PhotonView>();

            // View id 1 is the one the spawn, castle-health and game-over RPCs reach through
            // level.PhotonView.
            level = Scene<LevelManager>("Level Manager", 1);
            // The guest test sends OnCastleHealthSet with 2 and expects 150, the p2Health value,
            // so the health for two players comes from p2Health.
            level.p1Health = 100; level.p2Health = 150;
            level.gameObject.AddComponent<SpawnManager>();
            // The level manager is switched on last, after the UI, popups, menus and spawn points
            // it works with.
            foreach (var c in new Component[] { events.transform, spawns, stats, ui, popups, menus, level }) c.gameObject.SetActive(true);
            foreach (var t in new Component[] { ui.timerText, pause.restartButton, pause.levelSelectButton, popups.okButton }) t.gameObject.SetActive(true);
            // The spawn children made at the loop above are still inactive, so they are switched
            // on one by one.
            foreach (Transform t in spawns.transform) t.gameObject.SetActive(true);
        }

        /// <summary>What Bob's client made: his character (its views numbered from his actor number) and an ore he holds.</summary>
        private (PlayerBase, Item) BobsObjects()
        {
            // Bob's body starts at x = -6, where spawn 0 stands.
            var body = Object.Instantiate(Resources.Load<GameObject>(Prefab), new Vector3(-6, 0.6f, 0), Quaternion.identity);
            // In PUN, view ids from actor n * MAX_VIEW_IDS upward belong to actor n, so +1 and +2
            // make both views count as Bob's. With MAX_VIEW_IDS 1000 and Bob as actor 1, the body
            // gets 1001 and the ore 1002.
            body.GetComponent<PhotonView>().viewID = bob.ID * PhotonNetwork.MAX_VIEW_IDS + 1;
            var ore = Inactive("Ore");
            ore.AddComponent<SpriteRenderer>();
            ore.AddComponent<PhotonView>().viewID = bob.ID * PhotonNetwork.MAX_VIEW_IDS + 2;
            ore.AddComponent<Rigidbody2D>();
            ore.AddComponent<BoxCollider2D>();
            // One solid collider and one trigger collider, so the ore both collides and reports
            // overlaps.
            ore.AddComponent<BoxCollider2D>().isTrigger = true;
            var item = ore.AddComponent<Item>();
            ore.SetActive(true);
            return (body.GetComponent<PlayerBase>(), item);
        }

        /// <summary>
        /// Alice joins Bob's room. She checks her own spawn and RPCs, follows his ore movement,
        /// pause and game over, and after he leaves takes over as master with his ore and the full
        /// end-panel controls.
        /// </summary>
        [Fact]
        public void GuestSpawnsAtItsSlotFollowsTheHostAndTakesOverWhenTheHostLeaves()
        {
            Play(aliceHosts: false);
            var (bobsBody, ore) = BobsObjects();
            // Bob's client, as host: castle health for two, then his character's spawn.
            PhotonServer.SendRpc(bob, level.PhotonView, "OnCastleHealthSet", PhotonTargets.AllBuffered, 2);
            var bobs = game.characterDatabase.Characters[5];
            // Slot 0 and Bob's character id; the expected order of game.players, Bob before Alice,
            // follows the slots.
            PhotonServer.SendRpc(bob, level.PhotonView, "OnPlayerSpawned", PhotonTargets.AllBufferedViaServer, bobsBody.PlayerViewId, 0, bobs.Id, "BOB", 1f, 0f, 0f);
            PhotonServer.SendRpc(bob, level.PhotonView, "AddPlayerToList", PhotonTargets.AllBufferedViaServer, bobsBody.PlayerViewId);
            // 1.2 seconds lets the delayed online spawn of Alice's own character run.
            Seconds(1.2f);

            // SpawnOnline puts Alice's own character at her slot and tells the room.
            var alice = LevelMenuManager.Instance.MyPhotonPlayer;
            // x = -2 is spawn 1, Alice's slot as guest.
            Assert.Equal(-2f, alice.transform.position.x, 3);
            Assert.Equal(new[] { bobsBody, alice }, game.players);
            Assert.Equal(1, alice.SlotIndex);
            Assert.Equal(bobs.CharacterName, bobsBody.name);
            // 150 is the p2Health value, picked by the count of 2 sent above.
            Assert.Equal(150f, level.GetCastleHealth());
            // Only the buffered RPCs Alice sent, by name in send order: her spawn notice, then her
            // entry in the player list.
            var sent = PhotonServer.GetBufferedRpcs(PhotonNetwork.room).Where(r => r.SenderId == PhotonNetwork.player.ID).Select(r => r.MethodName);
            Assert.Equal(new[] { "OnPlayerSpawned", "AddPlayerToList" }, sent);
            // As guest, Alice leaves the room's GameStatus unset; the host test expects "In-game"
            // there.
            Assert.False(PhotonNetwork.room.CustomProperties.ContainsKey("GameStatus"));

            // Bob's ore moves on his side.
            PhotonServer.SendSerialize(bob, ore.PhotonView, false, true, new Vector3(3, 1, 0), Vector2.zero, 5, "Player", 0);
            Frames();
            Assert.Equal(new Vector3(3, 1, 0), ore.transform.position);

            // The host's pause pauses Alice too, with the host's notice; his resume lets her go.
            PhotonServer.SendRpc(bob, menusView, "TogglePauseOnlineForAllPlayers", PhotonTargets.AllViaServer, true);
            Frames(2);
            Assert.True(pause.IsGamePaused);
            Assert.Equal(0f, Time.timeScale);
            // The guest sees the host-paused notice and cannot use the restart button; the host
            // test expects no notice.
            Assert.True(pause.masterClientPausedScreen.activeSelf);
            Assert.True(alice.PlayerInput.IsBlocked);
            Assert.False(pause.restartButton.interactable);
            PhotonServer.SendRpc(bob, menusView, "TogglePauseOnlineForAllPlayers", PhotonTargets.AllViaServer, false);
            Frames();
            Assert.False(pause.IsGamePaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(alice.PlayerInput.IsBlocked);

            // Game over from the host: the guest only gets the exit button.
            PhotonServer.SendRpc(bob, level.PhotonView, "RpcGameOver", PhotonTargets.All);
            Seconds(1.2f);
            Assert.True(ui.gameOverPanel.activeSelf);
            Assert.True(ui.gameOverExitButton.interactable);
            // Only the exit button is usable for a guest; restart belongs to the master client.
            Assert.False(ui.gameOverRestartButton.interactable);

            // Bob leaves: Alice is master, his character goes, his ore is hers and the end panel's buttons are hers.
            PhotonServer.RemovePlayer(bob);
            Frames(2);
            Assert.True(PhotonNetwork.isMasterClient);
            // Unity's == null is true for a destroyed object, so this checks that Bob's character
            // was destroyed.
            Assert.True(bobsBody == null);
            Assert.Equal(new[] { alice }, game.players);
            // The ore view's owner becomes Alice's actor id.
            Assert.Equal(PhotonNetwork.player.ID, ore.PhotonView.ownerId);
            Assert.True(ui.gameOverRestartButton.interactable);
            // Once master, Alice gets the restart button enabled and selected in the event system.
            Assert.Same(ui.gameOverRestartButton.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.True(pause.restartButton.interactable);
        }
    
        /// <summary>
        /// Alice hosts: her spawn marks the room in game with the level name, her Escape pauses and
        /// resumes everyone, and Bob's leaving gives her his ore and clears his buffered RPCs.
        /// </summary>
        [Fact]
        public void HostSpawnMarksTheRoomInGameItsPausePausesAllAndALeaversItemsPassToIt()
        {
            // The keyboard counts as the first player, so Tap reaches Alice's character input.
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            Play(aliceHosts: true);
            var (bobsBody, ore) = BobsObjects();
            // Bob spawns in slot 1 with character id 5, so game.players lists Alice first.
            PhotonServer.SendRpc(bob, level.PhotonView, "OnPlayerSpawned", PhotonTargets.AllBufferedViaServer, bobsBody.PlayerViewId, 1, 5, "BOB", 1f, 0f, 0f);
            PhotonServer.SendRpc(bob, level.PhotonView, "AddPlayerToList", PhotonTargets.AllBufferedViaServer, bobsBody.PlayerViewId);
            Seconds(1.2f);
            var alice = LevelMenuManager.Instance.MyPhotonPlayer;
            Assert.Equal(-6f, alice.transform.position.x, 3);
            Assert.Equal(new[] { alice, bobsBody }, game.players);
            Assert.Equal("In-game", PhotonNetwork.room.CustomProperties["GameStatus"]);
            // The level name is the display name passed to SetLevel in Play.
            Assert.Equal("Noobland Castle 2", PhotonNetwork.room.CustomProperties["LevelName"]);

            // The host's Escape goes to every client through the server.
            Tap(KeyCode.Escape);
            Assert.True(pause.IsGamePaused);
            Assert.Equal(0f, Time.timeScale);
            // The host does not see the host-paused notice herself.
            Assert.False(pause.masterClientPausedScreen.activeSelf);
            Assert.True(alice.PlayerInput.IsBlocked);
            Tap(KeyCode.Escape);
            Assert.Equal(1f, Time.timeScale);

            PhotonServer.RemovePlayer(bob);
            Frames(2);
            Assert.True(bobsBody == null);
            Assert.Equal(new[] { alice }, game.players);
            Assert.Equal(PhotonNetwork.player.ID, ore.PhotonView.ownerId);
            // No buffered RPC sent by Bob stays in the room after he leaves.
            Assert.DoesNotContain(PhotonServer.GetBufferedRpcs(PhotonNetwork.room), r => r.SenderId == bob.ID);
        }
    }
}
