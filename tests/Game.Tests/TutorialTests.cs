/*
 * Builds a minimal two-player level scene and plays scripted talks through the speech balloon,
 * checking the message key shown after each confirm or wait. BuildLevel fills the fields with the
 * game, data, UI and enemy managers and the balloon. BuildTutorial adds the tutorial level's
 * talkers on top of it. Balloon and LevelCompleted read that shared state. The tests cover the
 * turkey ending, the full tutorial stage by stage, and the skip prompt shown once the tutorial has
 * been seen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests : World
    {
        /// <summary>
        /// These fields are set by BuildLevel and read by the tests and the helpers below.
        /// </summary>
        private GameManager game;
        private DataManager data;
        private UIManager ui;
        private EnemyManager enemies;
        private TutorialPopup popup;

        /// <summary>A two-player level scene (the game's fewest) as far as its talks touch it: game, data
        /// and UI managers with the level-complete screen and popups, the level menu, level and enemy
        /// managers, the speech balloon and two keyboard players whose jump (Z) answers it.</summary>
        private void BuildLevel(string scene, int levelIndex, int enemyCount)
        {
            // The scene is loaded and given a frame before anything is added, so the objects built
            // afterwards live in it.
            SceneManager.LoadScene(scene);
            Frames();
            game = GameAndDataManagers(out data);
            game.SelectedRealm = Realm.Noobland;
            // LevelCompleted later reads this same index from the Noobland realm data.
            game.SelectedLevelIndex = levelIndex;
            InactiveEventSystem().SetActive(true);

            ui = InactiveLevelUI();
            ui.levelCompletePanel = Inactive("Level Complete", ui.gameObject);
            ui.levelCompletePanel.AddComponent<CanvasGroup>();
            ui.levelCompleteNextButton = Add<CustomButton>("Next", ui.levelCompletePanel);
            ui.levelCompleteRestartButton = Add<CustomButton>("Restart", ui.levelCompletePanel);
            ui.levelCompleteExitButton = Add<CustomButton>("Exit", ui.levelCompletePanel);
            // The Next button is the level-complete screen's first selected button.
            ui.levelCompleteFirstButton = ui.levelCompleteNextButton.gameObject;
            for (int i = 0; i < 3; i++) ui.playerCheerSlots.Add(Add<Animator>("Cheer " + i, ui.levelCompletePanel));
            ui.charUnlocker = Inactive("Unlocker", ui.gameObject);
            var unlocker = ui.charUnlocker.AddComponent<CharacterUnlocker>();
            unlocker.characterImage = Add<Image>("Image", ui.charUnlocker);
            unlocker.characterName = Add<Text>("Name", ui.charUnlocker);
            var popups = ui.popUpManger = Add<PopupManager>("Popups", ui.gameObject);
            popups.yesOrNoPopup = Inactive("Yes No", popups.gameObject);
            popups.yesButton = Add<Button>("Yes", popups.yesOrNoPopup);
            popups.noButton = Add<Button>("No", popups.yesOrNoPopup);
            popups.yesOrNoText = Add<Text>("Question", popups.yesOrNoPopup);
            popups.okPopup = Inactive("Ok", popups.gameObject);
            popups.okButton = Add<Button>("OK", popups.okPopup);
            On(popups, ui);
            var menus = Add<LevelMenuManager>("Level Menu");
            menus.pauseScreenGo = Inactive("Pause");
            On(menus);

            var level = Add<LevelManager>("Level Manager");
            level.p2Health = 100;
            enemies = level.gameObject.AddComponent<EnemyManager>();
            // Tests pass 0 for the turkey ending and 1 for the tutorial, where a single EnemyDied
            // call then removes the last enemy.
            enemies.EnemiesCount = enemyCount;
            On(level);

            // This one balloon is handed to every talker, so Balloon reads all their messages.
            popup = SpeechBalloon();
            On(Add<StatisticsSceneDetails>("Details"));
            for (int i = 0; i < 2; i++)
            {
                game.selectedCharacters.Add(Trainer(i, "P" + i));
                var player = InactiveKeyboardPlayer("Player " + i);
                var go = player.gameObject;
                var com = player.PlayerCommunication;
                com.noneSpecialSprite = Inactive("None Special", go);
                com.honeyFlaskSprite = Inactive("Honey Flask", go);
                com.noneCraftSprite = Inactive("None Craft", go);
                On(player);
                game.players.Add(player);
            }
            // One more frame runs once everything is built, before the tests start driving input.
            Frames();
        }

        /// <summary>A player's confirm: the jump key, typed.</summary>
        private static void Confirm() => Tap(KeyCode.Z);

        /// <summary>
        /// Returns null while the panel is hidden, so one value shows both a closed balloon and the
        /// key being shown. The tests compare it straight to message keys.
        /// </summary>
        private string Balloon => popup.panel.activeSelf ? popup.tutorialText.text : null;

        private bool LevelCompleted(int levelIndex)
        {
            var noobland = data.GetRealmData(Realm.Noobland);
            // Completion needs all three: the panel shown, the level manager complete, and the
            // realm data for that index marked complete.
            return ui.levelCompletePanel.activeSelf && LevelManager.Instance.isComplete && noobland[levelIndex].isComplete;
        }

        [Fact]
        public void TurkeyEndCinematicsEndTheLevelAfterTheGhostsLastMessage()
        {
            // Builds level 11 with no enemies left.
            BuildLevel("NB_11_ST_L11", 11, 0);
            var end = Add<TurkeyEndCinematics>("End Cinematics");
            end._tutorialPopup = popup;
            end.ghost = Ghost();
            // There are three message groups, shown one key per confirm. In the first group,
            // confirms move from lblEnd1 to lblEnd2 to lblEnd3, and a third confirm closes the
            // balloon.
            end.ghostMessages = new[] { Messages("lblEnd1", "lblEnd2", "lblEnd3"), Messages("lblEnd4"), Messages("lblEnd5", "lblEnd6") };
            end.medallion = Inactive("Medallion").transform;
            // The medallion starts at zero scale; it is asserted at full scale after the first
            // group and back at zero after the second.
            end.medallion.localScale = Vector3.zero;
            On(end);

            end.TurkeyDied();
            // The ghost is up by 2.1 seconds, but its first message appears only by 5.1 seconds.
            Seconds(2.1f);
            Assert.True(end.ghost.gameObject.activeSelf);
            Assert.Null(Balloon);
            Seconds(3f);
            Assert.Equal("lblEnd1", Balloon);
            Confirm();
            // Confirming the first message sets the ghost's isAngry flag.
            Assert.True(end.ghost.ghostAnim.GetBool("isAngry"));
            Assert.Equal("lblEnd2", Balloon);
            Confirm();
            Confirm();
            Assert.Null(Balloon);
            Seconds(2.6f);
            Assert.True(end.medallion.localScale == Vector3.one);
            Seconds(1f);
            Assert.Equal("lblEnd4", Balloon);
            Confirm();
            Seconds(2.6f);
            Assert.True(end.medallion.localScale == Vector3.zero);
            Assert.Equal("lblEnd5", Balloon);
            // The level-complete screen stays hidden while the last group is still being spoken.
            Assert.False(ui.levelCompletePanel.activeSelf);

            Confirm();
            // One confirm on lblEnd5 completes level 11 and unlocks Trollmeria's first level, with
            // the enemy count still 0.
            Assert.True(LevelCompleted(11));
            Assert.True(data.GetRealmData(Realm.Trollmeria)[0].isUnlocked);
            Assert.Equal(0, enemies.EnemiesCount);
        }
            /// <summary>
            /// These two fields are set only by BuildTutorial.
            /// </summary>
            private Tutorial tutorial;
        private TutorialHero hero;

        /// <summary>The tutorial level's talkers: the Tutorial with its seven workbenches and locks, the
        /// guide animations, a spawn point, the hero and its ghost; each message list is one key.</summary>
        private void BuildTutorial()
        {
            // Builds level 0 with one enemy, which the full tutorial test kills at the end.
            BuildLevel("NB_00_ST_L0", 0, 1);
            tutorial = Add<Tutorial>("Tutorial");
            // There are seven benches with one lock each. The test frees them by stage: bench 3
            // for cannonballs, bench 4 for powder, bench 6 for the cannon, and then all of them.
            tutorial.interactables = new InteractableObject[7];
            tutorial.locks = new GameObject[7];
            for (int i = 0; i < 7; i++)
            {
                tutorial.interactables[i] = Add<InteractableObject>("Bench " + i);
                tutorial.interactables[i].gameObject.AddComponent<SpriteRenderer>();
                tutorial.locks[i] = new GameObject("Lock " + i);
                On(tutorial.interactables[i]);
            }
            tutorial.cannonBallAnim = new GameObject("Cannonball Guide");
            tutorial.powdersAnim = new GameObject("Powder Guide");
            tutorial.CannonsAnim = new GameObject("Cannon Guide");
            tutorial.enemySpawnPoints = new[] { new GameObject("Spawn Point") };
            tutorial._tutorialPopup = popup;
            tutorial.waitingForMasterClientPanel = Inactive("Waiting", ui.gameObject);
            // The initial panel time, the progress time and the fire count are all set to 1.
            tutorial.initialPanelTime = tutorial.timeToProgress = tutorial.fireToProgress = 1;
            tutorial.heroAnim = Add<Animator>("Hero");
            tutorial.heroAnim.gameObject.AddComponent<SpriteRenderer>();
            var ghost = Ghost();
            ghost.ghostAnim.gameObject.AddComponent<SpriteRenderer>();
            tutorial.heroGhostAnim = ghost.ghostAnim;
            tutorial.ghostTr = ghost.transform;
            // The first four groups hold one message per stage (ore, powder, cannon, UI), and the
            // last holds the two-key win talk.
            tutorial.heroMessages = new[] { Messages("lblOre"), Messages("lblPowder"), Messages("lblCannon"), Messages("lblUI"), Messages("lblWin1", "lblWin2") };
            On(tutorial);
            hero = tutorial.heroAnim.gameObject.AddComponent<TutorialHero>();
            hero.ghost = ghost;
            // The hero's own three groups are spoken before the tutorial's first stage message.
            hero.heroMessages = new[] { Messages("lblHero1", "lblHero2"), Messages("lblGhost"), Messages("lblBasement") };
            On(hero, ghost);
            Frames();
        }

        [Fact]
        public void TutorialLeadsThroughItsStagesAndTheLastTalkAfterTheLastEnemyCompletesTheLevel()
        {
            BuildTutorial();
            var p1 = game.players[0].PlayerStatistics;
            // Bench 0 is disabled before any talk has run.
            Assert.True(tutorial.interactables[0].IsDisabled);
            // SendMessage calls the hero's Speaking method by name.
            hero.SendMessage("Speaking");                   // the hero's animation event
            Frames();
            Assert.Equal("lblHero1", Balloon);
            Confirm();
            // Two confirms pass lblHero1 and lblHero2; the balloon then closes and the hero's
            // isDead flag is set.
            Confirm();
            Assert.Null(Balloon);
            Assert.True(hero.Anim.GetBool("isDead"));
            hero.SendMessage("GhostAppearance");
            Seconds(4.6f);
            Assert.Equal("lblGhost", Balloon);
            Confirm();
            Seconds(4.1f);
            Assert.Equal("lblBasement", Balloon);
            Confirm();
            Seconds(1.1f);
            Assert.Equal("lblOre", Balloon);
            // From the ore message on, the enemy manager refers to the tutorial's object.
            Assert.Same(tutorial.gameObject, enemies.Tutorial);

            Confirm();                                      // craft cannonballs, two players two of them
            Seconds(0.6f);
            Assert.Equal(Tutorial.TutorialStages.CraftCannonBall, tutorial.tutorialStages);
            Assert.True(tutorial.cannonBallAnim.activeSelf);
            Assert.False(tutorial.interactables[3].IsDisabled);
            Assert.True(tutorial.interactables[4].IsDisabled);
            Assert.False(tutorial.locks[0].activeSelf);
            Confirm();
            // The stage does not advance on a confirm, or after one player's cannonball. Only the
            // second player's cannonball, one from each of the two players, leads to lblPowder.
            Assert.Equal(Tutorial.TutorialStages.CraftCannonBall, tutorial.tutorialStages);
            p1.AddCraftedCannonball();                      // what the workshop records
            Frames();
            Assert.Equal(Tutorial.TutorialStages.CraftCannonBall, tutorial.tutorialStages);
            game.players[1].PlayerStatistics.AddCraftedCannonball();
            Seconds(6.8f);
            Assert.Equal("lblPowder", Balloon);
            // The lock on bench 0 comes back once the cannonball stage is done.
            Assert.True(tutorial.locks[0].activeSelf);

            Confirm();
            Seconds(0.6f);
            Assert.Equal(Tutorial.TutorialStages.CraftPowder, tutorial.tutorialStages);
            Assert.True(tutorial.powdersAnim.activeSelf);
            Assert.False(tutorial.interactables[4].IsDisabled);
            p1.AddCraftedPowder();
            // Two powders from one player are enough to reach the cannon message.
            p1.AddCraftedPowder();
            Seconds(6.8f);
            Assert.Equal("lblCannon", Balloon);

            Confirm();
            Seconds(0.6f);
            Assert.Equal(Tutorial.TutorialStages.LoadCannon, tutorial.tutorialStages);
            Assert.False(tutorial.interactables[6].IsDisabled);
            // A single recorded shot moves the tutorial from the cannon stage to the UI message.
            p1.AddPlayerShot(1, 0, 0, 0, 0);                // what a cannon shot records
            Seconds(3.1f);
            Assert.Equal("lblUI", Balloon);
            Assert.False(tutorial.enemySpawnPoints[0].activeSelf);
            Confirm();
            // The spawn point turns on only when lblUI is confirmed; that confirm also frees every
            // bench and marks the tutorial as seen.
            Assert.True(tutorial.enemySpawnPoints[0].activeSelf);
            Assert.All(tutorial.interactables, b => Assert.False(b.IsDisabled));
            Assert.True(Prefs.Instance.FirstTutorialSeen);

            enemies.EnemyDied();                            // the last enemy
            Seconds(2.1f);
            Assert.Equal("lblWin1", Balloon);
            // The level-complete screen waits until the win talk has been confirmed through.
            Assert.False(ui.levelCompletePanel.activeSelf);
            Confirm();
            Assert.Equal("lblWin2", Balloon);
            Confirm();
            Assert.True(LevelCompleted(0));
            // Completing level 0 unlocks Noobland's level 1.
            Assert.True(data.GetRealmData(Realm.Noobland)[1].isUnlocked);
        }
            [Fact]
        public void TutorialSeenBeforeAsksToSkipAndYesFreesTheBenchesAndSpawnsLater()
        {
            // The flag is set before the build, so the tutorial finds it when it starts and opens
            // the skip prompt.
            Prefs.Instance.FirstTutorialSeen = true;
            BuildTutorial();
            var popups = ui.popUpManger;
            Assert.True(popups.yesOrNoPopup.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(game.players[0].PlayerInput.IsBlocked);
            // While the prompt is up, time is stopped, the player's input is blocked and the menu
            // cannot be navigated.
            Assert.False(LevelMenuManager.Instance.CanNavigate);

            // Answering Yes resumes time and input, hides the hero, frees every bench and shows no
            // balloon.
            popups.yesButton.onClick.Invoke();
            Assert.False(popups.yesOrNoPopup.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(game.players[0].PlayerInput.IsBlocked);
            Assert.False(tutorial.heroAnim.GetComponent<SpriteRenderer>().enabled);
            Assert.All(tutorial.interactables, b => Assert.False(b.IsDisabled));
            Assert.Same(tutorial.gameObject, enemies.Tutorial);
            Assert.Null(Balloon);
            // The spawn point is still off at 14.5 seconds and on by 15.1 seconds.
            Seconds(14.5f);
            Assert.False(tutorial.enemySpawnPoints[0].activeSelf);
            Seconds(0.6f);
            Assert.True(tutorial.enemySpawnPoints[0].activeSelf);
        }
    }
}
