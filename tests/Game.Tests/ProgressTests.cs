/*
 * Tests game progress from start to finish: the main menu's game mode screen, built by hand and
 * driven by key taps, and level wins that unlock and save levels, branches and realms. Each test
 * builds its managers through the World helpers. It then acts through GameManager (SetLevel, then
 * LevelComplete) or through DataManagerUtilities. It checks results by reading the save files back
 * with a new FileManager. The hardcore test writes its save before building the screen, because
 * the hardcore button starts non-interactable and is expected to open during the frames after
 * activation.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ProgressTests : World
    {
        /// <summary>
        /// Set by BuildManagers, which every test that touches progress calls before anything else.
        /// </summary>
        private GameManager game;
        private DataManager data;

        private void BuildManagers()
        {
            // GameAndDataManagers returns the game manager and hands back the data manager through
            // the out parameter, so both fields refer to the same live pair.
            game = GameAndDataManagers(out data);
        }

        /// <summary>
        /// Reads a realm's levels from disk with a new FileManager, so assertions check what was
        /// written to the save file; mode defaults to Normal.
        /// </summary>
        private static LevelData[] Saved(Realm realm, GameMode mode = GameMode.Normal) => new FileManager().LoadData(realm, mode);

        // Game mode -> level select.

        private CustomButton normal, hardcore;
        /// <summary>
        /// The loader's Panel is the loading screen the Normal test expects to show as soon as a
        /// mode is confirmed.
        /// </summary>
        private SceneLoader loader;
        /// <summary>
        /// One text object shared by both buttons for title and description, so it shows the text
        /// of whichever button was selected last.
        /// </summary>
        private GameObject info;

        /// <summary>The main menu's game mode screen: its two buttons load level select in their mode.</summary>
        private void BuildGameMode()
        {
            BuildManagers();
            // The event system and canvas stay inactive while every component and reference is
            // wired, and are switched on only at the end, so their startup code runs with
            // everything already set.
            var events = InactiveEventSystem();
            var canvas = Inactive("Canvas");
            loader = canvas.AddComponent<SceneLoader>();
            loader.Panel = Inactive("Loading Panel", canvas);
            var title = new GameObject("Title Text");
            // The title text is nested three deep (Title, Title Background, Title Text) under the
            // canvas; MenuManager gets its Text as menuTitle.
            title.transform.SetParent(new GameObject("Title Background").transform);
            title.transform.parent.SetParent(new GameObject("Title").transform);
            title.transform.parent.parent.SetParent(canvas.transform);
            info = new GameObject("Info Title");
            info.transform.SetParent(canvas.transform);
            info.AddComponent<Text>();
            info.AddComponent<TextLanguage>();
            var panel = Inactive("Game Mode", canvas);
            var mode = panel.AddComponent<UIObject>();
            mode.menuTitle = "Game Mode";
            // With selectFirstChild set and the panel as firstMenu, the menu manager is expected
            // to put the first button in line for selection once the screen starts.
            mode.selectFirstChild = true;
            var menus = canvas.AddComponent<MenuManager>();
            menus.firstMenu = panel;
            menus.menuTitle = title.AddComponent<Text>();
            normal = Button(panel, GameMode.Normal, info, menus);
            hardcore = Button(panel, GameMode.Hardcore, info, menus);
            // Starts locked; the hardcore test expects it to become interactable only when every
            // Punsylvania level in the Normal save is complete.
            hardcore.interactable = false;
            events.SetActive(true);
            canvas.SetActive(true);
            // Two frames let the activated objects finish their start-up before the test sends any
            // keys.
            Frames(2);
        }

        /// <summary>
        /// Builds one mode button. Its name is the mode's name, which is what Selected is compared
        /// with. Each mode sits 60 units lower than the mode whose value is one less. Clicking it
        /// calls LoadLevelSelect with the mode as an int.
        /// </summary>
        private static CustomButton Button(GameObject panel, GameMode mode, GameObject info, MenuManager menus)
        {
            var go = new GameObject(mode.ToString());
            go.transform.SetParent(panel.transform, false);
            go.transform.localPosition = new Vector3(0, -60 * (int)mode, 0);
            var button = go.AddComponent<CustomButton>();
            var gmButton = go.AddComponent<GameModeButton>();
            gmButton.GM = mode;
            gmButton.TitleText = gmButton.DescriptionText = info;
            // Title and description share one key, for example "lblNormalGameMode" for Normal.
            gmButton.TitleString = gmButton.DescriptionString = "lbl" + mode + "GameMode";
            // The lambda captures its own mode, so each button passes its own value.
            button.onClick.AddListener(() => menus.LoadLevelSelect((int)mode));
            return button;
        }

        [Fact]
        public void NormalLoadsLevelSelectWhileHardcoreStaysLockedOnANewSave()
        {
            BuildGameMode();
            Assert.False(hardcore.interactable);
            // The first down tap lands on Normal, the first button.
            Tap(KeyCode.DownArrow);
            Assert.Equal("Normal", Selected);

            // Z confirms: the Normal button's click sets the selected mode and shows the loading
            // panel right away.
            Tap(KeyCode.Z);
            Assert.Equal(GameMode.Normal, game.SelectedGameMode);
            Assert.True(loader.Panel.activeSelf);
            Assert.False(Prefs.Instance.TutorialPlayed);
            // The scene switch is checked only after a wait of just over two seconds.
            Seconds(2.1f);
            Assert.Equal("SCN_Level Select", SceneManager.GetActiveScene().name);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(game.IsLoading);
        }

        [Fact]
        public void HardcoreOpensAfterPunsylvaniasMainPathAndLoadsLevelSelectInHardcore()
        {
            // Marks every saved Punsylvania level complete in the Normal save, the condition the
            // test relies on to open hardcore.
            var levels = Saved(Realm.Punsylvania);
            foreach (var level in levels)
                level.isComplete = true;
            new FileManager().SaveData(Realm.Punsylvania, new LevelWrapper { levels = levels }, GameMode.Normal);
            BuildGameMode();
            Assert.True(hardcore.interactable);

            Tap(KeyCode.DownArrow);
            Assert.Equal("Hardcore", Selected);
            // Selecting a button writes its title into the shared info text.
            Assert.Equal("Hardcore", info.GetComponent<Text>().text);
            Tap(KeyCode.Z);
            Seconds(2.1f);
            Assert.Equal("SCN_Level Select", SceneManager.GetActiveScene().name);
            Assert.Equal(GameMode.Hardcore, GameManager.Instance.SelectedGameMode);
            Assert.True(Prefs.Instance.TutorialPlayed);
            Assert.True(Prefs.Instance.FirstTutorialSeen);
        }

        // Level progress.

        /// <summary>Wins the level as a level scene does: a level object listens to levelCompleteEvent.</summary>
        private void Win(string scene, Realm realm, int index)
        {
            // The scene name is passed as both name arguments, and the realm as its int.
            game.SetLevel(scene, scene, (int)realm, index);
            game.LevelComplete();
        }

        [Fact]
        public void AWinUnlocksAndSavesTheNextLevelAndTheFirstBranch()
        {
            BuildManagers();
            Frames();
            // An empty handler subscribes as a level object would, so LevelComplete raises
            // levelCompleteEvent to a listener.
            game.levelCompleteEvent += () => { };
            // Loading Normal data writes Noobland_Normal.sav under DataFolder's "Save Data"
            // directory. On a new save, Noobland's first level is the only unlocked one, and
            // Trollmeria's first level is still locked.
            data.LoadLevelsData(GameMode.Normal);
            Assert.True(File.Exists(Path.Combine(DataFolder, "Save Data", "Noobland_Normal.sav")));
            Assert.True(data.NooblandData[0].isUnlocked);
            Assert.False(data.NooblandData[1].isUnlocked);
            Assert.False(data.TrollmeriaData[0].isUnlocked);

            // Winning Noobland's level 3 completes it and unlocks level 4 and the first branch of
            // level 3. LevelsToUnlock then lists indices 4 and 12.
            Win("NB_03_ST_L3", Realm.Noobland, 3);
            var saved = Saved(Realm.Noobland);
            Assert.True(saved[3].isComplete);
            Assert.True(saved[4].isUnlocked);
            Assert.True(saved[3].branches[0].isUnlocked);
            Assert.False(saved[3].branches[1].isUnlocked);
            Assert.Equal(new[] { 4, 12 }, game.LevelsToUnlock.ConvertAll(l => l.LevelIndex));

            // Winning level 12 unlocks level 3's second branch, so the branches open one win at a
            // time.
            Win("NB_12_ST_L12", Realm.Noobland, 12);
            Assert.True(Saved(Realm.Noobland)[3].branches[1].isUnlocked);

            // After winning level 3 a second time, LevelsToUnlock holds three entries.
            Win("NB_03_ST_L3", Realm.Noobland, 3);
            Assert.Equal(3, game.LevelsToUnlock.Count);
        }

        [Fact]
        public void WinningTheBossLevelOpensTheNextRealm()
        {
            BuildManagers();
            Frames();
            game.levelCompleteEvent += () => { };

            // Index 11 is Noobland's last main level; winning it unlocks only the first Trollmeria
            // level.
            Win("NB_11_ST_L11", Realm.Noobland, 11);
            Assert.True(Saved(Realm.Noobland)[11].isComplete);
            Assert.True(Saved(Realm.Trollmeria)[0].isUnlocked);
            Assert.False(Saved(Realm.Trollmeria)[1].isUnlocked);
            Assert.Contains(game.LevelsToUnlock, l => l.Realm == Realm.Trollmeria && l.LevelIndex == 0);
        }

        [Fact]
        public void UnlockAllAndLockAllSaveAndTheVerifyCallsAnswerFromTheSave()
        {
            BuildManagers();
            Frames();
            // On a new save, Punsylvania's main path is not complete.
            Assert.False(data.VerifyMainPathComplete(Realm.Punsylvania, GameMode.Normal));

            // UnlockAllLevels completes and saves every level and branch, so every Verify call and
            // the saved branch 2 of Noobland's level 7 read as complete.
            DataManagerUtilities.UnlockAllLevels(data);
            Assert.True(data.VerifyMainPathComplete(Realm.Punsylvania, GameMode.Normal));
            Assert.True(data.VerifyBranchCompletion(Realm.Trollmeria));
            Assert.True(data.VerifyAllLevelsComplete());
            Assert.True(Saved(Realm.Noobland)[7].branches[2].isComplete);

            // LockAllLevels writes the new-save state back to disk: only Noobland's first level is
            // unlocked, and no level in any realm is complete.
            DataManagerUtilities.LockAllLevels(data);
            Assert.False(data.VerifyMainPathComplete(Realm.Noobland, GameMode.Normal));
            var noobland = Saved(Realm.Noobland);
            Assert.True(noobland[0].isUnlocked);
            Assert.False(noobland[1].isUnlocked);
            Assert.False(noobland[11].isComplete);
            Assert.False(Saved(Realm.Trollmeria)[0].isUnlocked);
            Assert.False(Saved(Realm.Punsylvania)[11].isComplete);
        }
    }
}
