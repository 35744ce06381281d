/*
 * Drives the menu screens of a scene. Start picks the first screen from GameManager load flags,
 * and NextMenu and PreviousMenu keep exactly one menu object active as CurrentMenu. Update turns
 * cancel input into a back step, a leave-room popup or a scene change. Character select uses
 * per-slot event systems, so entering it detaches the shared UniversalInputModule and leaving
 * gives it back. Online scene changes go through RPCs on this object's PhotonView, so every client
 * in the room loads the same scene.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class MenuManager : MonoBehaviour
{
	public GameObject firstMenu;
	public GameObject waitingScreen;
	public GameObject waitingScreenOkButton;
	public RegionSelector regionSelector;
	public Text menuTitle;
	public UIObject onlineJoinScreen;
	public UIObject characterSelectScreen;
	public UIObject roomListScreen;
	public UIObject roomLobbyScreen;
	public UIObject roomHostScreen;
	
	/// <summary>
	/// Filled by the out arguments of the keyboard cancel checks; with the short-circuiting OR, a
	/// successful first check skips the later ones and keeps its value.
	/// </summary>
	private bool _xWasPressed;

	
	
	public static MenuManager		 	Instance			{ get; set; }
	public PhotonView 				 	PhotonView			{ get; set; }
	public string 					 	CurrentScene		{ get { return SceneManager.GetActiveScene().name; } }
	public GameObject 					CurrentSelectedGameObject { get { return EventSystem.current.currentSelectedGameObject; } set { EventSystem.current.SetSelectedGameObject(value); } }
	public GameObject 				    CurrentMenu		 	{ get; private set; }
	public UniversalInputModule 	 	MainModule 			{ get; set; }
	public bool						 	CanReturnToLevelSelect { get; set; }
	/// <summary>
	/// Cleared while a NavigationLockDropdown is active, and Update then ignores cancel input.
	/// </summary>
	public bool 						CanNavigate			{ get; set; }
		
	private void Awake()
	{
		Instance = this;
		MainModule = FindObjectOfType<UniversalInputModule>();
		PhotonView = GetComponent<PhotonView>();
		CurrentMenu = firstMenu;
		CanReturnToLevelSelect = true;
		CanNavigate = true;
	}

	/// <summary>
	/// Flags are tested in a fixed order and the first set one wins; for example, with both the
	/// character and room-list flags set, character select opens. Only the character flag is
	/// cleared here.
	/// </summary>
	private void Start()
	{
		VerifyControllerInput();

		if (GameManager.Instance.LoadCharacterScreenOnStart)
		{
			NextMenu(characterSelectScreen);
		}
		else if (GameManager.Instance.LoadRoomLobbyScreenOnStart)
		{
			NextMenu(roomLobbyScreen);

			// Already in a room, as after LoadRoomLobbyOnline reloads this scene, so no room is
			// created; otherwise one is made from the settings GameManager kept.
			if (PhotonNetwork.room != null)
				return;

			var selectedRealm = GameManager.Instance.SelectedRealm;
			var selectedGameMode = GameManager.Instance.SelectedGameMode;
			var privacy = GameManager.Instance.Privacy;
			var selectedLevel = GameManager.Instance.SelectedLevelName;
			var selectedCanonicalLevel = GameManager.Instance.CanonicalLevelName;
			var selectedLevelIndex = GameManager.Instance.SelectedLevelIndex;
			var numberOfPlayers = GameManager.Instance.SelectedNumberOfPlayers;

			FindObjectOfType<PhotonRoomManager>().CreateRoom(numberOfPlayers, selectedRealm, selectedLevelIndex, selectedLevel, selectedCanonicalLevel, selectedGameMode, privacy);
		}
		else if (GameManager.Instance.LoadRoomListScreenOnStart)
		{
			NextMenu(roomListScreen);
		}
		else if (GameManager.Instance.LoadHostScreenOnStart)
		{
			NextMenu(roomHostScreen);
		}
		else if (GameManager.Instance.LoadOnlineJoinOnStart)
		{
			NextMenu(onlineJoinScreen);
		}
		else
		{
			NextMenu(firstMenu.GetComponent<UIObject>());
		}

		GameManager.Instance.LoadCharacterScreenOnStart = false;
	}


	/**
	 * Unlockes all characters in the character select screen
	 */
	private void UnlockAllCharacters()
	{
		List<Character> characters = GameManager.Instance.characterDatabase.Characters;

		foreach (var character in characters)
		{
			character.IsLocked = false;
		}

		new CharacterManager().SaveCharacterData(new CharacterDataWrapper {characters = GameManager.Instance.characterDatabase.Characters.ToArray() });
	}


	/**
	 * Checks if any controller is available and forces keyboard to be enabled if not
	 */
	public void VerifyControllerInput()
	{
		// With zero InControl devices the keyboard is forced to first player and stored in Prefs;
		// with devices present the stored choice stands.
		if (!InputManager.Devices.Any() && !Prefs.Instance.KeyboardAsFirstPlayer)
		{
			Prefs.Instance.KeyboardAsFirstPlayer = true;
		}

		MainModule.playerNumber = Prefs.Instance.KeyboardAsFirstPlayer ? PlayerNumber.Keyboard : PlayerNumber.Player1;
	}
	
	private void Update()
	{
		if (GameManager.Instance.IsLoading)
		{
			return;	
		}

		// Each cancel triggers at most one of the branches below, in order; the first that applies
		// consumes it.
		if (MainModule.UiKeyboardCancelInput(out _xWasPressed) || MainModule.UiCancelInput(MainModule.UiDevice) || MainModule.UiKeyboardCancelEscapeInput(out _xWasPressed))
		{
			if (!CanNavigate)
				return;
		
			// Level options dropdown boxes require special treatment
			if (regionSelector != null && regionSelector.IsDropdownOpen)
			{
				// Closing an open region dropdown uses up the cancel without leaving the menu.
				regionSelector.IsDropdownOpen = false;	
				return;
			}
			// Ask before leaving the online room lobby
			else if (CurrentMenu.GetComponent<RoomLobby>() != null)
			{
				// Yes leaves the lobby; No puts focus back on this player's own slot button.
				PopupManager.Instance.ToggleYesOrNoPopup(LocalizationText.GetText("lblLeavingRoom"), RoomLobby.Instance.LeaveRoomLobby, () =>
				{
					EventSystem.current.SetSelectedGameObject(RoomLobby.Instance.MySlot.SlotButton.gameObject);
				});
				return;
			}
			// Go to previous menu if it has one
			else if (CurrentMenu.GetComponent<UIObject>().previousMenu != null)
			{
				// On the connection screen, going back means leaving online mode through
				// ConnectionManager instead of the normal menu swap.
				if (CurrentMenu.GetComponent<ConnectionManager>() != null)
				{
					ConnectionManager.Instance.LeaveOnlineMode();
					return;
				}

				PreviousMenu(CurrentMenu.GetComponent<UIObject>(), _xWasPressed);
			}

			// If there is no previous menu in the level select scene, load the main menu
			else if (CurrentMenu.name == firstMenu.name && CurrentScene == "SCN_Level Select")
			{
				SceneManager.LoadScene("SCN_Main Menu");	
			}
		}

		if (CurrentMenu.GetComponent<RoomLobby>() != null)
		{
			CheckInputsOnlineLobby();
		}
	}

	/**
	 * Special taks for pressing B in online lobby
	 */
	private void CheckInputsOnlineLobby()
	{
		if (MainModule.UiKeyboardCancelInput(out _xWasPressed) || MainModule.UiCancelInput(MainModule.UiDevice) || MainModule.UiKeyboardCancelEscapeInput(out _xWasPressed))
		{
			PopupManager.Instance.ToggleYesOrNoPopup(LocalizationText.GetText("lblLeavingRoom"), RoomLobby.Instance.LeaveRoomLobby, () =>
			{
				EventSystem.current.SetSelectedGameObject(RoomLobby.Instance.MySlot.SlotButton.gameObject);
			});

			return;
		}

		if (MainModule.UiKeyboardStartButtonInput() && !PhotonNetwork.isMasterClient)
		{
			var roomLobby = FindObjectOfType<RoomLobby>();
			roomLobby.SetPlayerReady(roomLobby.MyPlayer.ID);
		}
	}

	/// <summary>
	/// Outside the editor the process is killed at once; inside the editor nothing happens.
	/// </summary>
	public void ExitGame()
	{
		if (!Application.isEditor)
		{
			Process.GetCurrentProcess().Kill();
		}
	}

	/// <summary>
	/// Offline the scene loads locally through SceneLoader; in any other connection state an RPC to
	/// all makes every client, this one included, load it.
	/// </summary>
	public void LoadLevelSelect()
	{
		// Enable tutorial if player wants to see it again
		Prefs.Instance.TutorialPlayed = false;

		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			FindObjectOfType<SceneLoader>().StartLoading("SCN_Level Select");
		}
		else
		{
			PhotonView.RPC("LoadLevelSelectOnline", PhotonTargets.All);
		}
	}

    /// <summary>
    /// The int comes from a UnityEvent and is cast to GameMode. The Hardcore block runs after
    /// LoadLevelSelect, so its tutorial flags override the reset that call makes.
    /// </summary>
    public void LoadLevelSelect(int gameModeIndex)
    {
        // I know it is ugly, but it is working and the unity event system ignores enums with int anyway, 
        // so we have to wrap it. We need to set the game mode in the game manager before starting level select.
        var gameMode = (GameMode) gameModeIndex;
        
        GameManager.Instance.SelectedGameMode = gameMode;

        LoadLevelSelect();

        if (gameMode == GameMode.Hardcore)
        {
            if (Prefs.Instance.ShameAchievement)
            {
                FindObjectOfType<AchievementController>().UnlockAchievement(AchievementConstants.ACH_FEAT_SHAME);
            }

            Prefs.Instance.TutorialPlayed = true;
			Prefs.Instance.FirstTutorialSeen = true;	    
        }
    }

    /// <summary>
    /// Offline, the given player gets the main module, and each slot saves its selection, stops
    /// letter animation, marks its popup on and loses its event system before level select loads.
    /// Online, the module goes to the default first player. The master is asked about level select
    /// or the room lobby, picked by WasLobbyPreviousScreen, and other clients about leaving the
    /// room. Answering No returns focus to the slot buttons.
    /// </summary>
    public void LeaveToLevelSelectOrLobby(PlayerNumber player)
    {
	    if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
	    {
		    var characterSelect = CurrentMenu.GetComponent<CharacterSelect>();

		    EnableModule(player);
		    foreach (var selector in characterSelect.characterSlots)
		    {
			    selector.SlotEventSystem.lastObject = selector.SlotEventSystem.currentSelectedGameObject;
			    if (selector.LetterSelect != null)
			    {
				    selector.LetterSelect.CanAnimate = false;
			    }
			    selector.PopUpOn = true;
		    }

		    characterSelect.characterSlots.ForEach(c => c.ToggleEventSystem(false));

            LoadLevelSelect();
	    }
		else
		{
			var characterSelect = CurrentMenu.GetComponent<CharacterSelect>();

			EnableModule();

			characterSelect.characterSlots.ForEach(c => c.ToggleEventSystem(false));

			if (PhotonNetwork.isMasterClient)
			{
				if (!GameManager.Instance.WasLobbyPreviousScreen)
				{
					PopupManager.Instance.ToggleYesOrNoPopup(LocalizationText.GetText("lblLevelSelect"), LoadLevelSelect, CharacterSelect.Instance.ReturnFocusToSlotButtons);
				}
				else
				{
					PopupManager.Instance.ToggleYesOrNoPopup(LocalizationText.GetText("lblReturnLobby"), LoadRoomLobby, CharacterSelect.Instance.ReturnFocusToSlotButtons);
				}
			}

			else
			{
				PopupManager.Instance.ToggleYesOrNoPopup(LocalizationText.GetText("lblLeavingRoom"), LeaveRoomFromCharacterSelect, CharacterSelect.Instance.ReturnFocusToSlotButtons);
			}
		}	    
    }

    public void LeaveRoomFromCharacterSelect()
    {
	    PhotonNetwork.LeaveRoom();
    }

	[PunRPC]
	public void LoadLevelSelectOnline()
	{
        PhotonNetwork.LoadLevel("SCN_Level Select");
	}

	public void LoadRoomLobby()
	{
		PhotonView.RPC("LoadRoomLobbyOnline", PhotonTargets.All);
	}

	/// <summary>
	/// Sets the flags Start reads after the main menu reloads, so each client opens the room lobby
	/// and, already being in a room, creates none.
	/// </summary>
	[PunRPC]
	public void LoadRoomLobbyOnline()
	{
		GameManager.Instance.WasLobbyPreviousScreen = false;
		GameManager.Instance.LoadRoomLobbyScreenOnStart = true;
		PhotonNetwork.LoadLevel("SCN_Main Menu");
	}

	/// <summary>
	/// Hides the OK button and clears the selection so nothing can be submitted while waiting; the
	/// text is set even when hiding.
	/// </summary>
	public void ToggleWaitingScreen(string message, bool value)
	{
		waitingScreenOkButton.SetActive(false);
		
		EventSystem.current.SetSelectedGameObject(null);
		waitingScreen.SetActive(value);
		waitingScreen.GetComponentInChildren<Text>(true).text = message;
	}

	/// <summary>
	/// Always shows the screen, with the OK button visible and selected so the error can be
	/// dismissed.
	/// </summary>
	public void ToggleErrorScreen(string message)
	{
		waitingScreenOkButton.SetActive(true);

		EventSystem.current.SetSelectedGameObject(waitingScreenOkButton);
		waitingScreen.SetActive(true);
		waitingScreen.GetComponentInChildren<Text>().text = message;
	}

	public void ChangeLevel(string sceneName)
	{
		SceneManager.LoadScene(sceneName);
	}

	public void LoadLevel(string levelName)
	{
		PhotonNetwork.LoadLevel(levelName);
	}

	/// <summary>
	/// Steps back to currentMenu's previousMenu. During keybinding editing the cancel is used up
	/// instead: an open key-watch panel ignores it, a stored previous key button is cleared, and a
	/// selected KeybindButton keeps the menu.
	/// </summary>
	public void PreviousMenu(UIObject currentMenu, bool xWasPressed)
	{
		if (KeybindingsManager.Instance != null)
		{
			if (KeybindingsManager.Instance.keyWatchPanel.activeSelf)
			{
				return;
			}
			if (KeybindingsManager.Instance.PreviousKeyButton != null)
			{
				KeybindingsManager.Instance.PreviousKeyButton = null;
				return;
			}
			if (MainModule.MainEventSystem.currentSelectedGameObject != null &&
			    MainModule.MainEventSystem.currentSelectedGameObject.GetComponent<KeybindButton>() != null)
			{
				return;
			}
		}

		// Return if xWasPressed and a PlayerName input field is active
		if (xWasPressed && MainModule.MainEventSystem.currentSelectedGameObject != null && MainModule.MainEventSystem.currentSelectedGameObject.GetComponent<InputField>() != null)
		{
			return;
		}

		// If in character selection screen, reenable the event system (to be able to navigate) and change the module
		// This happens when B is pressed while in character select (nested menu)
		if (CurrentMenu.IsCharacterSelectScreen())
		{
			EnableModule();
		}

		// Legacy code, more refactoring is needed to simplify control flow in this class
		CurrentMenu = currentMenu.previousMenu.gameObject;

		currentMenu.gameObject.SetActive(false);
		CurrentMenu.SetActive(true);

		if (CurrentMenu.GetComponent<UIObject>().selectFirstChild)
		{
			CurrentSelectedGameObject = GetFirstChildButton(CurrentMenu);
		}

		ChangeTitleName(CurrentMenu.GetComponent<UIObject>().menuTitle);
	}

	/// <summary>
	/// Hides CurrentMenu and shows nextMenu; the first call from Start hides firstMenu, which Awake
	/// made current.
	/// </summary>
	public void NextMenu(UIObject nextMenu)
	{
		// Disable EventSystem and change module to allow controller based navigation through the UI in nested menus
		if (nextMenu.gameObject.IsCharacterSelectScreen())
		{
			DisableModule();
		}

		// Legacy code, more refactoring is needed to simplify control flow in this class
		CurrentMenu.SetActive(false);
		CurrentMenu = nextMenu.gameObject;
		CurrentMenu.SetActive(true);

		ChangeTitleName(CurrentMenu.GetComponent<UIObject>().menuTitle);
	
		// The connection menu handles its own selection
		if (CurrentMenu.GetComponent<UIObject>().selectFirstChild)
		{
			if (CurrentMenu.GetComponent<ConnectionManager>() != null)
			{
				return;
			}

			CurrentSelectedGameObject = GetFirstChildButton(CurrentMenu);
		}
	}

	/// <summary>
	/// The title is read from CurrentMenu's UIObject; a null or empty title hides the whole title
	/// block, the Text's grandparent.
	/// </summary>
	public void ChangeTitleName(string titleName)
	{
		if (! string.IsNullOrEmpty(CurrentMenu.GetComponent<UIObject>().menuTitle))
		{
			menuTitle.transform.parent.parent.gameObject.SetActive(true);
			menuTitle.text = CurrentMenu.GetComponent<UIObject>().menuTitle;
		}
		else
		{
			menuTitle.transform.parent.parent.gameObject.SetActive(false);
		}
	}

	public void SelectToggle(Toggle toggle)
	{
		toggle.isOn = !toggle.isOn;
	}

	/// <summary>
	/// First enabled, interactable Selectable on an active object in hierarchy order, go included,
	/// or null when none exists.
	/// </summary>
	public GameObject GetFirstChildButton(GameObject go)
	{
		var children = go.GetComponentsInChildren<Selectable>().Where(s => s.IsInteractable() && s.enabled).ToList();

		if (!children.Any())
			return null;

		return children[0].gameObject;
	}

	/// <summary>
	/// Hands UI input back to the shared EventSystem and main module, bound to keyboard or first
	/// controller by Prefs.
	/// </summary>
	public void EnableModule()
	{
		EventSystem.current = MainModule.MainEventSystem;
		MainModule.enabled = true;
		MainModule.forceModuleActive = true;
		MainModule.playerNumber = Prefs.Instance.KeyboardAsFirstPlayer ? PlayerNumber.Keyboard : PlayerNumber.Player1;
	}

	public void EnableModule(PlayerNumber player)
	{
        EventSystem.current = MainModule.MainEventSystem;
        MainModule.enabled = true;
        MainModule.forceModuleActive = true;
        MainModule.playerNumber = player;
    }

	/// <summary>
	/// Clears EventSystem.current and stops the main module so the character select slots' own
	/// event systems drive navigation.
	/// </summary>
	public void DisableModule()
	{
		EventSystem.current = null;
		MainModule.DeactivateModule();
		MainModule.forceModuleActive = false;
		MainModule.enabled = false;
	}
}
