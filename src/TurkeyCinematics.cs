/*
 * Runs the turkey level's intro cutscene. The ghost spawns and talks, drifts to a label, then
 * watches the turkey enter and open like a parcel. It backs away as the turkey turns angry and
 * leaves, after which the interactables unlock and TutorialPlayed is saved. Update polls _state,
 * and only Spawn does per-frame work, counting a timer until the ghost appears. Later steps chain
 * through the tutorial popup's actions, each starting ChangeState for the next state, while
 * _messageIndex advances one message group per step. Over Photon, only the play-or-skip choice and
 * the spawn are sent, both by the master client.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TurkeyCinematics : MonoBehaviour {
    public enum ghostStates
    {
        Spawn,
        Talking,
        Moving,
        OpeningParcel,
        Leaving,
        BackAway,
        None
    }

    public TutorialPopup _tutorialPopup;
    public GhostExpressions ghost;
    public TrojanTurkey turkey;
    public InteractableObject[] interactables;
    public GameObject[] locks;

    [Header("Hero Messages")]
    public GhostMessages[] ghostMessages;

    public PhotonView PhotonView { get; set; }

    /// <summary>
    /// Keeps the master from sending OnHeroSpawned more than once while Update keeps polling Spawn.
    /// </summary>
    public bool HasSpawnedHero { get; set; }

    private int _messageIndex;
    private ghostStates _state;
    private Transform ghostTransform;

    private float _timer;
    /// <summary>
    /// Counts popup callbacks within the current message group and is reset when a group ends.
    /// </summary>
    private int _ghostMessageIndex;

    private void Awake()
    {
        PhotonView=GetComponent<PhotonView>();
        HasSpawnedHero=false;
    }
    // Use this for initialization
    void Start()
    {
        if(!Prefs.Instance.TutorialPlayed) DontSkipIntro();
        else SkipIntro();
        UIManager.Instance.SetBossEnemiesText();
    }

    public void DontSkipIntro()
    {
        if (PhotonNetwork.connectionState==ConnectionState.Disconnected) {
            OnIntroPlayed();
        }
        else
        {
            if (!PhotonNetwork.isMasterClient) return;
            PhotonView.RPC("OnIntroPlayed", PhotonTargets.All);
        }
    }

    public void SkipIntro()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnIntroSkipped();
        }
        else
        {
            if (!PhotonNetwork.isMasterClient) return;
            PhotonView.RPC("OnIntroSkipped", PhotonTargets.All);
        }
    }
    [PunRPC]
    public void OnIntroPlayed()
    {
        DisableAllInteractables();
        ghostTransform=ghost.transform;
        ghostTransform.gameObject.SetActive(false);
        // Setting Spawn makes Update start the spawn timer on the next frame.
        _state=ghostStates.Spawn;
    }
    [PunRPC]
    public void OnIntroSkipped()
    {
        // Leaving is not handled in Update, so no further per-frame work runs.
        _state = ghostStates.Leaving;
        ghost.LeaveStage();
        EnableAllInteractables();
        turkey.SkippedIntro();
    }
    // Update is called once per frame
    void Update()
    {
        switch (_state)
        {
            case ghostStates.Spawn:
                HeroSpawn();
                break;

        }
    }

    /// <summary>
    /// Offline, the ghost appears after 2s of frames, with the summon sound, and Talking follows.
    /// Online, the master waits 3s and then broadcasts the spawn once.
    /// </summary>
    void HeroSpawn()
    {
        if (PhotonNetwork.connectionState==ConnectionState.Disconnected) {
            _timer+=Time.deltaTime;
            if (_timer >= 2f) {
                _timer=0f;
                ghostTransform.gameObject.SetActive(true);
                StartCoroutine(ChangeState(ghostStates.Talking, 1.5f));
                AudioManager.Instance.PlayEvent("Intro_Ghost_Summon", gameObject);
            }
        }
        else {
            if(!PhotonNetwork.isMasterClient) return;
            // Once the spawn is sent, the timer stops growing, and the check below returns early
            // on later frames.
            if(!HasSpawnedHero) _timer+=Time.deltaTime;
            if (_timer >= 3f)
            {
                if (HasSpawnedHero) return;
                _timer = 0f;
                HasSpawnedHero = true;
                PhotonView.RPC("OnHeroSpawned",PhotonTargets.AllViaServer);
            }
        }
    }

    [PunRPC]
    public void OnHeroSpawned()
    {
        // Runs on every client, the master included, because of AllViaServer. The summon sound is
        // played only on the offline path.
        _timer = 0f;
        ghostTransform.gameObject.SetActive(true);
        StartCoroutine(ChangeState(ghostStates.Talking, 1.5f));
    }

    /// <summary>
    /// _state is assigned only at the end, after the branch's waits. The Talking branch sets None
    /// first so Update stops calling HeroSpawn at once.
    /// </summary>
    private IEnumerator ChangeState(ghostStates state, float time) {
        if (state==ghostStates.Talking) 
        {
            _state=ghostStates.None;
            // Group 0 opens 2s plus time after the spawn (3.5s with the 1.5s from HeroSpawn), and
            // its action is MoveTowardsLabel.
            if (_messageIndex==0) {
                yield return new WaitForSeconds(2f);
                ghost.ShowQuestionMark();
                yield return new WaitForSeconds(time);
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messageIndex].messageList);
                _tutorialPopup.ChangeRectTransform(-87,103,181,60);
                _tutorialPopup.SetAction(MoveTowardsLabel);
                ghost.Talk(true);
            }
            else if (_messageIndex==1) {
                // Group 1 follows the move, with a 1s delay passed from the Moving branch.
                yield return new WaitForSeconds(time);
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messageIndex].messageList);
                _tutorialPopup.ChangeRectTransform(65,65,180,60);
                _tutorialPopup.ChangeBalloonSide(false, true);
                _tutorialPopup.SetAction(OpeningParcel);
                ghost.Talk(true);
            }
        }

        else if(state==ghostStates.Moving) {
            // The 5s linear tween matches the 5s wait, so the move sound stops on arrival.
            var labelPos=new Vector2(2.5f,-1);
            ghostTransform.DOLocalMove(labelPos, 5).SetEase(Ease.Linear);
            AudioManager.Instance.PlayEvent("Intro_Ghost_Move", gameObject);
            ghost.Talk(false);
            yield return new WaitForSeconds(5);
            AudioManager.Instance.StopEvent("Intro_Ghost_Move", 1, gameObject);
            ghost.spr.flipX=true;
            // Moves _messageIndex from 0 to 1 before talking again.
            _messageIndex++;
            StartCoroutine(ChangeState(ghostStates.Talking, 1f));
        }

        else if (state==ghostStates.OpeningParcel) {
            ghost.Talk(false);
            AudioManager.Instance.PlayEvent("Trojan_Turkey_Open_Gift", gameObject, 1.25f);
            yield return new WaitForSeconds(time);
            // Group 2 opens after the 4s passed by OpeningParcel while the gift sound plays.
            _messageIndex++;
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.SetTutorialTexts(ghostMessages[_messageIndex].messageList);
            _tutorialPopup.action=BackAway;
            ghost.Talk(true);
        }

        else if (state==ghostStates.BackAway) {
            ghost.Talk(false);
            // Moves in world space, not local space like the label move. Group 3 opens 2.6s later.
            ghostTransform.DOMove(new Vector2(3.5f,2.3f),1f);
            ghost.ShowExclamaionMark();
            ghost.Shocked(true);
            yield return new WaitForSeconds(.1f);
            ghost.Shocked(false);
            // The turkey's Animator is enabled before the trigger so the angry animation can play.
            turkey.Anim.enabled=true;
            turkey.Anim.SetTrigger("isAngry");
            AudioManager.Instance.PlayEvent("TrojanTurkey_Angry");
            yield return new WaitForSeconds(2.5f);
            _messageIndex++;
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(70,105,180,65);
            _tutorialPopup.ChangeBalloonSide();
            _tutorialPopup.SetTutorialTexts(ghostMessages[_messageIndex].messageList);
            _tutorialPopup.action=Leave;
            ghost.Talk(true);
        }
        else if (state == ghostStates.Leaving) {
            // After 1s the turkey is turned on, the interactables unlock, the angry sound fades
            // and the intro is marked as played.
            ghost.LeaveStage();
            yield return new WaitForSeconds(1f);
            turkey.TurnOn();
            EnableAllInteractables();
            AudioManager.Instance.StopEvent("TrojanTurkey_Angry", 1);
            Prefs.Instance.TutorialPlayed = true;
        }

        _state=state;
    }


    /// <summary>
    /// Popup action for group 0. After as many calls as the group has messages, it starts Moving
    /// and resets the counter.
    /// </summary>
    private void MoveTowardsLabel() {
        _ghostMessageIndex++;

        if (_ghostMessageIndex >= ghostMessages[_messageIndex].messageList.Count) {
            StartCoroutine(ChangeState(ghostStates.Moving, .5f));
            _state=ghostStates.Moving;
            _ghostMessageIndex=0;
        }
    }
    /// <summary>
    /// After the last message of group 1, the turkey enters and the parcel step runs with a 4s
    /// wait.
    /// </summary>
    private void OpeningParcel() {
		_ghostMessageIndex++;
		if (_ghostMessageIndex >= ghostMessages[_messageIndex].messageList.Count) {
            turkey.EnterStage();
			StartCoroutine(ChangeState(ghostStates.OpeningParcel, 4));
            _ghostMessageIndex=0;

		}
    }
    private void BackAway() {
        StartCoroutine(ChangeState(ghostStates.BackAway, 0));
    }
    private void Leave() {
        StartCoroutine(ChangeState(ghostStates.Leaving, 0));
    }

    /// <summary>
    /// locks is indexed in step with interactables, so it needs at least as many entries.
    /// </summary>
    private void DisableAllInteractables() {
        for (int i=0; i<interactables.Length; i++) {
            interactables[i].GetComponent<SpriteRenderer>().color=Color.gray;
            interactables[i].Disable();
            locks[i].SetActive(true);
        }
    }
    private void EnableAllInteractables() {
        for (int i=0; i<interactables.Length; i++) {
            interactables[i].GetComponent<SpriteRenderer>().color=Color.white;
            interactables[i].Enable();
            locks[i].SetActive(false);
        }
    }

}
