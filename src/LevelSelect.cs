/*
 * Drives the level-select screen as a scene singleton. It keeps the current realm, level and
 * preview, slides the master panel between the three realm positions with DOTween, and locks input
 * while sliding or while a non-host waits. Flag buttons call into it on selection, LevelPreview
 * writes the chosen level into it, and its RPCs mirror highlights and the level choice from the
 * host to every player. Cancel input in Update is routed by connection state, and SelectLevel
 * sends play on to character select or the room lobby through the main menu scene.
 */
using DG.Tweening;
using Photon;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelSelect : PunBehaviour
{
    [Header("Scroll tween and camera resize")]
    public RectTransform masterPanelTr;
    /// <summary>
    /// Set in Awake; flag buttons and the preview reach the screen through it.
    /// </summary>
    public static LevelSelect Instance { get; set; }
    public UniversalInputModule Module { get; set; }
    public PhotonView PhotonView { get; set; }
    public LevelPreview Preview { get; set; }
    public float nooblandXPosition;
    public float trollmeriaXPosition;
    public float punsylvaniaXPosition;
    public GameObject arrowHighlight;
    public bool IsTweening { get; set; }
    public Realm CurrentRealm { get; set; }
    public string CurrentLevelName { get; set; }
    public string CurrentCanonicalName { get; set; }
    public int CurrentLevelIndex { get; set; }
    public int CurrentLevelFlagIndex { get; set; }
    public Sprite CurrentImagePreview { get; set; }
    public LevelButton CurrentSelectedLevel { get { return EventSystem.current.currentSelectedGameObject.GetComponent<LevelButton>(); } }
    /// <summary>
    /// Uses CurrentLevelIndex as a position in the current realm's flag list, not as a match on a
    /// flag's levelIndex field, so it relies on list order matching those indices; for example
    /// realm Trollmeria with index 3 gives TrollmeriaFlags[3].
    /// </summary>
    public LevelButton ChosenLevel
    {
        get
        {
            List<LevelButton> flags = GetRealmFlags(CurrentRealm);
            return flags[CurrentLevelIndex];
        }
    }
    public LevelButton PreviousSelectedLevel { get; set; }

    public string CurrentScene { get { return SceneManager.GetActiveScene().name; } }

    public GameObject waitForMasterClientScreen;
    LevelUnlocker _unlocker;

    private void Awake()
    {
        Instance = this;
        PhotonView = GetComponent<PhotonView>();
        Preview = GetComponent<LevelPreview>();
        Module = EventSystem.current.GetComponent<UniversalInputModule>();
        _unlocker = GetComponent<LevelUnlocker>();

        // With the keyboard set as first player the UI input module reads InputTwo, otherwise
        // InputOne.
        Module.playerNumber = Prefs.Instance.KeyboardAsFirstPlayer ? PlayerNumber.InputTwo : PlayerNumber.InputOne;
    }

    private void Start()
    {
        // Clears the challenge, branch and tutorial flags on entry; LoadCharacterSelect sets the
        // first two again once a level is chosen.
        GameManager.Instance.IsChallengeLevel = false;
        GameManager.Instance.IsBranchLevel = false;
        Prefs.Instance.TutorialPlayed = false;

        ShowWaitingForMasterClientScreen();
        BlockNonMasterClientInput();
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        base.OnPhotonPlayerDisconnected(otherPlayer);

        // Drops the RPCs the leaving player buffered so players who join later do not replay them;
        // only the host shows the popup, whose OK sends LoadOnlineJoin to everyone so the whole
        // room leaves.
        PhotonNetwork.RemoveRPCs(otherPlayer);

        if (PhotonNetwork.isMasterClient)
        {
            OnPlayerLeftPopup(otherPlayer.NickName);
        }
    }

    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        base.OnMasterClientSwitched(newMasterClient);

        // Every client recomputes its lock for the new host; the client that became host then
        // unlocks its input and hides the wait screen.
        BlockNonMasterClientInput();
        if (PhotonNetwork.player.ID == newMasterClient.ID)
        {
            UnblockInput();
            waitForMasterClientScreen.SetActive(false);
        }
    }

    public override void OnLeftRoom()
    {
        base.OnLeftRoom();

        // Reached after LeaveRoom; the flag tells the main menu to open the online join screen.
        SteamLobbyManager.Instance.LeaveSteamLobby();
        GameManager.Instance.LoadOnlineJoinOnStart = true;
        PhotonNetwork.LoadLevel("SCN_Main Menu");
    }

    public void OnPlayerLeftPopup(string playerName)
    {
        string message = LocalizationText.GetText("lblPlayer") + " " + playerName + LocalizationText.GetText("lblPlayerLeftReturnToLobby");
        PopupManager.Instance.ToggleOkPopup(message, () => PhotonView.RPC("LoadOnlineJoin", PhotonTargets.All)); 
    }

    public void Update()
    {
        if(GameManager.Instance.IsLoading)
             return;

        // Cancel is handled by connection state. Offline it returns to the main menu. The host
        // gets a leave-room prompt, or confirms an open OK popup instead. Connected outside a
        // room, it offers going back to hosting. A non-host in a room gets a leave prompt. Every
        // branch except the last does nothing while the preview is open, so cancel there only
        // closes the preview below.
        if (Module.UiKeyboardCancelInput() || Module.UiCancelInput(Module.UiDevice) || Module.UiKeyboardCancelEscapeInput())
        {
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                if (!Preview.previewScreen.activeInHierarchy)
                {
                    SceneManager.LoadScene("SCN_Main Menu");
                }
            }
            else if (PhotonNetwork.isMasterClient)
            {
                if (!Preview.previewScreen.activeInHierarchy)
                {
                    if (PopupManager.Instance.OkPopupIsActive)
                    {
                        PopupManager.Instance.Ok();
                        return;
                    }

                    string message = LocalizationText.GetText("lblLeaveRoom");
                    // Captured before the popup takes focus so that choosing No puts the selection
                    // back on the same flag.
                    GameObject levelGo = EventSystem.current.currentSelectedGameObject;

                    PopupManager.Instance.ToggleYesOrNoPopup(message, () => PhotonView.RPC("LoadOnlineJoin", PhotonTargets.All), () => EventSystem.current.SetSelectedGameObject(levelGo));
                }
            }
            else if (PhotonNetwork.room == null)
            {
                if (!Preview.previewScreen.activeInHierarchy)
                {
                    string errorMessage = LocalizationText.GetText("lblLeavingLvlSelectToHost");
                    GameObject levelGo = EventSystem.current.currentSelectedGameObject;

                    PopupManager.Instance.ToggleYesOrNoPopup(errorMessage, () =>
                    {
                        GameManager.Instance.LoadHostScreenOnStart = true;
                        PhotonNetwork.LoadLevel("SCN_Main Menu");
                    },
                    () => EventSystem.current.SetSelectedGameObject(levelGo));
                }
            }
            else if (PhotonNetwork.room != null)
            {
                // A non-host's input is locked, so it is unlocked to let the popup be answered; No
                // calls BlockNonMasterClientInput to lock it again.
                UnblockInput();

                string message = LocalizationText.GetText("lblLeavingRoom");
                PopupManager.Instance.ToggleYesOrNoPopup(message, LeaveRoom, BlockNonMasterClientInput);
            }
        }

        if (Preview.previewScreen.activeSelf)
        {
            if (Module.UiKeyboardCancelInput() || Module.UiCancelInput(Module.UiDevice) || Module.UiKeyboardCancelEscapeInput())
            {
                // Empty names and a null button close the preview with the default sprite, and
                // focus goes back to the last selected flag.
                Preview.ToggleLevelPreview(string.Empty, string.Empty, CurrentRealm, CurrentLevelIndex, null);
            }
        }
    }

    public GameObject GetLastPlayedLevelGo()
    {
        List<LevelButton> flags;
        // Default result when the remembered level is not among the realm's flags.
        GameObject lastPlayedLevelGo = _unlocker.NooblandFlags[0].gameObject;

        Realm lastRealm = Prefs.Instance.LastPlayedRealm;
        int levelIndex = Prefs.Instance.LastPlayedLevel;
        // Any keeps the normal-mode values read above; Hardcore has its own remembered realm and
        // level.
        GameMode mode = GameManager.Instance.SelectedGameMode;

        switch (mode)
        {
            case GameMode.Any:
                break;
            case GameMode.Normal:
                lastRealm = Prefs.Instance.LastPlayedRealm;
                levelIndex = Prefs.Instance.LastPlayedLevel;
                break;
            case GameMode.Hardcore:
                lastRealm = Prefs.Instance.LastPlayedRealmHardcore;
                levelIndex = Prefs.Instance.LastPlayedLevelHardcore;
                break;
        }

        flags = GetRealmFlags(lastRealm);

        // Matched on the flag's levelIndex field, unlike ChosenLevel, which indexes the list.
        var lastLevel = flags.FirstOrDefault(l => l.levelIndex == levelIndex);

        if (lastLevel == null)
            return lastPlayedLevelGo;

        // An inactive remembered flag falls back to the highest-indexed active main-path flag in
        // the same realm; for example active main-path indices 1, 2 and 4 give the flag with index
        // 4.
        if (!lastLevel.gameObject.activeSelf)
        {
            var availableLevels = flags.Where(lb => lb.gameObject.activeSelf && lb.IsMainPathLevel).OrderBy(lb => lb.levelIndex).ToList();

            // With no such flag in Trollmeria or Punsylvania, the previous realm's list is
            // searched for the same levelIndex, else position 17 is used; for example Punsylvania
            // level 5 gives the Trollmeria flag whose levelIndex is 5.
            if (!availableLevels.Any())
            {
                int levelIndexFound = 17;
                if (lastRealm == Realm.Trollmeria)
                {
                    for (int i = 0; i < _unlocker.NooblandFlags.Count; i++)
                    {
                        if (_unlocker.NooblandFlags[i].levelIndex == levelIndex)
                        {
                            levelIndexFound = i;
                            break;
                        }
                    }

                    return _unlocker.NooblandFlags[levelIndexFound].gameObject;
                }
                if (lastRealm == Realm.Punsylvania)
                {
                    for (int i = 0; i < _unlocker.TrollmeriaFlags.Count; i++)
                    {
                        if (_unlocker.TrollmeriaFlags[i].levelIndex == levelIndex)
                        {
                            levelIndexFound = i;
                            break;
                        }
                    }
                    return _unlocker.TrollmeriaFlags[levelIndexFound].gameObject;
                }
            }
            LevelButton availableLevel = availableLevels[availableLevels.Count - 1];
            return availableLevel.gameObject;
        }
        return lastLevel.gameObject;
    }

    [PunRPC]
    public void LoadRoomLobby()
    {
        // Stores the chosen level and the last-played realm and level, then flags the main menu to
        // open the room lobby.
        GameManager.Instance.SetLevel(CurrentLevelName, CurrentCanonicalName, (int)CurrentRealm, CurrentLevelIndex);

        Prefs.Instance.LastPlayedRealm = CurrentRealm;
        Prefs.Instance.LastPlayedLevel = CurrentLevelIndex;

        GameManager.Instance.LoadRoomLobbyScreenOnStart = true;
        PhotonNetwork.LoadLevel("SCN_Main Menu");
    }

    [PunRPC]
    public void LoadOnlineJoin() // all
    {
        LeaveRoom();
    }

    public void LeaveRoom()
    {
        // The slot id is reset before leaving; OnLeftRoom then finishes by loading the main menu.
        GameManager.Instance.ResetSlotId();
        PhotonNetwork.LeaveRoom();
    }

    public void ShowWaitingForMasterClientScreen()
    {
        if (PhotonNetwork.room == null)
            return;

        // Shown for every connected player in a room, then hidden again for the host.
        waitForMasterClientScreen.SetActive(PhotonNetwork.connectionState == ConnectionState.Connected);
        if (PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.isMasterClient)
        {
            waitForMasterClientScreen.SetActive(false);
        }
    }

    public void BlockNonMasterClientInput()
    {
        // Outside a room nothing waits on a host, so input is always free.
        if (PhotonNetwork.room == null)
        {
            Module.LockAllInputs = false;
            return;
        }

        Module.LockAllInputs = PhotonNetwork.connectionState == ConnectionState.Connected && !PhotonNetwork.isMasterClient;
    }

    public void UnlockInput()
    {
        // Completion callback of the panel tween: clears IsTweening and the left and right locks
        // set in TweenPanel. It leaves LockAllInputs alone; UnblockInput clears that.
        IsTweening = false;
        Module.LockLeftInput = false;
        Module.LockRightInput = false;
    }

    public void UnblockInput()
    {
        Module.LockAllInputs = false;
    }

    public void HighlightLevel(GameObject go)
    {
        int viewId = go.GetComponent<PhotonView>().viewID;
        // Sent only to the other players, with false, so their selection follows the host's
        // without snapping the panel.
        PhotonView.RPC("OnLevelHighlighted", PhotonTargets.Others, viewId, false);
    }

    public void HighlightLastPlayedLevel()
    {
        var lastPlayedLevelGo = GetLastPlayedLevelGo();
        // Offline or outside a room, the flag is selected and the panel snapped here. An online
        // host sends the flag to all players instead, with panel snapping on. A non-host does
        // nothing and waits for that RPC.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected ||
            PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.room == null)
        {
            EventSystem.current.SetSelectedGameObject(lastPlayedLevelGo);

            switch (lastPlayedLevelGo.GetComponent<LevelButton>().realm)
            {
                case Realm.Noobland:
                    ChangeInitialPanelPositions(nooblandXPosition);
                    break;
                case Realm.Trollmeria:
                    ChangeInitialPanelPositions(trollmeriaXPosition);
                    break;
                case Realm.Punsylvania:
                    ChangeInitialPanelPositions(punsylvaniaXPosition);
                    break;
            }
        }
        else if (PhotonNetwork.isMasterClient)
        {
            int viewId = lastPlayedLevelGo.GetComponent<PhotonView>().viewID;
            PhotonView.RPC("OnLevelHighlighted", PhotonTargets.All, viewId, true);
        }
    }

    [PunRPC]
    public void OnLevelHighlighted(int levelViewId, bool changePanelPositionOnStart)
    {
        LevelButton levelButton = PUN_PhotonObjectFinder.FindViewWithComponent<LevelButton>(levelViewId);
        // Calls the button's OnSelect directly with a built event that names the button as
        // selectedObject.
        levelButton.OnSelect(new BaseEventData(EventSystem.current) { selectedObject = levelButton.gameObject });

        if (changePanelPositionOnStart)
        {
            switch (levelButton.realm)
            {
                case Realm.Noobland:
                    ChangeInitialPanelPositions(nooblandXPosition);
                    break;
                case Realm.Trollmeria:
                    ChangeInitialPanelPositions(trollmeriaXPosition);
                    break;
                case Realm.Punsylvania:
                    ChangeInitialPanelPositions(punsylvaniaXPosition);
                    break;
            }
        }
    }

    public List<LevelButton> GetRealmFlags(Realm realm)
    {
        // Returns null for any realm other than the three.
        List<LevelButton> flags = null;

        switch (realm)
        {
            case Realm.Noobland:
                flags = _unlocker.NooblandFlags;
                break;
            case Realm.Trollmeria:
                flags = _unlocker.TrollmeriaFlags;
                break;
            case Realm.Punsylvania:
                flags = _unlocker.PunsylvaniaFlags;
                break;
        }
        return flags;
    }

    public void TweenPanel()
    {
        // Needs both a current and a previous flag to know which way to slide.
        if (CurrentSelectedLevel == null || PreviousSelectedLevel == null)
            return;

        if(PhotonNetwork.room == null && PhotonNetwork.connectionState == ConnectionState.Connected && CurrentSelectedLevel.realm != PreviousSelectedLevel.realm)
            return;

        // Only neighbouring realms slide: Noobland and Trollmeria, or Trollmeria and Punsylvania.
        // Each slide locks left and right input for its 1.5 seconds until UnlockInput runs. A jump
        // between Noobland and Punsylvania leaves the panel where it is.
        if (CurrentSelectedLevel.realm == Realm.Noobland && PreviousSelectedLevel.realm == Realm.Trollmeria)
        {
            Module.LockRightInput = true;
            Module.LockLeftInput = true;
            RealmCameraTween(nooblandXPosition, 1.5f);
        }
        else if (CurrentSelectedLevel.realm == Realm.Trollmeria && PreviousSelectedLevel.realm == Realm.Noobland)
        {
            Module.LockLeftInput = true;
            Module.LockRightInput = true;
            RealmCameraTween(trollmeriaXPosition, 1.5f);
        }
        else if (CurrentSelectedLevel.realm == Realm.Trollmeria && PreviousSelectedLevel.realm == Realm.Punsylvania)
        {
            Module.LockRightInput = true;
            Module.LockLeftInput = true;
            RealmCameraTween(trollmeriaXPosition, 1.5f);
        }
        else if (CurrentSelectedLevel.realm == Realm.Punsylvania && PreviousSelectedLevel.realm == Realm.Trollmeria)
        {
            Module.LockLeftInput = true;
            Module.LockRightInput = true;
            RealmCameraTween(punsylvaniaXPosition, 1.5f);
        }
    }

    public void ChangeInitialPanelPositions(float xposition)  // changes the initial position of master panel so that it isnt always centered at noobland flags
    {
        // Sets the position at once, with no tween.
        masterPanelTr.localPosition = new Vector3(xposition, masterPanelTr.localPosition.y, masterPanelTr.localPosition.z);
    }

    public void RealmCameraTween(float xposition, float duration)
    {
        // Stays true until the tween's OnComplete calls UnlockInput, and flag buttons start no new
        // slide while it is set.
        IsTweening = true;

        masterPanelTr.DOLocalMoveX(xposition, duration).OnComplete(UnlockInput);
        AudioManager.Instance.PlayEvent("Change_Kingdom", gameObject);
    }

    public void ChangeArrowPosition(Transform tr)
    {
        arrowHighlight.transform.SetParent(tr);
        // Zeroing the anchored position puts the arrow on its new parent's anchor.
        arrowHighlight.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
    }

    public void SelectLevel()
    {
        GameManager.Instance.SetLevel(CurrentLevelName, CurrentCanonicalName, (int)CurrentRealm, CurrentLevelIndex);

        // Offline goes straight to character select. In a room, every player gets
        // LoadCharacterSelectOnline before the main menu scene loads. Connected without a room, it
        // opens the room lobby.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            LoadCharacterSelect();
        }
        else if (PhotonNetwork.room != null)
        {
            PhotonView.RPC("LoadCharacterSelectOnline", PhotonTargets.All);

            PhotonNetwork.LoadLevel("SCN_Main Menu");
        }
        else
        {
            LoadRoomLobby();
        }
    }

    private void SetLastLevelAndRealm()
    {
        GameMode mode = GameManager.Instance.SelectedGameMode;
        // Any mode writes nothing, so no last-played level is kept for it.
        switch (mode)
        {
            case GameMode.Any:
                break;
            case GameMode.Normal:
                Prefs.Instance.LastPlayedRealm = CurrentRealm;
                Prefs.Instance.LastPlayedLevel = CurrentLevelIndex;
                break;
            case GameMode.Hardcore:
                Prefs.Instance.LastPlayedRealmHardcore = CurrentRealm;
                Prefs.Instance.LastPlayedLevelHardcore = CurrentLevelIndex;
                break;
        }
    }

    public void LoadCharacterSelect()
    {
        GameManager.Instance.LoadCharacterScreenOnStart = true;
        SetLastLevelAndRealm();

        // Challenge takes precedence over branch when a flag has both set; a main-path level
        // clears both flags.
        if (ChosenLevel.isChallengeLevel)
        {
            GameManager.Instance.IsChallengeLevel = true;
            GameManager.Instance.IsBranchLevel = false;
        }
        else if (ChosenLevel.isBranchLevel)
        {
            GameManager.Instance.IsChallengeLevel = false;
            GameManager.Instance.IsBranchLevel = true;
        }
        else
        {
            GameManager.Instance.IsChallengeLevel = false;
            GameManager.Instance.IsBranchLevel = false;
        }

        // Loads the main menu through the scene's SceneLoader rather than by a direct scene load.
        FindObjectOfType<SceneLoader>().StartLoading("SCN_Main Menu");
    }

    [PunRPC]
    public void LoadCharacterSelectOnline()
    { 
        if (ChosenLevel.isChallengeLevel)
        {
            GameManager.Instance.IsChallengeLevel = true;
            GameManager.Instance.IsBranchLevel = false;
        }
        else if (ChosenLevel.isBranchLevel)
        {
            GameManager.Instance.IsChallengeLevel = false;
            GameManager.Instance.IsBranchLevel = true;
        }
        else
        {
            GameManager.Instance.IsChallengeLevel = false;
            GameManager.Instance.IsBranchLevel = false;
        }

        // Runs on every client in the room; last-played values go to the normal-mode prefs
        // whatever mode is selected.
        GameManager.Instance.WasLobbyPreviousScreen = false;
        GameManager.Instance.LoadCharacterScreenOnStart = true;

        GameManager.Instance.SetLevel(CurrentLevelName, CurrentCanonicalName, (int)CurrentRealm, CurrentLevelIndex);

        Prefs.Instance.LastPlayedRealm = CurrentRealm;
        Prefs.Instance.LastPlayedLevel = CurrentLevelIndex;
    }
}
