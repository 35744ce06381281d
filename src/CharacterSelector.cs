/*
 * Runs one player slot on the character select screen: enabling and disabling it, keeping its own
 * list of selectable characters with a current index, and turning each frame's input into
 * browsing, selecting, readying, naming and leaving. EnableSlot must run before input is read,
 * because OnSlotEnabled adds the PlayerInput whose absence makes Update do nothing. Offline each
 * change is applied directly; online the same methods run as Photon RPCs, so every client moves
 * the index and refreshes sprites in step. Selecting builds a PlayerCharacter and locks the
 * character in the CharacterSelect singleton, and deselecting unlocks it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class CharacterSelector : MonoBehaviour {
	
	// Images from the canvas
	public Image characterImage;
	public Image nextCharacterImage;
	public Image previousCharacterImage;
	public Image playerMarkerInsideFill;
	public Image readyRibbon;

	public GameObject disableControlLabel;
    public GameObject disabledScreen;
    public GameObject lockedScreen;

	public CharacterButton characterFrame;
    public Text CharName;
    public GameObject CharRenderer;

	public bool LetterPanelIsOpen;
    public GameObject LetterPanel;
    public GameObject FirstLetter;
    public GameObject LettersBox;
	public LetterSelection LetterSelect;

	public Image ConfirmButtonImage;
	public Sprite Button_A;
	public Sprite Button_B;
    
    public Animator BannerAnim;

    public Color PlayerColor;
	public Image LetterPanelOpenButtonLabel;

    public Color DisabledColor;

    public GameObject NeedPlayerPanel;
	
	// This index denotes the slot order in which the CharacterSelector was dropped into
	public int SlotIndex { get; set; }

	// Used for creating the Character list
	public int CurrentCharacterId { get; set; }
	/// <summary>
	/// Position in AvaiableCharacters shown as the current choice; browsing wraps it around both
	/// ends, and every index read assumes the list is not empty.
	/// </summary>
	public int CurrentIndex { get; set; }

	/// <summary>
	/// Set in OnCharacterSelected and cleared in OnCharacterDeselected; the input code tests it to
	/// block browsing and to choose between selecting and deselecting.
	/// </summary>
	public PlayerCharacter SelectedPlayerCharacter { get; set; }
	/// <summary>
	/// This slot's own list, filled by either GetAvaiableCharacters overload.
	/// </summary>
	public List<Character> AvaiableCharacters { get; set; }

	public bool IsSlotLocked { get; set; }
	public bool IsSlotEnabled { get; set; }
	public bool PlayerReady { get; set; }
	/// <summary>
	/// While true, ChangeAvatarInputs ignores all input; PopUpDown clears it after a short delay.
	/// </summary>
	public bool PopUpOn { get; set; }
	
	/// <summary>
	/// Created in OnSlotEnabled and nulled in DisableSlot; a null value is what stops
	/// ChangeAvatarInputs from reading input.
	/// </summary>
	public PlayerInput MyInput { get; set; }
	public PhotonView PhotonView { get; set; }
	public CharacterSelectInputModule Module { get; set; }
	public CharacterSelectEventSystem SlotEventSystem { get; set; }
	public PlayerNumber PlayerInputNumber { get; set; }

	private int _charInt;
    public string PlayerName = "AAA";

	/// <summary>
	/// Caches the sibling components used throughout and starts the slot unassigned with an empty
	/// character list.
	/// </summary>
	void Awake()
	{
		CurrentIndex = 0;
		AvaiableCharacters = new List<Character>();
		Module = GetComponent<CharacterSelectInputModule>();
		SlotEventSystem = GetComponent<CharacterSelectEventSystem>();
		PhotonView = GetComponent<PhotonView>();
		PlayerInputNumber = PlayerNumber.Unassigned;
	}

	[PunRPC]
	public void SetSlotIndex(int slotIndex)
	{
		SlotIndex = slotIndex;
	}
	/// <summary>
	/// Enables the CharacterSelector and attaches a PlayerInput component to the gameobject
	/// based on the playerNumber passed in.
	/// </summary>
	/// <param name="playerNumber"></param>
	public void EnableSlot(int playerNumber)
	{
		// The int is cast straight to PlayerNumber, so the caller must pass a value the enum
		// defines; the input module is pointed at the same player.
		PlayerInputNumber = (PlayerNumber)playerNumber;
		Module.playerNumber = PlayerInputNumber;
		
        // Focuses the character frame so this slot's event system routes navigation to it.
        SlotEventSystem.SetSelectedGameObject(characterFrame.gameObject);
        
        // Make calls to same functions, regardless of online/offline
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnSlotEnabled();
        }
        else
        {
            // Player is master, so they send the character data to all other slots, so they
            // don't randomly get a character.
            int[] ids = CharacterSelect.Instance.AvaiableCharacters.Select(c => c.Id).ToArray();
            // AllBuffered keeps the call on the server so clients that join later also run it, and
            // the int[] argument makes receivers run the overload that rebuilds the list from
            // these ids in this order.
            PhotonView.RPC("OnSlotEnabled", PhotonTargets.AllBuffered, ids);
        }

	}

	public void ToggleEventSystem(bool value)
    {
		SlotEventSystem.enabled = value;
	}

    /// <summary>
    /// PopUpOn is cleared 0.1 seconds later rather than now, so ChangeAvatarInputs keeps ignoring
    /// input for that short span.
    /// </summary>
    public void PopUpDown()
    {
        Invoke("PopDown", 0.1f);
    }

    private void PopDown()
    {
        PopUpOn = false;
    }

	/// <summary>
	/// Needs MyInput to exist, so it only works after OnSlotEnabled; it rebinds the module and
	/// input to the new number, refreshes the device and reloads the list, which also resets
	/// CurrentIndex.
	/// </summary>
	public void ChangeSlotInputNumber(int slotIndex)
	{
		PlayerInputNumber = (PlayerNumber)slotIndex;
		Module.playerNumber = PlayerInputNumber;
		MyInput.playerNumber = PlayerInputNumber;
		MyInput.MyDevice = MyInput.GetDevice();
		GetAvaiableCharacters();
	}

	/// <summary>
	/// This method is also called by the master client, and sent over the network.
	/// </summary>
	[PunRPC]
	protected void OnSlotEnabled()
	{
		// Called directly by EnableSlot when offline: only the keyboard player starts active, and
		// any other player starts behind the disabled screen and must press confirm in
		// ChangeAvatarInputs to join.
		lockedScreen.SetActive(false);
        if (PlayerInputNumber == PlayerNumber.Keyboard)
        {
            disableControlLabel.SetActive(false);
            disabledScreen.SetActive(false);
        }
        else
        {
            disableControlLabel.SetActive(true);
            disabledScreen.SetActive(true);
        }

		// Add and configure PlayerInput Component
		MyInput = gameObject.AddComponent<PlayerInput>();
		MyInput.playerNumber = PlayerInputNumber;
		MyInput.MyDevice = MyInput.GetDevice();

		GetAvaiableCharacters();

        // The confirm prompt shows the ACTION1 button, the state used while no character is held.
        UIControllerCharacterSelect btn = ConfirmButtonImage.GetComponent<UIControllerCharacterSelect>();
        btn.Input = InputType.ACTION1;
        btn.SwitchControl();
        btn.SwitchSprite();

        UIControllerCharacterSelect helplbl = LetterPanelOpenButtonLabel.GetComponent<UIControllerCharacterSelect>();
        helplbl.SwitchControl();
        helplbl.SwitchSprite();
	}


	[PunRPC]
	protected void OnSlotEnabled(int[] characterIds)
	{
		// Online the slot is ready for input at once, with no disabled screen to press through.
		lockedScreen.SetActive(false);
		disabledScreen.SetActive(false);
		disableControlLabel.SetActive(false);

		// Add and configure PlayerInput Component
		MyInput = gameObject.AddComponent<PlayerInput>();
		MyInput.playerNumber = PlayerInputNumber;
		MyInput.MyDevice = MyInput.GetDevice();

		// Rebuilds the list from the sent ids instead of copying CharacterSelect's list, starting
		// at index 0 on every client.
		GetAvaiableCharacters(characterIds);

        UIControllerCharacterSelect btn = ConfirmButtonImage.GetComponent<UIControllerCharacterSelect>();
        btn.Input = InputType.ACTION1;
        btn.SwitchControl();
        btn.SwitchSprite();
	}
	
	/// <summary>
	/// Called when the slot is disabled. This sets up the object to be deactivated.
	/// </summary>
	public void DisableSlot()
	{
		// Reset the PlayerNumber and remove the Input component
		PlayerInputNumber = PlayerNumber.Unassigned;
		// Clearing MyInput first makes ChangeAvatarInputs return early from the next frame, before
		// the component itself is destroyed below.
		MyInput = null;
		Module.playerNumber = PlayerInputNumber;

        BannerAnim.SetTrigger("MoveUp");
		// Reset the avater/item character selection UI
        characterFrame.SelectCharacter();
		LetterPanelOpenButtonLabel.color = Color.white;

        // Offline the slot goes back behind the disabled screen, as an offline enable shows it.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            // Reactivate ability to disable control on slot
            disabledScreen.SetActive(true);
            disableControlLabel.SetActive(true);
        }

		lockedScreen.SetActive(true);


		// OnCharacterDeselected dereferences SelectedPlayerCharacter, so it is called only while a
		// character is held.
		if(SelectedPlayerCharacter != null)
		{
			DeselectCharacter();
		}

		if(GetComponent<PlayerInput>() != null)
		{
			Destroy(GetComponent<PlayerInput>());
		}

        characterFrame.CharacterIsSelected = false;
        
        SlotEventSystem.SetSelectedGameObject(null);

        PlayerReady = false;
	}

	/// <summary>
	/// Copies the shared list item by item, so clearing this slot's list never empties
	/// CharacterSelect's.
	/// </summary>
	public void GetAvaiableCharacters()
	{
		// First remove any characters already in the character selector array
		AvaiableCharacters.Clear();

		foreach(Character c in CharacterSelect.Instance.AvaiableCharacters)
            AvaiableCharacters.Add(c);

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            // Offline each slot starts on a random character; the int overload of Random.Range
            // excludes the upper bound, so 4 characters give 0 to 3. Online every client uses 0 so
            // the slots match.
            CurrentIndex = UnityEngine.Random.Range(0, AvaiableCharacters.Count);
        }
        else
        {
            CurrentIndex = 0;
        }

		// Update the character sprite
		ChangeToLockedSprite();
	}

	/// <summary>
	/// Resolves ids against the full database in the order given; an unknown or repeated id is
	/// skipped, so ids {3, 3, 9} with no 9 in the database give a one-entry list.
	/// </summary>
	public void GetAvaiableCharacters(int[] characterIds)
	{
		AvaiableCharacters.Clear();
		List<Character> allChars = GameManager.Instance.characterDatabase.Characters.ToList();
		if(characterIds != null)
		{
			for(int i = 0; i < characterIds.Length; i++)
			{
				int id = characterIds[i];
				Character c = allChars.FirstOrDefault(cs => cs.Id == id);
				if(c == null || AvaiableCharacters.Contains(c))
					continue;
				// ToList copies references, so these flags change on the database's own Character
				// objects.
				c.IsLocked = false;
				c.WasSelected = false;
				AvaiableCharacters.Add(c);
			}
		}

		CurrentIndex = 0;
		// With nothing resolved the sprite refresh is skipped, since ChangeToLockedSprite indexes
		// into the list.
		if(AvaiableCharacters.Count == 0)
			return;
		// Update the character sprite
		ChangeToLockedSprite();
	}

	public void SelectCharacter()
	{
		OnCharacterSelected();
	}

	public void DeselectCharacter()
	{
		OnCharacterDeselected();
	}

	[PunRPC]
	public void SetCharacterReadyOnline()
	{
		characterFrame.labels.SetWait();
		characterFrame.OnPlayerReady();
	}

	/// <summary>
	/// Called by the character frame to select the character and lock it.
	/// </summary>
	public void OnCharacterSelected()
	{
		// The slot's position in CharacterSelect's slot list serves both as the PlayerCharacter's
		// slot index and as the key for locking the character.
		int index = CharacterSelect.Instance.characterSlots.IndexOf(this);
		Character c = AvaiableCharacters[CurrentIndex];
		// Takes the chosen character's fields but this slot's PlayerColor and current PlayerName;
		// PlayerCharacter builds its own Character from them.
		SelectedPlayerCharacter = new PlayerCharacter(c.Id, c.CharacterName, c.CharacterId, PlayerColor, c.CharacterSprite, c.LockedCharacterSprite,
													  c.AnimatorController, c.CheerController, index, PlayerName, c.IdleDisplayController);
		
		// Tell the characte select it's been selected and changing the sprite
        ChangeSpritePreview();
        ChangeCharName();
        CharacterSelect.Instance.LockCharacter(index, c);
        playerMarkerInsideFill.color = PlayerColor;
        readyRibbon.color = PlayerColor;
        characterImage.sprite = c.CharacterSprite;

        UIControllerCharacterSelect btn = ConfirmButtonImage.GetComponent<UIControllerCharacterSelect>();
        // ACTION2 is the prompt shown while a character is held; OnCharacterDeselected switches
        // back to ACTION1.
        btn.Input = InputType.ACTION2;
        btn.SwitchControl();
        btn.SwitchSprite();
		AudioManager.Instance.PlayEvent("Dropdown_Navigate", gameObject);
 	}

	/// <summary>
	/// Called by the character frame to deselect and unlock the locked character and frees it up
	/// for another slot to select.
	/// </summary>
	public void OnCharacterDeselected()
	{
        // Requires a held character; the Character passed to UnlockCharacter is the one built
        // inside PlayerCharacter, not the entry from AvaiableCharacters.
        characterImage.sprite = SelectedPlayerCharacter.Character.CharacterSprite;
        int index = CharacterSelect.Instance.characterSlots.IndexOf(this);
        CharacterSelect.Instance.UnlockCharacter(index, SelectedPlayerCharacter.Character);
		SelectedPlayerCharacter = null;
        playerMarkerInsideFill.color = new Color(255, 255, 255, 255);
        readyRibbon.color = new Color(255, 255, 255, 255);

        if (readyRibbon.gameObject.activeSelf)
        {
            readyRibbon.gameObject.SetActive(false);
        }
        
        UIControllerCharacterSelect btn = ConfirmButtonImage.GetComponent<UIControllerCharacterSelect>();
        btn.Input = InputType.ACTION1;
        btn.SwitchControl();
        btn.SwitchSprite();
	}
    
    /// <summary>
    /// Online the RPC targets All, so the sender also runs OnPlayerNameSet through the same code as
    /// every other client.
    /// </summary>
    public void SetPlayerName(string playerName)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            OnPlayerNameSet(playerName);
        else
            this.PhotonView.RPC("OnPlayerNameSet", PhotonTargets.All, playerName);
    }

    [PunRPC]
    public void OnPlayerNameSet(string playerName)
    {
        this.PlayerName = playerName;
        // The name is written to the first Text found under the letter box.
        LetterSelect.LetterBox.GetComponentInChildren<Text>().text = playerName;
    }
	
	void Update()
	{
        ChangeAvatarInputs();
	}
	
	/// <summary>
	/// Called in the Update method to set the character inputs
	/// </summary>
	void ChangeAvatarInputs()
	{
        // Input is ignored with no PlayerInput yet, while PopUpOn holds, or once the game is
        // starting.
        if (MyInput == null || PopUpOn || CharacterSelect.Instance.IsGameStarting)
            return;

        // Offline only: on an active slot the delete input disables it, first dropping any held
        // character through the frame; on a disabled slot confirm re-enables it, and the return
        // below swallows every other input.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            if (!disabledScreen.activeSelf)
            {
                if (LetterPanelIsOpen == true)
                    return;
                else if (Module.UiDeleteInput(Module.UiDevice))
                {
                    if (SelectedPlayerCharacter != null)
                        characterFrame.SelectCharacter();

                    disabledScreen.SetActive(true);
                    disableControlLabel.SetActive(false);
                    // AllPlayersReady is called with its result ignored whenever a slot joins or
                    // leaves.
                    CharacterSelect.Instance.AllPlayersReady();
                    AudioManager.Instance.PlayEvent("Popup_Close", gameObject);
                    return;
                }
            }
            if (disabledScreen.activeSelf)
            {
                if(Module.UiConfirmInput(Module.UiDevice))
                {
                    disabledScreen.SetActive(false);
                    disableControlLabel.SetActive(true);
                    CharacterSelect.Instance.AllPlayersReady();
                    AudioManager.Instance.PlayEvent("Button_Press", gameObject);
                    return;
                }
                return;
            }
        }


        // Secondary action or keyboard delete opens the name panel only for a slot that is not
        // ready, has no panel open and is not disabled.
        if (Module.UiSecondaryActionInput(Module.UiDevice) || Module.UiKeyboardDeleteInput())
        {
			if (!PlayerReady && !LetterPanelIsOpen)
            {
                if (disabledScreen.activeSelf)
                    return;

				OpenLettersPanel();
				return;
			}
		}


		// While the name panel is open only cancel is read, and it closes the panel; every other
		// input stops here.
		if(LetterPanelIsOpen)
        {
			if(Module.UiKeyboardCancelInput() || Module.UiCancelInput(Module.UiDevice))
            {
				LetterSelect.ClosePanel();
			}
			return;
		}


		// With a character held, cancel goes through the frame's SelectCharacter and clears the
		// ready flag; with none held, cancel asks to leave the screen.
		if(SelectedPlayerCharacter != null)
        {
            if (Module.UiKeyboardCancelEscapeInput() || Module.UiKeyboardCancelInput() || Module.UiCancelInput(Module.UiDevice))
            {
                characterFrame.SelectCharacter();
                PlayerReady = false;
                LetterPanelOpenButtonLabel.color = Color.white;
            }
		} 
        else
        {
            if (Module.UiKeyboardCancelEscapeInput() || Module.UiKeyboardCancelInput() || Module.UiCancelInput(Module.UiDevice))
            {
                // Only one slot may leave: the keyboard player when the keyboard counts as first
                // player, otherwise the player whose number casts to 0; PopUpOn then blocks this
                // slot's input.
                if (Prefs.Instance.KeyboardAsFirstPlayer)
                {
                    if (PlayerInputNumber != PlayerNumber.Keyboard)
                        return;

                    MenuManager.Instance.LeaveToLevelSelectOrLobby(PlayerInputNumber); PopUpOn = true;
                    return;
                }
                else
                {
                    if (((int)PlayerInputNumber) == 0)
                    {
                        MenuManager.Instance.LeaveToLevelSelectOrLobby(PlayerInputNumber); PopUpOn = true;
                        return;
                    }
                }
			}
		}
        
        // Start readies a slot with a chosen character that is not yet ready, copying PlayerName
        // into the held PlayerCharacter; otherwise it starts the game once AllPlayersReady returns
        // true.
        if (Module.UiKeyboardStartButtonInput() || Module.UiJoystickStartInput(Module.UiDevice))
        {
			if (characterFrame.CharacterIsSelected && !PlayerReady)
            {
				characterFrame.PlayerReady();

                if (SelectedPlayerCharacter != null)
					SelectedPlayerCharacter.PlayerName = PlayerName;

				CharacterSelect.Instance.AllPlayersReady();
				LetterPanelOpenButtonLabel.color = DisabledColor;
				return;
			}
            else
            {
				if (CharacterSelect.Instance.AllPlayersReady() == true)
                {
					CharacterSelect.Instance.StartGame();
				}
			}
		}

		// Browsing and selecting below run only while no character is held.
		if(SelectedPlayerCharacter != null)
			return;
        
        // The keyboard player gets submit and arrow keys in addition to the device checks that
        // follow.
        if (PlayerInputNumber == PlayerNumber.Keyboard)
        {
            if (Module.UiKeyboardSubmitInput() && !characterFrame.CharacterIsSelected)
                characterFrame.SelectCharacter();


            if (Module.UiKeyboardLeftInput())
            {
                // AllViaServer means this client also moves its index only when the server relays
                // the call, so every client applies the changes in the same order.
                if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                    ChangeSpriteBackward();
                else
                    PhotonView.RPC("ChangeSpriteBackward", PhotonTargets.AllViaServer, null);
            }

            if (Module.UiKeyboardRightInput())
            {
                if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                    ChangeSpriteForward();
                else
                    PhotonView.RPC("ChangeSpriteForward", PhotonTargets.AllViaServer, null);
            }
        }
        
        if (Module.UiConfirmInput(Module.UiDevice) && !characterFrame.CharacterIsSelected)
        {
            characterFrame.SelectCharacter();
		}

		if((Module.UiDpadLeftInput(Module.UiDevice) || Module.UiJoystickLeftInput(Module.UiDevice)))
        {
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                ChangeSpriteBackward();
            else
            {
                PhotonView.RPC("ChangeSpriteBackward", PhotonTargets.AllViaServer, null);
            }
			
		}
		
		if((Module.UiDpadRightInput(Module.UiDevice) || Module.UiJoystickRightInput(Module.UiDevice)))
		{
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                ChangeSpriteForward();
            else
            {
                PhotonView.RPC("ChangeSpriteForward", PhotonTargets.AllViaServer, null);
            }
		}
	}

    /// <summary>
    /// Marks the panel open so ChangeAvatarInputs routes only cancel to it, and focuses the first
    /// letter for navigation.
    /// </summary>
    public void OpenLettersPanel()
    {

        disableControlLabel.SetActive(false);
        LetterPanelIsOpen = true;
        LetterPanel.SetActive(true);
        SlotEventSystem.SetSelectedGameObject(FirstLetter);
    }

	// Only fired by characters that do NOT own the character frame
	[PunRPC]
	public void SelectCharacterOnline()
	{
		characterFrame.OnCharacterSelected();
	}

	/// <summary>
	/// Fired from the owner of the characterFrame.
	/// </summary>
	/// <param name="index">Index.</param>
	[PunRPC]
	public void SelectCharacterOnline(int index)
	{
		// An index outside the list is dropped: with 4 characters, 4 or -1 leave the slot
		// unchanged.
		if(index < 0 || index >= AvaiableCharacters.Count)
			return;
		CurrentIndex = index;
		characterFrame.OnCharacterSelected();
	}

	[PunRPC]
	public void SelectCharacterById(CharacterId characterId)
	{
		// Matches on CharacterId rather than Id; a missing character leaves the slot unchanged.
		Character c = AvaiableCharacters.FirstOrDefault(ch => ch.CharacterId == characterId);
		if(c == null)
			return;
		int index = AvaiableCharacters.IndexOf(c);
		CurrentIndex = index;
		// CurrentIndex is set to the entry before the target and then stepped onto it, so the step
		// also updates CurrentCharacterId and the sprites. With 5 characters, target 0 starts at 4
		// and wraps forward to 0, target 4 starts at 0 and wraps back to 4, and target 2 starts at
		// 1 and steps to 2.
		if(CurrentIndex <= 0)
		{
			CurrentIndex = AvaiableCharacters.Count - 1;
			ChangeSpriteForward();
		}
		else if(CurrentIndex >= AvaiableCharacters.Count - 1)
		{
			CurrentIndex = 0;
			ChangeSpriteBackward();
		}
		else
		{
			CurrentIndex -= 1;
			ChangeSpriteForward();
		}
	}


	[PunRPC]
	public void ChangeSpriteBackward()
	{
		// With 3 characters, index 0 wraps back to 2.
		if(CurrentIndex <= 0)
		{
			CurrentIndex = AvaiableCharacters.Count - 1;
		} 
		else 
		{
			CurrentIndex -= 1;
		}

		// Update the character sprite
		CurrentCharacterId = AvaiableCharacters[CurrentIndex].Id;
		ChangeToLockedSprite();
	}

	[PunRPC]
	public void ChangeSpriteForward()
	{
		// Select the next character in the array. If at the end of the array, choose from 
		// the beginning
		if(CurrentIndex >= AvaiableCharacters.Count - 1)
		{
			// With 3 characters, index 2 wraps to 0; a one-entry list stays at 0.
			CurrentIndex = 0;
		}
		else
		{
			CurrentIndex += 1;
		}

		// Update the character sprite
		CurrentCharacterId = AvaiableCharacters[CurrentIndex].Id;
		ChangeToLockedSprite();
	}

	/// <summary>
	/// Changes the character image to the appropriate locked sprite, based
	/// on whether the character was already selected.
	/// </summary>
	public void ChangeToLockedSprite()
	{
		// A held character is shown unlocked and the method returns, skipping the navigation sound
		// and the neighbour images.
		if(SelectedPlayerCharacter != null){
			characterImage.sprite = SelectedPlayerCharacter.Character.CharacterSprite;
			return;
		}

        AudioManager.Instance.PlayEvent("Button_Navigate", gameObject);
                                            
		// Each image shows the locked sprite when that entry's WasSelected is true.
		characterImage.sprite = AvaiableCharacters[CurrentIndex].WasSelected ?
								AvaiableCharacters[CurrentIndex].LockedCharacterSprite :
								AvaiableCharacters[CurrentIndex].CharacterSprite;

		// Neighbours wrap: with 3 characters at index 2, next is 0 and previous is 1; with one
		// character all three images show the same entry.
		int next = CurrentIndex + 1;
		if(next >= AvaiableCharacters.Count) next = 0;
		nextCharacterImage.sprite = AvaiableCharacters[next].WasSelected ?
									AvaiableCharacters[next].LockedCharacterSprite :
									AvaiableCharacters[next].CharacterSprite;

		int prev = CurrentIndex - 1;
		if(prev < 0) prev = AvaiableCharacters.Count - 1;
		previousCharacterImage.sprite = AvaiableCharacters[prev].WasSelected ?
										AvaiableCharacters[prev].LockedCharacterSprite :
										AvaiableCharacters[prev].CharacterSprite;

        
		ChangeCharName();
        ChangeSpritePreview();
	}

    /// <summary>
    /// Both triggers are reset before one is set, because an Animator trigger stays pending until
    /// consumed and an older one could otherwise fire as well.
    /// </summary>
    void ChangeSpritePreview()
    {
        Animator animPreview = CharRenderer.GetComponent<Animator>();
        animPreview.runtimeAnimatorController = AvaiableCharacters[CurrentIndex].IdleDisplayController;
        animPreview.ResetTrigger("Locked");
        animPreview.ResetTrigger("Open");
        if (AvaiableCharacters[CurrentIndex].WasSelected)
        {
            animPreview.SetTrigger("Locked");
        }
        else
        {
            animPreview.SetTrigger("Open");
        }
    }

	private void ChangeCharName()
	{
        // The stored CharacterName goes through LocalizationText.GetText before display.
        CharName.text = LocalizationText.GetText(AvaiableCharacters[CurrentIndex].CharacterName);
	}
}
