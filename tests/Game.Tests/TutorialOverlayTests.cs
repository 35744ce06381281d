/*
 * Builds two stacked tutorial overlays, one for items and one for enemies, and checks that each
 * pauses play and blocks input until both players confirm. One keyboard player and one gamepad
 * player are used. Indicators gives each overlay four ready images. The test then drives keys and
 * the gamepad button through frames and seconds. It checks time scale, the enabled state of the
 * level manager, the indicator sprites and player input blocking as each overlay opens and closes.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TutorialOverlayTests : World
    {
        /// <summary>The four ready indicators of an overlay, their images showing the ready sprite.</summary>
        private static SpriteChange[] Indicators(GameObject overlay)
        {
            // Four indicators are built, whatever the player count, with one per ready slot.
            var indicators = new SpriteChange[4];
            for (int i = 0; i < 4; i++)
            {
                // The image names run from "P1 Ready" for i = 0 to "P4 Ready" for i = 3.
                Add<Image>("P" + (i + 1) + " Ready", overlay).sprite = Resources.Load<Sprite>("UI/Ready");
                // GetChild(i) finds the image just added only because the overlay has no earlier
                // children, so child 0 is "P1 Ready".
                indicators[i] = overlay.transform.GetChild(i).gameObject.AddComponent<SpriteChange>();
                indicators[i].unreadySprite = Resources.Load<Sprite>("UI/Unready");
            }
            return indicators;
        }

        [Fact]
        public void TutorialOverlaysPauseThePlayUntilEveryPlayerConfirms()
        {
            var game = InactiveGameManager();
            game.gameObject.SetActive(true);
            var level = Add<LevelManager>("Level Manager");
            level.gameObject.SetActive(true);
            var pad = new InputDevice("Xbox Controller");
            InputManager.AttachDevice(pad);
            var players = new PlayerBase[2];
            for (int i = 0; i < 2; i++)                     // a keyboard player (jump: Z) and a gamepad player
            {
                var go = Inactive("Player " + i);
                go.AddComponent<Rigidbody2D>().gravityScale = 0f;
                go.AddComponent<BoxCollider2D>();
                players[i] = go.AddComponent<PlayerBase>();
                // Player 0 is on the keyboard with no device, and player 1 is PlayerNumber.First
                // driven by the attached pad.
                players[i].PlayerInput.playerNumber = i == 0 ? PlayerNumber.Keyboard : PlayerNumber.First;
                players[i].PlayerInput.MyDevice = i == 0 ? null : pad;
                players[i].PlayerMove.runEffect = Add<ParticleSystem>("Run", go);
                // Movement and controller stay off; the test looks only at input and its blocking.
                players[i].PlayerMove.enabled = players[i].PlayerController.enabled = false;
                go.SetActive(true);
            }

            var items = Add<ItensTutorial>("Items Tutorial");
            var itemsImage = items.gameObject.AddComponent<Image>();
            // The overlay image starts on the first page's sprite, so the assertion after the
            // RightArrow tap shows that paging moved it to the second.
            items.itensSprites = new[] { itemsImage.sprite = Resources.Load<Sprite>("UI/Items1"), Resources.Load<Sprite>("UI/Items2") };
            var itemsReady = Indicators(items.gameObject);
            (items._p1ReadyIndicator, items._p2ReadyIndicator, items._p3ReadyIndicator, items._p4ReadyIndicator) = (itemsReady[0], itemsReady[1], itemsReady[2], itemsReady[3]);
            var enemies = Add<EnemiesTutorial>("Enemies Tutorial");
            var enemiesImage = enemies.gameObject.AddComponent<Image>();
            // The enemies image starts hidden; it is asserted enabled once the one-second
            // timeToAppear below has run.
            enemiesImage.enabled = false;
            enemies.timeToAppear = 1f;
            var enemiesReady = Indicators(enemies.gameObject);
            (enemies._p1ReadyIndicator, enemies._p2ReadyIndicator, enemies._p3ReadyIndicator, enemies._p4ReadyIndicator) = (enemiesReady[0], enemiesReady[1], enemiesReady[2], enemiesReady[3]);
            items.gameObject.SetActive(true);
            enemies.gameObject.SetActive(true);
            Frames();

            // Both overlays are active, yet only the items overlay stops time and the level at
            // first.
            Assert.Equal(0f, Time.timeScale);               // the items overlay is up from the start
            Assert.False(level.enabled);
            Seconds(1.6f);
            Tap(KeyCode.RightArrow);                        // pages to the next item
            Assert.Same(items.itensSprites[1], itemsImage.sprite);
            Tap(KeyCode.Z);
            // One confirm from the keyboard is not enough with two players in the game.
            Assert.True(items.gameObject.activeSelf);       // the gamepad player is not ready yet
            // The indicator at index 1 still shows its unready sprite after only the keyboard
            // confirm.
            Assert.Same(itemsReady[1].unreadySprite, itemsReady[1].GetComponent<Image>().sprite);
            // The pad button is held for two frames and then released, which acts as the gamepad
            // player's confirm.
            pad.Action1.SetValue(1f);
            Frames(2);
            pad.Action1.SetValue(0f);
            Assert.False(items.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(level.enabled);

            // One second after the items overlay closes matches the enemies overlay's timeToAppear
            // of 1f.
            Seconds(1f);                                    // the enemies overlay comes after its time
            Assert.True(enemiesImage.enabled);
            Assert.Equal(0f, Time.timeScale);
            Assert.False(level.enabled);
            Assert.True(players[0].PlayerInput.IsBlocked && players[1].PlayerInput.IsBlocked);
            Seconds(1.6f);
            // Z is held down and the pad button set together, so both players confirm within the
            // same two frames.
            Input.Press(KeyCode.Z);
            pad.Action1.SetValue(1f);
            Frames(2);
            Assert.False(enemies.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(level.enabled);
            Assert.False(players[0].PlayerInput.IsBlocked || players[1].PlayerInput.IsBlocked);
        }
    }
}
