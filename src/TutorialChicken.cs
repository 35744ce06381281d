/*
 * Runs a tutorial as a stage machine that works both offline and in an online room. Start either
 * begins the tutorial or unlocks everything, depending on the saved TutorialPlayed flag. Offline,
 * stage and talk changes run here as coroutines; online, only the master client decides and sends
 * them as RPCs to every client. Talk steps show ghost message sets through the popup, whose action
 * callbacks count dismissed messages and then start the next action stage. Update polls player
 * statistics during the chicken and firing stages to return to talk, and Leaving unlocks every
 * interactable, grave and spawn point and marks the tutorial as played.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialChicken : MonoBehaviour
{
    /// <summary>
    /// HeroTalk is reused for every dialogue step, with _messagesIndex choosing which ghost message
    /// set is shown; None is the stage used when the tutorial is skipped.
    /// </summary>
    public enum TutorialStages
    {
        HeroSpawn,
        HeroTalk,
        ChickenAnimation,
        FireChickenAnimation,
        Leaving,
        None
    }

    public PhotonView PhotonView { get; set; }

    public TutorialPopup _tutorialPopup;
    public GhostExpressions ghost;

    public GameObject[] enemySpawnPoints;
    //Animations.
    [Header("Animations")] public GameObject chickenAnimation;
    public GameObject firingChickenAnimation;

    //Lock Stuffs.
    public InteractableObject[] interactables;
    public GameObject[] locks;
    public Grave[] graves;

    [Header("Hero Messages")]
    public GhostMessages[] ghostMessages;

    /// <summary>
    /// Stage polled by Update, where only ChickenAnimation and FireChickenAnimation do work.
    /// ChangeStageCoroutine writes it after its waits, and Update writes it itself.
    /// </summary>
    private TutorialStages tutorialStage;
    /// <summary>
    /// Index into ghostMessages of the set now shown: 0 after the ghost spawns, 1 during
    /// ChickenAnimation, 2 after chickens are crafted, 3 during FireChickenAnimation, 4 after a
    /// shot is fired.
    /// </summary>
    private int _messagesIndex;
    /// <summary>
    /// Counts messages dismissed in the current set; the popup action callbacks advance it and
    /// reset it to 0 when it reaches the set's message count.
    /// </summary>
    private int _ghostTalkIndex;

    private void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
    }

    private void Start()
    {
        // Offline the choice is made locally; online only the master client decides and broadcasts
        // it, so all clients take the same path.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            if (!Prefs.Instance.TutorialPlayed)
            {
                StartTutorial();
            }
            else
            {
                EnableEverything();
            }
        }
        else
        {
            if (!PhotonNetwork.isMasterClient)
                return;
            if (!Prefs.Instance.TutorialPlayed)
            {
                PhotonView.RPC(nameof(StartTutorial), PhotonTargets.All);
            }
            else
            {
                PhotonView.RPC(nameof(EnableEverything), PhotonTargets.All);
            }
        }
    }

    /// <summary>
    /// Locks all interactables, graves and spawn points and hides the ghost, then starts HeroSpawn.
    /// That stage's first statement is a wait, so interactable 0 is unlocked before the ghost
    /// appears and is the only one usable during the intro.
    /// </summary>
    [PunRPC]
    public void StartTutorial()
    {
        DisableInteractables();
        DisableGraves();
        DisableSpawnPoints();
        ghost.gameObject.SetActive(false);
        StartCoroutine(ChangeStageCoroutine(TutorialStages.HeroSpawn));
        EnableInteractables(0);
    }

    /// <summary>
    /// Used once the tutorial has been played. The None stage matches no branch in the coroutine,
    /// so the stage field is set at once with no waits.
    /// </summary>
    [PunRPC]
    public void EnableEverything()
    {
        EnableInteractables();
        EnableGraves();
        EnableSpawnPoints();
        ghost.gameObject.SetActive(false);
        StartCoroutine(ChangeStageCoroutine(TutorialStages.None));
    }

    private void Update()
    {
        if (tutorialStage == TutorialStages.ChickenAnimation)
        {
            // One selected character needs one crafted chicken and any other count needs two; for
            // example, two characters crafting one chicken each gives 2 >= 2 and ends the stage.
            var targetChickens = GameManager.Instance.selectedCharacters.Count == 1 ? 1 : 2;

            var chickenInstantiated = 0;
            var playerCount = GameManager.Instance.players.Count;
            for (var i = 0; i < playerCount; i++)
            {
                if (GameManager.Instance.players[i].PlayerStatistics.PlayerActions.CraftedChickens > 0)
                {
                    chickenInstantiated += GameManager.Instance.players[i].PlayerStatistics.PlayerActions.CraftedChickens;
                }
            }

            // Setting the field to HeroTalk here stops this check from firing again on the next
            // frame while the talk coroutine waits.
            if (chickenInstantiated >= targetChickens)
            {
                tutorialStage = TutorialStages.HeroTalk;
                _messagesIndex = 2;
                // On a non-master client this call returns early, and that client gets the talk
                // step from the master's RPC instead.
                ChangeTalkStage(tutorialStage, _messagesIndex);
            }
                
        }
        
        else if (tutorialStage == TutorialStages.FireChickenAnimation)
        {
            // A single shot by any player, summed from each player's PlayerShots, ends the firing
            // stage and moves on to message set 4.
            var cannonsUsed = 0;
            var playerCount = GameManager.Instance.players.Count;
            for (var i = 0; i < playerCount; i++)
            {
                if (GameManager.Instance.players[i].PlayerStatistics.PlayerShots.Count > 0)
                {
                    cannonsUsed += GameManager.Instance.players[i].PlayerStatistics.PlayerShots.Count;
                }
            }

            if (cannonsUsed >= 1)
            {
                tutorialStage = TutorialStages.HeroTalk;
                _messagesIndex = 4;
                ChangeTalkStage(tutorialStage, _messagesIndex);
            }
        }
    }

    /// <summary>
    /// Offline the coroutine starts here. Online a non-master returns, and the master sends the
    /// stage as an int to all clients, itself included.
    /// </summary>
    public void ChangeStage(TutorialStages stage)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(ChangeStageCoroutine(stage));
        }
        else
        {
            if (!PhotonNetwork.isMasterClient)
                return;
            var state = (int) stage;
            PhotonView.RPC(nameof(ChangeStageCoroutine), PhotonTargets.All, state);
        }
    }

    /// <summary>
    /// Uses the same routing as ChangeStage and also carries the index of the message set to show.
    /// </summary>
    public void ChangeTalkStage(TutorialStages stage, int messageIndex)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(ChangeTalkStageCoroutine(stage, messageIndex));
        }
        else
        {
            if (!PhotonNetwork.isMasterClient)
                return;
            var state = (int) stage;
            PhotonView.RPC(nameof(ChangeTalkStageCoroutine), PhotonTargets.All, state, messageIndex);
        }
    }

    /// <summary>
    /// Shows one ghost message set. Each branch keys on the index and sets the popup action to the
    /// callback that starts the next stage once the whole set is dismissed.
    /// </summary>
    [PunRPC]
    private IEnumerator ChangeTalkStageCoroutine(TutorialStages stage, int talkMessageIndex)
    {
        var talkStage = (TutorialStages) stage;
        _messagesIndex = talkMessageIndex;

        if (talkStage == TutorialStages.HeroTalk)
        {
            // In set 0, a question mark and a pause come first; dismissing every message then
            // leads through EnableChicken.
            if (_messagesIndex == 0)
            {
                yield return new WaitForSeconds(1);
                ghost.ShowQuestionMark();
                yield return new WaitForSeconds(2);
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.ChangeRectTransform(-23, 145, 180, 52);
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.action = EnableChicken;
                ghost.Talk(true);
            }

            // In set 2, a 7 s wait keeps the chicken animation on screen. The popup is toggled
            // before and after a half-second wait, the animation is hidden, every interactable is
            // relocked, and dismissal goes to EnableCannons.
            if (_messagesIndex == 2)
            {
                yield return new WaitForSeconds(7);
                _tutorialPopup.ToggleTutorialPopup();
                yield return new WaitForSeconds(0.5f);
                chickenAnimation.SetActive(false);
                DisableInteractables();
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.ChangeRectTransform(-23, 145, 205, 52);
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.action = EnableCannons;
                _tutorialPopup.ignoreToggles = false;
                ghost.Talk(true);
            }

            // In set 4, the popup is toggled and the ghost is silenced, then an exclamation mark
            // is shown between two 2 s waits. After that everything is relocked and dismissal goes
            // to EndPanel.
            if (_messagesIndex == 4)
            {
                _tutorialPopup.ToggleTutorialPopup();
                ghost.Talk(false);

                yield return new WaitForSeconds(2);
                ghost.ShowExclamaionMark();
                yield return new WaitForSeconds(2);

                firingChickenAnimation.SetActive(false);
                DisableInteractables();
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.ChangeRectTransform(-25, 140, 185, 68);
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.action = EndPanel;
                _tutorialPopup.ignoreToggles = false;
                ghost.Talk(true);
                
            }
        }
    }

    /// <summary>
    /// Does the work of one stage and records it in the field only at the end, after every wait, so
    /// Update keeps seeing the old stage until the coroutine finishes.
    /// </summary>
    [PunRPC]
    private IEnumerator ChangeStageCoroutine(TutorialStages stage)
    {
        // This local shadows the field, which is why the last line writes this.tutorialStage.
        var tutorialStage = (TutorialStages) stage;

        if (tutorialStage == TutorialStages.ChickenAnimation)
        {
            //Enables chicken input.
            EnableInteractables(1);
            EnableInteractables(2);
            _tutorialPopup.ToggleTutorialPopup();
            ghost.Talk(false);

            yield return new WaitForSeconds(0.5f);

            // Set 1 stays up while the players act; ignoreToggles is set true here and back to
            // false by sets 2 and 4.
            _messagesIndex = 1;
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(-23, 135, 180, 80);
            _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.ignoreToggles = true;
            chickenAnimation.SetActive(true);
            ghost.Talk(true);
        }
        
        if (tutorialStage == TutorialStages.FireChickenAnimation)
        {
            //Enables cannon input.
            EnableInteractables(7);
            EnableInteractables(11);
            _tutorialPopup.ToggleTutorialPopup();
            ghost.Talk(false);
            yield return new WaitForSeconds(0.5f);

            // Set 3 goes with the firing animation, in the same way set 1 goes with the chicken
            // stage.
            _messagesIndex = 3;
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(-23, 135, 180, 80);
            _tutorialPopup.SetTutorialTexts(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.ignoreToggles = true;
            firingChickenAnimation.SetActive(true);
            ghost.Talk(true);
            
        }

        // After 2 s the ghost appears and talk set 0 starts; online, only the master's call goes
        // on to broadcast it.
        if (tutorialStage == TutorialStages.HeroSpawn)
        {
            yield return new WaitForSeconds(2);
            AudioManager.Instance.PlayEvent("Intro_Ghost_Summon", gameObject);
            ghost.gameObject.SetActive(true);
            ChangeTalkStage(TutorialStages.HeroTalk, 0);
        }
        
        // Unlocks all interactables, graves and spawn points and saves TutorialPlayed, so the next
        // Start goes to EnableEverything instead.
        if (tutorialStage == TutorialStages.Leaving)
        {
            ghost.Talk(false);
            yield return new WaitForSeconds(1);
            ghost.LeaveStage();
            EnableInteractables();
            EnableGraves();
            EnableSpawnPoints();
            Prefs.Instance.TutorialPlayed = true;
        }
        
        this.tutorialStage = tutorialStage;
    }

    /// <summary>
    /// Popup action for set 0, called once per dismissed message. For a three-message set, the
    /// third call resets the counter and moves to ChickenAnimation.
    /// </summary>
    private void EnableChicken()
    {
        _ghostTalkIndex += 1;

        if (_ghostTalkIndex == ghostMessages[_messagesIndex].messageList.Count)
        {
            _ghostTalkIndex = 0;
            ChangeStage(TutorialStages.ChickenAnimation);
        }
    }

    /// <summary>
    /// Uses the same counting for set 2 and ends by starting FireChickenAnimation.
    /// </summary>
    private void EnableCannons()
    {
        _ghostTalkIndex += 1;

        if (_ghostTalkIndex == ghostMessages[_messagesIndex].messageList.Count)
        {
            _ghostTalkIndex = 0;
            ChangeStage(TutorialStages.FireChickenAnimation);
        }
    }

    /// <summary>
    /// Uses the same counting for set 4 and ends by starting Leaving.
    /// </summary>
    private void EndPanel()
    {
        _ghostTalkIndex += 1;

        if (_ghostTalkIndex == ghostMessages[_messagesIndex].messageList.Count)
        {
            _ghostTalkIndex = 0;
            ChangeStage(TutorialStages.Leaving);
        }
    }
    
    #region Enable/Disable

    /// <summary>
    /// locks is indexed alongside interactables, so it needs at least as many entries. Each
    /// unlocked entry turns white and hides its lock.
    /// </summary>
    private void EnableInteractables()
    {
        for (var i = 0; i < interactables.Length; i++)
        {
            interactables[i].GetComponent<SpriteRenderer>().color = Color.white;
            interactables[i].Enable();
            locks[i].SetActive(false);
        }
    }

    /// <summary>
    /// Unlocks one entry by index and leaves the others as they are.
    /// </summary>
    private void EnableInteractables(int i)
    {
        interactables[i].GetComponent<SpriteRenderer>().color = Color.white;
        interactables[i].Enable();
        locks[i].SetActive(false);
    }

    /// <summary>
    /// Greys out and disables every interactable and shows its lock, which undoes any single-index
    /// unlocks.
    /// </summary>
    private void DisableInteractables()
        {
            for (var i = 0; i < interactables.Length; i++)
            {
                interactables[i].GetComponent<SpriteRenderer>().color = Color.gray;
                interactables[i].Disable();
                locks[i].SetActive(true);
            }
        }

    private void EnableGraves()
    {
        for (var i = 0; i < graves.Length; i++)
        {
            graves[i].Enabled();            
        }
    }

    private void DisableGraves()
    {
        for (var i = 0; i < graves.Length; i++)
        {
            graves[i].Disabled();
        }
    }

    private void EnableSpawnPoints()
    {
        for (var i = 0; i < enemySpawnPoints.Length; i++)
        {
            enemySpawnPoints[i].SetActive(true);
        }
    }

    private void DisableSpawnPoints()
    {
        for (var i = 0; i < enemySpawnPoints.Length; i++)
        {
            enemySpawnPoints[i].SetActive(false);
        }
    }

    #endregion
}
