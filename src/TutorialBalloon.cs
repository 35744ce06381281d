/*
 * Runs a scripted first-play tutorial in which a ghost appears, shows message sets in a popup,
 * unlocks one interactable for water balloons and then one for cannons, and finally unlocks
 * everything and turns on enemy spawn points. Each step runs in StageChangeCoroutine. Offline it
 * is started directly; online the master client sends the StageChange RPC through the server so
 * every client runs the same coroutine. Update polls GameManager player statistics during the
 * WaterBalloon and LoadCannon stages to decide when to move on. The popup's action callback moves
 * the tutorial out of the talk stages.
 */
#pragma warning disable 0618
#pragma warning disable 0169
#pragma warning disable 414

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialBalloon : MonoBehaviour
{
    /// <summary>
    /// Each talk stage sets this popup's action field to the method that advances the tutorial
    /// (EnableWaterBalloonCrafting for the intro, EnableCannons after the balloons).
    /// </summary>
    public TutorialPopup _tutorialPopup;
    public GhostExpressions ghost;
    /// <summary>
    /// Kept inactive while the tutorial runs and activated at Leave, or straight away in Start when
    /// the tutorial was already played.
    /// </summary>
    public GameObject[] enemySpawnPoints;

    [Header("Animations")]

    public GameObject waterBalloonAnimation;
    public GameObject firingBalloonAnimations;

    /// <summary>
    /// Indexed in parallel with locks: locks[i] is shown while interactables[i] is disabled, so
    /// locks needs at least as many entries. Stages unlock index 0 (water balloon) and index 10
    /// (cannon), so at least 11 entries are needed.
    /// </summary>
    public InteractableObject[] interactables;
    public GameObject[] locks;
    /// <summary>
    /// Disabled and enabled together with all interactables, but never unlocked one by one during a
    /// stage.
    /// </summary>
    public InteractableObject[] braziers;

    [Header("Hero Messages")]

    public GhostMessages[] ghostMessages;

    public PhotonView PhotonView { get; set; }
    /// <summary>
    /// Online latches. The stage does not change until the RPC arrives, so without them Update
    /// would send the same RPC on every frame while its condition holds.
    /// </summary>
    public bool WereBalloonsSpawned { get; set; }
    public bool WasCannonFired { get; set; }

    /// <summary>
    /// Stages are sent over RPC as ints, so every client must share this order. None is a resting
    /// value that Update ignores.
    /// </summary>
    public enum TutorialStages
    {
        HeroSpawn,
        HeroTalk,
        WaterBalloon,
        LoadCannon,
        Leave,
        None
    }

    /// <summary>
    /// Starts as HeroSpawn (0). It is set at the end of a stage coroutine, after its waits, or set
    /// to None by Update to stop repeated polling.
    /// </summary>
    private TutorialStages tutorialStage;
    private int _messagesIndex;
    /// <summary>
    /// Counts popup action calls through the intro message list and is reset to 0 once the list is
    /// finished.
    /// </summary>
    private int _ghostTalkIndex;

    private void Awake()
    {
        // Cached in Awake because Start may send an RPC through it.
        PhotonView = this.GetComponent<PhotonView> ();
    }

    void Start()
    {
        if (!Prefs.Instance.TutorialPlayed)
        {
            ghost.gameObject.SetActive(false);

            for (int i = 0; i < enemySpawnPoints.Length; i++)
            {
                enemySpawnPoints[i].SetActive(false);
            }

            // Offline, the tutorial starts locally. Online, only the master broadcasts HeroSpawn,
            // and it reaches every client including the master. Other clients do nothing here and
            // wait for that RPC.
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                StartCoroutine(StageChangeCoroutine(TutorialStages.HeroSpawn));
            }
            else
            {
                if (PhotonNetwork.isMasterClient)
                {
                    PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, (int)TutorialStages.HeroSpawn);
                }
            }
        }
        else
        {
            ghost.gameObject.SetActive(false);
            // Tutorial already played: everything is unlocked and the ghost stays hidden.
            EnableInteractables();

            for (int i = 0; i < enemySpawnPoints.Length; i++)
            {
                enemySpawnPoints[i].SetActive(true);
            }
        }
    }

    private void Update()
    {
        if (tutorialStage == TutorialStages.WaterBalloon)
        {
            // Sums balloons spawned by all players. The target is 1 for a single selected
            // character and 2 otherwise. For example, with two characters and one balloon the sum
            // is 1 < 2, so it keeps waiting; a second balloon from anyone makes 2 and the tutorial
            // advances.
            int sum = 0;
            for (int i = 0, j = GameManager.Instance.players.Count; i < j; i++)
            {
                if (GameManager.Instance.players[i].PlayerStatistics.PlayerActions.SpawnedWaterballoons > 0)
                {
                    sum += GameManager.Instance.players[i].PlayerStatistics.PlayerActions.SpawnedWaterballoons;
                }

            }
            int wbcount;
            if (GameManager.Instance.selectedCharacters.Count == 1)
            {
                wbcount = 1;
            }
            else
            {
                wbcount = 2;
            }


            if (sum >= wbcount)
            {
                // Index 2 makes the HeroTalk coroutine take its post-balloon branch.
                _messagesIndex = 2;
                if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                {
                    StartCoroutine(StageChangeCoroutine(TutorialStages.HeroTalk));
                    // Set to None at once so Update does not start another coroutine on the next
                    // frame. The coroutine later records HeroTalk.
                    tutorialStage = TutorialStages.None;
                }
                else
                {


                    _messagesIndex = 2;

                    if (WereBalloonsSpawned == true)
                    {
                        return;
                    }

                    WereBalloonsSpawned = true;
                    if (PhotonNetwork.isMasterClient)
                    {
                        // The index travels with the RPC, so clients run the two-argument
                        // coroutine with message 2.
                        PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, (int)TutorialStages.HeroTalk, _messagesIndex);
                    }
                }
            }
        }

        if (tutorialStage == TutorialStages.LoadCannon)
        {
            int sum = 0;
            // A single recorded shot from any player completes this stage.
            for (int i = 0, j = GameManager.Instance.players.Count; i < j; i++)
            {
                if (GameManager.Instance.players[i].PlayerStatistics.PlayerShots.Count > 0)
                {
                    sum += GameManager.Instance.players[i].PlayerStatistics.PlayerShots.Count;
                }
            }

            if (sum >= 1)
            {
                if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                {
                    StartCoroutine(StageChangeCoroutine(TutorialStages.Leave));
                }
                else
                {
                    if (WasCannonFired == true)
                        return;

                    WasCannonFired = true;
                    if (PhotonNetwork.isMasterClient)
                    {
                        PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, (int)TutorialStages.Leave);
                    }
                }

                // Stops polling on both paths. Online, the latch above also covers frames that run
                // before this line.
                tutorialStage = TutorialStages.None;

            }
        }
    }


    [PunRPC]
    public void StageChange(int stage)
    {
        // Stops any transition still waiting, such as a nested HeroTalk, so it cannot finish later
        // and overwrite tutorialStage with an older stage.
        StopAllCoroutines();
        StartCoroutine(StageChangeCoroutine((TutorialStages)stage));
    }

    /// <summary>
    /// Reached by the two-argument call from Update, which carries the message index so all clients
    /// show the same message set.
    /// </summary>
    [PunRPC]
    public void StageChange(int stage, int talkMessageIndex)
    {
        StopAllCoroutines();
        StartCoroutine(StageChangeCoroutine((TutorialStages)stage, talkMessageIndex));
    }
        

    /// <summary>
    /// Runs the steps for one stage and records it in tutorialStage only at the end, after any
    /// waits, so Update's polling starts once that stage's popup and unlocks are in place. For
    /// HeroTalk, the branch is chosen by the current _messagesIndex.
    /// </summary>
    private IEnumerator StageChangeCoroutine(TutorialStages stage)
    {
        if (stage == TutorialStages.HeroTalk)
        {
            // Intro: after 1 s it shows message set 0 and sets the action that counts through it.
            if (_messagesIndex == 0)
            {
                yield return new WaitForSeconds(1f);
                _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.ChangeRectTransform(-9f, 55f, 190f, 70f);
                _tutorialPopup.action = EnableWaterBalloonCrafting;
                ghost.Talk(true);
            }
            else if (_messagesIndex == 2)
            {
                // After the balloons it hides the popup, locks everything again and hides the
                // balloon animation, then after 1 s shows set 2 with EnableCannons as the action.
                _tutorialPopup.ToggleTutorialPopupOff();
                ghost.Talk(false);
                DisableAllInteractables();
                waterBalloonAnimation.SetActive(false);
                yield return new WaitForSeconds(1f);
                _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.ChangeRectTransform(-9f, 50f, 180f, 65f);
                _tutorialPopup.action = EnableCannons;
                _tutorialPopup.ignoreToggles = false;
                ghost.Talk(true);
            }
        }

        if (stage == TutorialStages.WaterBalloon)
        {
            // Shows set 1 and unlocks only interactables[0].
            _tutorialPopup.ToggleTutorialPopupOff();
            ghost.Talk(false);
            yield return new WaitForSeconds(1f);
            _messagesIndex = 1;
            _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.ChangeRectTransform(-9f, 50f, 177f, 93f);
            _tutorialPopup.ignoreToggles = true;
            waterBalloonAnimation.SetActive(true);
            EnableInteractables(0);
            ghost.Talk(true);
        }

        if (stage == TutorialStages.LoadCannon)
        {
            // Shows set 3 and unlocks only interactables[10].
            _tutorialPopup.ToggleTutorialPopupOff();
            ghost.Talk(false);
            yield return new WaitForSeconds(1f);
            _messagesIndex = 3;
            _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.ChangeRectTransform(-9f, 50f, 177f, 100f);
            _tutorialPopup.ignoreToggles = true;
            firingBalloonAnimations.SetActive(true);
            EnableInteractables(10);
            ghost.Talk(true);
        }

        if (stage == TutorialStages.HeroSpawn)
        {
            // Locks everything after a short delay, waits 2 s, plays the summon sound and shows
            // the ghost. HeroTalk runs as a separate coroutine, so this one records HeroSpawn
            // straight away while HeroTalk records itself after its own 1 s wait.
            yield return new WaitForSeconds(0.1f);
            DisableAllInteractables();
            yield return new WaitForSeconds(2f);
            AudioManager.Instance.PlayEvent("Intro_Ghost_Summon", this.gameObject);
            ghost.gameObject.SetActive(true);
            StartCoroutine(StageChangeCoroutine(TutorialStages.HeroTalk));
        }

        if (stage == TutorialStages.Leave)
        {
            // Final stage: unlocks all interactables and braziers, turns on spawn points and saves
            // TutorialPlayed so later Starts skip the tutorial.
            yield return new WaitForSeconds(2f);
            ghost.LeaveStage();
            _tutorialPopup.ToggleTutorialPopupOff();
            firingBalloonAnimations.SetActive(false);
            EnableInteractables();

            for (int i = 0; i < enemySpawnPoints.Length; i++)
            {
                enemySpawnPoints[i].SetActive(true);
            }

            Prefs.Instance.TutorialPlayed = true;
        }

        tutorialStage = stage;
    }


    /// <summary>
    /// Same stages as the one-argument version, but the HeroTalk branch is chosen by the
    /// messageIndex received over RPC. Popup heights differ, and HeroSpawn here plays no summon
    /// sound.
    /// </summary>
    private IEnumerator StageChangeCoroutine(TutorialStages stage, int messageIndex)
    {
        if (stage == TutorialStages.HeroTalk)
        {
            if (messageIndex == 0)
            {
                yield return new WaitForSeconds(1f);
                _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.ChangeRectTransform(-9f, 55f, 190f, 70f);
                _tutorialPopup.action = EnableWaterBalloonCrafting;
                ghost.Talk(true);
            }
            else if (messageIndex == 2)
            {
                _tutorialPopup.ToggleTutorialPopupOff();
                ghost.Talk(false);
                DisableAllInteractables();
                waterBalloonAnimation.SetActive(false);
                yield return new WaitForSeconds(1f);
                _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[messageIndex].messageList);
                _tutorialPopup.ChangeRectTransform(-9f, 50f, 180f, 65f);
                _tutorialPopup.action = EnableCannons;
                _tutorialPopup.ignoreToggles = false;
                ghost.Talk(true);
            }
        }

        if (stage == TutorialStages.WaterBalloon)
        {
            _tutorialPopup.ToggleTutorialPopupOff();
            ghost.Talk(false);
            yield return new WaitForSeconds(1f);
            _messagesIndex = 1;
            _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.ChangeRectTransform(-9f, 50f, 177f, 80f);
            _tutorialPopup.ignoreToggles = true;
            waterBalloonAnimation.SetActive(true);
            EnableInteractables(0);
            ghost.Talk(true);
        }

        if (stage == TutorialStages.LoadCannon)
        {
            _tutorialPopup.ToggleTutorialPopupOff();
            ghost.Talk(false);
            yield return new WaitForSeconds(1f);
            _messagesIndex = 3;
            _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.ChangeRectTransform(-9f, 50f, 177f, 80f);
            _tutorialPopup.ignoreToggles = true;
            firingBalloonAnimations.SetActive(true);
            EnableInteractables(10);
            ghost.Talk(true);
        }

        if (stage == TutorialStages.HeroSpawn)
        {
            yield return new WaitForSeconds(0.1f);
            DisableAllInteractables();
            yield return new WaitForSeconds(2f);
            ghost.gameObject.SetActive(true);
            StartCoroutine(StageChangeCoroutine(TutorialStages.HeroTalk));
        }

        if (stage == TutorialStages.Leave)
        {
            yield return new WaitForSeconds(2f);
            ghost.LeaveStage();
            _tutorialPopup.ToggleTutorialPopupOff();
            firingBalloonAnimations.SetActive(false);
            EnableInteractables();

            for (int i = 0; i < enemySpawnPoints.Length; i++)
            {
                enemySpawnPoints[i].SetActive(true);
            }

            Prefs.Instance.TutorialPlayed = true;
        }

        tutorialStage = stage;
    }

    /// <summary>
    /// Popup action during the intro. Each call counts one message, and when the count reaches the
    /// size of the current list the WaterBalloon stage starts locally. For example, with a
    /// three-message list the third call advances. Each client advances on its own calls, not
    /// through an RPC.
    /// </summary>
    private void EnableWaterBalloonCrafting()
    {
        _ghostTalkIndex++;
        if (_ghostTalkIndex == ghostMessages[_messagesIndex].messageList.Count)
        {
            StartCoroutine(StageChangeCoroutine(TutorialStages.WaterBalloon));
            _ghostTalkIndex = 0;
        }
    }

    /// <summary>
    /// Popup action after the balloons. The first call advances to LoadCannon. Online only the
    /// master's call is sent, so the other clients wait for the master's call.
    /// </summary>
    private void EnableCannons()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(StageChangeCoroutine(TutorialStages.LoadCannon));
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, (int)TutorialStages.LoadCannon);
            }

        }
    }

    private void DisableAllInteractables()
    {
        // Tints each interactable grey, disables it and shows its lock. Each interactable needs a
        // SpriteRenderer.
        for (int i = 0; i < interactables.Length; i++)
        {
            interactables[i].GetComponent<SpriteRenderer>().color = Color.gray;
            interactables[i].Disable();
            locks[i].SetActive(true);
        }

        for (int i = 0; i < braziers.Length; i++)
        {
            braziers[i].Disable();
        }
    }

    private void EnableInteractables()
    {
        for (int i = 0; i < interactables.Length; i++)
        {
            interactables[i].GetComponent<SpriteRenderer>().color = Color.white;
            interactables[i].Enable();
            locks[i].SetActive(false);
        }

        for (int i = 0; i < braziers.Length; i++)
        {
            braziers[i].Enable();
        }
    }

    /// <summary>
    /// Unlocks a single interactable by index, with the same tint and lock handling as the full
    /// loop.
    /// </summary>
    private void EnableInteractables(int i)
    {
        interactables[i].GetComponent<SpriteRenderer>().color = Color.white;
        interactables[i].Enable();
        locks[i].SetActive(false);
    }
}
