using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>The scene objects many tests build alike.</summary>
    public abstract partial class World
    {
        /// <summary>The GameManager with the character database, inactive.</summary>
        protected static GameManager InactiveGameManager()
        {
            var game = Add<GameManager>("Game Manager");
            game.characterDatabase = Resources.Load<CharacterDatabase>("CharacterDatabase");
            return game;
        }

        /// <summary>The objects every scene keeps: the GameManager with the database and the DataManager, activated.</summary>
        protected static GameManager GameAndDataManagers(out DataManager data)
        {
            var game = InactiveGameManager();
            data = Add<DataManager>("Data Manager");
            On(game, data);
            return game;
        }

        /// <summary>The event system with the game's input module, inactive.</summary>
        protected static GameObject InactiveEventSystem()
        {
            var events = Inactive("EventSystem");
            events.AddComponent<EventSystem>();
            events.AddComponent<UniversalInputModule>();
            return events;
        }

        /// <summary>The name of the selected UI object.</summary>
        protected static string Selected => EventSystem.current.currentSelectedGameObject?.name;

        /// <summary>A selected character: the Personal Trainer under that player's number and nickname.</summary>
        protected static PlayerCharacter Trainer(int number, string nickname)
        {
            return new PlayerCharacter(number, "lblTrainer", CharacterId.Trainer, Color.white, null, null, null, null, 0, nickname, null);
        }

        /// <summary>The UI manager's health bar: bar, text, background and leak, the parts active.</summary>
        protected static HealthBar HealthBarOf(UIManager ui)
        {
            var bar = ui._healthBar = Add<HealthBar>("Health", ui.gameObject);
            bar.healthbar = Add<Image>("Bar", bar.gameObject);
            bar.healthBarText = Add<Image>("Text", bar.gameObject);
            bar.healthBarBg = Add<Image>("Bg", bar.gameObject);
            bar.healthBarLeak = Add<ParticleSystem>("Leak", bar.gameObject);
            foreach (Transform child in bar.transform) child.gameObject.SetActive(true);
            return bar;
        }

        /// <summary>A level's UI manager, inactive: timer, enemies left and total texts and the health bar, these parts active.</summary>
        protected static UIManager InactiveLevelUI()
        {
            var ui = Add<UIManager>("UI");
            ui.timerText = Add<Text>("Timer", ui.gameObject);
            ui.enemiesLeftText = Add<Text>("Left", ui.gameObject);
            ui.totalEnemiesText = Add<Text>("Total", ui.gameObject);
            HealthBarOf(ui);
            foreach (Transform child in ui.transform) child.gameObject.SetActive(true);
            return ui;
        }

        /// <summary>A player as its prefab holds it, inactive, and the Personal Trainer selected for it: body,
        /// statistics, run effect, character settings, ground check and indication.</summary>
        protected static PlayerBase InactiveTrainerPlayer(GameManager game, int number)
        {
            game.selectedCharacters.Add(Trainer(number, "P" + number));
            var body = Inactive("Player " + number);
            body.AddComponent<BoxCollider2D>();
            var player = body.AddComponent<PlayerBase>();
            body.AddComponent<PlayerStatistics>();
            player.PlayerMove.runEffect = Add<ParticleSystem>("Run", body);
            player.PlayerMove.characterSettings = ScriptableObject.CreateInstance<CharacterSettings>();
            player.PlayerController.groundCheck = body.transform;
            player.PlayerController.playerIndication = Inactive("Indication", body).transform;
            return player;
        }

        /// <summary>A level select flag, inactive: its image, highlight and disabled images, an animator, and the
        /// arrow anchor as fifth child.</summary>
        protected static LevelButton InactiveLevelFlag(Transform parent, Realm realm, int index)
        {
            var go = Inactive(realm + " " + index, parent.gameObject);
            go.AddComponent<Image>();
            go.AddComponent<Animator>();
            for (int i = 0; i < 5; i++) new GameObject("Part " + i).transform.SetParent(go.transform, false);
            var flag = go.AddComponent<LevelButton>();
            flag.highlightImage = go.transform.GetChild(0).gameObject.AddComponent<Image>();
            flag.disabledImage = go.transform.GetChild(1).gameObject.AddComponent<Image>();
            flag.realm = realm;
            flag.levelIndex = index;
            flag.levelId = (LevelId)index;
            return flag;
        }

        /// <summary>The level select's master panel on the canvas and under it the flag parents of Noobland,
        /// Trollmeria and Punsylvania.</summary>
        protected static Transform[] RealmFlagParents(GameObject canvas, out RectTransform master)
        {
            master = new GameObject("Master Panel").AddComponent<RectTransform>();
            master.SetParent(canvas.transform, false);
            var parents = new[] { new GameObject("Noobland").transform, new GameObject("Trollmeria").transform, new GameObject("Punsylvania").transform };
            foreach (var t in parents) t.SetParent(master, false);
            return parents;
        }

        /// <summary>The level select screen's parts before its LevelSelect: the preview (image, title, the preview
        /// screen with its select button), the unlocker of the three realms' flags and the disabler.</summary>
        protected static LevelPreview LevelSelectScreenParts(GameObject screen, GameObject canvas,
            Transform noobland, Transform trollmeria, Transform punsylvania)
        {
            var preview = screen.AddComponent<LevelPreview>();
            preview.previewImage = new GameObject("Preview Image").AddComponent<Image>();
            preview.levelTitle = new GameObject("Title").AddComponent<Text>();
            preview.previewScreen = Inactive("Preview Screen", canvas);
            preview.selectButton = new GameObject("Select").AddComponent<Button>().gameObject;
            preview.selectButton.transform.SetParent(preview.previewScreen.transform);
            var unlocker = screen.AddComponent<LevelUnlocker>();
            unlocker.nooblandLevelsParent = noobland;
            unlocker.trollmeriaLevelsParent = trollmeria;
            unlocker.punsylvaniaLevelsParent = punsylvania;
            screen.AddComponent<LevelDisabler>();
            return preview;
        }

        /// <summary>A keyboard player whose jump (Z) answers the speech balloon, inactive: body, statistics and run
        /// effect, its move and controller off.</summary>
        protected static PlayerBase InactiveKeyboardPlayer(string name)
        {
            var go = Inactive(name);
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<PlayerStatistics>();
            var player = go.AddComponent<PlayerBase>();
            player.PlayerInput.playerNumber = PlayerNumber.Keyboard;
            player.PlayerMove.runEffect = Add<ParticleSystem>("Run", go);
            player.PlayerMove.enabled = player.PlayerController.enabled = false;
            return player;
        }

        /// <summary>The ghost's speech balloon, hidden.</summary>
        protected static TutorialPopup SpeechBalloon()
        {
            var popup = Add<TutorialPopup>("Tutorial Popup");
            popup.gameObject.AddComponent<RectTransform>();
            popup.panel = Inactive("Panel", popup.gameObject);
            popup.tutorialText = Add<Text>("Text", popup.panel);
            popup.balloon = Add<RectTransform>("Balloon", popup.panel);
            popup.tutorialText.gameObject.SetActive(true);
            popup.balloon.gameObject.SetActive(true);
            On(popup);
            return popup;
        }

        protected static GhostMessages Messages(params string[] keys)
        {
            var messages = new GhostMessages();
            messages.messageList.AddRange(keys);
            return messages;
        }

        /// <summary>The ghost of the cinematics, inactive: its body, marks, aura and sprite.</summary>
        protected static GhostExpressions Ghost()
        {
            var ghost = Add<GhostExpressions>("Ghost");
            ghost.ghostAnim = Add<Animator>("Ghost Body", ghost.gameObject);
            ghost.questionMark = Inactive("?", ghost.gameObject);
            ghost.exclamationMark = Inactive("!", ghost.gameObject);
            ghost.aura = ghost.gameObject.AddComponent<ParticleSystem>();
            ghost.spr = ghost.gameObject.AddComponent<SpriteRenderer>();
            ghost.ghostAnim.gameObject.SetActive(true);
            return ghost;
        }
    }
}
