/*
 * Builds a minimal main menu scene by hand and checks two things: that keyboard input moves
 * between menu panels, and that the waiting and error screens show their text. BuildMenus creates
 * every object inactive and wires the MenuManager to the title text, the waiting screen and the
 * first panel. It also hooks the Play button to open the Game Mode panel, and only then activates
 * the game manager, event system and canvas. Each test calls BuildMenus first and reads the shared
 * manager and panel fields it sets.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : World
    {
        private MenuManager manager;
        private UIObject mainMenu, gameMode;

        /// <summary>The main menu scene's objects that menu navigation touches.</summary>
        private void BuildMenus()
        {
            var game = InactiveGameManager().gameObject;
            var events = InactiveEventSystem();
            var canvas = Inactive("Canvas");
            var title = new GameObject("Title Text").AddComponent<Text>();
            title.transform.SetParent(Inactive("Title Background", Inactive("Title", canvas)).transform);
            // Only the two title parents are switched on here; the canvas above them stays
            // inactive until the end, so the title shows once the canvas does.
            title.transform.parent.gameObject.SetActive(true);
            title.transform.parent.parent.gameObject.SetActive(true);
            var waiting = Inactive("Waiting Screen", canvas);
            new GameObject("Message").AddComponent<Text>().transform.SetParent(waiting.transform);
            var ok = new GameObject("OK").AddComponent<Button>();
            ok.transform.SetParent(waiting.transform);

            // Main Menu has no previous menu and an empty title; Game Mode points back to Main
            // Menu, which is where the X key returns in the first test.
            mainMenu = Panel(canvas, "Main Menu", "", null);
            gameMode = Panel(canvas, "Game Mode", "Game Mode", mainMenu);
            // Row 0 holds Play and Normal, the buttons the tests expect selected first; row 1
            // places the second button 60 units lower, below it for the down arrow.
            var play = Button(mainMenu, "Play", 0);
            Button(mainMenu, "Exit", 1);
            Button(gameMode, "Normal", 0);
            Button(gameMode, "Hardcore", 1);
            manager = canvas.AddComponent<MenuManager>();
            manager.firstMenu = mainMenu.gameObject;
            manager.menuTitle = title;
            manager.waitingScreen = waiting;
            manager.waitingScreenOkButton = ok.gameObject;
            // Play is the only button given a click action, so Z on the selected Play is what
            // opens Game Mode.
            play.onClick.AddListener(() => manager.NextMenu(gameMode));
            mainMenu.gameObject.SetActive(true);

            // Activation comes last so the components wake with their fields already assigned; the
            // two frames let them finish start-up before any assertion.
            game.SetActive(true);
            events.SetActive(true);
            canvas.SetActive(true);
            Frames(2);
        }

        private static UIObject Panel(GameObject canvas, string name, string title, UIObject previous)
        {
            var panel = Inactive(name, canvas).AddComponent<UIObject>();
            panel.menuTitle = title;
            panel.selectFirstChild = true;
            panel.previousMenu = previous;
            return panel;
        }

        private static Button Button(UIObject panel, string label, int row)
        {
            var go = new GameObject(label);
            go.transform.SetParent(panel.transform, false);
            go.transform.localPosition = new Vector3(0, -60 * row, 0);
            return go.AddComponent<Button>();
        }

        [Fact]
        public void KeysMoveBetweenMenusKeepingOneActive()
        {
            BuildMenus();
            Assert.Equal("Play", Selected);

            Tap(KeyCode.Z);
            Assert.Same(gameMode.gameObject, manager.CurrentMenu);
            Assert.False(mainMenu.gameObject.activeSelf);
            Assert.Equal("Game Mode", manager.menuTitle.text);
            Assert.Equal("Normal", Selected);

            Tap(KeyCode.DownArrow);
            Assert.Equal("Hardcore", Selected);

            Tap(KeyCode.X);
            Assert.Same(mainMenu.gameObject, manager.CurrentMenu);
            Assert.False(gameMode.gameObject.activeSelf);
            Assert.Equal("Play", Selected);
        }

        [Fact]
        public void WaitingAndErrorScreensShowTheirMessage()
        {
            BuildMenus();

            manager.ToggleWaitingScreen("Connecting", true);
            Assert.True(manager.waitingScreen.activeSelf);
            Assert.False(manager.waitingScreenOkButton.activeSelf);
            // Message is the only Text under the waiting screen, since OK carries just a Button,
            // so GetComponentInChildren finds the message.
            Assert.Equal("Connecting", manager.waitingScreen.GetComponentInChildren<Text>().text);

            manager.ToggleErrorScreen("Failed");
            Assert.True(manager.waitingScreenOkButton.activeSelf);
            Assert.Equal("Failed", manager.waitingScreen.GetComponentInChildren<Text>().text);
            Assert.Equal("OK", Selected);
        }
    }
}
