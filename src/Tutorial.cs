/*
 * Runs a scripted tutorial level, either offline or over a Photon room where the master client
 * drives the steps. Start offers a skip dialog to returning players and blocks input. The tutorial
 * then moves through crafting stages: Update polls the players' crafting and shot counters for the
 * current stage. When a goal is met, a hero-talk stage shows the next message set and assigns the
 * next Enable step as the popup's action. Online, only the master issues stage changes, through
 * RPCs sent to every client including itself; offline, the same coroutines are started directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

using DG.Tweening;

public class Tutorial : MonoBehaviour
{
    /// <summary>
    /// Cached in Awake; used to send every RPC in this class, so the object needs a PhotonView
    /// component.
    /// </summary>
    public PhotonView PhotonView { get; set; }
    /// <summary>
    /// Set on each networked client once the cannonball goal is met, so the advance is triggered
    /// only once even if polling resumes.
    /// </summary>
    public bool WereCannonballsCrafted { get; set; }
    public bool WerePowdersCrafted { get; set; }
    public bool WereCannonsFired { get; set; }

    /// <summary>
    /// Current stage; Update polls counters only while it is CraftCannonBall, CraftPowder or
    /// LoadCannon. It is also written by the network stream in OnPhotonSerializeView.
    /// </summary>
    public TutorialStages tutorialStages;
    /// <summary>
    /// Indexed in step with locks: 0–3 belong to the cannonball step, 2–4 to the powder step and
    /// 5–6 to the cannon step. Both arrays must be at least as long as the highest index used.
    /// </summary>
    public InteractableObject[] interactables;

    /// <summary>
    /// Lock overlays, one per interactable at the same index; ToggleLock and the end-of-tutorial
    /// loops rely on that pairing.
    /// </summary>
    public GameObject[] locks;
    public GameObject[] cannonBases;
    /// <summary>
    /// Delay in seconds before the first hero message appears, passed as the wait time of the
    /// HeroTalk stage.
    /// </summary>
    public int initialPanelTime;
    public int craftToProgress;
    /// <summary>
    /// Delay in seconds after a crafting goal is met before the next hero message.
    /// </summary>
    public int timeToProgress;
    /// <summary>
    /// Total shots across all players needed to finish the cannon step.
    /// </summary>
    public int fireToProgress;
    /// <summary>
    /// Filled in Awake with the three hint animations, so DisableAllAnimations can hide them
    /// together.
    /// </summary>
    List<GameObject> animations = new List<GameObject>();

    [Header("Animations")]
    public GameObject cannonBallAnim;
    public GameObject powdersAnim;
    public GameObject CannonsAnim;
    GameObject[] allAnims;

    /// <summary>
    /// Kept inactive through the tutorial; activated when the first part ends, or 15 seconds after
    /// a skip.
    /// </summary>
    public GameObject[] enemySpawnPoints;

    PopupManager _popUpManager;
    public TutorialPopup _tutorialPopup;
    public GameObject waitingForMasterClientPanel;
    RectTransform _tutorialPopupRect;

    public Animator heroAnim;
    public Animator heroGhostAnim;
    public Transform ghostTr;

    [Header("Hero Messages")]
    public GhostMessages[] heroMessages;
    /// <summary>
    /// Which hero message set the next HeroTalk stage shows; set by the Get* pollers before the
    /// talk starts.
    /// </summary>
    int _heroMessageIndex;
    bool _tutorialSkipped;

    public static Tutorial Instance;


    /// <summary>
    /// Registers the singleton and builds the animation list before any Start runs, because Start
    /// and the stage coroutines rely on both.
    /// </summary>
    void Awake()
    {
        Instance = this;
        animations.Add(cannonBallAnim);
        animations.Add(powdersAnim);
        animations.Add(CannonsAnim);

        PhotonView = GetComponent<PhotonView>();
    }

	void Start()
    {
        // Hides every hint and disables every interactable, so nothing can be used until a stage
        // enables it.
        DisableInteractables();
        DisableAllAnimations();

        _tutorialPopupRect = _tutorialPopup.GetComponent<RectTransform>();

        for (int i = 0; i < enemySpawnPoints.Length; i++)
        {
            enemySpawnPoints[i].SetActive(false);
        }

        // Offline, the skip dialog appears only for a player who has finished the first part
        // before. A first-time player gets no dialog, and time keeps running.
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            if (Prefs.Instance.FirstTutorialSeen)
            {
                UnityEngine.Events.UnityAction callback0 = delegate { SkipTutorial(); };
                UnityEngine.Events.UnityAction callback1 = delegate { CancelSkipTutorial(); };
                LevelMenuManager.Instance.CanNavigate = false;
                UIManager.Instance.popUpManger.ToggleYesOrNoPopup(LocalizationText.GetText("lblSkipTutorialDialogue"), callback0, callback1);
                GameManager.Instance.BlockAllPlayerInputs();
                // Pauses the game under the dialog; OnTutorialSkipped and OnSkipCancelled both
                // restore the time scale to 1.
                Time.timeScale = 0f;
            }
        }
        else
        {
            // Online, every client pauses; non-master clients show a waiting panel until the
            // master answers the skip dialog through an RPC.
            Time.timeScale = 0f;
            waitingForMasterClientPanel.SetActive(!PhotonNetwork.isMasterClient);
            LevelMenuManager.Instance.CanNavigate = false;

            if (PhotonNetwork.isMasterClient)
            {
                if (Prefs.Instance.FirstTutorialSeen)
                {
                    UnityEngine.Events.UnityAction callback0 = delegate { SkipTutorial(); };
                    UnityEngine.Events.UnityAction callback1 = delegate { CancelSkipTutorial(); };

                    GameManager.Instance.BlockAllPlayerInputs();
                    UIManager.Instance.popUpManger.ToggleYesOrNoPopup(LocalizationText.GetText("lblSkipTutorialDialogue"), callback0, callback1);
                }
                else
                {
                    // A master who has not seen the tutorial skips the dialog; the cancel path
                    // still runs as an RPC so every client unpauses and hides its waiting panel.
                    CancelSkipTutorial();
                }
            }
        }
	}

    /// <summary>
    /// Scaled seconds since the skip; it stops growing at 15, so the spawn points are switched on
    /// only once.
    /// </summary>
    float firstWaveTime;
    void Update()
    {
        // Only the three action stages are polled; stage coroutines set the field to None once a
        // goal is met, which stops polling.
        switch (tutorialStages)
        {
            case TutorialStages.BasicControls:
                break;
            case TutorialStages.CraftCannonBall:
                GetCraftedCannonBalls();
                break;
            case TutorialStages.CraftPowder:
                GetCraftedPowders();
                break;
            case TutorialStages.LoadCannon:
                GetCannonsFired();
                break;
        }

        // Uses scaled time, so the 15 seconds do not count while the game is paused.
        if(_tutorialSkipped && firstWaveTime < 15f)
        {
            firstWaveTime += Time.deltaTime;
            if(firstWaveTime >= 15f)
            {
                for (int i = 0; i < enemySpawnPoints.Length; i++)
                {
                    enemySpawnPoints[i].SetActive(true);
                }
            }
        }
    }
    public void HeroInitialTalk()
    {
        // Hands this object to the enemy manager.
        UIManager.Instance._enemyManager.Tutorial = gameObject;
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            // Offline, the field _heroMessageIndex, still 0 here, chooses the first message set.
            StartCoroutine(StageChangeCoroutine(TutorialStages.HeroTalk, initialPanelTime));
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                var stage = TutorialStages.HeroTalk;
                float time = (float)initialPanelTime;
                // Sends the message index along with the stage, so every client shows the master's
                // choice rather than its own local index.
                PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, new object[] { ((int)stage), _heroMessageIndex, (float)time });
            }
        }
    }

    /// <summary>
    /// Two-argument variant, used for stage changes that need no message index (the crafting and
    /// cannon stages).
    /// </summary>
    [PunRPC]
    public void StageChange(int stage, float time)
    {
        // Cancels any stage coroutine still waiting or moving the ghost before the new stage
        // starts, so two stage sequences never run at once.
        StopAllCoroutines();
        StartCoroutine(StageChangeCoroutine((TutorialStages)stage, time));
    }

    [PunRPC]
    public void StageChange(int stage, int heroMessageIndex, float time)
    {
        StopAllCoroutines();
        StartCoroutine(StageChangeCoroutine((TutorialStages)stage, heroMessageIndex,  time));
    }

    /// <summary>
    /// Used offline and by LastTalk. It reads the field _heroMessageIndex, and only assigns
    /// tutorialStages after all its waits, so Update does not poll a stage before its setup is
    /// done.
    /// </summary>
    IEnumerator StageChangeCoroutine(TutorialStages stage, float time)
    {
        if (stage == TutorialStages.HeroTalk)
        {
            // WaitForSeconds uses scaled time, so this wait stalls while Time.timeScale is 0.
            yield return new WaitForSeconds(time);
            if (_heroMessageIndex == 0)
            {
                //Hero Initial Talk
                _tutorialPopup.ToggleTutorialPopupOn(heroMessages[_heroMessageIndex].messageList);
                TutorialOreMessage();
            }
            else if (_heroMessageIndex == 1)
            {
                _tutorialPopup.ToggleTutorialPopup();
                //Hero Second Talk 
                DisableAllAnimations();

                yield return new WaitForSeconds(0.5f);

                

                Vector3 newGhostPos = new Vector3(11f, -2.2f, 0f);
                // A 5-second linear tween; the 5.2-second wait below lets it finish before the
                // move sound stops and the next message appears.
                ghostTr.DOLocalMove(newGhostPos, 5f).SetEase(Ease.Linear);
                AudioManager.Instance.PlayEvent("Intro_Ghost_Move", gameObject);

                heroGhostAnim.SetBool("isTalking", false);

                yield return new WaitForSeconds(5.2f);
                AudioManager.Instance.StopEvent("Intro_Ghost_Move", 1, gameObject);

                _tutorialPopup.ToggleTutorialPopupOn(heroMessages[_heroMessageIndex].messageList);
                TutorialPowderMessage();
                _tutorialPopup.ignoreToggles = false;
            }
            else if (_heroMessageIndex == 2)
            {
                _tutorialPopup.ToggleTutorialPopup();
                //Ghost Flies towards cannons
                DisableAllAnimations();

                yield return new WaitForSeconds(0.5f);

                Vector3 newGhostPos = new Vector3(6.3f, 5.5f, 0f);
                ghostTr.DOLocalMove(newGhostPos, 5f).SetEase(Ease.Linear);
                AudioManager.Instance.PlayEvent("Intro_Ghost_Move", gameObject);
                // Flips the ghost sprite while it flies toward the cannons and restores it after
                // the flight.
                heroGhostAnim.GetComponent<SpriteRenderer>().flipX = true;

                heroGhostAnim.SetBool("isTalking", false);

                yield return new WaitForSeconds(5.2f);
                AudioManager.Instance.StopEvent("Intro_Ghost_Move", 1, gameObject);

                heroGhostAnim.GetComponent<SpriteRenderer>().flipX = false;
                _tutorialPopup.ToggleTutorialPopupOn(heroMessages[_heroMessageIndex].messageList);
                TutorialCannonMessage();
                _tutorialPopup.ignoreToggles = false;
            }
            else if (_heroMessageIndex == 3)
            {
                _tutorialPopup.ToggleTutorialPopup();
                DisableAllAnimations();
                yield return new WaitForSeconds(1f);
                _tutorialPopup.ToggleTutorialPopupOn(heroMessages[_heroMessageIndex].messageList);
                TutorialUIelements();
                _tutorialPopup.ignoreToggles = false;
            }
            else if (_heroMessageIndex == 4)
            {
                if (!_tutorialSkipped)
                {
                    _tutorialPopup.ToggleTutorialPopup();
                }

                yield return new WaitForSeconds(1f);
                // Moves and resizes the popup for the closing message.
                _tutorialPopup.ChangeRectTransform(-22f, 110f, 185f, 74f);
                _tutorialPopup.ToggleTutorialPopupOn(heroMessages[_heroMessageIndex].messageList);
            }
        }
        else if (stage == TutorialStages.CraftCannonBall)
        {
            yield return new WaitForSeconds(0.5f);
            // The message popup is toggled before the hint box is repositioned for the action
            // step.
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(-232f, -96f, 185f, 94f);

            cannonBallAnim.SetActive(true);
            // Cannonball step: interactables 0–3 are enabled and unlocked; everything else stays
            // as Start or the previous step left it.
            interactables[0].Enable();
            interactables[1].Enable();
            interactables[2].Enable();
            interactables[3].Enable();

            ToggleLock(0, false);
            ToggleLock(1, false);
            ToggleLock(2, false);
            ToggleLock(3, false);
        }

        else if (stage == TutorialStages.CraftPowder)
        {
            yield return new WaitForSeconds(0.5f);
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(96f, -75f, 185f, 94f);

            heroGhostAnim.SetBool("isTalking", true);

            // Disables everything first, so only 2–4 are usable; 2 and 3 are shared with the
            // cannonball step.
            DisableInteractables();
            powdersAnim.SetActive(true);
            interactables[2].Enable();
            interactables[3].Enable();
            interactables[4].Enable();

            ToggleLock(2, false);
            ToggleLock(3, false);
            ToggleLock(4, false);
        }
        else if (stage == TutorialStages.LoadCannon)
        {
            yield return new WaitForSeconds(0.5f);
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(-28f, 120f, 195f, 110f);

            heroGhostAnim.SetBool("isTalking", true);
            // Only the two interactables at indexes 5 and 6 are usable in the cannon step.
            DisableInteractables();
            CannonsAnim.SetActive(true);

            interactables[5].Enable();
            interactables[6].Enable();

            ToggleLock(5, false);
            ToggleLock(6, false);
        }

        // Assigning the stage here starts the matching poll in Update; for HeroTalk nothing is
        // polled.
        tutorialStages = stage;
    }

    /// <summary>
    /// Networked twin of the coroutine above; it uses the heroMessageIndex argument sent by the
    /// master instead of the local field.
    /// </summary>
    IEnumerator StageChangeCoroutine(TutorialStages stage, int heroMessageIndex, float time)
    {
        if (stage == TutorialStages.HeroTalk)
        {
            // Each client waits the delay on its own, so the timing follows each client's scaled
            // clock.
            yield return new WaitForSeconds(time);
            if (heroMessageIndex == 0)
            {
                //Hero Initial Talk
                _tutorialPopup.ToggleTutorialPopupOn(heroMessages[heroMessageIndex].messageList);
                TutorialOreMessage();
            }
            else if (heroMessageIndex == 1)
            {
                _tutorialPopup.ToggleTutorialPopup();
                //Hero Second Talk 
                DisableAllAnimations();

                yield return new WaitForSeconds(0.5f);



                Vector3 newGhostPos = new Vector3(11f, -2.2f, 0f);
                ghostTr.DOLocalMove(newGhostPos, 5f).SetEase(Ease.Linear);
                AudioManager.Instance.PlayEvent("Intro_Ghost_Move", gameObject);

                heroGhostAnim.SetBool("isTalking", false);

                yield return new WaitForSeconds(5.2f);
                AudioManager.Instance.StopEvent("Intro_Ghost_Move", 1, gameObject);

                _tutorialPopup.ToggleTutorialPopupOn(heroMessages[heroMessageIndex].messageList);
                // Here ignoreToggles is cleared before the powder message sets up the next action;
                // the offline twin does it the other way round.
                _tutorialPopup.ignoreToggles = false;
                TutorialPowderMessage();

            }
            else if (heroMessageIndex == 2)
            {
                _tutorialPopup.ToggleTutorialPopup();
                //Ghost Flies towards cannons
                DisableAllAnimations();

                yield return new WaitForSeconds(0.5f);

                Vector3 newGhostPos = new Vector3(6.3f, 5.5f, 0f);
                ghostTr.DOLocalMove(newGhostPos, 5f).SetEase(Ease.Linear);
                AudioManager.Instance.PlayEvent("Intro_Ghost_Move", gameObject);
                heroGhostAnim.GetComponent<SpriteRenderer>().flipX = true;

                heroGhostAnim.SetBool("isTalking", false);

                yield return new WaitForSeconds(5.2f);
                AudioManager.Instance.StopEvent("Intro_Ghost_Move", 1, gameObject);

                heroGhostAnim.GetComponent<SpriteRenderer>().flipX = false;
                _tutorialPopup.ToggleTutorialPopupOn(heroMessages[heroMessageIndex].messageList);
                _tutorialPopup.ignoreToggles = false;
                TutorialCannonMessage();
            }
            else if (heroMessageIndex == 3)
            {
                _tutorialPopup.ToggleTutorialPopup();
                DisableAllAnimations();
                yield return new WaitForSeconds(1f);
                _tutorialPopup.ToggleTutorialPopupOn(heroMessages[heroMessageIndex].messageList);
                TutorialUIelements();
                _tutorialPopup.ignoreToggles = false;
            }
            else if(heroMessageIndex == 4)
            {
                if(!_tutorialSkipped)
                {
                    _tutorialPopup.ToggleTutorialPopup();
                }

                yield return new WaitForSeconds(1f);
                // Unlike the offline twin, this branch keeps the popup's current rectangle.
                _tutorialPopup.ToggleTutorialPopupOn(heroMessages[heroMessageIndex].messageList);
            }
        }
        else if (stage == TutorialStages.CraftCannonBall)
        {
            yield return new WaitForSeconds(0.5f);
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(-232f, -96f, 185f, 94f);

            cannonBallAnim.SetActive(true);
            interactables[0].Enable();
            interactables[1].Enable();
            interactables[2].Enable();
            interactables[3].Enable();

            ToggleLock(0, false);
            ToggleLock(1, false);
            ToggleLock(2, false);
            ToggleLock(3, false);
        }

        else if (stage == TutorialStages.CraftPowder)
        {
            yield return new WaitForSeconds(0.5f);
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(96f, -75f, 185f, 94f);

            heroGhostAnim.SetBool("isTalking", true);

            DisableInteractables();
            powdersAnim.SetActive(true);
            interactables[2].Enable();
            interactables[3].Enable();
            interactables[4].Enable();

            ToggleLock(2, false);
            ToggleLock(3, false);
            ToggleLock(4, false);
        }
        else if (stage == TutorialStages.LoadCannon)
        {
            yield return new WaitForSeconds(0.5f);
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(-28f, 120f, 195f, 110f);

            heroGhostAnim.SetBool("isTalking", true);
            DisableInteractables();
            CannonsAnim.SetActive(true);

            interactables[5].Enable();
            interactables[6].Enable();

            ToggleLock(5, false);
            ToggleLock(6, false);
        }

        tutorialStages = stage;
    }
    /// <summary>
    /// Sets up the first talk: the ghost talks, the popup is placed for the ore hint, and
    /// EnableCannonBallCraft is queued as the popup's action.
    /// </summary>
    void TutorialOreMessage()
    {
        DisableAllAnimations();

        _tutorialPopup.ChangeRectTransform(-232f, -100f, 185f, 66f);

        heroGhostAnim.SetBool("isTalking", true);

        _tutorialPopup.action = EnableCannonBallCraft;
    }

    /// <summary>
    /// Popup action that starts the cannonball step with no delay, then sets ignoreToggles on the
    /// popup.
    /// </summary>
    void EnableCannonBallCraft()
    {
        _tutorialPopup.ToggleTutorialPopup();
        DisableInteractables();

        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            // Offline, runs the two-argument coroutine with a zero delay.
            StartCoroutine(StageChangeCoroutine(TutorialStages.CraftCannonBall, 0f));
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                // Only the master sends the RPC; other clients reach this stage when the RPC
                // arrives.
                PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, new object[] { ((int)TutorialStages.CraftCannonBall), 0f });
            }
        }
               
        _tutorialPopup.ignoreToggles = true;
    }
    /// <summary>
    /// Polled each frame during CraftCannonBall, summing crafted cannonballs over all players.
    /// </summary>
    void GetCraftedCannonBalls()
    {
        //Detect number of crafted cannon balls
        int craftedCounter = 0;
        int playerCount = GameManager.Instance.players.Count;

        for (int i = 0; i < playerCount; i++)
        {
            // Counts only players with a positive count, so a negative value never lowers the
            // total.
            if (GameManager.Instance.players[i].PlayerStatistics.PlayerActions.CraftedCannonballs > 0)
            {
                craftedCounter += GameManager.Instance.players[i].PlayerStatistics.PlayerActions.CraftedCannonballs;
            }
        }

        int targetCrafted;
        // One selected character needs one cannonball; any other count needs two. For example, two
        // players with 1 each reach 2 and advance.
        if(GameManager.Instance.selectedCharacters.Count == 1)
        {
            targetCrafted = 1;
        }
        else
        {
            targetCrafted = 2;
        }

        if (craftedCounter >= targetCrafted)
        {
            _heroMessageIndex = 1;

            if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                // Offline, the coroutine starts here, and setting the stage to None below stops
                // further polling; the coroutine later sets the stage to HeroTalk.
                StartCoroutine(StageChangeCoroutine(TutorialStages.HeroTalk, timeToProgress));
            }
            else
            {
                // Online, the stage can be overwritten from the network stream and polling can
                // resume; this flag keeps the advance from firing twice.
                if(WereCannonballsCrafted)
                {
                    return;
                }

                if (PhotonNetwork.isMasterClient)
                {
                    _heroMessageIndex = 1;
                    var stage = TutorialStages.HeroTalk;
                    float time = (float)timeToProgress;
                    PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, new object[] { ((int)stage), _heroMessageIndex, (float)time });
                }

                // Set on every client, though only the master sent the RPC.
                WereCannonballsCrafted = true;
            }

            tutorialStages = TutorialStages.None;
        }
    }

    /************       Crafting Powders      *************/
    void TutorialPowderMessage()
    {
        heroGhostAnim.SetBool("isTalking", false);

        DisableAllAnimations();

        _tutorialPopup.action = EnablePowderCraft;
        _tutorialPopup.ChangeRectTransform(96f, -75f, 185f, 60f);

        //lock and disable cannonbaall stuff

        ToggleLock(0, true);
        ToggleLock(1, true);
        ToggleLock(2, true);
        ToggleLock(3, true);
        interactables[0].Disable();
        interactables[1].Disable();
        interactables[2].Disable();
        interactables[3].Disable();
    }

    /// <summary>
    /// Popup action that starts the powder step; the same offline/master split as
    /// EnableCannonBallCraft.
    /// </summary>
    void EnablePowderCraft()
    {
        DisableInteractables();
        _tutorialPopup.ToggleTutorialPopup();

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(StageChangeCoroutine(TutorialStages.CraftPowder, 0f));
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, new object[] { ((int)TutorialStages.CraftPowder), 0f });
            }
        }

        _tutorialPopup.ignoreToggles = true;
    }

    /// <summary>
    /// Polled during CraftPowder; same player sum and one-or-two target as the cannonball check,
    /// over the crafted powder counts.
    /// </summary>
    void GetCraftedPowders()
    {
        //Detect number of crafted powders
        int craftedCounter = 0;
        int playerCount = GameManager.Instance.players.Count;
        
        int targetCrafted;
        if (GameManager.Instance.selectedCharacters.Count == 1)
        {
            targetCrafted = 1;
        }
        else
        {
            targetCrafted = 2;
        }


        for (int i = 0; i < playerCount; i++)
        {
            if (GameManager.Instance.players[i].PlayerStatistics.PlayerActions.CraftedPowders > 0)
            {
                craftedCounter += GameManager.Instance.players[i].PlayerStatistics.PlayerActions.CraftedPowders;
            }
        }


        if (craftedCounter >= targetCrafted)
        {
            // Index 2 selects the flight to the cannons and the cannon message.
            _heroMessageIndex = 2;
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                StartCoroutine(StageChangeCoroutine(TutorialStages.HeroTalk, timeToProgress));
            }
            else
            {
                // Guards against a second powder advance online, in the same way
                // WereCannonballsCrafted does.
                if (WerePowdersCrafted)
                {
                    return;
                }

                if (PhotonNetwork.isMasterClient)
                {
                    var stage = TutorialStages.HeroTalk;
                    float time = (float)timeToProgress;
                    PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, new object[] { ((int)stage), _heroMessageIndex, (float)time });
                }

                WerePowdersCrafted = true;
            }

            tutorialStages = TutorialStages.None;
        }
    }

    /// <summary>
    /// Third talk: locks the powder interactables 2–4 and queues EnableCannonLoad as the popup
    /// action.
    /// </summary>
    void TutorialCannonMessage()
    {
        heroGhostAnim.SetBool("isTalking", true);
        DisableAllAnimations();
        DisableInteractables();
        _tutorialPopup.action = EnableCannonLoad;
        _tutorialPopup.ChangeRectTransform(-28f, 120f, 185f, 71f);

        ToggleLock(2, true);
        ToggleLock(3, true);
        ToggleLock(4, true);
    }

    /// <summary>
    /// Popup action that starts the cannon step.
    /// </summary>
    void EnableCannonLoad()
    {        
        DisableInteractables();
        _tutorialPopup.ToggleTutorialPopup();

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(StageChangeCoroutine(TutorialStages.LoadCannon, 0f));

        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, new object[] { ((int)TutorialStages.LoadCannon), 0f });
            }
        }

        _tutorialPopup.ignoreToggles = true;
    }

    /// <summary>
    /// Polled during LoadCannon; counts shots from each player's shot list, not crafted items.
    /// </summary>
    void GetCannonsFired()
    {
        //Detect number of cannon shots
        int craftedCounter = 0;
        int playerCount = GameManager.Instance.players.Count;

        for (int i = 0; i < playerCount; i++)
        {
            if (GameManager.Instance.players[i].PlayerStatistics.PlayerShots.Count > 0)
            {
                craftedCounter += GameManager.Instance.players[i].PlayerStatistics.PlayerShots.Count;
            }
        }
        // The target is fireToProgress regardless of player count; for example, with
        // fireToProgress 3, shots of 2 and 1 from two players are enough.
        if (craftedCounter >= fireToProgress)
        {
            _heroMessageIndex = 3;

            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                // Fixed 2-second delay before the fourth message, not timeToProgress.
                StartCoroutine(StageChangeCoroutine(TutorialStages.HeroTalk, 2f));

            }
            else
            {
                if (WereCannonsFired)
                {
                    return;
                }

                if (PhotonNetwork.isMasterClient)
                {
                    var stage = TutorialStages.HeroTalk;
                    PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, new object[] { ((int)stage), _heroMessageIndex, (float)2f });
                }

                WereCannonsFired = true;
            }

            tutorialStages = TutorialStages.None;
        }
    }

    /// <summary>
    /// Fourth talk: all interactables are disabled, but 5 and 6 are drawn unlocked; LastPanelEnd is
    /// queued as the popup action.
    /// </summary>
    void TutorialUIelements()
    {
        heroGhostAnim.SetBool("isTalking", true);

        DisableAllAnimations();

        _tutorialPopup.action = LastPanelEnd;
        _tutorialPopup.ChangeRectTransform(-28f, 120f, 210f, 60f);
        DisableInteractables();

        ToggleLock(5, false);
        ToggleLock(6, false);
    }


    /// <summary>
    /// Popup action after the fourth message; ends the first part on every client.
    /// </summary>
    void LastPanelEnd()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnFirstTutorialPartEnded();
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                PhotonView.RPC("OnFirstTutorialPartEnded", PhotonTargets.AllViaServer, new object[] { });
            }
        }
    }

    /// <summary>
    /// Unlocks and enables every interactable, activates the enemy spawn points and records the
    /// tutorial as seen, so the next Start offers a skip.
    /// </summary>
    [PunRPC]
    public void OnFirstTutorialPartEnded()
    {
        for(int i = 0; i < interactables.Length; i++)
        {
            interactables[i].Enable();
            interactables[i].GetComponent<SpriteRenderer>().color = Color.white;
            // Indexes locks with the interactables index, so locks must be at least as long as
            // interactables.
            locks[i].SetActive(false);
        }

        for (int i = 0; i < enemySpawnPoints.Length; i++)
        {
            enemySpawnPoints[i].SetActive(true);
        }

        _tutorialPopup.ignoreToggles = true;
        Prefs.Instance.FirstTutorialSeen = true;
    }

    /// <summary>
    /// Starts the closing talk locally with a 1-second delay and no RPC, so each client that calls
    /// it runs its own copy.
    /// </summary>
    public void LastTalk()
    {
        _heroMessageIndex = 4;
        StartCoroutine(StageChangeCoroutine(TutorialStages.HeroTalk, 1f));
        _tutorialPopup.action = LevelComplete;
        _tutorialPopup.ignoreToggles = false;
    }
    /// <summary>
    /// Popup action for the closing messages. Online it goes to All rather than AllViaServer, so
    /// the master runs OnLevelComplete locally at once.
    /// </summary>
    public void LevelComplete()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnLevelComplete();

        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                PhotonView.RPC("OnLevelComplete", PhotonTargets.All, new object[] { });
            }
        }
        
    }

    /// <summary>
    /// Counts closing-message steps; it is also synced through the network stream.
    /// </summary>
    int _messageIndex;
    [PunRPC]
    public void OnLevelComplete()
    {
        // Each call counts one step. For example, if the closing message list has 3 entries, the
        // third call completes the level.
        _messageIndex++;

        // Uses an equality check, so calls past the count do not complete the level again.
        if (heroMessages[4].messageList.Count == _messageIndex)
        {
            GameManager.Instance.LevelComplete();
            // Clears the action and sets ignoreToggles so the popup does not fire LevelComplete
            // after the level ends.
            _tutorialPopup.action = null;
            _tutorialPopup.ignoreToggles = true;

        }
    }

    /************       Misc      *************/
    void DisableInteractables()
    {
        for (int i = 0; i < interactables.Length; i++)
        {
            interactables[i].Disable();
        }
    }

    void EnableInteractables()
    {
        for (int i = 0; i < interactables.Length; i++)
        {
            interactables[i].Enable();
        }
    }

    /// <summary>
    /// Locked shows the overlay and tints the sprite grey; unlocked hides the overlay and restores
    /// white. It does not enable or disable the interactable itself.
    /// </summary>
    void ToggleLock(int i, bool isLocked)
    {
        if (isLocked)
        {
            locks[i].SetActive(true);
            interactables[i].GetComponent<SpriteRenderer>().color = Color.gray;
        }
        else
        {
            locks[i].SetActive(false);
            interactables[i].GetComponent<SpriteRenderer>().color = Color.white;
        }
    }

    void DisableAllAnimations()
    {
        for (int i = 0; i < animations.Count; i++)
        {
            animations[i].SetActive(false);
        }
    }

    /// <summary>
    /// Yes-button callback; online only the master's answer takes effect, through an RPC to all
    /// clients.
    /// </summary>
    void SkipTutorial()
    {
        LevelMenuManager.Instance.CanNavigate = true;
       
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnTutorialSkipped();
        }
        else
        {
            if(PhotonNetwork.isMasterClient)
            {
                PhotonView.RPC("OnTutorialSkipped", PhotonTargets.All, new object[] { });
            }
        }
    }

    /// <summary>
    /// No-button callback; also called directly by a master who has not seen the tutorial.
    /// </summary>
    void CancelSkipTutorial()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnSkipCancelled();
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                PhotonView.RPC("OnSkipCancelled", PhotonTargets.All, new object[] { });
            }
        }
    }
    /// <summary>
    /// Puts the level in its post-tutorial state on each client: unpaused, hero hidden, ghost
    /// moved, inputs and all interactables enabled, and spawn points due 15 seconds later through
    /// Update.
    /// </summary>
    [PunRPC]
    public void OnTutorialSkipped()
    {
        Time.timeScale = 1f;

        if (!PhotonNetwork.isMasterClient)
        {
            waitingForMasterClientPanel.SetActive(false);
        }

        PopupManager.Instance.yesOrNoPopup.SetActive(false);
        _tutorialSkipped = true;
        UIManager.Instance._enemyManager.Tutorial = gameObject;
        DisableAllAnimations();


        UnityEngine.Events.UnityAction call = delegate { AudioManager.Instance.StopEvent("Intro_Ghost_Move", 1, gameObject); };

        // The move sound stops when the 2-second tween completes, not after a fixed wait.
        ghostTr.DOLocalMove(new Vector3(6.3f, 5.4f, 0f), 2f).OnComplete(() => call());
        AudioManager.Instance.PlayEvent("Intro_Ghost_Move", gameObject);

        heroAnim.enabled = false;
        // Disables the hero's Animator, moves the hero and hides its sprite.
        heroAnim.transform.position = new Vector3(-7.66f, -2f, 1f);
        heroAnim.GetComponent<SpriteRenderer>().enabled = false;
        ghostTr.gameObject.SetActive(true);

        LevelMenuManager.Instance.CanNavigate = true;

        GameManager.Instance.EnableAllPlayerInputs(true);

        for (int i = 0; i < interactables.Length; i++)
        {
            interactables[i].Enable();
            interactables[i].GetComponent<SpriteRenderer>().color = Color.white;
            locks[i].SetActive(false);
        }

        _tutorialPopup.DeactivatePanel();
        _tutorialSkipped = true;

        tutorialStages = TutorialStages.None;
        // Cancels any stage coroutine in progress; the DOTween ghost tween is not a coroutine, so
        // it keeps running.
        StopAllCoroutines();
    }

    [PunRPC]
    public void OnSkipCancelled()
    {
        LevelMenuManager.Instance.CanNavigate = true;

        if (!PhotonNetwork.isMasterClient)
        {
            waitingForMasterClientPanel.SetActive(false);
        }

        PopupManager.Instance.yesOrNoPopup.SetActive(false);

        GameManager.Instance.EnableAllPlayerInputs(true);

        Time.timeScale = 1f;
    }


    /// <summary>
    /// The owner writes the stage and the closing-message counter; the others read them in the same
    /// order, so the reads must match the writes.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(tutorialStages);
            stream.SendNext(_messageIndex);
        }
        else
        {
            tutorialStages = (TutorialStages)stream.ReceiveNext();
            _messageIndex = (int)stream.ReceiveNext();
        }
    }
    /// <summary>
    /// Cast to int for RPCs and sent through the stream, so every client must share this enum in
    /// the same order.
    /// </summary>
    public enum TutorialStages
    {
        /// <summary>
        /// Update has no action for this stage.
        /// </summary>
        BasicControls,
        HeroAppearance,
        CraftCannonBall,
        CraftPowder,
        LoadCannon,
        HeroTalk,
        LevelComplete,
        /// <summary>
        /// Makes Update stop polling counters.
        /// </summary>
        None
    }
}
