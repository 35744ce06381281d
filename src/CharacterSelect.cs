/*
 * Runs the character-selection screen for both local and networked play. Awake gathers the
 * unlocked characters and subscribes to device attach and detach events. Start then enables slots,
 * offline from the attached input devices and online from the local player's SlotId custom
 * property, and restores earlier picks. AllPlayersReady is re-run after slot or device changes to
 * show or hide the press-start panel. StartGame either loads the level directly offline or,
 * online, starts an RPC chain (OnCountdownStarted, StartGameOnline, LoadLevelOnline) so every
 * client counts down and loads together, while LockCharacter and UnlockCharacter keep WasSelected
 * flags and locked visuals matching across slots.
 */
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using InControl;
using ExitGames.Client.Photon;

public class CharacterSelect : Photon.PunBehaviour
{
	/// <summary>
	/// Assigned in Awake and used by other scripts to reach the live selection screen.
	/// </summary>
	public static CharacterSelect Instance { get; set; }

    /// <summary>
    /// Shown by AllPlayersReady only when every playable slot has a selected character and is
    /// ready; hidden again at the end of Start.
    /// </summary>
    public GameObject pressStartPanel;
    //The slots which the players will join
    [SerializeField]
    [Header("The slots which the players will join")]
    public List<CharacterSelector> characterSlots;
    public Text levelTitle;

    /// <summary>
    /// ChangeSprite sets this image to one of the three start sprites below, chosen from slot 0's
    /// UI device.
    /// </summary>
    public Image startImage;
    /// <summary>
    /// Shown instead of startImage to non-master clients when online, because StartGame ignores
    /// non-master clients there.
    /// </summary>
    public Text masterClientChoosingText;
    public Sprite keyboardStartSprite;
    public Sprite xboxStartSprite;
    public Sprite ps4StartSprite;

    public GameObject BackLabel;

    /// <summary>
    /// Cached in Awake from this GameObject and used for the screen-wide RPCs below.
    /// </summary>
    public PhotonView PhotonView { get; set; }

    /// <summary>
    /// Fresh Character copies of every unlocked character in the database, built in Awake.
    /// </summary>
    public List<Character> AvaiableCharacters { get; set; }
    /// <summary>
    /// Blocks a second StartGame once a start is under way; online, OnCountdownStarted sets it on
    /// every client.
    /// </summary>
    public bool IsGameStarting { get; set; }

    /// <summary>
    /// A slot counts as playable when neither its disabled nor its locked screen is active. Returns
    /// true only if every playable slot has a character and is ready. If any playable slot has no
    /// character, the panel is hidden and false is returned. If a slot has a character but is not
    /// ready, false is returned and the panel is left as it was.
    /// </summary>
    public bool AllPlayersReady()
    {
        // Lets the menu go back to level select once no slot has a character selected;
        // LockCharacter sets the flag back to false.
        if (!characterSlots.Any(c => c.characterFrame.CharacterIsSelected))
            MenuManager.Instance.CanReturnToLevelSelect = true;

        //checks if any slot is player controllable and "Selected Character" is null(player didn't select a character)
        if (characterSlots.Where(s => !s.disabledScreen.activeSelf && !s.lockedScreen.activeSelf).Any(s => s.SelectedPlayerCharacter == null))
        {
            // The panel is hidden only in this branch, so it disappears as soon as a playable slot
            // loses or lacks a character.
            pressStartPanel.SetActive(false);
            return false;
        }

        //checks if any slot is player controllable and not all players are ready
        if (characterSlots.Where(s => !s.disabledScreen.activeSelf && !s.lockedScreen.activeSelf).Any(s => !s.PlayerReady))
            return false;

        //Get a list of all active player controllable slots
        var activeSlots = characterSlots.Where(s => !s.disabledScreen.activeSelf && !s.lockedScreen.activeSelf).ToList();

        if (activeSlots.Any(s => s.SelectedPlayerCharacter == null))
            return false;
        //In the case that there are no problems, open the "Press Start" message 
        pressStartPanel.SetActive(true);
        // Refreshes the start prompt each time the panel is shown, so it matches the current
        // controller and master-client role.
        ChangeSprite();
        return true; ;
    }

