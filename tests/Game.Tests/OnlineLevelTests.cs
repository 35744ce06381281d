/*
 * Runs the online level-select and character-select screens, built in code, in a Photon room where
 * PhotonServer plays Bob. BuildManagers must run first, because HostRoomWithBob gives Bob a
 * snapshot of the progress DataManager holds at that moment. Each build method then creates its
 * screen inactive, assigns the component references and switches it on. View and Flag take
 * PhotonView ids from one shared static counter, so every networked component gets its own id. The
 * tests end by checking which scene the host or the guest loads.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Level select, character select and a level, played in a Photon room with a second player.</summary>
    public class OnlineLevelTests : World
    {
        /// <summary>
        /// Set by BuildManagers; bob is set by HostRoomWithBob or, in the guest test, taken from
        /// the master client.
        /// </summary>
        private GameManager game;
        private DataManager data;
        private PhotonPlayer bob;

        /// <summary>
        /// One frame lets the managers start before the saved level data is read.
        /// </summary>
        private void BuildManagers()
        {
            game = GameAndDataManagers(out data);
            Frames();
            data.LoadLevelsData();
        }

        /// <summary>
        /// Builds the player properties a room member carries: name, furthest realm and level, and
        /// each realm's level data serialized to bytes. The tests give Bob this as his progress and
        /// Alice as hers.
        /// </summary>
        private static Hashtable Progress(string name, DataManager data) => new Hashtable
        {
            { "PlayerName", name }, { "FurthestRealm", 0 }, { "RealmFurthestLevel", 0 },
            { "NooblandLevelData", CustomStream.ObjectToByteArray(data.NooblandData) },
            { "TrollmeriaLevelData", CustomStream.ObjectToByteArray(data.TrollmeriaData) },
            { "PunsylvaniaLevelData", CustomStream.ObjectToByteArray(data.PunsylvaniaData) }
        };

        /// <summary>The local player hosts a room Bob is in; both carry their progress, as the room lobby left them.</summary>
        private void HostRoomWithBob()
        {
            // Bob's progress is read before the host test unlocks Noobland for Alice, so Bob keeps
            // only the first castle open.
            var fresh = Progress("Bob", data);
            PhotonNetwork.ConnectUsingSettings("1");
            Frames(3);
            PhotonNetwork.CreateRoom("Alice #1", new RoomOptions { MaxPlayers = 2 }, null);
            Frames(2);
            // Bob joins as a remote player carrying that progress as his properties.
            bob = PhotonServer.AddRemotePlayer("Bob", fresh);
            Frames(2);
        }

        /// <summary>
        /// Counts up from 500 and is static, so ids keep rising across tests of this class and
        /// never repeat inside it.
        /// </summary>
        private static int viewIds = 500;

        /// <summary>
        /// Adds the PhotonView before T, with the next id from the counter.
        /// </summary>
        private static T View<T>(GameObject go) where T : Component
        {
            go.AddComponent<PhotonView>().viewID = viewIds++;
            return go.AddComponent<T>();
        }

        // ---- Level select ----

        private LevelSelect select;
        private LevelPreview preview;
        private readonly List<LevelButton> noobland = new List<LevelButton>();

        /// <summary>
        /// Builds the level-select screen: one flag parent per realm, four Noobland flags kept in
        /// noobland and one flag each for Trollmeria and Punsylvania, then the screen and its
        /// preview wired to LevelSelect.
        /// </summary>
        private void BuildLevelSelect()
        {
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            var events = InactiveEventSystem();
            var canvas = Inactive("Canvas");
            var parents = RealmFlagParents(canvas, out var master);
            var arrow = new GameObject("Arrow");
            arrow.AddComponent<RectTransform>();
            for (int i = 0; i < 4; i++) noobland.Add(Flag(parents[0], Realm.Noobland, i));
            Flag(parents[1], Realm.Trollmeria, 0);
            Flag(parents[2], Realm.Punsylvania, 0);

            var screen = Inactive("Level Select", canvas);
            preview = LevelSelectScreenParts(screen, canvas, parents[0], parents[1], parents[2]);
            select = View<LevelSelect>(screen);
            select.masterPanelTr = master;
            select.arrowHighlight = arrow;
            // Horizontal positions for the Trollmeria and Punsylvania sections.
            select.trollmeriaXPosition = -1000f;
            select.punsylvaniaXPosition = -2000f;
            select.waitForMasterClientScreen = Inactive("Waiting For Host", canvas);
            // The preview's select button calls SelectLevel, which the second Z tap triggers.
            preview.selectButton.GetComponent<Button>().onClick.AddListener(select.SelectLevel);
            screen.SetActive(true);
            events.SetActive(true);
            canvas.SetActive(true);
            Frames(2);
        }

        /// <summary>
        /// Each flag gets its own PhotonView id from the counter and is switched on.
        /// </summary>
        private static LevelButton Flag(Transform parent, Realm realm, int index)
        {
            var flag = InactiveLevelFlag(parent, realm, index);
            flag.gameObject.AddComponent<PhotonView>().viewID = viewIds++;
            flag.gameObject.SetActive(true);
            return flag;
        }

        /// <summary>
        /// Alice has all of Noobland open and Bob only the first castle. The host's screen shows
        /// Bob's progress, points the highlight at the first castle and sends both players to
        /// character select.
        /// </summary>
        [Fact]
        public void HostLevelSelectShowsTheLowestProgressAndSendsBothToCharacterSelect()
        {
            BuildManagers();
            HostRoomWithBob();
            data.UnlockAllRealmLevels(Realm.Noobland, GameMode.Normal);
            PhotonNetwork.player.SetCustomProperties(Progress("Alice", data));
            // Level 2 is remembered, but it is locked for Bob, so the highlight cannot go there.
            Prefs.Instance.LastPlayedLevel = 2;
            BuildLevelSelect();
            // The first flag's sprite is set so the test can check that the preview uses it.
            noobland[0].levelPreviewSprite = Resources.Load<Sprite>("UI/Logo_EN");

            // Alice has all Noobland open, Bob only its first castle: the flags show Bob's.
            Assert.True(noobland[0].gameObject.activeSelf);
            Assert.False(noobland[1].gameObject.activeSelf);
            Assert.False(noobland[2].gameObject.activeSelf);
            Assert.False(select.waitForMasterClientScreen.activeSelf);
            Assert.False(select.Module.LockAllInputs);

            // The host's highlight goes to every player: the remembered level is locked for Bob, so the first castle.
            Assert.Same(noobland[0].transform.GetChild(4), select.arrowHighlight.transform.parent);
            // The first Z opens the preview of the highlighted level; the second selects it.
            Tap(KeyCode.Z);
            Assert.True(preview.previewScreen.activeSelf);
            Assert.Equal("Noobland Castle 1", preview.levelTitle.text);
            Assert.Same(noobland[0].levelPreviewSprite, select.CurrentImagePreview);

            Tap(KeyCode.Z);
            // Selecting stores the level's scene and display names and sets the game to open
            // character select when the main menu loads.
            Assert.Equal("NB_00_ST_L0", game.SelectedLevelName);
            Assert.Equal("Noobland Castle 1", game.CanonicalLevelName);
            Assert.True(game.LoadCharacterScreenOnStart);
            Frames();
            Assert.Equal("SCN_Main Menu", SceneManager.GetActiveScene().name);
        }

        // ---- Character select ----

        private CharacterSelect characters;
        private MenuManager menu;

        /// <summary>
        /// Unlike Inactive, a new GameObject is active, so these parts are live as soon as their
        /// parent is.
        /// </summary>
        private static T Part<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Builds the character-select screen with two slots; each slot has its own event system,
        /// input module and PhotonView. The menu manager gets a waiting screen whose text shows the
        /// countdown.
        /// </summary>
        private void BuildCharacterSelect()
        {
            var events = InactiveEventSystem();
            var canvas = Inactive("Canvas");
            var screen = Inactive("Character Select", canvas);
            characters = View<CharacterSelect>(screen);
            characters.pressStartPanel = Inactive("Press Start", screen);
            characters.startImage = Part<Image>(characters.pressStartPanel, "Start");
            characters.masterClientChoosingText = Part<Text>(characters.pressStartPanel, "Host Choosing");
            characters.characterSlots = new List<CharacterSelector>();
            for (int i = 0; i < 2; i++)
            {
                var go = Inactive("Slot " + i, screen);
                var slotEvents = go.AddComponent<CharacterSelectEventSystem>();
                go.AddComponent<CharacterSelectInputModule>();
                var slot = View<CharacterSelector>(go);
                slot.characterImage = Part<Image>(go, "Character");
                slot.nextCharacterImage = Part<Image>(go, "Next");
                slot.previousCharacterImage = Part<Image>(go, "Previous");
                slot.playerMarkerInsideFill = Part<Image>(go, "Marker");
                slot.readyRibbon = Part<Image>(go, "Ribbon");
                slot.LetterPanelOpenButtonLabel = Part<Image>(go, "Name Label");
                slot.disableControlLabel = Inactive("Disable Label", go);
                slot.disabledScreen = Inactive("Disabled", go);
                slot.lockedScreen = Inactive("Locked", go);
                // Both locked screens start on; the tests expect the local slot to be unlocked
                // once the screen runs.
                slot.lockedScreen.SetActive(true);
                slot.CharName = Part<Text>(go, "Name");
                slot.CharRenderer = Part<Animator>(go, "Renderer").gameObject;
                slot.BannerAnim = Part<Animator>(go, "Banner");
                slot.ConfirmButtonImage = Part<Image>(go, "Confirm");
                // The confirm image's controller is handed the same image.
                slot.ConfirmButtonImage.gameObject.AddComponent<UIControllerCharacterSelect>().ButtonImage = slot.ConfirmButtonImage;
                slot.LetterPanel = Inactive("Letters", go);
                slot.LetterSelect = slot.LetterPanel.AddComponent<LetterSelection>();
                slot.LetterSelect.LetterBox = Part<Text>(go, "Letter Box").gameObject;
                var frame = Inactive("Frame", go);
                var labels = frame.AddComponent<SelectionLabels>();
                labels.ChooseGO = Inactive("Choose", frame);
                labels.PressStartGO = Inactive("Press Start", frame);
                labels.WaitGO = Inactive("Wait", frame);
                slot.characterFrame = frame.AddComponent<CharacterButton>();
                slot.characterFrame.myEventSystem = slotEvents;
                slot.characterFrame.mySelector = slot;
                frame.SetActive(true);
                go.SetActive(true);
                characters.characterSlots.Add(slot);
            }
            var waiting = Inactive("Waiting Screen", canvas);
            Part<Text>(waiting, "Message");
            menu = canvas.AddComponent<MenuManager>();
            menu.firstMenu = screen;
            menu.menuTitle = Part<Text>(Inactive("Background", Inactive("Title", canvas)), "Title Text");
            menu.characterSelectScreen = screen.AddComponent<UIObject>();
            menu.waitingScreen = waiting;
            menu.waitingScreenOkButton = Part<Button>(waiting, "OK").gameObject;
            events.SetActive(true);
            canvas.SetActive(true);
            screen.SetActive(true);
            // Three frames let the screen and its slots start before the test acts.
            Frames(3);
        }

        /// <summary>
        /// Bob takes the first character, so Alice's pick of it fails with an error sound and she
        /// takes the second. After both are ready the host's start counts down on every client and
        /// loads the level.
        /// </summary>
        [Fact]
        public void CharacterPickedOnlineIsLockedForTheOtherAndTheHostsStartLoadsTheLevel()
        {
            BuildManagers();
            HostRoomWithBob();
            PhotonNetwork.player.SetCustomProperties(new Hashtable { { "SlotId", 0 } });
            bob.SetCustomProperties(new Hashtable { { "SlotId", 1 } });
            game.SetLevel("NB_01_ST_L1", "Noobland Castle 2", 0, 1);
            game.LoadCharacterScreenOnStart = true;
            BuildCharacterSelect();
            var mine = characters.characterSlots[0];
            var bobs = characters.characterSlots[1];
            Assert.False(mine.lockedScreen.activeSelf);
            // Bob's client enables his slot and picks the first character, the one Alice's slot shows.
            int[] ids = characters.AvaiableCharacters.Select(c => c.Id).ToArray();
            PhotonServer.SendRpc(bob, bobs.PhotonView, "SetSlotIndex", PhotonTargets.All, 1);
            PhotonServer.SendRpc(bob, bobs.PhotonView, "OnSlotEnabled", PhotonTargets.AllBuffered, ids);
            // Index 0 is the first character, the one Alice's slot shows at first.
            PhotonServer.SendRpc(bob, bobs.PhotonView, "SelectCharacterOnline", PhotonTargets.AllViaServer, 0);
            Frames(2);
            Assert.NotNull(bobs.SelectedPlayerCharacter);
            // Alice's slot marks the character Bob took as selected.
            Assert.True(mine.AvaiableCharacters[mine.CurrentIndex].WasSelected);

            // Picking a character already taken leaves her slot without a selection.
            mine.characterFrame.SelectCharacter();
            Frames(2);
            Assert.Null(mine.SelectedPlayerCharacter);
            Assert.Contains("Button_Error", AkSoundEngine.PostedEvents.Select(e => e.EventName));

            // RightArrow moves to index 1, then Z picks it.
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.Z);
            Assert.Equal(characters.AvaiableCharacters[1].Id, mine.SelectedPlayerCharacter.Character.Id);

            // Both ready, the host's start counts down on every client and loads the level.
            mine.characterFrame.PlayerReady();
            PhotonServer.SendRpc(bob, bobs.PhotonView, "SetCharacterReadyOnline", PhotonTargets.AllViaServer);
            Frames(2);
            Assert.True(characters.AllPlayersReady());
            characters.StartGame();
            Frames();
            Assert.True(characters.IsGameStarting);
            // The text shows the 3-second countdown, and 4.2 seconds covers it before the level
            // loads.
            Assert.Equal("GAME STARTS IN 3 SECONDS...", menu.waitingScreen.GetComponentInChildren<Text>().text);
            Seconds(4.2f);
            Assert.Equal("NB_01_ST_L1", SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// As guest, Alice sees the host's countdown run out but stays on the screen until the host
        /// sends LoadLevelOnline.
        /// </summary>
        [Fact]
        public void AGuestsCountdownWaitsForTheHostToLoadTheLevel()
        {
            BuildManagers();
            PhotonNetwork.ConnectUsingSettings("1");
            Frames(3);
            // Bob's room exists first with Bob in slot 0, so he is master client; Alice takes slot
            // 1.
            PhotonServer.CreateRemoteRoom("Bob #1", new RoomOptions { MaxPlayers = 2 }, "Bob", new Hashtable { { "SlotId", 0 } });
            PhotonNetwork.JoinRoom("Bob #1");
            Frames(2);
            bob = PhotonNetwork.masterClient;
            PhotonNetwork.player.SetCustomProperties(new Hashtable { { "SlotId", 1 } });
            game.SetLevel("NB_01_ST_L1", "Noobland Castle 2", 0, 1);
            game.LoadCharacterScreenOnStart = true;
            BuildCharacterSelect();
            // The scene name is saved to check that the countdown alone changes nothing.
            string screen = SceneManager.GetActiveScene().name;
            // With the keyboard as first player, Z picks a character for Alice's slot, index 1.
            Tap(KeyCode.Z);
            Assert.NotNull(characters.characterSlots[1].SelectedPlayerCharacter);

            PhotonServer.SendRpc(bob, characters.PhotonView, "OnCountdownStarted", PhotonTargets.All);
            // 4.2 seconds covers the countdown, yet the scene must still be the one saved above.
            Seconds(4.2f);
            Assert.Equal(screen, SceneManager.GetActiveScene().name);
            PhotonServer.SendRpc(bob, characters.PhotonView, "LoadLevelOnline", PhotonTargets.All);
            Frames(2);
            Assert.Equal("NB_01_ST_L1", SceneManager.GetActiveScene().name);
        }
    }
}
