/*
 * Drives the character select screen, the intro and ending cinematics, the help pages, tips,
 * gallery and language-dependent images with simulated frames, key taps and gamepad presses, then
 * asserts on the UI and the active scene. Each test builds a small object tree out of inactive
 * GameObjects and wires every serialized reference a component reads. It activates the root last,
 * so Awake and OnEnable run only once the tree is complete. BuildCharacterSelect stores the game
 * manager, the CharacterSelect and the two slots in fields for the tests to inspect. Keys go
 * through Tap and gamepad controls through Press, and both run frames so that Update code sees the
 * change.
 */
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CharacterSelectTests : World
    {
        private GameManager game;
        private CharacterSelect select;
        /// <summary>
        /// The same list instance is handed to select.characterSlots. It is cleared in
        /// BuildCharacterSelect, so only the two slots just built are in it.
        /// </summary>
        private readonly List<CharacterSelector> slots = new List<CharacterSelector>();

        /// <summary>
        /// Passes the base class's inactive game manager through On and runs one frame. Its
        /// start-up code has therefore run before callers set fields such as SelectedLevelName.
        /// </summary>
        private GameManager BuildGameManager()
        {
            game = On(InactiveGameManager());
            Frames();
            return game;
        }

        /// <summary>The main menu scene opened on character select, as level select leaves it, with two slots.</summary>
        private void BuildCharacterSelect(string level)
        {
            // Set before anything else is built. The first test then expects slot 0 to report
            // PlayerNumber.Keyboard and to start enabled.
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            BuildGameManager();
            // The level name stored here is the scene the first test expects to become active once
            // both players are ready.
            game.SelectedLevelName = level;
            game.LoadCharacterScreenOnStart = true;
            var events = InactiveEventSystem();
            var canvas = Inactive("Canvas");
            var title = new GameObject("Title Text").AddComponent<Text>();
            title.transform.SetParent(new GameObject("Background").transform);
            title.transform.parent.SetParent(new GameObject("Title").transform);
            var main = Inactive("Main Menu", canvas).AddComponent<UIObject>();
            var panel = Inactive("Character Select", canvas);
            panel.AddComponent<UIObject>();
            slots.Clear();
            // Slot sets each slot object active, but the panel and canvas are still inactive. No
            // selector component starts until canvas.SetActive(true) below.
            for (int i = 0; i < 2; i++) slots.Add(Slot(panel, i));
            select = panel.AddComponent<CharacterSelect>();
            select.characterSlots = slots;
            select.pressStartPanel = Inactive("Press Start", panel);
            select.startImage = new GameObject("Start").AddComponent<Image>();
            select.masterClientChoosingText = new GameObject("Choosing").AddComponent<Text>();
            var menus = canvas.AddComponent<MenuManager>();
            menus.firstMenu = main.gameObject;
            menus.characterSelectScreen = panel.GetComponent<UIObject>();
            menus.menuTitle = title;
            var loader = canvas.AddComponent<SceneLoader>();
            loader.Panel = Inactive("Loading", canvas);
            // The event system goes on before the canvas, so its components have started when the
            // menus and selectors under the canvas start. Frames(2) lets Start and at least one
            // Update run for all of them.
            events.SetActive(true);
            canvas.SetActive(true);
            Frames(2);
        }

        /// <summary>
        /// The child is created with worldPositionStays false, so it keeps a zero local transform
        /// under its parent. It sets only its own active flag, and an inactive parent still keeps
        /// it from starting.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, bool active = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go;
        }

        private static Image Img(GameObject parent, string name) => Child(parent, name).AddComponent<Image>();

        /// <summary>
        /// Builds one character slot with every reference its CharacterSelector, CharacterButton,
        /// SelectionLabels, LetterSelection and button prompts read. The slot object stays inactive
        /// until its last line so that none of these start with a missing reference.
        /// </summary>
        private static CharacterSelector Slot(GameObject panel, int index)
        {
            var go = Inactive("Slot " + index, panel);
            var events = go.AddComponent<CharacterSelectEventSystem>();
            go.AddComponent<CharacterSelectInputModule>();
            var s = go.AddComponent<CharacterSelector>();
            s.characterImage = Img(go, "Character");
            s.nextCharacterImage = Img(go, "Next");
            s.previousCharacterImage = Img(go, "Previous");
            s.playerMarkerInsideFill = Img(go, "Marker");
            s.readyRibbon = Img(go, "Ribbon");
            s.disableControlLabel = Child(go, "Disable Label");
            s.disabledScreen = Child(go, "Disabled");
            s.lockedScreen = Child(go, "Locked");
            // The frame is created inactive while its CharacterButton gets its event system and
            // selector, and it is switched on only after both are set.
            var frameGo = Child(go, "Frame", false);
            var labels = Child(frameGo, "Labels").AddComponent<SelectionLabels>();
            labels.ChooseGO = Child(labels.gameObject, "Choose");
            labels.PressStartGO = Child(labels.gameObject, "Press Start");
            labels.WaitGO = Child(labels.gameObject, "Wait");
            s.characterFrame = frameGo.AddComponent<CharacterButton>();
            s.characterFrame.myEventSystem = events;
            s.characterFrame.mySelector = s;
            frameGo.SetActive(true);
            s.CharName = Child(go, "Name").AddComponent<Text>();
            s.CharRenderer = Child(go, "Renderer");
            s.CharRenderer.AddComponent<Animator>();
            s.BannerAnim = Child(go, "Banner").AddComponent<Animator>();
            s.LetterPanel = Child(go, "Letter Panel", false);
            var letters = s.LetterPanel.AddComponent<LetterSelection>();
            // LetterBox is a sibling of the letter panel under the slot, not inside it, and it
            // carries a Text child of its own.
            letters.LetterBox = Child(go, "Letter Box");
            Child(letters.LetterBox, "Text").AddComponent<Text>();
            // Three letter Texts, each starting at "A". In the first test one Up press on the
            // first letter gives the name "BAA", and the untouched gamepad slot keeps "AAA".
            letters.letters = Enumerable.Range(0, 3).Select(i => Child(s.LetterPanel, "Letter " + i).AddComponent<Text>()).ToArray();
            foreach (var l in letters.letters) l.text = "A";
            s.LetterSelect = letters;
            s.FirstLetter = letters.letters[0].gameObject;
            s.ConfirmButtonImage = Prompt(go, "Confirm", s);
            s.LetterPanelOpenButtonLabel = Prompt(go, "Name Prompt", s);
            s.PlayerColor = Color.red;
            go.SetActive(true);
            return s;
        }

        /// <summary>
        /// Adds an Image with a UIControllerCharacterSelect that sets its sprite and points back to
        /// the slot's selector. One test reads the Confirm sprite's name after a gamepad joins.
        /// </summary>
        private static Image Prompt(GameObject slot, string name, CharacterSelector s)
        {
            var image = Img(slot, name);
            var prompt = image.gameObject.AddComponent<UIControllerCharacterSelect>();
            prompt.ButtonImage = image;
            prompt.module = s;
            return image;
        }

        /// <summary>
        /// Holds the control for one frame and then releases it for one. Code that reacts to a new
        /// press therefore sees exactly one, and the next Press starts a fresh press.
        /// </summary>
        private static void Press(InputControl control)
        {
            control.SetValue(1f);
            Frames();
            control.SetValue(0f);
            Frames();
        }

        /// <summary>
        /// True if an event with this name was posted at any point in the test, not only during the
        /// last step.
        /// </summary>
        private static bool Posted(string name) => AkSoundEngine.PostedEvents.Any(e => e.EventName == name);

        [Fact]
        public void KeyboardAndGamepadPickNameGetReadyAndStartTheLevel()
        {
            // The pad is attached before the screen is built, so the second slot is already bound
            // to PlayerNumber.First. That slot stays disabled until the pad presses Action1.
            var pad = new InputDevice("Xbox 360 Controller");
            InputManager.AttachDevice(pad);
            BuildCharacterSelect("NB_03_ST_L3");
            CharacterSelector keys = slots[0], gamepad = slots[1];
            Assert.Equal(PlayerNumber.Keyboard, keys.PlayerInputNumber);
            Assert.False(keys.disabledScreen.activeSelf);
            Assert.Equal(PlayerNumber.First, gamepad.PlayerInputNumber);
            Assert.True(gamepad.disabledScreen.activeSelf);
            Assert.Equal(4, keys.AvaiableCharacters.Count);

            // One Right press moves the index forward with wrap-around over the four characters,
            // so index 3 becomes 0.
            int next = (keys.CurrentIndex + 1) % 4;
            Tap(KeyCode.RightArrow);
            Assert.Equal(next, keys.CurrentIndex);
            Tap(KeyCode.Z);
            var picked = keys.SelectedPlayerCharacter.Character;
            Assert.Equal(keys.AvaiableCharacters[next].Id, picked.Id);
            // Picking a character in one slot marks it WasSelected in the other slot's list,
            // matched by Id.
            Assert.True(gamepad.AvaiableCharacters.Single(c => c.Id == picked.Id).WasSelected);

            // Action1 joins the pad's slot. The loop then steps it onto the keyboard's pick, where
            // the image is the locked sprite, Action1 is refused with Button_Error and the slot is
            // left with no selection.
            Press(pad.Action1);
            Assert.False(gamepad.disabledScreen.activeSelf);
            while (gamepad.CurrentIndex != next) Press(pad.DPadRight);
            Assert.Same(gamepad.AvaiableCharacters[next].LockedCharacterSprite, gamepad.characterImage.sprite);
            Press(pad.Action1);
            Assert.Null(gamepad.SelectedPlayerCharacter);
            Assert.True(Posted("Button_Error"));
            // One more Right moves off the taken character, so this pick succeeds with a different
            // Id.
            Press(pad.DPadRight);
            Press(pad.Action1);
            Assert.NotEqual(picked.Id, gamepad.SelectedPlayerCharacter.Character.Id);

            // C opens the name panel, and Up turns the first letter from A to B. The panel is
            // closed by a direct call rather than by a key.
            Tap(KeyCode.C);
            Assert.True(keys.LetterPanel.activeSelf);
            Tap(KeyCode.UpArrow);
            keys.LetterSelect.ClosePanel();
            Assert.False(keys.LetterPanelIsOpen);
            Assert.Equal("BAA", keys.PlayerName);

            // With only the keyboard ready the press-start panel stays hidden. It appears once the
            // pad's Command readies the second slot as well.
            Tap(KeyCode.Return);
            Assert.True(keys.PlayerReady);
            Assert.False(select.pressStartPanel.activeSelf);
            Press(pad.Command);
            Assert.True(gamepad.PlayerReady);
            Assert.True(select.pressStartPanel.activeSelf);

            // A second Return with both slots ready starts the game. Names, characters and player
            // numbers are stored in slot order, and after the 2.5-second wait the chosen level is
            // the active scene.
            Tap(KeyCode.Return);
            Assert.Equal(new[] { "BAA", "AAA" }, game.selectedCharacters.Select(c => c.PlayerName));
            Assert.Equal(picked.Id, game.selectedCharacters[0].Character.Id);
            Assert.Equal(new[] { PlayerNumber.Keyboard, PlayerNumber.First }, game.playersNumbers);
            Seconds(2.5f);
            Assert.Equal("NB_03_ST_L3", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TutorialLevelStartsThroughTheIntroCinematics()
        {
            // No gamepad is attached, so slot 1 shows its locked screen. Z picks, the first Return
            // readies and the second starts, and this level opens the intro cinematics scene
            // instead of loading directly.
            BuildCharacterSelect("NB_00_ST_L0");
            Assert.True(slots[1].lockedScreen.activeSelf);
            Tap(KeyCode.Z);
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            Seconds(2.5f);
            Assert.Equal("SCN_IntroCinematics", SceneManager.GetActiveScene().name);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PluggedGamepadTakesASlotAndUnpluggingFreesIt(bool pluggedBeforeTheScreen)
        {
            // Runs once with the pad attached before the screen is built and once after. Either
            // way, slot 1 is unlocked one frame after the pad is present.
            var pad = new InputDevice("Xbox 360 Controller");
            if (pluggedBeforeTheScreen) InputManager.AttachDevice(pad);
            BuildCharacterSelect("NB_03_ST_L3");
            Assert.Equal(!pluggedBeforeTheScreen, slots[1].lockedScreen.activeSelf);
            if (!pluggedBeforeTheScreen) InputManager.AttachDevice(pad);
            Frames();
            Assert.False(slots[1].lockedScreen.activeSelf);
            // A third pad is attached while both slots are full and detached again. The first
            // pad's slot must still join and pick afterwards.
            var extra = new InputDevice("Xbox 360 Controller");
            InputManager.AttachDevice(extra); // every slot is taken
            InputManager.DetachDevice(extra);
            // The first Action1 joins and the second picks. The Confirm prompt then carries the
            // Xbox button sprite.
            Press(pad.Action1);
            Press(pad.Action1);
            Assert.Equal("UI_XBOX_ACTION_2_BUTTON", slots[1].ConfirmButtonImage.sprite.name);
            var taken = slots[1].SelectedPlayerCharacter.Character.Id;
            Assert.True(slots[0].AvaiableCharacters.Single(c => c.Id == taken).WasSelected);

            // Detaching the pad locks its slot again, clears its selection and clears WasSelected
            // for that character in the other slot.
            InputManager.DetachDevice(pad);
            Frames();
            Assert.True(slots[1].lockedScreen.activeSelf);
            Assert.Null(slots[1].SelectedPlayerCharacter);
            Assert.False(slots[0].AvaiableCharacters.Single(c => c.Id == taken).WasSelected);
        }

        // ---- Intro and credits ----

        private static UniversalInputModule BuildEventSystem()
        {
            // Activates the base class's inactive event system and returns its
            // UniversalInputModule. The help test sets that module's playerNumber to the keyboard.
            var events = InactiveEventSystem();
            events.SetActive(true);
            return events.GetComponent<UniversalInputModule>();
        }

        /// <summary>
        /// Builds an inactive cinematic of type T with a black screen and two panels of one second
        /// each. A GameIntro also gets a skip label with a Text. A GameEnd also gets credits moving
        /// up at Speed 2 and timeToMainMenu 8. Any other T gets only the component, and the caller
        /// activates it.
        /// </summary>
        private static T Cinematic<T>(out GameObject[] panels) where T : Component
        {
            var go = Inactive("Cinematic");
            var black = new GameObject("Black").AddComponent<Image>();
            panels = new[] { Inactive("Panel 1"), Inactive("Panel 2") };
            var cinematic = go.AddComponent<T>();
            var shown = panels;
            if (cinematic is GameIntro intro)
            {
                intro.blackScreen = black;
                intro.panels = shown.Select(p => new GameIntro.CinematicPanel { panel = p, time = 1f }).ToArray();
                intro.startToSkip = new GameObject("Skip");
                intro.startToSkip.AddComponent<Text>();
            }
            else if (cinematic is GameEnd end)
            {
                end.blackScreen = black;
                end.panels = shown.Select(p => new GameEnd.CinematicPanel { panel = p, time = 1f }).ToArray();
                end.credits = Inactive("Credits");
                end.credits.AddComponent<RectTransform>();
                end.credits.AddComponent<MovingUpCredits>().Speed = 2f;
                end.timeToMainMenu = 8;
            }
            return cinematic;
        }

        [Fact]
        public void FirstIntroPlaysEveryPanelThenLoadsTheFirstLevel()
        {
            BuildEventSystem();
            var intro = Cinematic<GameIntro>(out var panels);
            intro.gameObject.SetActive(true);
            Frames();
            // On a first play the first panel shows and the skip label stays hidden.
            Assert.True(panels[0].activeSelf);
            Assert.False(intro.startToSkip.activeSelf);

            // Space does not skip on a first play, so the active scene name is still empty.
            Tap(KeyCode.Space);
            Assert.Equal("", SceneManager.GetActiveScene().name);
            // Each 2.1-second step moves one panel on. After the second step the first level loads
            // and FirstTimePlaying is cleared.
            Seconds(2.1f);
            Assert.False(panels[0].activeSelf);
            Assert.True(panels[1].activeSelf);
            Seconds(2.1f);
            Assert.Equal("NB_00_ST_L0", SceneManager.GetActiveScene().name);
            Assert.False(Prefs.Instance.FirstTimePlaying);
        }

        [Fact]
        public void LaterIntroIsSkippedByAnyKey()
        {
            // With FirstTimePlaying false the skip label shows, and a single Space loads the first
            // level at once.
            Prefs.Instance.FirstTimePlaying = false;
            BuildEventSystem();
            var intro = Cinematic<GameIntro>(out _);
            intro.gameObject.SetActive(true);
            Frames();
            Assert.True(intro.startToSkip.activeSelf);
            Tap(KeyCode.Space);
            Assert.Equal("NB_00_ST_L0", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void EndingShowsScrollingCreditsThenReturnsToMainMenu()
        {
            BuildEventSystem();
            var end = Cinematic<GameEnd>(out var panels);
            end.gameObject.SetActive(true);
            Frames();
            Assert.True(panels[0].activeSelf);
            // The credits music starts along with the first panel, and after 4.1 seconds the
            // credits object is active.
            Assert.True(Posted("Play_Credits_Music"));
            Seconds(4.1f);
            Assert.True(end.credits.activeSelf);
            var y = end.credits.GetComponent<RectTransform>().anchoredPosition.y;
            Frames(10);
            // Ten frames raise the credits by 20, which is Speed 2 per frame in this setup. The
            // comparison is to three decimals.
            Assert.Equal(y + 20f, end.credits.GetComponent<RectTransform>().anchoredPosition.y, 3);
            Assert.Equal("", SceneManager.GetActiveScene().name);
            // Another 4 seconds brings the total past timeToMainMenu 8, so the main menu loads and
            // the credits music is stopped.
            Seconds(4f);
            Assert.Equal("SCN_Main Menu", SceneManager.GetActiveScene().name);
            Assert.True(Posted("Stop_Credits_Music"));
        }

        // ---- Help, tips, gallery ----

        [Fact]
        public void HelpPagesThroughTheRealmsScreens()
        {
            // The help screen picks its page list and label from the loaded level, here the
            // Trollmeria list of three pages.
            SceneManager.LoadScene("TR_03_ST_L3");
            Frames();
            BuildEventSystem().playerNumber = PlayerNumber.Keyboard;
            var go = Inactive("Help");
            var help = go.AddComponent<HelpController>();
            help.label = new GameObject("Label").AddComponent<Text>();
            help.HelpScreensNoobland = new List<GameObject> { Inactive("NB") };
            help.HelpScreensTrollmeria = new List<GameObject> { Inactive("TR 1"), Inactive("TR 2"), Inactive("TR 3") };
            help.HelpScreensPunsylvania = new List<GameObject> { Inactive("PN") };
            go.SetActive(true);
            Frames();
            var pages = help.HelpScreensTrollmeria;
            Assert.Equal("TROLLMERIA", help.label.text);
            Assert.True(pages[0].activeSelf);

            // W moves from the first page to the second. From there two Q presses end on the third
            // page, and only one page is shown at a time.
            Tap(KeyCode.W);
            Assert.True(pages[1].activeSelf);
            Assert.False(pages[0].activeSelf);
            Tap(KeyCode.Q);
            Tap(KeyCode.Q);
            Assert.True(pages[2].activeSelf);
            Assert.Equal(1, pages.Count(p => p.activeSelf));
        }

        [Fact]
        public void TipShowsOneTipInTheLanguage()
        {
            // The language is set before the tip starts. The shown text must be one of the two
            // keys localized, and it must match the key TextLanguage was given.
            LocalizationText.SetLanguage("PT");
            var go = Inactive("Tip");
            var text = go.AddComponent<Text>();
            var tips = go.AddComponent<TipsController>();
            tips.TextUI = text;
            tips.TextLanguage = go.AddComponent<TextLanguage>();
            tips.Tips = new List<string> { "lblHaveNotUnlocked", "lblLeaveRoom" };
            go.SetActive(true);
            Frames();
            Assert.Contains(text.text, tips.Tips.Select(LocalizationText.GetText));
            Assert.Equal(LocalizationText.GetText(tips.TextLanguage.LanguageKey), text.text);
        }

        /// <summary>
        /// Builds a gallery entry whose CharacterName is a localization key. Its DisabledState is
        /// the object the test checks to see whether the character is locked.
        /// </summary>
        private static GalleryCharacter Gallery(string name)
        {
            var go = Inactive(name);
            go.AddComponent<Image>();
            go.AddComponent<CustomButton>();
            var g = go.AddComponent<GalleryCharacter>();
            g.CharacterName = name;
            g.CharUnlockText = "lblHaveNotUnlocked";
            g.DisabledState = Inactive("Disabled", go);
            go.SetActive(true);
            return g;
        }

        [Fact]
        public void GalleryShowsLockStateAndTheHighlightedCharactersText()
        {
            BuildGameManager();
            BuildEventSystem();
            var display = Inactive("Display").AddComponent<GalleryDisplay>();
            display.Title = new GameObject("Title").AddComponent<Text>();
            var description = new GameObject("Description");
            description.AddComponent<Text>();
            display.Description = description.AddComponent<TextLanguage>();
            display.gameObject.SetActive(true);
            var gypsy = Gallery("lblGypsy");
            var trainer = Gallery("lblTrainer");
            Frames();
            // The gypsy entry starts unlocked and the trainer entry starts locked.
            Assert.False(gypsy.DisabledState.activeSelf);
            Assert.True(trainer.DisabledState.activeSelf);

            // Selecting an entry through the event system updates the display. The title is the
            // localized name, and a locked entry's description is its unlock text.
            EventSystem.current.SetSelectedGameObject(trainer.gameObject);
            Frames();
            Assert.Equal("Personal Trainer", display.Title.text);
            Assert.Equal(LocalizationText.GetText("lblHaveNotUnlocked"), display.Description.GetComponent<Text>().text);
        }

        [Fact]
        public void ImageFollowsTheLanguage()
        {
            var go = Inactive("Logo");
            var image = go.AddComponent<Image>();
            var pick = go.AddComponent<ImageLanguage>();
            pick.EnglishImage = Resources.Load<Sprite>("UI/Logo_EN");
            pick.PortugueseImage = Resources.Load<Sprite>("UI/Logo_PT");
            pick.JapaneseImage = Resources.Load<Sprite>("UI/Logo_JP");
            go.SetActive(true);
            Frames();
            Assert.Same(pick.EnglishImage, image.sprite);

            // The sprite is chosen when the object is enabled, so the test disables it, switches
            // to JP and enables it again. The new sprite is in place with no frame in between.
            go.SetActive(false);
            LocalizationText.SetLanguage("JP");
            go.SetActive(true);
            Assert.Same(pick.JapaneseImage, image.sprite);
        }
    }
}