    /// <summary>
    /// Runs before Start, so the character list and the device event handlers exist before any slot
    /// is enabled.
    /// </summary>
    void Awake()
    {
        Instance = this;

        IsGameStarting = false;

        PhotonView = GetComponent<PhotonView>();

        GameManager.Instance.SynchronizeCharacters();
        //load all player characters
        List<Character> characters = GameManager.Instance.characterDatabase.Characters;
        AvaiableCharacters = new List<Character>();
        foreach (Character c in characters)
        {
            if (c.IsLocked)
                continue;
            // Locked characters are skipped, and each kept one is rebuilt as a new Character
            // object, so WasSelected changes made on this list are separate objects from the
            // database entries.
            AvaiableCharacters.Add(new Character(c.Id, c.CharacterName, c.CharacterId, c.Color, c.CharacterSprite, c.LockedCharacterSprite, c.AnimatorController, c.CheerController, c.IdleDisplayController));
            // Only unlocked database entries have their WasSelected flag cleared; locked ones keep
            // theirs.
            c.WasSelected = false;
        }
        // Both handlers return at once while connected to Photon, so hot-plugging only reassigns
        // slots offline.
        InputManager.OnDeviceAttached += OnDeviceAttached;
        InputManager.OnDeviceDetached += OnDeviceDetached;
    }

    void Start()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            UnlockSlots();
        else
            UnlockSlotsOnline();

