/*
 * Runs a level's intro cutscene. A ghost appears, talks through four message groups, flies to the
 * teddy bear and wakes it. The level's interactables, graves and fogs stay locked until the scene
 * ends. Start reads Prefs.TutorialPlayed and either unlocks everything at once or plays the scene.
 * Steps are chained through the tutorial popup's action, which runs the next step when the player
 * finishes a message group. Offline each step starts locally. Online only the master client moves
 * the scene on, and it broadcasts each step by Photon RPC so every client plays it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TeddyBearIntro : MonoBehaviour {
    /// <summary>
    /// Stage values are sent over RPC as ints, so their order matters: 2 is MoveToTeddy and 3 is
    /// Leaving.
    /// </summary>
    private enum CinematicStages {
        HeroSpawn,
        HeroTalk,
        MoveToTeddy,
        Leaving,
        None
    }

    public TutorialPopup _tutorialPopup;
    public GhostExpressions ghost;

    public Fog[] fogs;
    public InteractableObject[] interactables;
    public GameObject[] locks;
    public Grave[] graves;
    public EggIten[] eggs;
    public ZombieBear teddyBear;

    [Header("Hero Messages")]
    public GhostMessages[] ghostMessages;

    private CinematicStages currentStage;

    /// <summary>
    /// _messagesIndex selects the ghostMessages group (0–3) and the HeroTalk branch.
    /// _ghostTalkIndex counts popup callbacks within group 1.
    /// </summary>
    private int _messagesIndex;
    private int _ghostTalkIndex;

    public PhotonView PhotonView { get; set; }

    void Awake()
    {
        PhotonView=GetComponent<PhotonView>();
    }

    // Use this for initialization
    void Start() {
        UIManager.Instance.SetBossEnemiesText();

        for (int i=0; i<eggs.Length; i++) {
            eggs[i].UpgradeItem();
        }

        // The ghost stays hidden until the HeroSpawn stage activates it.
        ghost.gameObject.SetActive(false);
        if (Prefs.Instance.TutorialPlayed) SkipIntro();
        else DontSkipIntro();
        for (int i = 0; i < graves.Length; i++) {
            graves[i].gameObject.SetActive(false);
        }
    }

    private void SkipIntro()
    {
        // Offline the intro runs directly. Online only the master sends the RPC, targeting All so
        // it runs there too, and other clients wait to receive it.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
            OnIntroSkipped();
        }
        else {
            if(!PhotonNetwork.isMasterClient) return;
            PhotonView.RPC("OnIntroSkipped",PhotonTargets.All);
        }
    }
    private void DontSkipIntro()
    {
        if (PhotonNetwork.connectionState==ConnectionState.Disconnected) {
            OnIntroPlayed();
        }
        else {
            if(!PhotonNetwork.isMasterClient) return;
            PhotonView.RPC("OnIntroPlayed",PhotonTargets.All);
        }
    }

    [PunRPC]
    public void OnIntroSkipped()
    {
        EnableInteractables();
        EnableGraves();
        EnableFogs();
        teddyBear.Intro();

    }
    [PunRPC]
    public void OnIntroPlayed()
    {
        // The coroutine waits 1s before it does anything, so the locks below are applied in this
        // same call, before the ghost appears.
        StartCoroutine(ChangeStage(CinematicStages.HeroSpawn));
        DisableAllInteractables();
        DisableGraves();
        DisableFogs();
    }

    /// <summary>
    /// RPC entry point. The stage arrives as an int and is cast back to the enum.
    /// </summary>
    [PunRPC]
    public void ChangeStage(int stage)
    {
        StartCoroutine(ChangeStage((CinematicStages)stage));
    }
    /// <summary>
    /// Receives the master's _messagesIndex, so clients that did not run the popup callbacks show
    /// the same message group.
    /// </summary>
    [PunRPC]
    public void ChangeHeroTalkStage(int messageIndex)
    {
        StartCoroutine(HeroTalkChangeStageOnline(messageIndex));
    }

    /// <summary>
    /// Each if checks a different stage, so only one branch runs per call. The HeroTalk branch
    /// further switches on _messagesIndex. Each talk branch sets the popup action that starts the
    /// next step.
    /// </summary>
    private IEnumerator ChangeStage(CinematicStages stage) {
        if (stage==CinematicStages.HeroTalk) 
        {
            // Group 0: when the player finishes it, the popup's action moves the ghost toward the
            // teddy.
            if (_messagesIndex==0) {
                _tutorialPopup.ChangeBalloonSide(false);
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.ChangeRectTransform(-225,0,141,80);
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.action=MoveTowardsTeddy;
                ghost.Talk(true);
            }
            else if (_messagesIndex==1) {
                // Group 1: the popup calls Ashamed after each balloon, and Ashamed advances only
                // after the last one.
                _tutorialPopup.ChangeBalloonSide(false,true);
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.ChangeRectTransform(-232,-58,141,72);
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.action=Ashamed;
                ghost.Talk(true);
            }
            else if (_messagesIndex==2) {
                // Group 2: the ghost stops talking and looks ashamed for 2s between two 0.5s
                // pauses, so the popup opens 3s after this step starts.
                ghost.Talk(false);
                yield return new WaitForSeconds(.5f);
                ghost.Ashamed(true);
                yield return new WaitForSeconds(2f);
                ghost.Ashamed(false);
                yield return new WaitForSeconds(.5f);
                _tutorialPopup.ChangeRectTransform(-232,-58,141,80);
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.action=AwakeBoss;
                ghost.Talk(true);
            }
            else if (_messagesIndex==3){
                // Group 3: there is no further action. The popup is toggled open, ignoreToggles is
                // set, and after 1s the popup is toggled again before the scene moves to Leaving.
                yield return new WaitForSeconds(.5f);
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.action=null;
                _tutorialPopup.ignoreToggles=true;
                ghost.Shocked(true);
                yield return new WaitForSeconds(1f);
                _tutorialPopup.ToggleTutorialPopup();
                if (PhotonNetwork.connectionState==ConnectionState.Disconnected) {
                    StartCoroutine(ChangeStage(CinematicStages.Leaving));
                }
                else {
                    // Non-master clients stop here and play Leaving when the master's
                    // ChangeStage(3) RPC arrives.
                    if(!PhotonNetwork.isMasterClient) yield break;
                    PhotonView.RPC("ChangeStage",PhotonTargets.AllViaServer,3);
                }
            }
        }

        if (stage==CinematicStages.HeroSpawn) {
            // Timeline: ghost appears with the summon sound at 1s, shows an exclamation mark at
            // 2s, and starts group 0 at 3.5s.
            yield return new WaitForSeconds(1f);
            ghost.gameObject.SetActive(true);
            AudioManager.Instance.PlayEvent("Intro_Ghost_Summon", gameObject);
            yield return new WaitForSeconds(1f);
            ghost.ShowExclamaionMark();
            yield return new WaitForSeconds(1.5f);
            ChangeHeroTalk();
        }

        if (stage==CinematicStages.MoveToTeddy) {
            ghost.Talk(false);
            yield return new WaitForSeconds(.5f);
            // The 1.5s linear tween matches the wait below, so the summon sound stops once the
            // ghost has arrived.
            ghost.transform.DOLocalMove(new Vector2(-9,-4),1.5f).SetEase(Ease.Linear);
            AudioManager.Instance.PlayEvent("Intro_Ghost_Move", gameObject);
            yield return new WaitForSeconds(1.5f);
            AudioManager.Instance.StopEvent("Intro_Ghost_Summon", 1, gameObject);
            ghost.ShowExclamaionMark();
            yield return new WaitForSeconds(1.5f);
            // The index is set before ChangeHeroTalk so the online broadcast carries group 1.
            _messagesIndex=1;
            ChangeHeroTalk();
        }

        if (stage==CinematicStages.Leaving) {
            ghost.Shocked(false);
            ghost.LeaveStage();
            EnableInteractables();
            EnableGraves();
            EnableFogs();
            // Saving TutorialPlayed makes later Starts take the skip path.
            Prefs.Instance.TutorialPlayed=true;
        }
    }
    /// <summary>
    /// Same sequence as the HeroTalk branch of ChangeStage, but the index is first taken from the
    /// RPC argument so every client matches the master.
    /// </summary>
    private IEnumerator HeroTalkChangeStageOnline(int messagesIndex) {
        _messagesIndex=messagesIndex;

        if (_messagesIndex==0) {
            _tutorialPopup.ChangeBalloonSide(false);
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(-225,0,141,80);
            _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.action=MoveTowardsTeddy;
            ghost.Talk(true);
        }
        else if (_messagesIndex==1) {
            _tutorialPopup.ChangeBalloonSide(false,true);
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(-232,-58,141,72);
            _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.action=Ashamed;
            ghost.Talk(true);
        }
        else if (_messagesIndex==2) {
            ghost.Talk(false);
            yield return new WaitForSeconds(.5f);
            ghost.Ashamed(true);
            yield return new WaitForSeconds(2f);
            ghost.Ashamed(false);
            yield return new WaitForSeconds(.5f);
            _tutorialPopup.ChangeRectTransform(-232,-58,141,80);
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.action=AwakeBoss;
            ghost.Talk(true);
        }
        else if (_messagesIndex==3){
            yield return new WaitForSeconds(.5f);
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.action=null;
            _tutorialPopup.ignoreToggles=true;
            ghost.Shocked(true);
            yield return new WaitForSeconds(1f);
            _tutorialPopup.ToggleTutorialPopup();
            if (PhotonNetwork.connectionState==ConnectionState.Disconnected) {
                StartCoroutine(ChangeStage(CinematicStages.Leaving));
            }
            else {
                if(!PhotonNetwork.isMasterClient) yield break;
                PhotonView.RPC("ChangeStage",PhotonTargets.AllViaServer,3);
            }
        }

    }


    /// <summary>
    /// Popup action for group 0. The int 2 sent over RPC is CinematicStages.MoveToTeddy.
    /// </summary>
    private void MoveTowardsTeddy() {
        if (PhotonNetwork.connectionState==ConnectionState.Disconnected) {
            StartCoroutine(ChangeStage(CinematicStages.MoveToTeddy));
        }
        else {
            if(!PhotonNetwork.isMasterClient) return;
            PhotonView.RPC("ChangeStage",PhotonTargets.AllViaServer,2);
        }
    }
    /// <summary>
    /// Runs once per finished balloon of group 1. For example, with three messages the first two
    /// calls only count, and the third resets the counter and starts group 2.
    /// </summary>
    private void Ashamed() {
		_ghostTalkIndex++;
		if (_ghostTalkIndex >= ghostMessages[_messagesIndex].messageList.Count) {
			_ghostTalkIndex=0;
			_messagesIndex=2;
            ChangeHeroTalk();
		}
    }
    /// <summary>
    /// Popup action for group 2: wakes the bear and starts the final group 3 with the transform
    /// sound.
    /// </summary>
    private void AwakeBoss() {
        teddyBear.Intro();
        _messagesIndex=3;
        ChangeHeroTalk();
        AudioManager.Instance.PlayEvent("Teddy_Bear_Transform", gameObject, 1f);
    }

    /// <summary>
    /// locks is indexed in step with interactables, so it needs at least as many entries. Each
    /// interactable is greyed out, disabled and shown with its lock.
    /// </summary>
    private void DisableAllInteractables() {
        for (int i=0; i<interactables.Length; i++) {
            interactables[i].GetComponent<SpriteRenderer>().color=Color.gray;
            interactables[i].Disable();
            locks[i].SetActive(true);
        }
    }
    private void EnableInteractables() {
        for (int i=0; i<interactables.Length; i++) {
            interactables[i].GetComponent<SpriteRenderer>().color=Color.white;
            interactables[i].Enable();
            locks[i].SetActive(false);
        }
    }
    /// <summary>
    /// Single-index form of EnableInteractables, with the same parallel use of locks.
    /// </summary>
    private void EnableInteractables(int i) {
        interactables[i].GetComponent<SpriteRenderer>().color=Color.white;
        interactables[i].Enable();
        locks[i].SetActive(false);
    }

    private void DisableGraves() {
        for (int i=0; i<graves.Length; i++) {
            graves[i].Disabled();
        }
    }
    private void EnableGraves() {
        for (int i=0; i<graves.Length; i++) {
            graves[i].Enabled();
        }
    }

    private void DisableFogs() {
        for (int i=0; i<fogs.Length; i++) {
            fogs[i].gameObject.SetActive(false);
        }
    }
    private void EnableFogs() {
        for (int i=0; i<fogs.Length; i++) {
            fogs[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Online, the master sends the current _messagesIndex through the server to everyone,
    /// including itself, so all clients show the group in the same order. Non-masters do nothing
    /// here.
    /// </summary>
    public void ChangeHeroTalk() {
        if (PhotonNetwork.connectionState==ConnectionState.Disconnected) {
            StartCoroutine(ChangeStage(CinematicStages.HeroTalk));
        }
        else {
            if(!PhotonNetwork.isMasterClient) return;
            PhotonView.RPC("ChangeHeroTalkStage",PhotonTargets.AllViaServer,_messagesIndex);
        }
    }
}
