/*
 * Persistent singleton that keeps session choices (realm, level, game mode, characters and
 * players) across scene loads and coordinates level flow. SetLevel records the chosen level,
 * derives its preview path, and copies the names into Photon room properties when in a room.
 * SpawnCharacters picks auto-join, offline or online spawning from the current scene name.
 * GameOver and LevelComplete fire their events, apply progression (hardcore relock, next-level and
 * character unlocks) and block input. EnableAllPlayerInputs later lifts that block. On Start,
 * saved character lock states are merged into the character database.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class GameManager : MonoBehaviour
{
    public bool WasMasterClient { get; set; }
    public bool WasLobbyPreviousScreen { get; set; }
    public bool LoadOnlineJoinOnStart { get; set; }
    public bool LoadCharacterScreenOnStart { get; set; }
    public bool LoadRoomLobbyScreenOnStart { get; set; }
    public bool LoadHostScreenOnStart { get; set; }
    public bool LoadRoomListScreenOnStart { get; set; }

    [Header("Character database with all characters")]
    public CharacterDatabase characterDatabase;

    public List<PlayerCharacter> selectedCharacters;
    public List<PlayerNumber> playersNumbers;
    public List<PlayerBase> players = new List<PlayerBase>();
    public Privacy Privacy { get; set; }
    public bool IsBranchLevel { get; set; }
    public bool IsChallengeLevel { get; set; }

    public Realm SelectedRealm { get; set; }
    public int SelectedLevelIndex { get; set; }
    public string SelectedLevelName { get; set; }
    public string CanonicalLevelName { get; set; }
    public GameMode SelectedGameMode { get; set; }

    [SerializeField]
    public string LevelPreviewSpritePath { get; set; }

    public bool IsHardcoreMode => SelectedGameMode == GameMode.Hardcore;

    public int SelectedNumberOfPlayers { get; set; }
    public bool AutoJoinHasCreatedRoom { get; set; }

    public PlayerCharacter SelectedPlayerCharacterOnline { get; set; }

    public Font JapaneseFont;
    public Font NormalFont;
    public Font PortugueseFont;

    private static GameManager _instance;
    public Sprite tileBase;
    public bool IsLoading;

    public delegate void GameOverDelegate();

    public event GameOverDelegate gameOverEvent;

    public delegate void LevelCompleteDelegate();

    public event LevelCompleteDelegate levelCompleteEvent;

    private readonly CharacterManager _characterManager = new CharacterManager();

    /// <summary>
    /// Offline players whose input was already blocked before BlockAllPlayerInputs, so a gameplay
    /// re-enable can leave them blocked.
    /// </summary>
    private List<PlayerBase> blockedPlayers = new List<PlayerBase>();

    [SerializeField]
    public PlayedLevelInfo LastBeatenLevel { get; set; }
    [SerializeField]
    public List<PlayedLevelInfo> LevelsToUnlock { get; set; }

    /// <summary>
    /// Never returns null. If no instance exists, a new "Game Manager" object gets a GameManager
    /// added; its Awake registers it and marks it to survive scene loads.
    /// </summary>
    public static GameManager Instance
    {
        get
        {
            if (_instance != null)
            {
                return _instance;
            }
            GameObject go = new GameObject("Game Manager");
            GameManager gameManager = go.AddComponent<GameManager>();
            _instance = gameManager;
            return _instance;
        }

        set
        {
            _instance = value;
        }
    }

    private void Awake()
    {
        // A second copy, such as one placed in a reloaded scene, destroys itself before resetting
        // any flags, so the first instance's state survives.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            _instance = this;
        }

        AutoJoinHasCreatedRoom = false;
        LoadCharacterScreenOnStart = false;
        LoadRoomLobbyScreenOnStart = false;
        LoadHostScreenOnStart = false;
        LoadOnlineJoinOnStart = false;
        DontDestroyOnLoad(gameObject);
        selectedCharacters = new List<PlayerCharacter>();
        playersNumbers = new List<PlayerNumber>();
        SelectedGameMode = GameMode.Normal;
        Privacy = Privacy.Public;
        // With this Photon setting, clients follow the master client's scene loads.
        PhotonNetwork.automaticallySyncScene = true;
    }

    private void Start()
    {
        LastBeatenLevel = null;
        // Created here rather than in Awake, so the list is empty until the first frame after
        // creation.
        LevelsToUnlock = new List<PlayedLevelInfo>();
        SynchronizeCharacters();
    }

    public void SynchronizeCharacters()
    {
        List<Character> charactersInitial = characterDatabase.Characters;
        // When this returns true, nothing is loaded and the database keeps its current lock flags.
        if (_characterManager.CreateCharacterFileIfNull(charactersInitial))
        {
            return;
        }
        List<Character> charactersLoaded = _characterManager.LoadCharacterData();
        // Copies IsLocked onto database entries with a matching Id. Saved entries without a match
        // are ignored, and database entries without a saved match keep their flag.
        for (int j = 0; j < charactersLoaded.Count; j++)
        {
            Character charSaved = charactersLoaded[j];
            for (int i = 0; i < charactersInitial.Count; i++)
            {
                Character charInit = charactersInitial[i];
                if (charInit.Id == charSaved.Id)
                {
                    charInit.IsLocked = charSaved.IsLocked;
                }
            }
        }
    }

    public void SetLevel(string sceneName, string canonicalName, int realm, int levelIndex)
    {
        SelectedLevelName = sceneName;
        SelectedRealm = (Realm)realm;
        SelectedLevelIndex = levelIndex;
        CanonicalLevelName = canonicalName;

        // Uses the scene name's first two characters, for example "PN_11_ST_L11" with index 3
        // gives "UI/Screenshots/PN/PN_03".
        LevelPreviewSpritePath = FormatPreviewPath(sceneName, levelIndex);

        // Offline, or online but outside a room, only the local fields change.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            return;
        if (PhotonNetwork.room == null)
            return;
        PhotonNetwork.room.SetCustomProperties(new Hashtable() { { "SceneName", sceneName } });
        PhotonNetwork.room.SetCustomProperties(new Hashtable() { { "LevelName", CanonicalLevelName } });
    }

    /// <summary>
    /// Maps the two-letter prefix to a realm name, keeping unknown prefixes as they are, and adds
    /// one to the first run of digits. For example "PN_11_ST_L11" becomes "Punsylvania Castle 12".
    /// It throws on names shorter than two characters or without digits.
    /// </summary>
    public string FormatLevelTitleName(string levelName)
    {
        var substring = levelName.Substring(0, 2);


        if (substring == "NB")
            substring = "Noobland";
        if (substring == "TR")
            substring = "Trollmeria";
        if (substring == "PN")
            substring = "Punsylvania";

        int levelIndexInt = int.Parse(System.Text.RegularExpressions.Regex.Match(levelName, @"\d+").Value);
        int levelIndexInt2 = levelIndexInt + 1;
        var levelIndex = levelIndexInt2;

        string levelResult = substring + " Castle " + levelIndex;

        return levelResult;
    }

    public string FormatPreviewPath(string levelName, int levelIndex)
    {
        var substring = levelName.Substring(0, 2);

        string pathBase = "UI/Screenshots/" + substring + "/";
        // Pads indexes below 10 to two digits: 3 becomes "03" and 10 stays "10".
        string indexFormatted = levelIndex >= 10 ? levelIndex.ToString() : "0" + levelIndex;
        string path = pathBase + substring + "_" + indexFormatted;

        return path;
    }

    public void ResetSlotId()
    {
        // Does nothing unless fully connected.
        if (PhotonNetwork.connectionState != ConnectionState.Connected)
            return;
        PhotonNetwork.player.SetCustomProperties(new Hashtable() { { "SlotId", null } });
    }

    public void SpawnCharacters()
    {
        // This test must come first, because an auto-join scene name also contains "ST".
        if (SceneHelper.GetCurrentScene().Contains("ST Edu Autojoin"))
        {
            SpawnAutojoin();
        }
        else if (SceneHelper.GetCurrentScene().Contains("ST"))
        {
            AdjustCamera();
            // Adds a CameraShake to every camera found, on each call.
            foreach (Camera cam in FindObjectsOfType<Camera>())
            {
                cam.gameObject.AddComponent<CameraShake>();
            }

            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                SpawnManager.Instance.SpawnOffline();
            else
            {
                StartCoroutine(SpawnManager.Instance.SpawnOnline());
            }
        }
    }

    public void SpawnAutojoin()
    {
        AdjustCamera();
        foreach (Camera cam in FindObjectsOfType<Camera>())
        {
            cam.gameObject.AddComponent<CameraShake>();
        }
        // The flag lives on the persistent instance and is reset only in Awake. Only the first
        // auto-join spawn in a session creates the room spawn; later ones use online spawning.
        if (!AutoJoinHasCreatedRoom)
        {
            SpawnManager.Instance.SpawnOnAutoJoin();
            AutoJoinHasCreatedRoom = true;
        }
        else
        {
            StartCoroutine(SpawnManager.Instance.SpawnOnline());
        }
    }

    public void GameOver()
    {
        if (gameOverEvent != null)
        {
            gameOverEvent.Invoke();
        }

        // A hardcore game over relocks all three realms and resets the hardcore resume point to
        // Noobland level 0.
        if (IsHardcoreMode)
        {
            DataManager.Instance.LockAllRealmLevels(Realm.Punsylvania, GameMode.Hardcore);
            DataManager.Instance.LockAllRealmLevels(Realm.Trollmeria, GameMode.Hardcore);
            DataManager.Instance.LockAllRealmLevels(Realm.Noobland, GameMode.Hardcore);

            Prefs.Instance.LastPlayedRealmHardcore = Realm.Noobland;
            Prefs.Instance.LastPlayedLevelHardcore = 0;
        }

        // Runs after subscribers, so game-over handlers still see the players' previous input
        // state.
        BlockAllPlayerInputs();
    }

    public void LevelComplete()
    {
        // On this scene the next button loses all of its listeners before the completion handlers
        // run.
        if (SceneHelper.GetCurrentScene() == "PN_11_ST_L11")
        {
            UIManager.Instance.levelCompleteNextButton.onClick.RemoveAllListeners();
        }

        // Next-level and character unlocks run only when levelCompleteEvent has at least one
        // subscriber.
        if (levelCompleteEvent != null)
        {
            levelCompleteEvent.Invoke();

            LevelCompleteClientEvents();
        }
        BlockAllPlayerInputs();
    }

    public void LevelCompleteClientEvents()
    {
        DataManager.Instance.UnlockNextLevel();
        VerifyUnlockableCharacters();
    }

    /// <summary>
    /// Does nothing without a UI manager. Branch completion of the current realm unlocks that
    /// realm's character. At level index 11 the selection moves to the next realm at index 0, with
    /// extra unlocks in Punsylvania based on full completion and hardcore mode.
    /// </summary>
    public void VerifyUnlockableCharacters()
    {
        if (UIManager.Instance == null)
            return;
        UIManager uiManager = UIManager.Instance;

        if (SelectedRealm == Realm.Noobland && DataManager.Instance.VerifyBranchCompletion(Realm.Noobland))
        {
            uiManager.UnlockCharacter("lblTraitor");
        }
        if (SelectedRealm == Realm.Trollmeria && DataManager.Instance.VerifyBranchCompletion(Realm.Trollmeria))
        {
            uiManager.UnlockCharacter("lblWaitress");
        }
        if (SelectedRealm == Realm.Punsylvania && DataManager.Instance.VerifyBranchCompletion(Realm.Punsylvania))
        {
            uiManager.UnlockCharacter("lblBlacksmith");
        }

        if (!(IsChallengeLevel && SelectedLevelIndex == 11))
        {
            Prefs.Instance.LastPlayedLevel = Prefs.Instance.LastPlayedLevel;
        }

        if (SelectedLevelIndex == 11)
        {
            if (SelectedRealm == Realm.Noobland)
            {
                Prefs.Instance.LastPlayedRealm = Realm.Trollmeria;
                SelectedLevelIndex = 0;
                // Changes the selection itself, so later reads of SelectedRealm and
                // SelectedLevelIndex see the next realm.
                SelectedRealm = Realm.Trollmeria;

                uiManager.UnlockCharacter("lblTrainer");
            }
            else if (SelectedRealm == Realm.Trollmeria)
            {
                Prefs.Instance.LastPlayedRealm = Realm.Punsylvania;
                SelectedLevelIndex = 0;
                SelectedRealm = Realm.Punsylvania;

                uiManager.UnlockCharacter("lblBabuskha");
            }
            else if (SelectedRealm == Realm.Punsylvania)
            {
                uiManager.UnlockCharacter("lblPoet");
                if (DataManager.Instance.VerifyAllLevelsComplete())
                {
                    uiManager.UnlockCharacter("lblBard");
                }
                if (SelectedGameMode == GameMode.Hardcore)
                {
                    uiManager.UnlockCharacter("lblKing");
                }
            }
        }
    }

    /// <summary>
    /// Offline, it records already-blocked players and then blocks every local player. Online, it
    /// blocks only this client's player. A second offline call before EnableAllPlayerInputs would
    /// record every player as already blocked.
    /// </summary>
    public void BlockAllPlayerInputs()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            foreach (PlayerBase controller2 in players)
            {
                if (controller2.PlayerInput.IsBlocked)
                {
                    blockedPlayers.Add(controller2);
                }

                controller2.PlayerInput.IsBlocked = true;
                controller2.PlayerInput.BlockPlayerInput();
            }
        }
        else
        {
            if (LevelMenuManager.Instance.MyPhotonPlayer != null)
            {
                LevelMenuManager.Instance.MyPhotonPlayer.PlayerInput.IsBlocked = true;
            }
        }
    }

    /// <summary>
    /// Offline, it unblocks everyone. With isGameplay it re-blocks the players recorded by
    /// BlockAllPlayerInputs. The record is cleared in both cases, and online only this client's
    /// player is unblocked.
    /// </summary>
    public void EnableAllPlayerInputs(bool isGameplay)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            foreach (PlayerBase controller in players)
            {
                controller.PlayerInput.IsBlocked = false;
            }

            if (isGameplay)
            {
                for (int i = 0; i < blockedPlayers.Count; i++)
                {
                    blockedPlayers[i].PlayerInput.IsBlocked = true;
                }
            }

            blockedPlayers.Clear();
        }
        else
        {
            if (LevelMenuManager.Instance.MyPhotonPlayer != null)
            {
                LevelMenuManager.Instance.MyPhotonPlayer.PlayerInput.IsBlocked = false;
            }
        }
    }

    private void RemovePlayerController()
    {
        players.Clear();
    }

    private static int TOTAL_HORIZONTAL_TILES = 64;

    private void AdjustCamera()
    {
    }
}
