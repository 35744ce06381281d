using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// This class holds all the UI elements and functions, such as, "NextLevel" or "ExitToMainMenu"
/// </summary>

public class UIManager : Photon.PunBehaviour
{
    /// <summary>
    /// The health bar.
    /// </summary>
    public HealthBar _healthBar;

    /// <summary>
    /// The timer text.
    /// </summary>
    public Text timerText;

    /// <summary>
    /// Stopwatch to calculate how long the stage lasted
    /// </summary>
    private float timer;

    /// <summary>
    /// Stop watch variable
    /// </summary>
    private bool isTimerRunning;

    /// <summary>
    /// The singleton.
    /// </summary>
    public static UIManager Instance { get; set; }

    /// <summary>
    /// The game over panel.
    /// </summary>
    public GameObject gameOverPanel;

    /// <summary>
    /// The level complete panel.
    /// </summary>
    public GameObject levelCompletePanel;

    /// <summary>
    /// The statistics panel .
    /// </summary>
    public StatisticsUi statisticsPanel;

    /// <summary>
    /// The first button of the level complete panel.
    /// </summary>
    public GameObject levelCompleteFirstButton;

    /// <summary>
    /// checks if the game is over or not.
    /// </summary>
    public bool isGameOver;

    /// <summary>
    /// A reference to buttons on Level complete Panel.
    /// </summary>
    [SerializeField] public CustomButton levelCompleteNextButton, levelCompleteRestartButton, levelCompleteExitButton;

    /// <summary>
    ///  A reference to buttons on game over Panel.
    /// </summary>
    [SerializeField] public CustomButton gameOverRestartButton, gameOverExitButton;

    /// <summary>
    /// The enemy preview prefab.
    /// </summary>
    public GameObject enemyPreviewPrefab;

    public Text totalEnemiesText;

    public Text enemiesLeftText;

    public GameObject enemiesBar;

    public GameObject infinitySymbol;

    #region Android game over panel

    /// <summary>
    /// The game over first button
    /// </summary>
    public GameObject gameOverFirstButton;

    #endregion

    #region Sound
    public Toggle sfxToggle;
    #endregion

    #region Popup for save progress
    /// <summary>
    /// Variable for the popup manager.
    /// </summary>
    public PopupManager popUpManger;

    #endregion

    /// <summary>
    /// A list of the enemies in the stage.
    /// </summary>
    public List<Animator> enemiesCheerSlots = new List<Animator>();
    public List<Animator> playerCheerSlots = new List<Animator>();

    public List<GameObject> enemiesCheer { get; set; }

    public bool isRangedStage { get; set; }
    public bool isMeleeStage { get; set; }
    public bool isSpecialStage { get; set; }
    public bool isMinibossStage { get; set; }

    /// <summary>
    /// The reference to the enemy manager.
    /// </summary>
    public EnemyManager _enemyManager { get; set; }
    public EndScreenAnalytics endScreenAnalytics { get { return EndScreenAnalytics.Instance; } }

    /// <summary>
    /// To switch up the character unlock ui
    /// </summary>
    public GameObject charUnlocker;

    private string ReturnToLvlSelectString = "lblReturnLvlSelectDialogue";

    private readonly CharacterManager _charManager = new CharacterManager();

