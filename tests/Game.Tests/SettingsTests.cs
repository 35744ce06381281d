/*
 * Exercises the main menu's and the pause menu's settings screens by pressing keys, advancing
 * frames and checking toggles, saved preferences, posted sound events and the selected UI object.
 * BuildMenus assembles an inactive main-menu scene and lets a caller's callback furnish the
 * Settings panel. It then activates everything, so each component starts with its fields already
 * set. BuildSettings, BuildVolume and BuildResolution are those callers, and each returns or
 * stores what its tests inspect. Row stacks the panel's children by height so arrow navigation
 * meets them in row order. The pause-menu tests build their own smaller scenes instead.
 */
using System;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SettingsTests : World
    {
        /// <summary>
        /// Set by BuildMenus. Tests read CurrentMenu and CanNavigate from it to see whether menu
        /// navigation is held while a slider or dropdown has the input.
        /// </summary>
        private MenuManager menus;
        /// <summary>
        /// The Settings panel. BuildMenus sets it before fill runs, so Row and the fill callbacks
        /// can parent their objects under it.
        /// </summary>
        private GameObject panel;

        /// <summary>The main menu scene's objects settings lean on: GameManager, AudioManager, the EventSystem and the
        /// menu canvas, whose first menu is a Settings panel (back leads to the main menu) that fill() furnishes.</summary>
        private void BuildMenus(Action fill)
        {
            // Everything starts inactive, so no component's Awake or OnEnable runs until fill has
            // set the fields it reads. In Unity, adding a component to an inactive object defers
            // those calls until the object is activated.
            var game = InactiveGameManager().gameObject;
            var audio = Inactive("Audio Manager");
            audio.AddComponent<AudioManager>();
            var events = InactiveEventSystem();
            var canvas = Inactive("Canvas");
            // Builds the chain Title, Title Background, Title Text under the canvas. The loop
            // after fill activates all three levels, because one inactive parent would keep the
            // text hidden.
            var title = Inactive("Title Text", Inactive("Title Background", Inactive("Title", canvas)));
            var main = Inactive("Main Menu", canvas).AddComponent<UIObject>();
            panel = Inactive("Settings", canvas);
            var settings = panel.AddComponent<UIObject>();
            settings.menuTitle = "Settings";
            // The first child is selected when the menu opens, so right after building the first
            // row is selected ("Music", "Resolution"). The back action leads to the main menu
            // object.
            settings.selectFirstChild = true;
            settings.previousMenu = main;
            menus = canvas.AddComponent<MenuManager>();
            menus.firstMenu = panel;
            menus.menuTitle = title.AddComponent<Text>();
            // fill runs while the panel is still inactive, so the components it adds see their
            // fields when the panel is activated below.
            fill();
            foreach (var go in new[] { title.transform.parent.parent.gameObject, title.transform.parent.gameObject, title, panel })
                go.SetActive(true);

            game.SetActive(true);
            audio.SetActive(true);
            events.SetActive(true);
            canvas.SetActive(true);
            // The objects are activated with the canvas last, then two frames pass so the
            // components start and the first row gets selected before a test asserts.
            Frames(2);
        }

        /// <summary>
        /// Parents a new object to the panel 60 units lower per row: row 0 sits at y 0 and row 3 at
        /// y -180. Several objects may share a row.
        /// </summary>
        private GameObject Row(string name, int row)
        {
            var go = new GameObject(name);
            go.transform.SetParent(panel.transform, false);
            go.transform.localPosition = new Vector3(0, -60 * row, 0);
            return go;
        }

        /// <summary>
        /// Holds the key down for the given number of frames, then releases it and runs one more
        /// frame. The volume tests depend on the count, since a longer hold moves the slider
        /// further.
        /// </summary>
        private static void Hold(KeyCode key, int frames)
        {
            Input.Press(key);
            Frames(frames);
            Input.Release(key);
            Frames();
        }

        // Settings.

        private SettingsManager settings;
        /// <summary>
        /// A text whose TextLanguage key gets localised. The language tests read its text and font
        /// to see ToggleLanguage take effect.
        /// </summary>
        private Text label;

        private void BuildSettings()
        {
            BuildMenus(() =>
            {
                settings = panel.AddComponent<SettingsManager>();
                // All toggles share row 0. The tests flip them through SettingsManager's methods,
                // not by navigation.
                Toggle Toggle(string name) => Row(name, 0).AddComponent<Toggle>();
                settings.soundToggle = Toggle("Sound");
                // Sound starts on, so ToggleSound can be seen turning it off.
                settings.soundToggle.isOn = true;
                settings.KeyboardToggle = Toggle("Keyboard");
                settings.ControllerToggle = Toggle("Controller");
                settings.FullScreenToggle = Toggle("Full Screen");
                settings.WindowedToggle = Toggle("Windowed");
                settings.EnglishToggle = Toggle("English");
                settings.PortugueseToggle = Toggle("Portuguese");
                settings.JapaneseToggle = Toggle("Japanese");
                // Both binding panels share row 1. The tests expect exactly one of them active,
                // matching whether keyboard or controller is the first player.
                settings.KeyboardBindingsPanel = Row("Keyboard Bindings", 1);
                settings.ControllerBindingsPanel = Row("Controller Bindings", 1);
                settings.XBOXContainer = Row("XBOX", 2);
                settings.PSContainer = Row("PS", 2);
                // The PS container starts hidden. With the attached gamepad, the first test
                // expects the XBOX container active.
                settings.PSContainer.SetActive(false);
                var back = Row("Back", 3);
                // The back button's image sprite follows the input mode. The first test checks it
                // after switching to keyboard.
                settings.BackButton = back.AddComponent<UIControllerButtons>();
                settings.BackButton.Input = InputType.BACKNAVIGATION;
                settings.BackButton.ButtonImage = back.AddComponent<Image>();
                label = Row("Leave Label", 4).AddComponent<Text>();
                label.gameObject.AddComponent<TextLanguage>().LanguageKey = "lblLeaveRoom";
            });
        }

        [Fact]
        public void SettingsChangeLanguageScreenSoundAndFirstPlayer()
        {
            // A gamepad is attached before building, so SettingsManager opens in controller mode
            // with the controller bindings shown and the keyboard bindings hidden.
            InputManager.AttachDevice(new InputDevice("Xbox One Controller"));
            BuildSettings();
            Assert.True(settings.ControllerToggle.isOn);
            Assert.True(settings.ControllerBindingsPanel.activeSelf);
            Assert.False(settings.KeyboardBindingsPanel.activeSelf);
            Assert.True(settings.XBOXContainer.activeSelf);
            Assert.True(settings.FullScreenToggle.isOn);
            Assert.True(settings.EnglishToggle.isOn);
            Assert.Equal("Leave the room?", label.text);

            // Switching to Portuguese localises the label, changes its font, swaps the toggles and
            // saves language index 1 under "Language".
            settings.ToggleLanguage("PT");
            Assert.Equal("Sair da sala?", label.text);
            Assert.Equal("PT", label.font.name);
            Assert.True(settings.PortugueseToggle.isOn);
            Assert.False(settings.EnglishToggle.isOn);
            Assert.Equal(1, PlayerPrefs.GetInt("Language"));

            settings.ToggleWindowed();
            Assert.False(Screen.fullScreen);
            Assert.False(settings.FullScreenToggle.isOn);

            // No music event has been posted before the toggle. After ToggleSound turns sound off,
            // a Play_Music event is among the posted events.
            Assert.DoesNotContain(AkSoundEngine.PostedEvents, e => e.EventName == "Play_Music");
            settings.ToggleSound(settings.soundToggle);
            Assert.False(settings.soundToggle.isOn);
            Assert.Contains(AkSoundEngine.PostedEvents, e => e.EventName == "Play_Music");

            // Keyboard as first player is saved in Prefs, swaps the visible bindings panel and
            // gives the back button the keyboard sprite.
            settings.ToggleKeyboard();
            Assert.True(Prefs.Instance.KeyboardAsFirstPlayer);
            Assert.True(settings.KeyboardBindingsPanel.activeSelf);
            Assert.False(settings.ControllerBindingsPanel.activeSelf);
            Assert.Equal("UI_KEYBOARD_BACK_NAVIGATION_BUTTON", settings.BackButton.ButtonImage.sprite.name);
        }

        [Fact]
        public void SettingsOpenOnTheSavedLanguageAndKeyboard()
        {
            // Index 2 saved under "Language" before building opens the screen on the Japanese
            // toggle and localises the label at start. The saved keyboard preference likewise
            // opens on the keyboard bindings.
            PlayerPrefs.SetInt("Language", 2);
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            BuildSettings();

            Assert.True(settings.JapaneseToggle.isOn);
            Assert.False(settings.EnglishToggle.isOn);
            Assert.Equal("ルームを退出しますか？", label.text);
            Assert.True(settings.KeyboardToggle.isOn);
            Assert.True(settings.KeyboardBindingsPanel.activeSelf);
            Assert.False(settings.ControllerBindingsPanel.activeSelf);
        }

        [Fact]
        public void PauseSettingsSwitchScreenAndFirstPlayer()
        {
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            // A stand-alone pause settings object with its panels as children. Activating it
            // starts SettingsManagerPause after all fields are set, and one frame lets it apply
            // the saved keyboard preference.
            var pause = Inactive("Settings");
            var manager = pause.AddComponent<SettingsManagerPause>();
            manager.FullScreenToggle = new GameObject("Full Screen").AddComponent<Toggle>();
            manager.WindowedToggle = new GameObject("Windowed").AddComponent<Toggle>();
            manager.KeyboardBindingsPanel = Inactive("Keyboard Bindings", pause);
            manager.ControllerBindingsPanel = Inactive("Controller Bindings", pause);
            manager.keyboardBindingsContentGo = Inactive("Keyboard Content", pause);
            manager.controllerActionsContentGo = Inactive("Controller Content", pause);
            pause.SetActive(true);
            Frames();
            Assert.True(manager.FullScreenToggle.isOn);
            Assert.True(manager.KeyboardBindingsPanel.activeSelf);

            // Switching to controller also swaps the content objects. Switching back to keyboard
            // then restores the keyboard content.
            manager.ToggleController();
            Assert.False(Prefs.Instance.KeyboardAsFirstPlayer);
            Assert.True(manager.ControllerBindingsPanel.activeSelf);
            Assert.False(manager.KeyboardBindingsPanel.activeSelf);
            Assert.True(manager.controllerActionsContentGo.activeSelf);
            Assert.False(manager.keyboardBindingsContentGo.activeSelf);
            manager.ToggleKeyboard();
            Assert.True(manager.keyboardBindingsContentGo.activeSelf);
            Assert.False(manager.controllerActionsContentGo.activeSelf);

            manager.ToggleWindowed();
            Assert.False(Screen.fullScreen);
            Assert.True(manager.WindowedToggle.isOn);
        }

        [Fact]
        public void MovingAcrossTheTabsShowsOneTabsContentAtATime()
        {
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            var tabs = new TabToggle[3];
            BuildMenus(() =>
            {
                var group = panel.AddComponent<ToggleGroup>();
                Image Part() => new GameObject().AddComponent<Image>();
                for (int i = 0; i < 3; i++)
                {
                    // The three tabs share row 0 and sit 100 units apart horizontally, so left and
                    // right arrows move between them.
                    var tab = tabs[i] = Row("Tab " + i, 0).AddComponent<TabToggle>();
                    tab.transform.localPosition = new Vector3(100 * i, 0, 0);
                    tab.group = group;
                    tab.myTab = Inactive("Content " + i, panel).AddComponent<RectTransform>();
                    tab.ActiveObject = tab.myTab.gameObject;
                    (tab.activeImage, tab.highlightImage, tab.pressedImage, tab.disabledImage) = (Part(), Part(), Part(), Part());
                }
                // Tab 0 starts on with its content shown. The other two contents were created
                // inactive.
                tabs[0].isOn = true;
                tabs[0].myTab.gameObject.SetActive(true);
            });
            // Maps each tab to whether its content is shown, in tab order.
            bool[] Shown() => Array.ConvertAll(tabs, t => t.myTab.gameObject.activeSelf);
            // Two right arrows move the selection from Tab 0 to Tab 2. The shown content follows
            // the selection before any confirm, and only one tab's content is visible.
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.RightArrow);
            Assert.Equal("Tab 2", Selected);
            Assert.Equal(new[] { false, false, true }, Shown());

            // Confirming turns Tab 2's toggle on. The content already shown does not change.
            Tap(KeyCode.Z);
            Assert.True(tabs[2].isOn);
            Assert.Equal(new[] { false, false, true }, Shown());
        }

        // Volume.

        private Slider BuildVolume(float valueAmount)
        {
            Slider slider = null;
            BuildMenus(() =>
            {
                // Row 0's "Music" entry is what navigation selects. The slider in row 1 gets the
                // selection only after confirming on it.
                var scroll = Row("Music", 0).AddComponent<ScrollSelection>();
                scroll.gameObject.AddComponent<Button>();
                slider = Row("Music Slider", 1).AddComponent<Slider>();
                slider.maxValue = 50;
                slider.handleRect = new GameObject("Handle").AddComponent<RectTransform>();
                slider.handleRect.gameObject.AddComponent<Image>();
                scroll.SliderComponent = slider;
                scroll.ValueAmount = valueAmount;
                // Changing the slider saves the music volume through ChangeMusicVolume and
                // reapplies all volumes. The start action loads the saved volume into the slider.
                scroll.sliderAction = new SliderEvent();
                scroll.sliderAction.AddListener(scroll.ChangeMusicVolume);
                scroll.sliderAction.AddListener(() => AudioManager.Instance.StartVolumes());
                scroll.sliderStartAction = new SliderEvent();
                scroll.sliderStartAction.AddListener(scroll.StartMusicVolume);
            });
            return slider;
        }

        [Fact]
        public void ConfirmEntersVolumeAndHeldRightRaisesItSavedAndSent()
        {
            // With 20 saved, the slider starts at 20. Holding right for 10 frames ends at 30, a
            // rise of 10 or twice the ValueAmount of 5. The value is saved to Prefs and stored
            // under Music_Volume in AkSoundEngine's RTPC values.
            Prefs.Instance.MusicVolume = 20;
            var slider = BuildVolume(5);
            Assert.Equal(20, slider.value);
            Assert.Equal("Music", Selected);

            Tap(KeyCode.Z);
            Assert.Equal("Music Slider", Selected);
            Hold(KeyCode.RightArrow, 10);
            Assert.Equal(30, slider.value);
            Assert.Equal(30, Prefs.Instance.MusicVolume);
            Assert.Equal(30f, AkSoundEngine.RTPCValues["Music_Volume"]);

            // X leaves the slider: the selection returns to the Music row and the menu stays on
            // Settings. Navigation stays blocked until 0.2 s have passed.
            Tap(KeyCode.X);
            Assert.Equal("Music", Selected);
            Assert.Same(panel, menus.CurrentMenu);
            Assert.False(menus.CanNavigate);
            Seconds(0.2f);
            Assert.True(menus.CanNavigate);
        }

        [Fact]
        public void VolumeMovesOnlyAfterConfirmAndStopsAtZero()
        {
            // Nothing is saved here, so the slider starts at its maximum of 50. Arrows before
            // confirming leave it there.
            var slider = BuildVolume(5);
            Hold(KeyCode.LeftArrow, 10);
            Assert.Equal(50, Prefs.Instance.MusicVolume);
            Assert.Equal(50, slider.value);

            Tap(KeyCode.Z);
            // Seventy frames of left would pass zero, but the value stops at 0 in the slider, in
            // Prefs and in the sound engine.
            Hold(KeyCode.LeftArrow, 70);
            Assert.Equal(0, slider.value);
            Assert.Equal(0, Prefs.Instance.MusicVolume);
            Assert.Equal(0f, AkSoundEngine.RTPCValues["Music_Volume"]);
        }

        [Fact]
        public void PauseVolumeMovesAndGivesNavigationBackWhilePaused()
        {
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            var events = InactiveEventSystem();
            var canvas = Inactive("Pause Canvas");
            var levelMenus = canvas.AddComponent<LevelMenuManager>();
            levelMenus.pauseScreenGo = Inactive("Pause Screen", canvas);
            var row = Inactive("Enemies", canvas);
            var scroll = row.AddComponent<ScrollSelectionPause>();
            var slider = new GameObject("Enemies Slider").AddComponent<Slider>();
            slider.maxValue = 50;
            slider.handleRect = new GameObject("Handle").AddComponent<RectTransform>();
            slider.handleRect.gameObject.AddComponent<Image>();
            scroll.SliderComponent = slider;
            scroll.ValueAmount = 5;
            scroll.sliderAction = new SliderEvent();
            scroll.sliderAction.AddListener(scroll.ChangeEnemiesVolume);
            scroll.sliderStartAction = new SliderEvent();
            scroll.sliderStartAction.AddListener(scroll.StartEnemiesVolume);
            events.SetActive(true);
            row.SetActive(true);
            canvas.SetActive(true);
            Frames();
            // No MenuManager selects a first child here, so the row is selected by hand.
            EventSystem.current.SetSelectedGameObject(row);
            // timeScale is set to 0 only after setup. This checks that entering, moving and
            // leaving the slider still work while the game is paused.
            Time.timeScale = 0;

            Tap(KeyCode.Z);
            Assert.False(levelMenus.CanNavigate);
            // The saved volume goes from 50 to 45, one step of the ValueAmount 5.
            Hold(KeyCode.LeftArrow, 5);
            Assert.Equal(45, Prefs.Instance.EnemySoundsVolume);

            Tap(KeyCode.X);
            Assert.Equal("Enemies", Selected);
            Seconds(0.2f);
            Assert.True(levelMenus.CanNavigate);
        }

        // Resolution.

        private Dropdown BuildResolution()
        {
            Dropdown dropdown = null;
            BuildMenus(() =>
            {
                var go = Row("Resolution", 0);
                dropdown = go.AddComponent<Dropdown>();
                // Unity's Dropdown builds its open list from a template holding a Toggle item, so
                // the inactive template is given one.
                var template = Inactive("Template", go);
                dropdown.template = template.AddComponent<RectTransform>();
                var item = new GameObject("Item");
                item.transform.SetParent(template.transform, false);
                item.AddComponent<Toggle>();
                // ResolutionSelector fills the dropdown's options and picks the entry matching the
                // screen or saved height.
                go.AddComponent<ResolutionSelector>().dropdown = dropdown;
            });
            return dropdown;
        }

        [Fact]
        public void ChoosingAResolutionSetsScreenAndSavesItsHeight()
        {
            var dropdown = BuildResolution();
            // Six 16:9 sizes. Index 5 (1920×1080) is preselected, matching the screen height of
            // 1080 that the last test also expects.
            Assert.Equal(new[] { "1024×576", "1152×648", "1280×720", "1366×768", "1600×900", "1920×1080" },
                dropdown.options.ConvertAll(o => o.text));
            Assert.Equal(5, dropdown.value);
            Assert.Equal("Resolution", Selected);

            // Confirming opens the list and holds menu navigation while it is open.
            Tap(KeyCode.Z);
            Assert.True(dropdown.GetComponent<ResolutionSelector>().IsDropdownOpen);
            Assert.False(menus.CanNavigate);
            // Three up arrows move from index 5 to index 2 (1280×720), and Z picks it. The screen
            // takes that size, and only the height, 720, is saved.
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.Z);

            Assert.Equal(2, dropdown.value);
            Assert.Equal(1280, Screen.width);
            Assert.Equal(720, Screen.height);
            Assert.Equal(720, Prefs.Instance.ResolutionHeight);
            // One frame later the selection is back on the Resolution row and navigation is
            // allowed again.
            Frames();
            Assert.Equal("Resolution", Selected);
            Assert.True(menus.CanNavigate);
        }

        [Fact]
        public void SavedResolutionIsPreselectedWithoutChangingTheScreen()
        {
            // A saved height of 900 preselects index 4 (1600×900), but the screen keeps its height
            // of 1080.
            Prefs.Instance.ResolutionHeight = 900;
            var dropdown = BuildResolution();
            Assert.Equal(4, dropdown.value);
            Assert.Equal(1080, Screen.height);
        }
    }
}
