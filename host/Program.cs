// The start: does the engine's part for the game's scripts on the stand-ins. It points the data
// folder at its own folder, builds the main menu scene's root objects, runs the frame loop at a
// fixed step and turns each typed line into key presses.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Main points the data folder, registers BuildMainMenu under the scene name it then loads, and
/// runs the frame loop. After startup and after each typed line it runs 180 frames, then prints the
/// scene, the current menu and the selected object. Each word on a line is pressed for one frame
/// and released for one frame. BuildMainMenu creates the root objects inactive, wires their fields
/// with the Child and Menu helpers, and activates them only at the end.
/// </summary>
public static class Program
{
    /// <summary>
    /// Every Engine.Step advances game time by this much, so game time never depends on the wall
    /// clock.
    /// </summary>
    private const float FrameTime = 1f / 60f;
    /// <summary>
    /// At one sixtieth of a second per frame, 180 frames give timed effects three seconds of game
    /// time to finish before the state is printed.
    /// </summary>
    private const int FramesAfterInput = 180;

    public static int Main(string[] args)
    {
        // With no argument, the folder "gamedata" under the current directory is used.
        Application.SetDataFolder(args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "gamedata"));
        SceneManager.RegisterBuilder("SCN_Main Menu", BuildMainMenu);
        SceneManager.LoadScene("SCN_Main Menu");
        Run(FramesAfterInput);
        PrintState();

        string line;
        // Input ends on end of stream or on "quit", even with spaces around it.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // Empty entries are dropped, so repeated spaces never reach the parser as unknown
            // keys.
            foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                // Parsing ignores case, so "uparrow" gives KeyCode.UpArrow. A plain number such as
                // "13" also parses.
                if (!Enum.TryParse(word, true, out KeyCode key))
                {
                    Console.WriteLine("unknown key: " + word);
                    continue;
                }
                // A held frame and a released frame give each word its own down and up edge, so "Z
                // Z" counts as two separate presses.
                Input.Press(key);
                Run(1);
                Input.Release(key);
                Run(1);
            }
            Run(FramesAfterInput);
            PrintState();
        }
        return 0;
    }

    private static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.Step(FrameTime);
        }
    }

    private static void PrintState()
    {
        // Shows "-" when there is no MenuManager or no current menu; the selection falls back to
        // "-" the same way.
        var menu = MenuManager.Instance != null && MenuManager.Instance.CurrentMenu != null ? MenuManager.Instance.CurrentMenu.name : "-";
        var selected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null ? EventSystem.current.currentSelectedGameObject.name : "-";
        Console.WriteLine($"scene: {SceneManager.GetActiveScene().name} | menu: {menu} | selected: {selected}");
    }

    /// <summary>The main menu scene's root objects, built inactive, wired as the scene would hold them, then activated.</summary>
    private static void BuildMainMenu()
    {
        // Unity wakes components added to an inactive object only when it is activated, so the
        // fields set here are in place before their Awake. Data Manager is never deactivated and
        // wakes at once.
        var game = new GameObject("Game Manager");
        game.SetActive(false);
        game.AddComponent<GameManager>().characterDatabase = Resources.Load<CharacterDatabase>("CharacterDatabase");
        game.AddComponent<AchievementController>();

        var data = new GameObject("Data Manager");
        data.AddComponent<DataManager>();
        var audio = new GameObject("Audio Manager");
        audio.SetActive(false);
        audio.AddComponent<AudioManager>();

        var events = new GameObject("EventSystem");
        events.SetActive(false);
        events.AddComponent<EventSystem>();
        events.AddComponent<UniversalInputModule>();

        var canvas = new GameObject("Canvas");
        canvas.SetActive(false);
        var loading = Child(canvas, "Loading Panel");
        loading.SetActive(false);
        var loader = canvas.AddComponent<SceneLoader>();
        loader.Panel = loading;

        var titleBlock = Child(Child(canvas, "Title"), "Title Background");
        var title = Child(titleBlock, "Title Text").AddComponent<Text>();
        var waiting = Child(canvas, "Waiting Screen");
        Child(waiting, "Message").AddComponent<Text>();
        // The OK button is built while the waiting screen is still active and is then hidden with
        // it.
        var waitingOk = Menu.Button(waiting, "OK", 0);
        waiting.SetActive(false);

        // The main menu has no previous menu and an empty title. Game Mode steps back to it.
        var mainMenu = Menu.Panel(canvas, "Main Menu", "", null);
        var gameMode = Menu.Panel(canvas, "Game Mode", "Game Mode", mainMenu);
        var manager = canvas.AddComponent<MenuManager>();
        manager.firstMenu = mainMenu.gameObject;
        manager.menuTitle = title;
        manager.waitingScreen = waiting;
        manager.waitingScreenOkButton = waitingOk.gameObject;

        Menu.Button(mainMenu.gameObject, "Play", 0).onClick.AddListener(() => manager.NextMenu(gameMode));
        Menu.Button(mainMenu.gameObject, "Exit", 1).onClick.AddListener(manager.ExitGame);
        var info = Child(gameMode.gameObject, "Mode Info");
        info.AddComponent<Text>();
        info.AddComponent<TextLanguage>();
        Menu.ModeButton(gameMode.gameObject, GameMode.Normal, info, manager);
        // Hardcore starts non-interactable.
        Menu.ModeButton(gameMode.gameObject, GameMode.Hardcore, info, manager).interactable = false;
        // Game Mode stays hidden until Play calls NextMenu.
        gameMode.gameObject.SetActive(false);

        // Activation order is game, audio, events, then canvas, so the menus wake last.
        game.SetActive(true);
        audio.SetActive(true);
        events.SetActive(true);
        canvas.SetActive(true);
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        // Passing false keeps local values, so a later localPosition is relative to the parent.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static class Menu
    {
        public static UIObject Panel(GameObject canvas, string name, string title, UIObject previous)
        {
            var panel = Child(canvas, name).AddComponent<UIObject>();
            panel.menuTitle = title;
            panel.selectFirstChild = true;
            panel.previousMenu = previous;
            return panel;
        }

        /// <summary>A button with a label, placed in a column so that up and down move between them.</summary>
        public static Button Button(GameObject panel, string label, int row)
        {
            var go = Child(panel, label);
            // Rows sit 60 units apart going down: row 0 is at y 0 and row 2 at y -120.
            go.transform.localPosition = new Vector3(0, -60 * row, 0);
            Child(go, "Text").AddComponent<Text>().text = label;
            return go.AddComponent<Button>();
        }

        /// <summary>A game mode button: Hardcore opens once Punsylvania's main path is complete.</summary>
        public static CustomButton ModeButton(GameObject panel, GameMode mode, GameObject info, MenuManager manager)
        {
            var go = Child(panel, mode.ToString());
            // The row comes from the mode's enum value, with the same 60-unit spacing.
            go.transform.localPosition = new Vector3(0, -60 * (int)mode, 0);
            var button = go.AddComponent<CustomButton>();
            var modeButton = go.AddComponent<GameModeButton>();
            modeButton.GM = mode;
            modeButton.TitleText = modeButton.DescriptionText = info;
            // Title and description share one key and one text object. For example, Normal gives
            // "lblNormalGameMode".
            modeButton.TitleString = modeButton.DescriptionString = "lbl" + mode + "GameMode";
            button.onClick.AddListener(() => manager.LoadLevelSelect((int)mode));
            return button;
        }
    }
}
