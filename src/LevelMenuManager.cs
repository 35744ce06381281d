/*
 * Handles menu navigation and pausing inside a level. Awake stores the static Instance, picks
 * keyboard-and-mouse or the first Xbox pad as UI input from Prefs, and starts at firstMenu. Update
 * maps Escape and cancel input in priority order: popups, then the pause screen's settings or
 * help, then pause, then stepping back through PreviousMenu. Offline, pause toggles locally;
 * online, the master client broadcasts it by RPC and other clients pause only themselves. A new
 * master client gets its restart and next buttons enabled, while other clients get exit buttons
 * selected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Photon;
using System.Linq;

public class LevelMenuManager : PunBehaviour
{
    public GameObject firstMenu;
    public GameObject pauseScreenGo;

    /// <summary>
    /// Found in the scene in Awake; its playerNumber is set from Prefs there and set again on every
    /// TogglePause.
    /// </summary>
    private UniversalInputModule _inputModule;

    public static LevelMenuManager Instance { get; set; }
    
    /// <summary>
    /// When false, Update returns at once and ignores Escape, cancel and the Cancel button.
    /// </summary>
    public bool CanNavigate = true;

    public PhotonView PhotonView { get; set; }

    public string CurrentScene
    {
        get { return SceneHelper.GetCurrentScene(); }
    }

    /// <summary>
    /// Reads and writes the selection of the active EventSystem; assigning null clears it, which
    /// NextMenu and PreviousMenu do when no selectable child is found.
    /// </summary>
    public GameObject CurrentSelectedGameObject
    {
        get { return EventSystem.current.currentSelectedGameObject; }
        set { EventSystem.current.SetSelectedGameObject(value); }
    }

    public GameObject CurrentMenu { get; set; }

    public PauseScreen Pause { get; set; }

    public PlayerBase MyPhotonPlayer { get; set; }

    void Awake()
    {
        Instance = this;
        PhotonView = GetComponent<PhotonView>();
        _inputModule = FindObjectOfType<UniversalInputModule>();
        _inputModule.playerNumber = (Prefs.Instance.KeyboardAsFirstPlayer ? PlayerNumber.KeyboardAndMouseUI : PlayerNumber.XboxPlayer1);
        Pause = pauseScreenGo.GetComponent<PauseScreen>();
        CurrentMenu = firstMenu;
    }
    
	public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		base.OnMasterClientSwitched(newMasterClient);
		
		// Every client gets this callback; comparing IDs tells whether the local player is the new
		// master.
		if (PhotonNetwork.player.ID == newMasterClient.ID)
		{
            PauseScreen pause = pauseScreenGo.GetComponent<PauseScreen>();
            pause.restartButton.interactable = true;
            pause.levelSelectButton.interactable = true;

			// unlock the inputs of the input module

			UniversalInputModule inputModule = EventSystem.current.GetComponent<UniversalInputModule>();
			inputModule.LockAllInputs = false;
			
			UIManager.Instance.levelCompleteNextButton.interactable = true;
			UIManager.Instance.levelCompleteRestartButton.interactable = true;
			UIManager.Instance.gameOverRestartButton.interactable = true;
				
			if (UIManager.Instance.gameOverPanel.activeSelf)
			{
				EventSystem.current.SetSelectedGameObject(UIManager.Instance.gameOverRestartButton.gameObject);
			}
			
			// Runs after the game-over check, so if both panels are active the level-complete Next
			// button ends up selected.
			if (UIManager.Instance.levelCompletePanel.activeSelf)
			{
				EventSystem.current.SetSelectedGameObject(UIManager.Instance.levelCompleteNextButton.gameObject);
			}
		}
		else
		{
			if (UIManager.Instance.gameOverPanel.activeSelf)
			{
				EventSystem.current.SetSelectedGameObject(UIManager.Instance.gameOverExitButton.gameObject);
			}
			
			if (UIManager.Instance.levelCompletePanel.activeSelf)
			{
				EventSystem.current.SetSelectedGameObject(UIManager.Instance.levelCompleteExitButton.gameObject);
			}		
		}
	}
	
	void Update()
	{
		if (!CanNavigate) return;
	
        // the keyboard's Escape key pauses directly when the keyboard is the first player
		if (Prefs.Instance.KeyboardAsFirstPlayer && Input.GetKeyDown(KeyCode.Escape) && !LevelManager.Instance.isGameOver && !UIManager.Instance.popUpManger.AnyPopupIsActive)
		{
			Debug.LogError("trying to pause");
			// Escape first closes settings or help; only with neither open does it toggle pause,
			// and every branch returns so the cancel checks below don't also run this frame.
			if (Pause.SettingsOpen)
			{
				Pause.CloseSettings();
				return;
			}
			else if (Pause.HelpOpen) {
				Pause.CloseHelp();
				return;
			}
			else TogglePause();
			return;
		}

		// see if it's any of the UI's cancel inputs
		
		if (_inputModule.UiCancelInput(_inputModule.UiDevice))
		{
			// An open popup takes the cancel: an OK popup is confirmed with Ok, any other runs its
			// DefaultAction.
			if (UIManager.Instance.popUpManger.AnyPopupIsActive)
			{
				if (UIManager.Instance.popUpManger.OkPopupIsActive)
				{
					UIManager.Instance.popUpManger.Ok();
					return;
				}
				
				UIManager.Instance.popUpManger.DefaultAction();
				return;
			}
			else if (Pause.IsGamePaused)
			{
				if (Pause.SettingsOpen)
				{
					Pause.CloseSettings();
					return;
				}
				else if (Pause.HelpOpen)
				{
					Pause.CloseHelp();
					return;
				}
				else TogglePause();
                return;
			}
            
			if (CurrentMenu != null && CurrentMenu.GetComponent<UIObject>().previousMenu != null)
			{
				PreviousMenu(CurrentMenu.GetComponent<UIObject>());
			}
		}
        
		if (Input.GetButtonDown("Cancel") && CurrentMenu != null && CurrentMenu.GetComponent<UIObject>().previousMenu != null)
		{
			PreviousMenu(CurrentMenu.GetComponent<UIObject>());
		}
	}

    public void TogglePause()
    {
        _inputModule.playerNumber = (Prefs.Instance.KeyboardAsFirstPlayer ? PlayerNumber.KeyboardAndMouseUI : PlayerNumber.XboxPlayer1);

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            Pause.TogglePause(!Pause.IsGamePaused);
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
				// AllViaServer routes the RPC through the server to every client including this
				// one, so the master pauses through the same handler and all clients receive the
				// same state.
				PhotonView.RPC("TogglePauseOnlineForAllPlayers", PhotonTargets.AllViaServer, !Pause.IsGamePaused);
            }
            else
            {
                TogglePauseOnline();
            }
        }
    }

    public void TogglePauseOnline()
    {
        Pause.TogglePauseOnline(!Pause.IsGamePaused);
    }
    
    [PunRPC]
    public void TogglePauseOnlineForAllPlayers(bool isPaused)
    {
        Pause.TogglePauseOnlineForAllPlayers(isPaused);

        if (!PhotonNetwork.isMasterClient)
        {
            // Non-master clients also show the master-paused screen while paused and hide it on
            // unpause.
            Pause.masterClientPausedScreen.SetActive(isPaused);
        }
    }

	/// <summary>
	/// CurrentMenu is reassigned before the given menu is hidden, so the menu passed in must have
	/// previousMenu set.
	/// </summary>
	public void PreviousMenu(UIObject currentMenu)
	{
		// enable the old menu and disable the new one

		CurrentMenu = currentMenu.previousMenu.gameObject;
		currentMenu.gameObject.SetActive(false);
		CurrentMenu.SetActive(true);
		
		// when navigating to the new menu, maybe select the first child button in the new menu
		
		if (CurrentMenu.GetComponent<UIObject>().selectFirstChild)
		{
			CurrentSelectedGameObject = GetFirstChildButton(CurrentMenu);
		}
	}

	public void NextMenu(UIObject nextMenu)
	{
		// enable the next menu and disable the old one

		CurrentMenu.SetActive(false);
		CurrentMenu = nextMenu.gameObject;
		CurrentMenu.SetActive(true);

		// maybe select the first child button in the new menu
		
		if (CurrentMenu.GetComponent<UIObject>().selectFirstChild)
		{
			CurrentSelectedGameObject = GetFirstChildButton(CurrentMenu);
		}
	}

    /// <summary>
    /// GetComponentsInChildren without includeInactive skips inactive objects and includes go
    /// itself; the first interactable, enabled Selectable in hierarchy order wins, or null if there
    /// is none.
    /// </summary>
    public GameObject GetFirstChildButton(GameObject go)
    {
        // disregard those objects not turned on
        Selectable firstChildSelectable = go.GetComponentsInChildren<Selectable>().Where(b => b.IsInteractable() && b.enabled).FirstOrDefault();

        if (firstChildSelectable != null)
        {
            return firstChildSelectable.gameObject;
        }

        return null;
    }
}
