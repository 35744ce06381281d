/*
 * Pause menu that is shown by activating this object, so IsGamePaused is whether it is active.
 * TogglePause freezes time and blocks every player's input. TogglePauseOnline blocks only this
 * client's input and leaves time running, while TogglePauseOnlineForAllPlayers also freezes time.
 * Before blocking, the input's previous state is saved in WasPlayerInputBlocked and restored on
 * resume. The settings and help panels lock the main buttons while open; closing a panel unlocks
 * them, with restart and level select following PauseButtonInteractable.
 */
using System;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PauseScreen : Photon.PunBehaviour
{
    public GameObject firstButton;
    public Button resumeButton;
    public Button restartButton;
    public Button levelSelectButton;
    public Button settingsButton;
    public Button helpButton;
    public Button exitButton;
    public GameObject masterClientPausedScreen;
    public Toggle soundToggle;
    public Toggle keyboardToggle;

    public GameObject SettingsPanel;
	public GameObject HelpPanel;

	public GameObject SelectedGameObjectSettings;
	public GameObject SelectedGameObjectHelp;
	public  UniversalInputModule Module;

	private Animator _anim;

	public bool SettingsOpen;
	public bool HelpOpen;


	public bool IsGamePaused
    {
        get { return gameObject.activeInHierarchy; }
    }

    /// <summary>
    /// Set only on non-master clients by TogglePauseOnline; TogglePauseOnlineForAllPlayers reads it
    /// to tell whether the saved input state comes from this client's own pause.
    /// </summary>
    public bool WasClientPausedBefore { get; set; }

    private void Start()
    {
        _anim = GetComponent<Animator>();

		// Connected non-master clients can't restart or pick a level.
		if (PhotonNetwork.connectionState == ConnectionState.Connected && !PhotonNetwork.isMasterClient)
        {
            restartButton.interactable = false;
            levelSelectButton.interactable = false;
        }

	    Module = FindObjectOfType<UniversalInputModule>();

    }

    public void ResumePause()
    {
        LevelMenuManager.Instance.TogglePause();
    }


    /// <summary>
    /// In single-player, if the first two inputs found are both enabled or both disabled, the first
    /// is enabled and the second disabled, leaving one active.
    /// </summary>
    public void CheckDuplicate()
    {
        PlayerInput[] playerInputs = FindObjectsOfType<PlayerInput>();
        if (playerInputs[0].PlayerBase.isSinglePlayer)
        {
            if (playerInputs[0].isDisabled && playerInputs[1].isDisabled ||
                !playerInputs[0].isDisabled && !playerInputs[1].isDisabled)
            {
                playerInputs[0].EnableChar();
                playerInputs[1].DisableChar();
            }
        }
    }
    
    /// <summary>
    /// Time scale 0 stops scaled time until resume sets it back to 1; resuming also closes the help
    /// panel and restores the main buttons.
    /// </summary>
    public void TogglePause(bool isPaused)
    {
        CheckDuplicate();
        gameObject.SetActive(isPaused);

        if (isPaused)
        {
            restartButton.interactable = PauseButtonInteractable();
            levelSelectButton.interactable = PauseButtonInteractable();

            AudioManager.Instance.PlayEvent("Pause_All_Events");
            EventSystem.current.SetSelectedGameObject(firstButton);

            GameManager.Instance.BlockAllPlayerInputs();
            Time.timeScale = 0;
        }
        else
        {
            AudioManager.Instance.PlayEvent("Resume_All_Events");

            EventSystem.current.firstSelectedGameObject = null;  // HACK!!! otherwise its selecting the wrong object when pressing submit
            EventSystem.current.SetSelectedGameObject(null);
            GameManager.Instance.EnableAllPlayerInputs(true);

            CloseHelp();

            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Hides the master's paused notice on every client. The new master gets restart and level
    /// select, unlocks the module on the current EventSystem, and unpauses through LevelMenuManager
    /// if this menu is open.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        base.OnMasterClientSwitched(newMasterClient);

        if (masterClientPausedScreen.activeInHierarchy)
            masterClientPausedScreen.SetActive(false);

        if (PhotonNetwork.player.ID == newMasterClient.ID || PhotonNetwork.isMasterClient)
        {
            masterClientPausedScreen.SetActive(false);

            restartButton.interactable = true;
            levelSelectButton.interactable = true;

			UniversalInputModule module = EventSystem.current.GetComponent<UniversalInputModule>();
			module.LockAllInputs = false;

            if (IsGamePaused)
            {
                LevelMenuManager.Instance.TogglePause();
            }
        }
    }

	/// <summary>
	/// Locks every main button so navigation stays inside the settings panel, then selects its
	/// first object; CloseSettings undoes this.
	/// </summary>
	public void OpenSettings()
	{
		SettingsPanel.SetActive(true);
		resumeButton.interactable = false;
        restartButton.interactable = false;
        exitButton.interactable = false;
        settingsButton.interactable = false;
        helpButton.interactable = false;
        levelSelectButton.interactable = false;

		Module.MainEventSystem.SetSelectedGameObject(SelectedGameObjectSettings);
        SettingsOpen = true;
	}

	/// <summary>
	/// Focus returns to the settings button, and restart and level select go back to what
	/// PauseButtonInteractable allows rather than always on.
	/// </summary>
	public void CloseSettings()
	{
		SettingsPanel.SetActive(false);
		resumeButton.interactable = true;
        restartButton.interactable =PauseButtonInteractable();
        levelSelectButton.interactable = PauseButtonInteractable();
		exitButton.interactable = true ;
        settingsButton.interactable = true;
        helpButton.interactable = true;
		
		Module.MainEventSystem.SetSelectedGameObject(settingsButton.gameObject);
        SettingsOpen = false;
	}

	public void OpenHelp()
	{
		HelpPanel.SetActive(true);
		resumeButton.interactable = false;
        restartButton.interactable = false;
        exitButton.interactable = false;
        settingsButton.interactable = false;
        helpButton.interactable = false;
        levelSelectButton.interactable = false;
		

		Module.MainEventSystem.SetSelectedGameObject(SelectedGameObjectHelp);
        HelpOpen = true;
	}

    /// <summary>
    /// Also called on every local resume from TogglePause, so the help panel is closed when that
    /// pause ends.
    /// </summary>
    public void CloseHelp()
	{
		HelpPanel.SetActive(false);
		resumeButton.interactable = true;
        restartButton.interactable = PauseButtonInteractable();
        levelSelectButton.interactable = PauseButtonInteractable();
		exitButton.interactable = true;
        settingsButton.interactable = true;
        helpButton.interactable = true;

        Module.MainEventSystem.SetSelectedGameObject(helpButton.gameObject);
        HelpOpen = false;
    }

	public bool WasPlayerInputBlocked { get; set; }

	/// <summary>
	/// Pauses only this client: time keeps running and just its own PlayerInput is blocked. The
	/// blocked state from before the pause is restored on resume, so input that was already blocked
	/// stays blocked.
	/// </summary>
	public void TogglePauseOnline(bool isPaused)
    { 
        var input = LevelMenuManager.Instance.MyPhotonPlayer.PlayerInput;
		
		gameObject.SetActive(isPaused);

        if (!PhotonNetwork.isMasterClient)
        {
            WasClientPausedBefore = isPaused;
        }

        if (isPaused)
        { 
			WasPlayerInputBlocked = input.IsBlocked;

			AudioManager.Instance.PlayEvent("Pause_All_Events");
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(firstButton);

			input.IsBlocked = true;

        }
        else
        {
            AudioManager.Instance.PlayEvent("Resume_All_Events");

            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
			
			input.IsBlocked = WasPlayerInputBlocked;
        }
    }
    /// <summary>
    /// A non-master client that paused itself keeps the state TogglePauseOnline saved, because its
    /// input is blocked by then and saving again would leave it blocked after resume; for example,
    /// a client that paused with unblocked input resumes unblocked.
    /// </summary>
    public void TogglePauseOnlineForAllPlayers(bool isPaused)
    {
        var input = LevelMenuManager.Instance.MyPhotonPlayer.PlayerInput;

        gameObject.SetActive(isPaused);
        
        if (isPaused)
        {
            if (!PhotonNetwork.isMasterClient && !WasClientPausedBefore)
            {
                WasPlayerInputBlocked = input.IsBlocked;
            }
            if(PhotonNetwork.isMasterClient)
            {
                WasPlayerInputBlocked = input.IsBlocked;
            }

            AudioManager.Instance.PlayEvent("Pause_All_Events");
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(firstButton);

            input.IsBlocked = true;

        }
        else
        {
            GameManager.Instance.EnableAllPlayerInputs(true);

            AudioManager.Instance.PlayEvent("Resume_All_Events");

            // HACK!!! otherwise its selecting the wrong object when pressing submit
            UnityEngine.EventSystems.EventSystem.current.firstSelectedGameObject = null;

            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

            input.IsBlocked = WasPlayerInputBlocked;
        }

        Time.timeScale = isPaused ? 0 : 1;
    }

	public void ToggleSound(Toggle toggle)
	{
		AudioManager.Instance.ToggleSound(toggle.isOn);
	}

	/// <summary>
	/// Offline in a scene whose name contains Stage, players are remapped at once. With the
	/// keyboard on, player 0 gets the keyboard and no device and player i gets (PlayerNumber)(i-1),
	/// so three players map to Keyboard, 0 and 1. With it off, player i gets (PlayerNumber)i.
	/// </summary>
	public void ToggleFirstPlayerKeyboard(Toggle toggle)
	{
		Prefs.Instance.KeyboardAsFirstPlayer = toggle.isOn;
        
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected && SceneHelper.GetCurrentScene().Contains("Stage")) {
            for (int i = 0; i < GameManager.Instance.players.Count; i++) {
                PlayerBase player = GameManager.Instance.players[i];
                if (toggle.isOn)
                {
                    if (i == 0)
                    {
                        player.PlayerInput.playerNumber = PlayerNumber.Keyboard;
                        player.PlayerInput.MyDevice = null;
                    } else
                    {
                        player.PlayerInput.playerNumber = ((PlayerNumber) (i-1));
                        player.PlayerInput.MyDevice = player.PlayerInput.GetDevice();
                    }
                }
                else
                {
                     player.PlayerInput.playerNumber = ((PlayerNumber) i);
                     player.PlayerInput.MyDevice = player.PlayerInput.GetDevice();
                }
            }
        }
    }

	/// <summary>
	/// Offline, restart and level select are disabled only in Hardcore. Online they need the master
	/// client and a mode other than Hardcore, so an online non-master always gets false.
	/// </summary>
	private bool PauseButtonInteractable()
	{
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			if (GameManager.Instance.SelectedGameMode == GameMode.Hardcore)
			{
				return false;
			}
		}
		else
		{
			return PhotonNetwork.isMasterClient && (GameManager.Instance.SelectedGameMode != GameMode.Hardcore);
		}

		return true;
	}

	/**
	 * This is needed to prevent a short flicker, when pressing pause while the pause message animation ("PLAYER 1 IS PAUSED") is running
	 */
	public void DisablePause()
	{
		_anim.SetTrigger("isResumed");
	}
}
