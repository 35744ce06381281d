/*
 * Exercises character unlocking, the level select screen and the host form against scenes that are
 * wired up by hand on top of the World helpers. Each test calls BuildManagers first, so the
 * GameManager and DataManager exist. Any progress is then shaped through DataManager and Prefs
 * before the screen is built, because the screen reads that state when it activates. Objects are
 * mostly created inactive, given their references and switched on last, so Unity starts their
 * components with those fields already set. Frames and Seconds advance the simulated engine, and
 * Tap drives keyboard input.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LevelSelectTests : World
    {
        private GameManager game;
        private DataManager data;
        private LevelSelect select;
        private LevelPreview preview;
        /// <summary>
        /// Holds the Noobland flags for indices 0 to 3, in order. BuildLevelSelect clears and
        /// refills it, and tests read noobland[i] as the flag of level i.
        /// </summary>
        private readonly List<LevelButton> noobland = new List<LevelButton>();
        /// <summary>
        /// branch is the Noobland flag at index 12 built with isBranchLevel set, and trollmeria is
        /// the Trollmeria index 0 flag.
        /// </summary>
        private LevelButton branch, trollmeria;

        /// <summary>The objects every scene keeps: the GameManager with the database and the DataManager.</summary>
        private void BuildManagers()
        {
            // The data manager comes back through the out parameter, and the single frame
            // afterwards lets both managers run their start-up before a test touches them.
            game = GameAndDataManagers(out data);
            Frames();
        }

        /// <summary>
        /// A fresh CharacterManager reads the saved list, so asserts see what was written to the
        /// save rather than the live database held by the GameManager.
        /// </summary>
        private static List<Character> SavedCharacters() => new CharacterManager().LoadCharacterData();

        [Fact]
        public void UnlockedCharacterIsSavedAndLoadedOnTheNextStart()
        {
            BuildManagers();
            var saved = SavedCharacters();
            // A new save has 15 characters, and only ids 3 to 6 start unlocked.
            Assert.Equal(new[] { 3, 4, 5, 6 }, saved.Where(c => !c.IsLocked).Select(c => c.Id));
            Assert.Equal(15, saved.Count);

            var ui = Inactive("UI Manager");
            var unlocker = Inactive("Character Unlocker", ui);
            var shown = unlocker.AddComponent<CharacterUnlocker>();
            shown.characterImage = new GameObject("Image").AddComponent<Image>();
            shown.characterName = new GameObject("Name").AddComponent<Text>();
            var manager = ui.AddComponent<UIManager>();
            manager.charUnlocker = unlocker;
            manager.timerText = new GameObject("Timer").AddComponent<Text>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            ui.SetActive(true);
            Frames();

            manager.UnlockCharacter("lblTrainer");
            Assert.True(unlocker.activeSelf);
            Assert.Equal("Personal Trainer", shown.characterName.text);
            Assert.False(SavedCharacters().Single(c => c.CharacterName == "lblTrainer").IsLocked);

            // A later start, in a new session, merges the save into a freshly loaded database.
            Engine.Reset();
            // Points the reset engine back at the test's data folder, so the managers built next
            // load the save written above.
            Application.SetDataFolder(DataFolder);
            BuildManagers();
            // The unlocked lblTrainer comes from the save, while lblKing stays locked, so the
            // merge applies saved unlocks only.
            Assert.False(game.characterDatabase.Characters.Single(c => c.CharacterName == "lblTrainer").IsLocked);
            Assert.True(game.characterDatabase.Characters.Single(c => c.CharacterName == "lblKing").IsLocked);
        }

        // ---- Level select ----

        private const float NooblandX = 0f, TrollmeriaX = -1000f;

        /// <summary>The level select scene: four Noobland flags and one branch flag, one Trollmeria flag.</summary>
        private void BuildLevelSelect()
        {
            // Makes the keyboard count as the first player, which the Tap calls in these tests
            // rely on.
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            var events = InactiveEventSystem();
            var canvas = Inactive("Canvas");
            // The parents come back in Noobland, Trollmeria, Punsylvania order, matching the
            // destructuring below, and the panel that slides between realms comes back through
            // master.
            var parents = RealmFlagParents(canvas, out var master);
            var (nbParent, trParent, pnParent) = (parents[0], parents[1], parents[2]);
            var arrow = new GameObject("Arrow");
            arrow.AddComponent<RectTransform>();
            noobland.Clear();
            // Every flag is switched on here, yet the tests find only unlocked ones active, so the
            // level select hides locked flags when it starts.
            for (int i = 0; i < 4; i++) noobland.Add(Flag(nbParent, Realm.Noobland, i, false));
            branch = Flag(nbParent, Realm.Noobland, 12, true);
            trollmeria = Flag(trParent, Realm.Trollmeria, 0, false);
            Flag(pnParent, Realm.Punsylvania, 0, false);

            var screen = Inactive("Level Select", canvas);
            // LevelSelectScreenParts builds the preview screen under the level select and returns
            // it.
            preview = LevelSelectScreenParts(screen, canvas, nbParent, trParent, pnParent);
            select = screen.AddComponent<LevelSelect>();
            select.masterPanelTr = master;
            select.arrowHighlight = arrow;
            select.nooblandXPosition = NooblandX;
            select.trollmeriaXPosition = TrollmeriaX;
            select.punsylvaniaXPosition = -2000f;
            // The select button calls SelectLevel, so a second Z press while the preview is open
            // picks the level.
            preview.selectButton.GetComponent<Button>().onClick.AddListener(select.SelectLevel);
            // The scene loader shows its loading panel while scenes load, and the pick test only
            // sees the new scene after 2.5 seconds.
            var loader = Inactive("Scene Loader", canvas).AddComponent<SceneLoader>();
            loader.Panel = Inactive("Loading Panel", canvas);
            loader.gameObject.SetActive(true);
            screen.SetActive(true);

            // Input and the canvas come on last, and two frames let LevelSelect choose its first
            // selection and start any flag animations before asserts run.
            events.SetActive(true);
            canvas.SetActive(true);
            Frames(2);
        }

        /// <summary>
        /// The flag is created inactive, so isBranchLevel is set before its component starts.
        /// </summary>
        private static LevelButton Flag(Transform parent, Realm realm, int index, bool isBranch)
        {
            var flag = InactiveLevelFlag(parent, realm, index);
            flag.isBranchLevel = isBranch;
            flag.gameObject.SetActive(true);
            return flag;
        }

        /// <summary>
        /// The new modifier hides the inherited member of the same name, so tests read the
        /// EventSystem's current selection here.
        /// </summary>
        private static new GameObject Selected => EventSystem.current.currentSelectedGameObject;
        /// <summary>
        /// Reads an Animator bool parameter, which is how the flag animations are checked.
        /// </summary>
        private static bool Trigger(LevelButton flag, string name) => flag.GetComponent<Animator>().GetBool(name);

        [Fact]
        public void PickedLevelIsStoredAndCharacterSelectLoads()
        {
            BuildManagers();
            BuildLevelSelect();
            Assert.True(noobland[0].gameObject.activeSelf);
            Assert.False(noobland[1].gameObject.activeSelf);
            Assert.False(branch.gameObject.activeSelf);
            Assert.False(trollmeria.gameObject.activeSelf);
            Assert.Same(noobland[0].gameObject, Selected);
            Assert.Equal("Noobland Castle 1", noobland[0].CanonicalName);

            // The first Z opens the preview for the selected flag and moves the selection to its
            // select button.
            Tap(KeyCode.Z);
            Assert.True(preview.previewScreen.activeSelf);
            Assert.Equal("Noobland Castle 1", preview.levelTitle.text);
            Assert.Same(preview.selectButton, Selected);

            // X closes the preview and returns the selection to the flag; the empty scene name
            // shows that nothing has been loaded.
            Tap(KeyCode.X);
            Assert.False(preview.previewScreen.activeSelf);
            Assert.Same(noobland[0].gameObject, Selected);
            Assert.Equal("", SceneManager.GetActiveScene().name);

            // Two Z presses open the preview and then click its select button, which stores the
            // level choice in the GameManager. LoadCharacterScreenOnStart asks the main menu to
            // open character select once it loads after the 2.5 seconds.
            Tap(KeyCode.Z);
            Tap(KeyCode.Z);
            Assert.Equal("NB_00_ST_L0", game.SelectedLevelName);
            Assert.Equal("Noobland Castle 1", game.CanonicalLevelName);
            Assert.Equal(Realm.Noobland, game.SelectedRealm);
            Assert.Equal(0, game.SelectedLevelIndex);
            Assert.Equal("UI/Screenshots/NB/NB_00", game.LevelPreviewSpritePath);
            Assert.True(game.LoadCharacterScreenOnStart);
            Seconds(2.5f);
            Assert.Equal("SCN_Main Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void CancelGoesBackToTheMainMenu()
        {
            BuildManagers();
            BuildLevelSelect();
            // Escape cancels, and the main menu loads without waiting any seconds.
            Tap(KeyCode.Escape);
            Assert.Equal("SCN_Main Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void WinAnimatesTheBeatenFlagThenTheNewlyUnlockedOne()
        {
            BuildManagers();
            // With realm Noobland and index 0 set, UnlockNextLevel records level 0 as beaten and
            // queues level 1 to unlock, as if that level had just been won.
            game.SelectedRealm = Realm.Noobland;
            game.SelectedLevelIndex = 0;
            data.UnlockNextLevel();
            BuildLevelSelect();

            // Flag 0 plays its completing animation at once and LastBeatenLevel is already
            // consumed, while flag 1 stays hidden until about 2.1 seconds later, when it appears
            // with its unlocking animation and the queue is empty.
            Assert.True(Trigger(noobland[0], "isCompleting"));
            Assert.Null(game.LastBeatenLevel);
            Assert.False(noobland[1].gameObject.activeSelf);
            Seconds(2.1f);
            Assert.True(noobland[1].gameObject.activeSelf);
            Assert.True(Trigger(noobland[1], "isUnlocking"));
            Assert.Empty(game.LevelsToUnlock);
        }

        [Fact]
        public void LastPlayedLevelIsHighlightedAndPanelSlidesBetweenRealms()
        {
            BuildManagers();
            data.LoadLevelsData();
            data.UnlockAllRealmLevels(Realm.Noobland, GameMode.Normal);
            // A last played Trollmeria level 0 that is open becomes the selection, and the panel
            // starts at TrollmeriaX without any tween.
            Prefs.Instance.LastPlayedRealm = Realm.Trollmeria;
            Prefs.Instance.LastPlayedLevel = 0;
            BuildLevelSelect();
            Assert.Same(trollmeria.gameObject, Selected);
            Assert.Equal(TrollmeriaX, select.masterPanelTr.localPosition.x);
            // Since every Noobland level is unlocked, the branch flag shows and reports its level
            // as complete.
            Assert.True(branch.gameObject.activeSelf);
            Assert.True(branch.IsLevelComplete);

            // Selecting a flag in another realm starts a tween and locks left and right input in
            // the module until the panel reaches NooblandX, which happens within 1.6 seconds.
            EventSystem.current.SetSelectedGameObject(noobland[3].gameObject);
            Assert.True(select.IsTweening);
            Assert.True(select.Module.LockLeftInput && select.Module.LockRightInput);
            Seconds(1.6f);
            Assert.Equal(NooblandX, select.masterPanelTr.localPosition.x);
            Assert.False(select.IsTweening || select.Module.LockLeftInput);
        }

        [Fact]
        public void LastPlayedFlagStillLockedFallsBackToTheFurthestOpenLevel()
        {
            BuildManagers();
            game.SelectedRealm = Realm.Noobland;
            game.SelectedLevelIndex = 0;
            data.UnlockNextLevel();
            // Clearing the pending win leaves only level 1 open and removes the completion
            // animations.
            game.LastBeatenLevel = null;
            game.LevelsToUnlock.Clear();
            // The last played level 3 is still locked, so the selection falls back to flag 1, the
            // furthest open level.
            Prefs.Instance.LastPlayedLevel = 3;
            BuildLevelSelect();
            Assert.Same(noobland[1].gameObject, Selected);
        }

        // ---- Host form ----

        private RealmSelector realms;
        /// <summary>
        /// The host form components are rebuilt by BuildHostForm for each test that uses them.
        /// </summary>
        private GameModeDropdown modes;
        private HostRealmDropdown hostRealm;
        private LevelsDropdown levels;
        private LevelInputField levelField;

        /// <summary>
        /// Builds a RealmSelector with one RealmValue button per realm, three dropdown forms and a
        /// level input field tied to the realm dropdown, all under a panel that stays inactive
        /// until the end.
        /// </summary>
        private void BuildHostForm()
        {
            var panel = Inactive("Host Panel");
            realms = panel.AddComponent<RealmSelector>();
            realms.RealmPreview = new GameObject("Realm Preview");
            realms.RealmPreview.AddComponent<Image>();
            realms.Button = new GameObject("Host").AddComponent<CustomButton>();
            realms.realms = new List<RealmValue>();
            foreach (Realm r in new[] { Realm.Noobland, Realm.Trollmeria, Realm.Punsylvania })
            {
                var go = new GameObject(r.ToString());
                go.transform.SetParent(panel.transform, false);
                go.AddComponent<RealmSelectButton>();
                var value = go.AddComponent<RealmValue>();
                value.ThisRealm = r;
                value.RealmSelector = realms;
                value.SelectedGO = new GameObject("Selected");
                realms.realms.Add(value);
            }
            modes = Form<GameModeDropdown>(panel, "Game Mode", out var modeItem);
            modes.itemRectTr = modeItem;
            hostRealm = Form<HostRealmDropdown>(panel, "Realm", out var realmItem);
            hostRealm.itemRectTr = realmItem;
            // The panel is still inactive, so this Any option is in place before HostRealmDropdown
            // starts when the panel activates.
            hostRealm.GetComponent<Dropdown>().options.Add(new Dropdown.OptionData("Any"));
            levels = Form<LevelsDropdown>(panel, "Level", out var levelItem);
            levels.itemRectTr = levelItem;
            levels.RealmSelector = realms;
            // The field is kept inactive until the InputField, the LevelInputField and its
            // realmDropdown are all set.
            var field = new GameObject("Level Field");
            field.SetActive(false);
            field.transform.SetParent(panel.transform, false);
            field.AddComponent<InputField>();
            levelField = field.AddComponent<LevelInputField>();
            levelField.realmDropdown = hostRealm;
            field.SetActive(true);
            panel.SetActive(true);
            Frames();
        }

        /// <summary>
        /// Creates a Dropdown with a 200 by 30 template and a 200 by 30 item, then adds T. The
        /// object is marked active, but it stays inactive in the hierarchy until the panel is
        /// switched on. The item goes out to the caller for itemRectTr.
        /// </summary>
        private static T Form<T>(GameObject panel, string name, out RectTransform item) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(panel.transform, false);
            var dropdown = go.AddComponent<Dropdown>();
            dropdown.template = new GameObject("Template").AddComponent<RectTransform>();
            dropdown.template.sizeDelta = new Vector2(200, 30);
            item = new GameObject("Item").AddComponent<RectTransform>();
            item.sizeDelta = new Vector2(200, 30);
            var form = go.AddComponent<T>();
            go.SetActive(true);
            return form;
        }

        private static IEnumerable<string> Options(Component c) => c.GetComponent<Dropdown>().options.Select(o => o.text);
        /// <summary>
        /// A realm counts as open when its RealmSelectButton is interactable.
        /// </summary>
        private static bool Open(RealmSelector s, Realm r) => s.realms.Single(v => v.ThisRealm == r).GetComponent<RealmSelectButton>().interactable;

        [Fact]
        public void HostFormListsOnlyWhatTheSaveUnlocked()
        {
            BuildManagers();
            BuildHostForm();
            // On a fresh save only Noobland is listed and open, and it holds a single level.
            Assert.Equal(new[] { "Normal", "Any", "Unfiltered" }, Options(modes));
            Assert.Equal(new[] { "Any", "Noobland" }, Options(hostRealm));
            Assert.Equal(new[] { "Noobland Castle 1" }, Options(levels));
            Assert.True(Open(realms, Realm.Noobland));
            Assert.False(Open(realms, Realm.Trollmeria));

            // The level field clamps its text to the open level range, so both 7 and 0 become 1
            // while only one level is open.
            levelField.InputField.text = "7";
            Assert.Equal("1", levelField.InputField.text);
            levelField.InputField.text = "0";
            Assert.Equal("1", levelField.InputField.text);
            // Dropdown index 1 maps to GameMode.Any, following the option order shown above.
            modes.Dropdown.value = 1;
            Assert.Equal(GameMode.Any, modes.CurrentSelectedGameMode);
        }

        [Fact]
        public void HostFormExposesTheChoiceAfterProgress()
        {
            BuildManagers();
            data.LoadLevelsData();
            data.UnlockAllRealmLevels(Realm.Noobland, GameMode.Normal);
            data.UnlockAllRealmLevels(Realm.Trollmeria, GameMode.Normal);
            data.UnlockAllRealmLevels(Realm.Punsylvania, GameMode.Normal);
            BuildHostForm();
            // After all three realms are unlocked in Normal, Hardcore joins the modes, every realm
            // is listed and the level dropdown holds 18 entries.
            Assert.Equal(new[] { "Normal", "Any", "Unfiltered", "Hardcore" }, Options(modes));
            Assert.Equal(new[] { "Any", "Noobland", "Trollmeria", "Punsylvania" }, Options(hostRealm));
            Assert.True(Open(realms, Realm.Punsylvania));
            Assert.Equal(18, Options(levels).Count());

            // Option index 4 is Noobland Castle 13, so the branch level sits in the list right
            // after the first four castles.
            levels.Dropdown.value = 4;
            Assert.Equal("Noobland Castle 13", levels.CurrentSelectedLevel.name);
            // Index 2 is Trollmeria because Any takes index 0. The field then clamps to that
            // realm's range, so 20 becomes 12 and a lone minus sign becomes 1.
            hostRealm.Dropdown.value = 2;
            Assert.Equal(Realm.Trollmeria, hostRealm.CurrentSelectedRealm);
            levelField.InputField.text = "20";
            Assert.Equal("12", levelField.InputField.text);
            levelField.InputField.text = "-";
            Assert.Equal("1", levelField.InputField.text);

            modes.Dropdown.value = 1;
            Assert.Equal(GameMode.Any, modes.CurrentSelectedGameMode);
            // Switching to Hardcore closes the Trollmeria button again, since the unlocks above
            // were made for Normal only.
            modes.Dropdown.value = 3;
            Assert.Equal(GameMode.Hardcore, modes.CurrentSelectedGameMode);
            Assert.False(Open(realms, Realm.Trollmeria));
        }
    }
}
