/*
 * Exercises in-level systems: castle damage and gates, game over and level complete, pausing,
 * Hardcore relocking, the communication balloon, the statistics panel and audio. BuildLevel loads
 * a named scene and then builds, by hand, the two players and the game, data, UI, pause, level
 * menu and level managers plus a gate. Each test then drives them through manager calls, Tap or
 * Seconds. It checks the UI, the active scene, Prefs, the saved level files and the events, states
 * and volumes recorded by AkSoundEngine. The audio test builds only its AudioManager and skips
 * BuildLevel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LevelSystemsTests : World
    {
        private GameManager game;
        private UIManager ui;
        private LevelManager level;
        private PauseScreen pause;
        private Gate gate;
        /// <summary>
        /// Index 0 is the left warning and index 1 the right one, as set in BuildLevel.
        /// </summary>
        private readonly SpriteRenderer[] sideWarnings = new SpriteRenderer[2];
        private readonly System.Collections.Generic.List<PlayerBase> players = new System.Collections.Generic.List<PlayerBase>();

        /// <summary>
        /// Buttons are added as children in argument order, so callers reach the i-th named button
        /// with GetChild(i).
        /// </summary>
        private static GameObject Panel(string name, params string[] buttons)
        {
            var panel = Inactive(name);
            panel.AddComponent<CanvasGroup>();
            foreach (var b in buttons) On(Add<CustomButton>(b, panel));
            return panel;
        }

        /// <summary>A two-player level scene's managers: game, data and UI managers (health bar, end panels,
        /// popups), the level menu with its pause screen, the level manager and one gate.</summary>
        private void BuildLevel(string scene, GameMode mode = GameMode.Normal)
        {
            // The scene is loaded and a frame is run first, so the objects created below belong to
            // that scene, and the restart test can see the same scene name reloaded.
            SceneManager.LoadScene(scene);
            Frames();
            game = InactiveGameManager();
            game.gameObject.AddComponent<AchievementController>();
            var data = Add<DataManager>("Data Manager");
            On(game, data);
            game.SelectedGameMode = mode;
            data.LoadLevelsData();
            InactiveEventSystem().SetActive(true);
            On(Add<StatisticsSceneDetails>("Details")).HasSpecialBullet = true;
            // The left warning sits at x -10 and the right one at x 10, and only side 1 is flagged
            // as right.
            for (int side = 0; side < 2; side++) // left, right
            {
                var warning = Inactive("Side Warning " + side);
                sideWarnings[side] = warning.AddComponent<SpriteRenderer>();
                warning.AddComponent<SideWarning>().isRightSide = side == 1;
                warning.transform.position = new Vector3(side == 1 ? 10f : -10f, 0f, 0f);
                warning.SetActive(true);
            }
            // Each player's communication parts are assigned before the player is switched on, and
            // the player is also added to game.players.
            for (int i = 0; i < 2; i++)
            {
                var player = InactiveTrainerPlayer(game, i);
                Communication(player.PlayerCommunication);
                On(player);
                players.Add(player);
                game.players.Add(player);
            }

            ui = Add<UIManager>("UI");
            ui.timerText = Add<Text>("Timer", ui.gameObject);
            // HealthBarOf builds the health bar under the UI object, and the loop switches on
            // every child created so far.
            HealthBarOf(ui);
            foreach (Transform child in ui.transform) child.gameObject.SetActive(true);
            ui.gameOverPanel = Panel("Game Over", "Restart", "Exit");
            ui.gameOverRestartButton = ui.gameOverPanel.transform.GetChild(0).GetComponent<CustomButton>();
            ui.gameOverExitButton = ui.gameOverPanel.transform.GetChild(1).GetComponent<CustomButton>();
            ui.gameOverFirstButton = ui.gameOverRestartButton.gameObject;
            ui.levelCompletePanel = Panel("Level Complete", "Next", "Restart", "Exit");
            ui.levelCompleteNextButton = ui.levelCompletePanel.transform.GetChild(0).GetComponent<CustomButton>();
            ui.levelCompleteRestartButton = ui.levelCompletePanel.transform.GetChild(1).GetComponent<CustomButton>();
            ui.levelCompleteExitButton = ui.levelCompletePanel.transform.GetChild(2).GetComponent<CustomButton>();
            ui.levelCompleteFirstButton = ui.levelCompleteNextButton.gameObject;
            // A persistent listener makes Return on the selected Next button run NextLevelSelect,
            // which on the last level loads the end cinematics.
            ui.levelCompleteNextButton.onClick.AddPersistentListener(ui.NextLevelSelect);
            // Three cheer slots, of which the level complete screen shows only those matching
            // players.
            for (int i = 0; i < 3; i++) ui.playerCheerSlots.Add(Add<Animator>("Cheer " + i, ui.levelCompletePanel));
            var popups = ui.popUpManger = Add<PopupManager>("Popups");
            popups.okPopup = Panel("Ok Popup", "OK");
            popups.okButton = popups.okPopup.transform.GetChild(0).GetComponent<Button>();
            popups.okText = Add<Text>("Message", popups.okPopup);
            popups.yesOrNoPopup = Panel("Yes No Popup", "Yes", "No");
            popups.yesButton = popups.yesOrNoPopup.transform.GetChild(0).GetComponent<Button>();
            popups.noButton = popups.yesOrNoPopup.transform.GetChild(1).GetComponent<Button>();
            popups.yesOrNoText = Add<Text>("Question", popups.yesOrNoPopup);
            On(popups, ui);

            pause = Add<PauseScreen>("Pause");
            pause.resumeButton = Add<Button>("Resume", pause.gameObject);
            pause.restartButton = Add<Button>("Restart", pause.gameObject);
            pause.levelSelectButton = Add<Button>("Level Select", pause.gameObject);
            pause.settingsButton = Add<Button>("Settings", pause.gameObject);
            pause.helpButton = Add<Button>("Help", pause.gameObject);
            pause.exitButton = Add<Button>("Exit", pause.gameObject);
            foreach (Transform child in pause.transform) child.gameObject.SetActive(true);
            pause.firstButton = pause.resumeButton.gameObject;
            pause.SettingsPanel = Inactive("Settings Panel", pause.gameObject);
            pause.HelpPanel = Inactive("Help Panel", pause.gameObject);
            // The music slider is what gets selected when settings open, so it must be active.
            pause.SelectedGameObjectSettings = Add<Slider>("Music", pause.SettingsPanel).gameObject;
            pause.SelectedGameObjectSettings.SetActive(true);
            var menus = Add<LevelMenuManager>("Level Menu");
            menus.pauseScreenGo = pause.gameObject;
            On(menus);

            level = Add<LevelManager>("Level Manager");
            // With 100 here, 30 damage leaves a 0.7 health bar fill in the damage test.
            level.p2Health = 100;
            gate = Add<Gate>("Gate");
            // Four gate sprites for the gate stages that damage walks through.
            gate.gatesSprites = new Sprite[4];
            gate.debrisParticle = gate.gameObject.AddComponent<ParticleSystem>();
            gate.gameObject.AddComponent<SpriteRenderer>();
            On(level, gate);
            Frames();
        }

        /// <summary>The player prefab's communication wheels, icons and request balloon.</summary>
        private static void Communication(PlayerCommunication com)
        {
            var go = com.gameObject;
            com.materialsWheel = Inactive("Materials", go);
            com.craftedWheel = Inactive("Crafted", go);
            com.needControllerSlots = Inactive("Need Slots", go);
            com.craftControllerSlots = Inactive("Craft Slots", go);
            com.honeyCombSprite = Inactive("Honeycomb", go);
            com.eggSprite = Inactive("Egg", go);
            com.chickenSprite = Inactive("Chicken", go);
            com.honeyFlaskSprite = Inactive("Honeyflask", go);
            com.waterBalloonSprite = Inactive("Waterballoon", go);
            com.torchSprite = Inactive("Torch", go);
            com.batterySprite = Inactive("Battery", go);
            com.noneCraftSprite = Inactive("None Craft", go);
            com.noneSpecialSprite = Inactive("None Special", go);
            var balloon = com.communicationBalloon = Add<CommunicationBalloon>("Balloon", go);
            balloon.gameObject.AddComponent<SpriteRenderer>();
            balloon.spriteHolder = On(Add<SpriteRenderer>("Icon", balloon.gameObject));
            balloon.NeedText = On(Add<SpriteRenderer>("Need", balloon.gameObject));
            balloon.GetText = On(Add<SpriteRenderer>("Get", balloon.gameObject));
            balloon.NeedGO = balloon.NeedText.gameObject;
            balloon.GetGO = balloon.GetText.gameObject;
            balloon.WaterballoonSprite = Resources.Load<Sprite>("UI/Waterballoon");
            balloon.cannonBallSprite = Resources.Load<Sprite>("UI/Cannonball");
        }

        /// <summary>
        /// True once an event of this name has been posted to the recorded AkSoundEngine, whether
        /// or not it is still playing.
        /// </summary>
        private static bool Posted(string name) => AkSoundEngine.PostedEvents.Exists(e => e.EventName == name);

        /// <summary>
        /// Reads the Hardcore save files directly through FileManager; both Trollmeria level 0 and
        /// Noobland level 1 must be locked.
        /// </summary>
        private static bool HardcoreLevelsLocked()
        {
            var files = new FileManager();
            return !files.LoadData(Realm.Trollmeria, GameMode.Hardcore)[0].isUnlocked
                && !files.LoadData(Realm.Noobland, GameMode.Hardcore)[1].isUnlocked;
        }

        /// <summary>
        /// Unlocking Noobland also opens Trollmeria level 0 in this check. Setting the Hardcore
        /// resume point to Trollmeria level 5 lets the tests see it reset to Noobland level 0.
        /// </summary>
        private static void UnlockHardcoreLevels()
        {
            DataManager.Instance.UnlockAllRealmLevels(Realm.Noobland, GameMode.Hardcore);
            Prefs.Instance.LastPlayedLevelHardcore = 5;
            Prefs.Instance.LastPlayedRealmHardcore = Realm.Trollmeria;
            Assert.False(HardcoreLevelsLocked());
        }

        [Fact]
        public void CastleDamageFollowsTheBarBreaksGatesRaisesTheMusicAndEndsTheGame()
        {
            BuildLevel("NB_01_ST_L1");
            var hit = new Vector2(0f, 0f);

            // Castle health drops 100 to 70 to 45 to 20 to 0, while the gate index goes 1, 2, 3, 4
            // and the Intensity state goes Low, Mid, Hi. Only the hit that reaches 0 ends the
            // game, opens the game over panel and blocks player input.
            level.CastleTakeDamage(30f, hit);
            Assert.Equal(0.7f, ui._healthBar.healthbar.fillAmount, 3);
            Assert.Equal(1, gate.gateIndex);
            Assert.Equal("Low", AkSoundEngine.States["Intensity"]);
            level.CastleTakeDamage(25f, hit);
            Assert.Equal(2, gate.gateIndex);
            Assert.Equal("Mid", AkSoundEngine.States["Intensity"]);
            level.CastleTakeDamage(25f, hit);
            Assert.Equal(3, gate.gateIndex);
            Assert.Equal("Hi", AkSoundEngine.States["Intensity"]);
            Assert.False(level.isGameOver);

            level.CastleTakeDamage(20f, hit);
            Assert.Equal(4, gate.gateIndex);
            Assert.True(level.isGameOver);
            Assert.True(ui.gameOverPanel.activeSelf);
            Assert.True(players[0].PlayerInput.IsBlocked);
        }

        [Fact]
        public void GameOverShowsItsPanelAndRestartReloadsTheLevel()
        {
            BuildLevel("NB_01_ST_L1");
            game.GameOver();
            Assert.True(ui.gameOverPanel.activeSelf);
            Assert.Same(ui.gameOverPanel, LevelMenuManager.Instance.CurrentMenu);
            Assert.True(Posted("Defeat_Music"));
            // The restart button stays disabled for about a second, then becomes interactable and
            // selected.
            Assert.False(ui.gameOverRestartButton.interactable);
            Seconds(1.1f);
            Assert.True(ui.gameOverRestartButton.interactable);
            Assert.Same(ui.gameOverRestartButton.gameObject, EventSystem.current.currentSelectedGameObject);

            // Restarting reloads the same scene, which destroys the old UIManager (Unity's null
            // check is true) and sets timeScale back to 1.
            ui.RestartGame();
            Frames();
            Assert.Equal("NB_01_ST_L1", SceneManager.GetActiveScene().name);
            Assert.True(ui == null);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void LevelCompleteOnTheLastLevelGoesOnToTheEndCinematics()
        {
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            // PN_11_ST_L11 is treated as the last level, so Next after winning goes to the end
            // cinematics rather than level select.
            BuildLevel("PN_11_ST_L11");
            game.LevelComplete();
            Assert.True(ui.levelCompletePanel.activeSelf);
            Assert.True(Posted("Victory_Music"));
            Assert.True(ui.playerCheerSlots[1].gameObject.activeSelf);
            Assert.False(ui.playerCheerSlots[0].gameObject.activeSelf);
            Seconds(1.1f);
            Assert.Same(ui.levelCompleteNextButton.gameObject, EventSystem.current.currentSelectedGameObject);

            Tap(KeyCode.Return);
            Assert.Equal("SCN_EndCinematics", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void EscapePausesTimeAndInputSettingsStayInsideAndResumeRestores()
        {
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            BuildLevel("NB_01_ST_L1");

            // Escape pauses the game: time stops at scale 0, both players' input is blocked and a
            // pause event is posted for all sounds.
            Tap(KeyCode.Escape);
            Assert.True(pause.IsGamePaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(players[1].PlayerInput.IsBlocked);
            Assert.True(Posted("Pause_All_Events"));

            // While settings are open the pause buttons are disabled, and Escape closes only the
            // settings, so a second Escape is needed to resume.
            pause.OpenSettings();
            Assert.False(pause.resumeButton.interactable);
            Assert.Same(pause.SelectedGameObjectSettings, EventSystem.current.currentSelectedGameObject);
            Tap(KeyCode.Escape);
            Assert.False(pause.SettingsOpen);
            Assert.True(pause.IsGamePaused);
            Assert.True(pause.resumeButton.interactable);

            Tap(KeyCode.Escape);
            Assert.False(pause.IsGamePaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(players[1].PlayerInput.IsBlocked);
        }

        [Fact]
        public void QuittingAHardcoreLevelRelocksItsLevelsAndResetsTheResumePoint()
        {
            // The Hardcore levels are unlocked after the level is built, so the quit and game over
            // handling below are what relock them.
            BuildLevel("NB_03_ST_L3", GameMode.Hardcore);
            UnlockHardcoreLevels();

            // Quitting mid-level in Hardcore relocks the levels, resets the resume point to
            // Noobland 0 and sets the shame achievement flag.
            Application.Quit();
            Assert.True(HardcoreLevelsLocked());
            Assert.Equal(0, Prefs.Instance.LastPlayedLevelHardcore);
            Assert.Equal(Realm.Noobland, Prefs.Instance.LastPlayedRealmHardcore);
            Assert.True(Prefs.Instance.ShameAchievement);
        }

        [Fact]
        public void HardcoreGameOverRelocksTheLevelsAndOffersOnlyTheExit()
        {
            BuildLevel("NB_03_ST_L3", GameMode.Hardcore);
            UnlockHardcoreLevels();

            game.GameOver();
            Seconds(1.1f);
            Assert.True(HardcoreLevelsLocked());
            Assert.Equal(0, Prefs.Instance.LastPlayedLevelHardcore);
            // After a Hardcore game over only Exit is offered: the restart button never becomes
            // interactable, and Exit is selected.
            Assert.Same(ui.gameOverExitButton.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.False(ui.gameOverRestartButton.interactable);

            // Exit asks for confirmation first, and Yes loads the main menu after a frame.
            ui.ExitToMainMenu();
            Assert.True(ui.popUpManger.yesOrNoPopup.activeSelf);
            ui.popUpManger.Yes();
            Frames();
            Assert.Equal("SCN_Main Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void CommunicationWheelShowsTheChosenRequestBalloonForItsTime()
        {
            BuildLevel("TR_03_ST_L3");
            var com = players[0].PlayerCommunication;
            players[0].PlayerInput.playerNumber = PlayerNumber.Keyboard;
            // In this Trollmeria level the water balloon and torch icons are shown on the wheel.
            Assert.True(com.waterBalloonSprite.activeSelf);
            Assert.True(com.torchSprite.activeSelf);

            // Holding A opens the crafted wheel, Alpha2 picks the water balloon, and releasing A
            // closes the wheel and shows the balloon with its Get text and matching sprite.
            Input.Press(KeyCode.A);
            Frames();
            Assert.True(com.craftedWheel.activeSelf);
            Assert.True(com.craftControllerSlots.activeSelf);
            Tap(KeyCode.Alpha2);
            Input.Release(KeyCode.A);
            var balloon = com.communicationBalloon;
            Assert.True(balloon.gameObject.activeSelf);
            Assert.True(balloon.GetGO.activeSelf);
            Assert.Equal(ItemID.WaterBalloon, balloon.ItemRequest);
            Assert.Same(balloon.WaterballoonSprite, balloon.spriteHolder.sprite);
            Assert.False(com.craftedWheel.activeSelf);

            // The balloon hides again within 3.1 seconds.
            Seconds(3.1f);
            Assert.False(balloon.gameObject.activeSelf);

            // a request from past the screen's left side blinks the left warning alone
            var left = sideWarnings[0];
            var right = sideWarnings[1];
            Assert.Equal(0f, left.color.a);
            // The player is moved to x -12, past the left warning at x -10.
            com.transform.position = new Vector3(-12f, 0f, 0f);
            com.ActivateBalloon(ItemID.CannonBall);
            Seconds(0.25f);
            Assert.True(left.color.a > 0f);
            Assert.Equal(0f, right.color.a);
        }

        private static ScrollRect Scroll(string name, GameObject parent)
        {
            // Creates an active ScrollRect with an active Content child, where the statistics rows
            // are counted.
            var scroll = On(Add<ScrollRect>(name, parent));
            scroll.content = On(Add<RectTransform>("Content", scroll.gameObject));
            return scroll;
        }

        /// <summary>
        /// The expected crafting row count differs by realm: 10 for Noobland and 11 for Trollmeria
        /// and Punsylvania.
        /// </summary>
        [Theory]
        [InlineData("NB_02_ST_L2", 10)]
        [InlineData("TR_02_ST_L2", 11)]
        [InlineData("PN_02_ST_L2", 11)]
        public void StatisticsPanelOpensWithEachPlayersCountsAndTheBestHighlighted(string scene, int craftingRows)
        {
            BuildLevel(scene);
            // Player one has 2 ores and player two has 1, for a total of 3. The single recorded
            // shot gives player two 2 melee kills.
            players[0].PlayerStatistics.AddSpawnedOre();
            players[0].PlayerStatistics.AddSpawnedOre();
            players[1].PlayerStatistics.AddSpawnedOre();
            players[1].PlayerStatistics.AddPlayerShot(1, 2, 0, 0, 0);
            var row = Inactive("Row").AddComponent<RectTransform>().gameObject.AddComponent<StatisticsRow>();
            row.itemImage = row.gameObject.AddComponent<Image>();
            row.playerOneCount = Add<Text>("P1", row.gameObject);
            row.playerTwoCount = Add<Text>("P2", row.gameObject);
            row.playerThreeCount = Add<Text>("P3", row.gameObject);
            row.playerFourCount = Add<Text>("P4", row.gameObject);
            row.totalCount = Add<Text>("Total", row.gameObject);
            var panel = Add<StatisticsUi>("Statistics");
            panel.gameObject.AddComponent<StatisticsBuilder>().statisticsRowPrefab = row.gameObject;
            panel.gameObject.AddComponent<UIObject>();
            panel.craftingScroll = Scroll("Crafting", panel.gameObject);
            panel.shotsScroll = Scroll("Shots", panel.gameObject);
            ui.statisticsPanel = panel;
            // The level is completed first, so opening statistics replaces the level complete
            // panel.
            game.LevelComplete();

            ui.StatisticsPanel();
            Frames();
            Assert.True(panel.gameObject.activeSelf);
            Assert.False(ui.levelCompletePanel.activeSelf);
            // The best value in a row, including the total, is wrapped in a green colour tag,
            // while other counts stay plain text.
            Assert.Equal("<color=#00ff00ff>2</color>", panel.OresRow.playerOneCount.text);
            Assert.Equal("1", panel.OresRow.playerTwoCount.text);
            Assert.Equal("<color=#00ff00ff>3</color>", panel.OresRow.totalCount.text);
            Assert.Equal("<color=#00ff00ff>2</color>", panel.MeleeEnemiesKilledRow.playerTwoCount.text);
            Assert.Equal(craftingRows, panel.craftingScroll.content.childCount);
        }

        [Fact]
        public void AudioManagerLoadsTheBankSetsVolumesAndPlaysMusicByScene()
        {
            // The volume pref is set before the manager starts, because it reads the volumes when
            // it is switched on.
            Prefs.Instance.EnemySoundsVolume = 20;
            var audio = Add<AudioManager>("Audio Manager");
            On(audio);
            Assert.True(AkSoundEngine.LoadedBanks.ContainsKey("Main_Game"));
            Assert.Equal(20f, AkSoundEngine.RTPCValues["Enemies_Volume"]);
            Assert.Equal(50f, AkSoundEngine.RTPCValues["Music_Volume"]);

            // The main menu plays exactly one Play_Music event.
            SceneManager.LoadScene("SCN_Main Menu");
            Frames();
            Assert.Single(AkSoundEngine.PlayingEvents.Values, e => e.EventName == "Play_Music");

            // Loading TR_11_ST_L11 stops the menu music and posts the boss fight music instead.
            SceneManager.LoadScene("TR_11_ST_L11");
            Frames();
            Assert.DoesNotContain(AkSoundEngine.PlayingEvents.Values, e => e.EventName == "Play_Music");
            Assert.True(Posted("Play_Boss_Fight_Music"));

            audio.EndLevelVictory();
            Assert.True(Posted("Victory_Music"));
            // At music volume 0 the defeat music is not posted, while victory music at the earlier
            // volume was.
            Prefs.Instance.MusicVolume = 0;
            audio.EndLevelDefeat();
            Assert.False(Posted("Defeat_Music"));
        }
    }
}