    #region Overrides

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        PhotonView = GetComponent<PhotonView>();
        enemiesCheer = new List<GameObject>();
    }

    /// <summary>
    /// Enable this instance.
    /// </summary>
    private void OnEnable()
    {
        GameManager.Instance.gameOverEvent += OnGameOver;
        GameManager.Instance.levelCompleteEvent += OnLevelComplete;
        eventSystem = FindObjectOfType<EventSystem>();
        isTimerRunning = true;
    }

    public EventSystem eventSystem { get; set; }

    public PhotonView PhotonView { get; set; }

	private void Start()
	{
		if(PhotonNetwork.connectionState == ConnectionState.Connected)
		{
			if(PhotonNetwork.isMasterClient == false)
			{
				gameOverRestartButton.interactable = false;
				levelCompleteNextButton.interactable = false;
				levelCompleteRestartButton.interactable = false;
			}
        }
	}

	/// <summary>
	/// When the selected player leaves during the loading into the map.
	/// </summary>
	/// <param name="newMasterClient">Current master client.</param>
	public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		base.OnMasterClientSwitched(newMasterClient);

		if(PhotonNetwork.isMasterClient == true)
		{
			//Person who entered the now the master client
			if(this.levelCompletePanel.activeInHierarchy == true)
			{
				EnableCompleteButtons();
			}
			if(this.gameOverPanel.activeInHierarchy == true)
			{
				EnableOverButtons();
			}
		}
	}

	/// <summary>
	/// Sets the boss enemies text.
	/// </summary>
	public void SetBossEnemiesText()
    {
        totalEnemiesText.gameObject.SetActive(false);
        enemiesLeftText.gameObject.SetActive(false);
        enemiesBar.SetActive(false);
        infinitySymbol.SetActive(true);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
        }

        if (isTimerRunning == true)
        {
            timer += Time.deltaTime;
            var seconds = (float)Math.Floor(timer % 60);
            var minutes = (float)Math.Floor(timer / 60);
            timerText.text = string.Format("{0:00}:{1:00}", minutes, seconds);
        }

        for (var _enemies = 0; _enemies < enemiesCheerSlots.Count; _enemies++)
        {
            enemiesCheerSlots[_enemies].GetComponent<Image>().SetNativeSize();
        }
	}

    [PunRPC]
    public void RpcLevelComplete()
    {
        GameManager.Instance.LevelComplete();
    }

    [PunRPC]
    public void RpcGameOver()
    {
        GameManager.Instance.GameOver();
    }

    public void ToggleAnalytics()
    {
        endScreenAnalytics.canvas.SetActive(!endScreenAnalytics.canvas.activeSelf);
    }

    /// <summary>
    /// Raises the game over event.
    /// </summary>
    private void OnGameOver()
    {
        AudioManager.Instance.EndLevelDefeat();
        AudioManager.Instance.PlayEvent("Play_PostGame_Music", gameObject, 4.5f);

        #region Game Over panel
        gameOverPanel.SetActive(true);
        gameOverPanel.GetComponent<CanvasGroup>().alpha = 0;
        gameOverPanel.GetComponent<CanvasGroup>().DOFade(1f, 1f).OnComplete(EnableOverButtons);

        LevelMenuManager.Instance.CurrentMenu = gameOverPanel.gameObject;

        Selectable[] selectable;
        selectable = gameOverPanel.GetComponentsInChildren<Selectable>();

        foreach (var obj in selectable)
        {
            obj.interactable = false;
        }
        #endregion

        GameManager.Instance.gameOverEvent -= OnGameOver;
        GameManager.Instance.levelCompleteEvent -= OnLevelComplete;
        isGameOver = true;
        LevelManager.Instance.isGameOver = true;
        isTimerRunning = false;

        #region Engage the antics!

        // Special Stage
        if (isSpecialStage)
        {
            enemiesCheer.Add(_enemyManager.specialPrefab);
        }

        //Ranged Stage
        if (isRangedStage)
        {
            enemiesCheer.Add(_enemyManager.basicRangedPrefab);
        }

        // Melee Stage
        if (isMeleeStage)
        {
            enemiesCheer.Add(_enemyManager.basicMeleePrefab);
        }

        // Miniboss Stage
        if (isMinibossStage)
        {
            enemiesCheer.Add(_enemyManager.miniBossPrefab);
        }

        // Choose a random enemy, in the list, to be displayed in the counting column
        for (var _enemies = 0; _enemies < enemiesCheerSlots.Count; _enemies++)
        {
            if (_enemies >= enemiesCheer.Count)
            {
                var enemyPick = UnityEngine.Random.Range(0, enemiesCheer.Count);
                enemiesCheerSlots[_enemies].runtimeAnimatorController =
                    enemiesCheer[enemyPick].GetComponent<Enemy>().gameOverCheerAnim;
            }
            else
            {
                enemiesCheerSlots[_enemies].runtimeAnimatorController =
                    enemiesCheer[_enemies].GetComponent<Enemy>().gameOverCheerAnim;
            }
        }

        #endregion
    }

    /// <summary>
    /// Raises the level complete event.
    /// </summary>
    private void OnLevelComplete()
    {
        AudioManager.Instance.EndLevelVictory();
        AudioManager.Instance.PlayEvent("Play_PostGame_Music", gameObject, 3f);

        #region Level Completed panel
        levelCompletePanel.SetActive(true);
        levelCompletePanel.GetComponent<CanvasGroup>().alpha = 0;
        
        levelCompletePanel.GetComponent<CanvasGroup>().DOFade(1f, 1f).OnComplete(EnableCompleteButtons);
        
        LevelMenuManager.Instance.CurrentMenu = levelCompletePanel.gameObject;
       
        Selectable[] selectable;
        selectable = levelCompletePanel.GetComponentsInChildren<Selectable>();

        for (var s = 0; s < selectable.Length; s++)
        {
            selectable[s].interactable = false;
        }
        #endregion

        GameManager.Instance.levelCompleteEvent -= OnLevelComplete;
        GameManager.Instance.gameOverEvent -= OnGameOver;
        LevelManager.Instance.isComplete = true;
        isTimerRunning = false;

        #region kick em up while yuh down boy!

        // Clean out the list first
        for (var _players = 0; _players < playerCheerSlots.Count; _players++)
        {
            playerCheerSlots[_players].gameObject.SetActive(false);
        }

        // Choose the number of slots to display
        var slotCount = GameManager.Instance.players.Count;
        var cheerSlot = new List<GameObject>();

        if (slotCount == 4)
        {
            cheerSlot.Add(playerCheerSlots[0].gameObject);
            cheerSlot.Add(playerCheerSlots[1].gameObject);
            cheerSlot.Add(playerCheerSlots[2].gameObject);
            cheerSlot.Add(playerCheerSlots[3].gameObject);
        }

        if (slotCount == 3)
        {
            cheerSlot.Add(playerCheerSlots[0].gameObject);
            cheerSlot.Add(playerCheerSlots[1].gameObject);
            cheerSlot.Add(playerCheerSlots[2].gameObject);
        }

        if (slotCount == 2)
        {
            cheerSlot.Add(playerCheerSlots[1].gameObject);
            cheerSlot.Add(playerCheerSlots[2].gameObject);
        }

        if (slotCount == 1)
        {
            cheerSlot.Add(playerCheerSlots[1].gameObject);
        }

        // Toggle the slots in the UI list
        for (var _player = 0; _player < cheerSlot.Count; _player++)
        {
            cheerSlot[_player].gameObject.SetActive(true);
            cheerSlot[_player].GetComponent<Animator>().runtimeAnimatorController =
                GameManager.Instance.players[_player].CheerCon;
        }

        #endregion
    }


    /// <summary>
    /// Late the character on level complete.
    /// </summary>
    public void CheckLateCharacterUnlock()
    {
        var ach = FindObjectOfType<AchievementController>();
        string s;
        s = AchievementConstants.ACH_FEAT_TROLL_SLAYER.ToString();

        if (FindObjectOfType<AchievementController>().CheckAchievement(s) && ach.CheckAchievement(s))
            UnlockCharacter("lblMidgetOgre");
        s = AchievementConstants.ACH_FEAT_CHICKEN_FEEDS.ToString();
        if (FindObjectOfType<AchievementController>().CheckAchievement(s) && ach.CheckAchievement(s))
            UnlockCharacter("lblChef");
        s = AchievementConstants.ACH_FEAT_FROZEN_ENEMIES.ToString();
        if (ach.CheckAchievement(s))
            UnlockCharacter("lblSavage");
    }

    /// <summary>
    /// Unlocks a character, if isn't it already.
    /// </summary>
    /// <param name="name">Name of the character to unlock.</param>
    public void UnlockCharacter(string name)
    {
        GameManager.Instance.SynchronizeCharacters();
        var characterList = GameManager.Instance.characterDatabase.Characters;

        var charToUnlock = characterList.FirstOrDefault(x => x.CharacterName == name);
        if (charToUnlock == null) return;

        if (charToUnlock.IsLocked == false) return;

        #region save
        charToUnlock.IsLocked = false;

        var characters = characterList.ToArray();
        var charData = new CharacterDataWrapper { characters = characters };
        _charManager.SaveCharacterData(charData);
        #endregion

        charUnlocker.SetActive(true);
        charUnlocker.GetComponent<CharacterUnlocker>().UnlockCharacter(charToUnlock);
        GameManager.Instance.SynchronizeCharacters();
    }

    private void LateCharUnlocker()
    {
        var FrozenEnemies = PlayerPrefs.GetInt("FrozenEnemies");
        if (FrozenEnemies > 100)
            UnlockCharacter("lblSavage");
        var KilledOgres = PlayerPrefs.GetInt("KilledOgres");
        if (KilledOgres > 100)
            UnlockCharacter("lblMidgetOgre");
        var FeedChicken = PlayerPrefs.GetInt("FeedChicken");
        if (FeedChicken > 100)
            UnlockCharacter("lblChef");
    }

    /// <summary>
    /// Enables the buttons.
    /// </summary>
    void EnableOverButtons()
    {
        gameOverExitButton.interactable = true;

        Selectable[] selectables = gameOverPanel.GetComponentsInChildren<Selectable>();
        //Offline game
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected ||
            (PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.isMasterClient))
        {
            if (GameManager.Instance.IsHardcoreMode == false)
            {
                foreach (Selectable selecta in selectables)
                {
                    selecta.interactable = true;
                }

                gameOverFirstButton.GetComponent<Selectable>().Select();
                EventSystem.current.firstSelectedGameObject = gameOverFirstButton;
            }
            else
            {
                gameOverExitButton.GetComponent<Selectable>().interactable = true;
                gameOverExitButton.GetComponent<Selectable>().Select();
                EventSystem.current.firstSelectedGameObject = gameOverExitButton.gameObject;
            }
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(gameOverExitButton.gameObject);
        }
    }
    /// <summary>
    /// Enables the buttons.
    /// </summary>
    void EnableCompleteButtons()
    {
        levelCompleteExitButton.interactable = true;

        Selectable[] selectables = levelCompletePanel.GetComponentsInChildren<Selectable>();
        //Offline game
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected ||
            (PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.isMasterClient))
        {
            foreach (Selectable selecta in selectables)
            {
                selecta.interactable = true;
            }

            levelCompleteFirstButton.GetComponent<Selectable>().Select();
            EventSystem.current.firstSelectedGameObject = levelCompleteFirstButton;
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(levelCompleteExitButton.gameObject);
        }
    }

    /// <summary>
    /// If online we tell everyone to restart the stage.
    /// If Offline we just reload.
    /// </summary>
    public void RestartGame()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            RestartLevel();
        }
        else
        {
            PhotonView.RPC("RestartLevel",
                PhotonTargets.All);
        }
    }

    /// <summary>
    /// Open up the statistec panel and NEXT to go back to the level select panel
    /// </summary>
    public void StatisticsPanel()
    {
        var uiObject = statisticsPanel.GetComponent<UIObject>();
        uiObject.previousMenu = LevelMenuManager.Instance.CurrentMenu.GetComponent<UIObject>();

        LevelMenuManager.Instance.NextMenu(statisticsPanel.GetComponent<UIObject>());
    }

    [PunRPC]
    public void RestartLevel()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            Scene scene = SceneManager.GetActiveScene();
            SceneManager.LoadScene(scene.name);
        }
        else
        {
            PhotonNetwork.LoadLevel(SceneManager.GetActiveScene().name);
        }

        GameOverEvents();
    }

    /// <summary>
    /// Resets an amount of values to their default state. These are used in the overall Level Play Mode.
    /// </summary>
    public void GameOverEvents()
    {
        Time.timeScale = 1;
        GameManager.Instance.levelCompleteEvent -= OnLevelComplete;
        GameManager.Instance.gameOverEvent -= OnGameOver;
    }

	/// <summary>
	/// Goes to lvl select
	/// </summary>
	public void ExitToLevelSelect()
	{
		UnityAction action;

		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			action = delegate ()
			{
				ChangeScene("SCN_Level Select");
			};
		}
		else
		{
			action = delegate ()
			{
				this.PhotonView.RPC("ChangeSceneOnline", PhotonTargets.All, ("SCN_Level Select"));
			};
		}

		UnityAction noDelegate = delegate ()
		{
			EventSystem.current.SetSelectedGameObject(LevelMenuManager.Instance.Pause.firstButton);
		};

		popUpManger.ToggleYesOrNoPopup(LocalizationText.GetText(ReturnToLvlSelectString), delegate
		{
			action();
		}, noDelegate);

	}


	/// <summary>
	/// Goes to main menu
	/// </summary>
	public void ExitToMainMenu()
    {
        if (PhotonNetwork.connectionState != ConnectionState.Disconnected)
        {
            if (GameManager.Instance.IsHardcoreMode == true)
            {
                AskForHardcoreExit(LeaveGameOnline);
            }
            else
            {
                LeaveGameOnline();
            }
        }
        else
        {
            if (GameManager.Instance.IsHardcoreMode == true)
            {
                AskForHardcoreExit(LeaveGameOffline);
            }
            else
            {
                LeaveGameOffline();
            }
        }

	}

	/// <summary>
	/// Leaving the game online and returning to the main menu.
	/// </summary>
	private void LeaveGameOnline()
    {
        if (GameManager.Instance.IsHardcoreMode == true)
        {
            DataManager.Instance.LockAllRealmLevels(Realm.Punsylvania, GameMode.Hardcore);
            DataManager.Instance.LockAllRealmLevels(Realm.Trollmeria, GameMode.Hardcore);
            DataManager.Instance.LockAllRealmLevels(Realm.Noobland, GameMode.Hardcore);
        }

        PhotonNetwork.Disconnect();
    }
    /// <summary>
    /// Leaving the game offline and returning to the main menu.
    /// </summary>
    private void LeaveGameOffline()
    {
        if (GameManager.Instance.IsHardcoreMode == true)
        {
            DataManager.Instance.LockAllRealmLevels(Realm.Punsylvania, GameMode.Hardcore);
            DataManager.Instance.LockAllRealmLevels(Realm.Trollmeria, GameMode.Hardcore);
            DataManager.Instance.LockAllRealmLevels(Realm.Noobland, GameMode.Hardcore);
        }

        Time.timeScale = 1;

        LeaveGameActions();

        SceneManager.LoadScene("SCN_Main Menu");
    }

    public void AskForHardcoreExit(UnityAction yes)
    {
        string hardText = LocalizationText.GetText("lblLeavingHardcoreMode");

        PopupManager.Instance.ToggleYesOrNoPopup(hardText, yes, null);
    }
    /// <summary>
    /// Loading MainMenu the Old Fashion way because PhotonNetwork when disconnecting forcefully causes this.
    /// </summary>
    public void OnLeftRoom()
	{
        LeaveGameActions();

        Time.timeScale = 1;
        SceneManager.LoadScene("SCN_Main Menu");
    }
    public void OnDisconnectedFromPhoton()
	{
        LeaveGameActions();

        Time.timeScale = 1;
        SceneManager.LoadScene("SCN_Main Menu");
    }


    /// <summary>
    /// Changes to different scene.
    /// </summary>
    /// <param name="sceneName">Scene name.</param>
    void ChangeScene(string sceneName)
    {
        LeaveGameActions();

        FindObjectOfType<SceneLoader>().StartLoading(sceneName);

        //Make sure Tutorial can always be created again if the player went to level select.
        if (sceneName == "SCN_Level Select")
        {
            Prefs.Instance.TutorialPlayed = false;
        }
    }

    [PunRPC]
    public void ChangeSceneOnline(string sceneName)
    {
        LeaveGameActions();

        PhotonNetwork.LoadLevel(sceneName);
    }

    /// <summary>
    /// Used when leaving a game.
    /// </summary>
    void LeaveGameActions()
	{
        Time.timeScale = 1;

        AudioManager.Instance.ClearBackgroundMusic();

        GameManager.Instance.levelCompleteEvent -= OnLevelComplete;
        GameManager.Instance.gameOverEvent -= OnGameOver;

        GameManager.Instance.SelectedPlayerCharacterOnline = null;
    }

    /// <summary>
    /// Netx level select.
    /// </summary>
    public void NextLevelSelect()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            //Going to Endcinematics if final level completed
            if (SceneHelper.GetCurrentScene() != "PN_11_ST_L11")
            {
                SceneManager.LoadScene("SCN_Level Select");
            }
            else
            {
                SceneManager.LoadScene("SCN_EndCinematics");
            }
        }
        else if (PhotonNetwork.isMasterClient == true)
        {
            //Going to Endcinematics if final level completed
            if (SceneHelper.GetCurrentScene() != "PN_11_ST_L11")
            {
                PhotonNetwork.LoadLevel("SCN_Level Select");
            }
            else
            {
                PhotonNetwork.LoadLevel("SCN_EndCinematics");
            }
        }
    }

    [PunRPC]
    public void LevelSelectOnline()
    {
        PhotonNetwork.LoadLevel("SCN_Level Select");
    }

    [PunRPC]
    public void EndCinematicsOnline()
    {
        FindObjectOfType<SceneLoader>().StartLoading("SCN_EndCinematics");
    }

    /// <summary>
    /// Losing the health.
    /// </summary>
    /// <param name="_fillAmount">Fill amount.</param>
    public void LoseHealth(float _fillAmount)
    {
        _healthBar.LoseHealth(_fillAmount);
    }
    #endregion
}