        // Slot 0's event system becomes the global EventSystem.current, which
        // ReturnFocusToSlotButtons later selects into.
        EventSystem.current = characterSlots[0].characterFrame.myEventSystem;

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            if (GameManager.Instance.selectedCharacters.Count > 0)
            {

                // Earlier offline picks are restored in slot order: entry i goes to slot i, so
                // there must be no more entries than slots.
                for (int i = 0; i < GameManager.Instance.selectedCharacters.Count; i++)
                {
                    PlayerCharacter pc = GameManager.Instance.selectedCharacters[i];
                    CharacterSelector s = characterSlots[i];

                    s.SetPlayerName(pc.PlayerName);
                    Character toHigh = s.AvaiableCharacters.FirstOrDefault(c => c.Id == pc.Character.Id);
                    int charIndex = s.AvaiableCharacters.IndexOf(toHigh);

                    // CurrentIndex points at the earlier pick. SelectCharacter and then
                    // DeselectCharacter run on the frame before the slot's disabled screen is
                    // hidden.
                    s.CurrentIndex = charIndex;
                    s.characterFrame.SelectCharacter();
                    s.characterFrame.DeselectCharacter();
                    // Hiding the disabled screen makes the slot count as playable in
                    // AllPlayersReady.
                    s.disabledScreen.SetActive(false);
                }
            }
        }
        else
        {  
            // With no earlier online pick the method returns here, before pressStartPanel is
            // hidden.
            if (GameManager.Instance.SelectedPlayerCharacterOnline == null)
                return;
            // The cast requires the SlotId custom property to already hold an int when this scene
            // starts.
            int slotId = (int)PhotonNetwork.player.CustomProperties["SlotId"];
            CharacterSelector cs1 = characterSlots.FirstOrDefault(cs => cs.SlotIndex == slotId);
            if (cs1 != null)
            {
                cs1.SetPlayerName(GameManager.Instance.SelectedPlayerCharacterOnline.PlayerName);
                Character toHigh = cs1.AvaiableCharacters.FirstOrDefault(c => c.Id == GameManager.Instance.SelectedPlayerCharacterOnline.Character.Id);
                if (toHigh != null)
                    cs1.characterFrame.HighlightCharacterOnStart(toHigh.CharacterId);
            }
        }
        pressStartPanel.SetActive(false);
    }

    /// <summary>
    /// SlotId is read before the base call. Only the master client broadcasts DisableSlotOnline and
    /// shows the return-to-lobby popup, so the slot is cleared exactly once, on every client.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        int slotId = (int)otherPlayer.CustomProperties["SlotId"];
        base.OnPhotonPlayerDisconnected(otherPlayer);
        if (PhotonNetwork.isMasterClient)
        {
            PhotonView.RPC("DisableSlotOnline", PhotonTargets.All, slotId);
            OnPlayerLeftPopup(otherPlayer.NickName);
        }
    }

    /// <summary>
    /// Raised after leaving the Photon room. It leaves the lobby through SteamLobbyManager, flags
    /// the main menu to open its room list and loads the menu scene locally.
    /// </summary>
    public override void OnLeftRoom()
    {
        base.OnLeftRoom();
        SteamLobbyManager.Instance.LeaveSteamLobby();
        GameManager.Instance.LoadRoomListScreenOnStart = true;
        SceneManager.LoadScene("SCN_Main Menu");
    }

    /// <summary>
    /// Runs on every client. slotIndex is used directly as the characterSlots index, so list order
    /// must match the slot ids. A slot with a selected character first has OnCharacterSelected
    /// called on its frame. The slot is then disabled and readiness rechecked so the start panel
    /// updates for the remaining players.
    /// </summary>
    [PunRPC]
    public void DisableSlotOnline(int slotIndex)
    {
        CharacterSelector slot = characterSlots[slotIndex];
        if (slot.characterFrame.CharacterIsSelected)
            slot.characterFrame.OnCharacterSelected();
        slot.DisableSlot();
        AllPlayersReady();
    }

    // Callback when another player left the room. ONLY MASTERCLIENT NEED TO CALL THE RPC METHOD - LoadRoomLobby.
    public void OnPlayerLeftPopup(string playerName)
    {
        // Slot event systems are switched off and the menu module enabled so the popup receives
        // input. ReturnFocusToSlotButtons reverses both when the answer is no.
        characterSlots.ForEach(c => c.ToggleEventSystem(false));
        MenuManager.Instance.EnableModule();
        string text =LocalizationText.GetText("lblPlayer")+" "+ playerName +" "+LocalizationText.GetText("lblPlayerLeftReturnToLobby");
        // Yes broadcasts LoadRoomLobby to every client; no hands focus back to the slots.
        PopupManager.Instance.ToggleYesOrNoPopup(text
                                               , () => { PhotonView.RPC("LoadRoomLobby", PhotonTargets.All); }
                                               , ReturnFocusToSlotButtons);
    }

    [PunRPC]
    public void LoadRoomLobby()
    {
        // Each client flags the main menu to open the room lobby, then loads it through
        // PhotonNetwork.LoadLevel.
        GameManager.Instance.LoadRoomLobbyScreenOnStart = true;
        PhotonNetwork.LoadLevel("SCN_Main Menu");
    }

    /// <summary>
    /// Online, only the master client sees the start image and the others see the waiting text.
    /// With no UI device on slot 0 the keyboard sprite is used. Otherwise the device name picks the
    /// sprite, and a name that matches neither group leaves the current sprite unchanged.
    /// </summary>
    public void ChangeSprite()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            if (!PhotonNetwork.isMasterClient)
            {
                startImage.gameObject.SetActive(false);
                masterClientChoosingText.gameObject.SetActive(true);
            }
            else
            {
                startImage.gameObject.SetActive(true);
                masterClientChoosingText.gameObject.SetActive(false);
            }
        }
        if (characterSlots[0].Module.UiDevice == null)
        {
            startImage.sprite = keyboardStartSprite;
            return;
        }

        string controllerName = characterSlots[0].Module.UiDevice.Name;

        // Contains is case-sensitive, hence several spellings for each group; when a name matches
        // both groups, the first group wins.
        if (controllerName.Contains("XBox") || controllerName.Contains("Xbox") || controllerName.Contains("X box") || controllerName.Contains("Xbox360") || controllerName.Contains("Xbox 360"))
            startImage.sprite = xboxStartSprite;
        else if (controllerName.Contains("PS4") || controllerName.Contains("PlayStation") || controllerName.Contains("Playstation4") || controllerName.Contains("Playstation3"))
            startImage.sprite = ps4StartSprite;
    }

    /// <summary>
    /// Works offline only. It walks the slots, enables the first slot without input for the new
    /// device and renumbers the filled slots so input indexes stay consecutive in slot order.
    /// Example without keyboard-first: slots 0 and 2 filled and 1 empty gives slot 0 index 0, slot
    /// 1 enabled with index 1 and slot 2 renumbered to 2.
    /// </summary>
    public void OnDeviceAttached(InputDevice device)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
            return;
        if (!Prefs.Instance.KeyboardAsFirstPlayer)
        {
            int inputDeviceIndex = 0;

            bool wasXInputDeviceAdded = false;
            for (int i = 0; i < characterSlots.Count; i++)
            {
                CharacterSelector slot = characterSlots[i];

                if (slot.MyInput == null && !wasXInputDeviceAdded)
                {
                    slot.EnableSlot(inputDeviceIndex);
                    device.PlayerNumber = (PlayerNumber)i;
                    wasXInputDeviceAdded = true;
                    inputDeviceIndex++;
                }
                else if (slot.MyInput != null)
                {
                    slot.ChangeSlotInputNumber(inputDeviceIndex);
                    inputDeviceIndex++;
                }
            }
        }
        else
        {
            // Keyboard-first variant: slot 0 is skipped, device indexes start at 0 from slot 1,
            // and keyboard-numbered slots keep their number.
            int inputDeviceIndex = 0;

            bool wasXInputDeviceAdded = false;
            for (int i = 1; i < characterSlots.Count; i++)
            {
                CharacterSelector slot = characterSlots[i];

                if (slot.MyInput == null && !wasXInputDeviceAdded)
                {
                    slot.EnableSlot(inputDeviceIndex);
                    // In this branch the device takes the running input index rather than the slot
                    // position.
                    device.PlayerNumber = (PlayerNumber)inputDeviceIndex;
                    wasXInputDeviceAdded = true;
                    inputDeviceIndex++;
                }
                else if (slot.MyInput != null && slot.PlayerInputNumber != PlayerNumber.Keyboard)
                {
                    slot.ChangeSlotInputNumber(inputDeviceIndex);
                    inputDeviceIndex++;
                }
            }

        }


        // The slot whose input number now equals the device's player number shows its choose
        // label.
        CharacterSelector mainSlot = characterSlots.FirstOrDefault(cs => cs.PlayerInputNumber == device.PlayerNumber);
        if (mainSlot != null)
            mainSlot.characterFrame.labels.SetChoose();

        // Rechecked because a newly enabled slot has no character yet, which hides the start
        // panel.
        AllPlayersReady();        
    }

    /// <summary>
    /// Works offline only. It disables the slot bound to the removed device, then renumbers every
    /// slot that still has an input 0, 1, 2 and so on in slot order. Example: slots 0, 1 and 2 on
    /// devices 0, 1 and 2 with device 1 removed; once slot 1 has no input, slot 2 becomes 1.
    /// </summary>
    public void OnDeviceDetached(InputDevice device)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
            return;
        if (!Prefs.Instance.KeyboardAsFirstPlayer)
        {
            CharacterSelector characterSelectorToDisable = characterSlots.FirstOrDefault(cs => cs.PlayerInputNumber == device.PlayerNumber);
            // A device bound to no slot is ignored, and readiness is not rechecked.
            if (characterSelectorToDisable == null)
                return;
            characterSelectorToDisable.DisableSlot();

            IList<CharacterSelector> activeSelectors = characterSlots.Where(cs => cs.MyInput != null).ToList();
            for (int i = 0; i < activeSelectors.Count; i++)
            {
                CharacterSelector s = activeSelectors[i];
                s.ChangeSlotInputNumber(i);
            }
        }
        else
        {
            CharacterSelector characterSelectorToDisable = characterSlots.FirstOrDefault(cs => cs.PlayerInputNumber == device.PlayerNumber);
            if (characterSelectorToDisable == null)
                return;
            characterSelectorToDisable.DisableSlot();

            // Keyboard-numbered slots keep their number and are left out of the renumbering.
            IList<CharacterSelector> activeSelectors = characterSlots.Where(cs => cs.MyInput != null && cs.PlayerInputNumber != PlayerNumber.Keyboard).ToList();
            for (int i = 0; i < activeSelectors.Count; i++)
            {
                CharacterSelector s = activeSelectors[i];
                s.ChangeSlotInputNumber(i);
            }
        }

        AllPlayersReady();
    }

    /// <summary>
    /// Offline, it copies each slot's character and player number into GameManager in slot order,
    /// checks two team achievements and loads the level. Online, the master client starts the
    /// synchronized countdown instead.
    /// </summary>
    public void StartGame()
    {
        //Works only if offline or is connected and is master client
        if (PhotonNetwork.connectionState == ConnectionState.Connected && !PhotonNetwork.isMasterClient)
            return;

        if (IsGameStarting)
            return;
        AudioManager.Instance.PlayEvent("Start_Game", gameObject);
        IsGameStarting = true;
        // Cleared first so the lists hold only this start's picks; slots without a character are
        // skipped.
        GameManager.Instance.selectedCharacters.Clear();
        GameManager.Instance.playersNumbers.Clear();
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            foreach (CharacterSelector s in characterSlots.Where(s => s.SelectedPlayerCharacter != null))
            {
                GameManager.Instance.selectedCharacters.Add(s.SelectedPlayerCharacter);
                GameManager.Instance.playersNumbers.Add(s.Module.playerNumber);
            }

            // check for achievements

            if (GameManager.Instance.selectedCharacters.Exists(x => x.Character.CharacterName == "lblTrainer"))
            {
                if (GameManager.Instance.selectedCharacters.Exists(x => x.Character.CharacterName == "lblBabuskha"))
                {
                    if (GameManager.Instance.selectedCharacters.Exists(x => x.Character.CharacterName == "lblMidgetOgre"))
                    {
                        if (GameManager.Instance.selectedCharacters.Exists(x => x.Character.CharacterName == "lblBlacksmith"))
                        {
                            // Reached only when all four named characters were picked in the same
                            // start; the nested checks are an AND of four Exists tests.
                            AchievementController GMAchievements = GameManager.Instance.GetComponent<AchievementController>();
                            GMAchievements.UnlockAchievement(AchievementConstants.ACH_FEAT_MUSCLE_POWER);
                        }
                    }
                }
            }

            // Second team achievement, with the same all-four rule on a different set of names.
            if (GameManager.Instance.selectedCharacters.Exists(x => x.Character.CharacterName == "lblGypsy"))
            {
                if (GameManager.Instance.selectedCharacters.Exists(x => x.Character.CharacterName == "lblWaitress"))
                {
                    if (GameManager.Instance.selectedCharacters.Exists(x => x.Character.CharacterName == "lblPrincess"))
                    {
                        if (GameManager.Instance.selectedCharacters.Exists(x => x.Character.CharacterName == "lblBlacksmith"))
                        {
                            AchievementController GMAchievements = GameManager.Instance.GetComponent<AchievementController>();
                            GMAchievements.UnlockAchievement(AchievementConstants.ACH_FEAT_GIRL_POWER);
                        }
                    }
                }
            }

            // load intro cinematic for first level

            if (GameManager.Instance.SelectedLevelName == "NB_00_ST_L0")
            {
                // The first level's name sends play to the intro cinematic scene instead of the
                // level itself; a SceneLoader must exist in the scene.
                FindObjectOfType<SceneLoader>().StartLoading("SCN_IntroCinematics");
            }
            else
            {
                FindObjectOfType<SceneLoader>().StartLoading(GameManager.Instance.SelectedLevelName);
            }
        }
        else
        {
            // The RPC also reaches the master, so it runs the same countdown as every other
            // client.
            PhotonView.RPC("OnCountdownStarted", PhotonTargets.All);
        }
    }

    /// <summary>
    /// Runs on every client. It marks the game as starting, hands this client's own slot pick to
    /// GameManager and starts a 3-second countdown. Only the master sets the room's LevelName
    /// property.
    /// </summary>
    [PunRPC]
    public void OnCountdownStarted()
    {
        IsGameStarting = true;
        int mySlotId = (int)PhotonNetwork.player.CustomProperties["SlotId"];
        CharacterSelector mySlot = characterSlots[mySlotId];
        if (PhotonNetwork.isMasterClient)
            PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "LevelName", "IN-GAME" } });
        // The local slot must have a selected character, since the next line writes that pick's
        // PlayerName.
        GameManager.Instance.SelectedPlayerCharacterOnline = mySlot.SelectedPlayerCharacter;
        GameManager.Instance.SelectedPlayerCharacterOnline.PlayerName = mySlot.PlayerName;
        StartCoroutine(StartGameOnline(3));
    }

    /// <summary>
    /// Disables local slot input and shows one countdown message per second, then a Loading
    /// message. After one more second only the master sends LoadLevelOnline, so with seconds = 3
    /// the load is requested about 4 seconds after the countdown starts.
    /// </summary>
    private IEnumerator StartGameOnline(int seconds)
    {
        int mySlotId = (int)PhotonNetwork.player.CustomProperties["SlotId"];
        CharacterSelector mySlot = characterSlots[mySlotId];
        mySlot.ToggleEventSystem(false);
        MenuManager.Instance.EnableModule();
        int time = seconds;
        while (time > 0)
        {
            string text = "GAME STARTS IN " + time + " SECONDS...";

            MenuManager.Instance.ToggleWaitingScreen(text, true);
            yield return new WaitForSeconds(1);
            time--;
        }
        MenuManager.Instance.ToggleWaitingScreen("Loading", true);

        yield return new WaitForSeconds(1);
        if (PhotonNetwork.isMasterClient)
            PhotonView.RPC("LoadLevelOnline", PhotonTargets.All);
    }

    [PunRPC]
    public void LoadLevelOnline()
    {
        // Every client checks the achievements against all slots' picks, not only its own, before
        // loading.
        List<PlayerCharacter> chosen = characterSlots.Where(s => s.SelectedPlayerCharacter != null).Select(s => s.SelectedPlayerCharacter).ToList();
        if (chosen.Exists(x => x.Character.CharacterName == "lblTrainer"))
        {
            if (chosen.Exists(x => x.Character.CharacterName == "lblBabuskha"))
            {
                if (chosen.Exists(x => x.Character.CharacterName == "lblMidgetOgre"))
                {
                    if (chosen.Exists(x => x.Character.CharacterName == "lblBlacksmith"))
                    {
                        AchievementController GMAchievements = GameManager.Instance.GetComponent<AchievementController>();
                        GMAchievements.UnlockAchievement(AchievementConstants.ACH_FEAT_MUSCLE_POWER);
                    }
                }
            }
        }

        if (chosen.Exists(x => x.Character.CharacterName == "lblGypsy"))
        {
            if (chosen.Exists(x => x.Character.CharacterName == "lblWaitress"))
            {
                if (chosen.Exists(x => x.Character.CharacterName == "lblPrincess"))
                {
                    if (chosen.Exists(x => x.Character.CharacterName == "lblBlacksmith"))
                    {
                        AchievementController GMAchievements = GameManager.Instance.GetComponent<AchievementController>();
                        GMAchievements.UnlockAchievement(AchievementConstants.ACH_FEAT_GIRL_POWER);
                    }
                }
            }
        }
        // Uses the same intro-cinematic routing as the offline path, but loads through Photon.
        if (GameManager.Instance.SelectedLevelName == "NB_00_ST_L0")
        {
            PhotonNetwork.LoadLevel("SCN_IntroCinematics");
        } 
        else
        {
           PhotonNetwork.LoadLevel(GameManager.Instance.SelectedLevelName);
        }
                  
    }

    /// <summary>
    /// Online setup: the master marks the room's GameStatus, every slot's input number is reset to
    /// Unassigned, and only the local player's slot, found by SlotId, is enabled. SetSlotIndex is
    /// then broadcast so every client tags that slot with its index.
    /// </summary>
    public void UnlockSlotsOnline()
    {
        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "GameStatus", "In-game" } });
        }
        foreach (CharacterSelector s in characterSlots)
        {
            s.PlayerInputNumber = PlayerNumber.Unassigned;
        }
        int mySlotId = (int)PhotonNetwork.player.CustomProperties["SlotId"];

        if (Prefs.Instance.KeyboardAsFirstPlayer)
        {
            characterSlots[mySlotId].EnableSlot(4);
        }
        else
        {
            // Without the keyboard-first preference the slot uses input 0 when any device is
            // attached, and otherwise the same value used in the keyboard-first branch.
            characterSlots[mySlotId].EnableSlot(InputManager.Devices.Any() ? 0 : 4);
        }
        characterSlots[mySlotId].PhotonView.RPC("SetSlotIndex", PhotonTargets.All, mySlotId);
    }

    /// <summary>
    /// Offline setup: binds attached devices to slots in order. Keyboard-first reserves slot 0 and
    /// shifts devices by one, so with two devices slot 1 gets device 0 and slot 2 gets device 1.
    /// Otherwise slot i gets device i, and slots beyond the device count are not enabled.
    /// </summary>
    public void UnlockSlots()
    {
        // With no devices the loop never runs, so SetSlotIndex is skipped and at most slot 0 is
        // enabled, for keyboard-first.
        if (!InputManager.Devices.Any())
        {
            if (Prefs.Instance.KeyboardAsFirstPlayer)
                characterSlots[0].EnableSlot(4);
            return;
        }
        for (int i = 0; i < characterSlots.Count; i++)
        {
            CharacterSelector s = characterSlots[i];
            s.SetSlotIndex(i);
            if (Prefs.Instance.KeyboardAsFirstPlayer)
            {
                if (i == 0)
                    s.EnableSlot(4);
                else
                {
                    int index = i - 1;
                    if (index < InputManager.Devices.Count)
                    {
                        // Device player numbers are set here, which lets OnDeviceDetached later
                        // find a device's slot by matching PlayerNumber.
                        InputManager.Devices[index].PlayerNumber = (PlayerNumber)index;
                        s.EnableSlot(index);
                    }
                }
            }
            else
            {
                if (i < InputManager.Devices.Count)
                {
                    InputManager.Devices[i].PlayerNumber = (PlayerNumber)i;
                    s.EnableSlot(i);
                }
            }
        }
    }

    /// <summary>
    /// Reverses OnPlayerLeftPopup. It selects slot 0's frame in the global event system, disables
    /// the menu module and re-enables every slot's event system. It then calls PopUpDown on each
    /// slot and restores each slot's last selected object.
    /// </summary>
    public void ReturnFocusToSlotButtons()
    {
        GameObject sceleton = characterSlots[0].characterFrame.gameObject;
        EventSystem.current.SetSelectedGameObject(sceleton);
        MenuManager.Instance.DisableModule();
        characterSlots.ForEach(c => c.ToggleEventSystem(true));
        characterSlots.ForEach(c => c.PopUpDown());
        characterSlots.ForEach(c => c.SlotEventSystem.SetSelectedGameObject(c.SlotEventSystem.lastObject));
    }

    /// <summary>
    /// Marks a picked character as taken for every other slot whose locked screen is off. The copy
    /// with the same Id in each slot's list gets WasSelected, and a slot currently showing that
    /// character switches to the locked sprite. It also stops the menu returning to level select.
    /// </summary>
    public void LockCharacter(int slotIndex, Character character)
    {
        MenuManager.Instance.CanReturnToLevelSelect = false;

        character.WasSelected = true;
        foreach (CharacterSelector s in characterSlots.Where(s => s.SlotIndex != slotIndex && !s.lockedScreen.activeSelf))
        {
            Character checkCharacter = s.AvaiableCharacters.FirstOrDefault(c => c.Id == character.Id);
            if (checkCharacter != null)
                checkCharacter.WasSelected = true;
            if (s.AvaiableCharacters[s.CurrentIndex].Id == character.Id)
            {
                s.characterImage.sprite = s.AvaiableCharacters[s.CurrentIndex].LockedCharacterSprite;
                // Both triggers are reset before Locked is set, so a pending Open trigger cannot
                // fire after it.
                s.CharRenderer.GetComponent<Animator>().ResetTrigger("Locked");
                s.CharRenderer.GetComponent<Animator>().ResetTrigger("Open");
                s.CharRenderer.GetComponent<Animator>().SetTrigger("Locked");
            }
        }
    }

    /// <summary>
    /// Inverse of LockCharacter, covering every slot whose locked screen is off, the releasing slot
    /// included. It clears WasSelected and switches any slot showing the character back to its
    /// normal sprite with the Open trigger. CanReturnToLevelSelect is left alone; AllPlayersReady
    /// sets it once no slot has a selection.
    /// </summary>
    public void UnlockCharacter(int slotIndex, Character character)
    {
        foreach (CharacterSelector s in characterSlots.Where(s => !s.lockedScreen.activeSelf))
        {
            Character checkCharacter = s.AvaiableCharacters.FirstOrDefault(c => c.Id == character.Id);
            if (checkCharacter != null)
                checkCharacter.WasSelected = false;
            if (s.AvaiableCharacters[s.CurrentIndex].Id == character.Id)
            {
                s.characterImage.sprite = s.AvaiableCharacters[s.CurrentIndex].CharacterSprite;
                s.CharRenderer.GetComponent<Animator>().ResetTrigger("Locked");
                s.CharRenderer.GetComponent<Animator>().ResetTrigger("Open");
                s.CharRenderer.GetComponent<Animator>().SetTrigger("Open");
            }
        }
    }
}
