/*
 * Runs a first-play battery tutorial: it locks interactables and graves, summons a ghost that
 * shows intro messages, unlocks interactables 9 and 10 with a battery animation, waits until any
 * player replaces a battery, shows closing messages, then unlocks everything. ChangeStage and
 * ChangeTalkStage run a coroutine locally when offline, or send it by name as an RPC to all
 * clients when called on the master. The coroutines record _tutorialStage, which Update polls.
 * _heroTalkMessagesIndex selects the ghostMessages set: 0 intro, 1 battery instructions, 2
 * closing.
 */
#pragma warning disable 0618
#pragma warning disable 0169
#pragma warning disable 414

using System.Collections;
using UnityEngine;

public class TutorialBattery : MonoBehaviour
{
    public TutorialPopup _tutorialPopup;
    public GhostExpressions ghost;
    public GameObject[] enemySpawnPoints;

    [Header("Animations")]

    public GameObject batteryAnimation;

    public InteractableObject[] interactables;
    public GameObject[] locks;
    /// <summary>
    /// Disabled while the tutorial runs and enabled on Leaving or when the tutorial was already
    /// played.
    /// </summary>
    public Grave[] graves;

    [Header("Hero Messages")]

    public GhostMessages[] ghostMessages;

    public PhotonView PhotonView { get; set; }

    public enum TutorialStages
    {
        HeroSpawn,
        HeroTalk,
        BatteryAnimation,
        Leaving,
        None
    }

    private TutorialStages _tutorialStage;
    private int _heroTalkMessagesIndex;
    private int _ghostTalkIndex;

    private void Awake()
    {
        PhotonView = this.GetComponent<PhotonView> ();
    }

    private void Start()
    {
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
            // Online, only the master decides, using its own TutorialPlayed value, and
            // PhotonTargets.All makes every client apply the same choice.
            if (!PhotonNetwork.isMasterClient)
                return;

            if (!Prefs.Instance.TutorialPlayed)
            {
                PhotonView.RPC("StartTutorial", PhotonTargets.All);
            }
            else
            {
                PhotonView.RPC("EnableEverything", PhotonTargets.All);
            }
        }
    }

    [PunRPC]
    public void StartTutorial()
    {
        DisableAllInteractables();
        DisableGraves();
        ghost.gameObject.SetActive(false);

        for (int i = 0; i < enemySpawnPoints.Length; i++)
        {
            enemySpawnPoints[i].SetActive(false);
        }

        StartCoroutine(ChangeStageCoroutine(TutorialStages.HeroSpawn));
    }

    [PunRPC]
    public void EnableEverything()
    {
        EnableInteractables();
        EnableGraves();
        ghost.gameObject.SetActive(false);

        for (int i = 0; i < enemySpawnPoints.Length; i++)
        {
            enemySpawnPoints[i].SetActive(true);
        }
    }

    private void Update()
    {
        if (_tutorialStage == TutorialStages.BatteryAnimation)
        {
            int sum = 0;
            // Totals batteries replaced by all players. One replacement in total is enough.
            for (int i = 0, j = GameManager.Instance.players.Count; i < j; i++)
            {
                if (GameManager.Instance.players[i].PlayerStatistics.PlayerActions.BatteriesReplaced > 0)
                {
                    sum += GameManager.Instance.players[i].PlayerStatistics.PlayerActions.BatteriesReplaced;
                }
            }

            if (sum >= 1)
            {
                // The stage is set before requesting the talk stage, so this check does not fire
                // again on the next frame.
                _tutorialStage = TutorialStages.HeroTalk;
                ChangeTalkStage(_tutorialStage, 2);
            }
        }
    }

    public void ChangeStage(TutorialStages stage)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            // Offline it runs locally. Online, calls on non-master clients are ignored, so their
            // stage advances only through the master's RPC.
            StartCoroutine(ChangeStageCoroutine(stage));   
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                int intStage = (int) stage;
                PhotonView.RPC("ChangeStageCoroutine", PhotonTargets.All, intStage);
            }
        }
    } 

    public void ChangeTalkStage(TutorialStages stage, int messageIndex)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(ChangeTalkStageCoroutine(stage, messageIndex));   
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                int intStage = (int) stage;
                PhotonView.RPC("ChangeTalkStageCoroutine", PhotonTargets.All, intStage, messageIndex);
            }
        }
    }
         
    [PunRPC]
    private IEnumerator ChangeTalkStageCoroutine(TutorialStages stage, int messageIndex)
    {
        // Stores the message index so the popup actions count against the right list. Index 0
        // shows the intro after 1.5 s with EnableBatteryPlacement as the action. Index 2 hides the
        // battery animation, waits 1.5 s and shows the closing set with EndPanel.
        _heroTalkMessagesIndex = messageIndex;

        if (stage == TutorialStages.HeroTalk)
        {
            if (_heroTalkMessagesIndex == 0)
            {
                yield return new WaitForSeconds(1.5f);
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.ChangeRectTransform(-50f, 125f, 195f, 55f);
                _tutorialPopup.SetTutorialTexts(ghostMessages[_heroTalkMessagesIndex].messageList);
                _tutorialPopup.action = EnableBatteryPlacement;
                ghost.Talk(true);
            }
            else if (_heroTalkMessagesIndex == 2)
            {
                _tutorialPopup.ToggleTutorialPopup();
                batteryAnimation.SetActive(false);
                ghost.Talk(false);
                yield return new WaitForSeconds(1.5f);
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.ChangeRectTransform(-50f, 130f, 195f, 70f);
                _tutorialPopup.SetTutorialTexts (ghostMessages[_heroTalkMessagesIndex].messageList);
                _tutorialPopup.action = EndPanel;
                _tutorialPopup.ignoreToggles = false;
                ghost.Talk(true);
            }
        }

        // Recorded only after the waits.
        _tutorialStage = stage;
        yield return null;
    }

    [PunRPC]
    private IEnumerator ChangeStageCoroutine(TutorialStages stage)
    {
        if (stage == TutorialStages.BatteryAnimation)
        {
            // Resets the message counter and moves the message index from 0 to 1 before showing
            // the battery instructions. Interactables 9 and 10 are unlocked, so the arrays need at
            // least 11 entries.
            _ghostTalkIndex = 0;
            _heroTalkMessagesIndex++;
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ignoreToggles = true;
            ghost.Talk(false);
            yield return new WaitForSeconds(1f);
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(-50f, 130f, 180f, 90f);
            _tutorialPopup.SetTutorialTexts (ghostMessages[_heroTalkMessagesIndex].messageList);
            ghost.Talk(true);
            batteryAnimation.SetActive(true);
            EnableInteractables(9);
            EnableInteractables(10);
        }

        if (stage == TutorialStages.HeroSpawn)
        {

            // StartTutorial runs on every client, so each reaches this point, but online only the
            // master's ChangeTalkStage call is sent.
            yield return new WaitForSeconds(2f);
            AudioManager.Instance.PlayEvent("Intro_Ghost_Summon", this.gameObject);
            ghost.gameObject.SetActive(true);
            ChangeTalkStage(TutorialStages.HeroTalk, 0);
        }

        if (stage == TutorialStages.Leaving)
        {
            // Final stage: saves TutorialPlayed and unlocks interactables, graves and spawn
            // points. It sets None itself and exits early so the assignment below does not
            // overwrite it.
            _ghostTalkIndex = 0;
            _tutorialPopup.ToggleTutorialPopup();
            ghost.Talk(false);
            yield return new WaitForSeconds(1f);
            ghost.LeaveStage();
            EnableInteractables();
            Prefs.Instance.TutorialPlayed = true;
            _tutorialStage = TutorialStages.None;

            for (int i = 0; i < enemySpawnPoints.Length; i++)
            {
                enemySpawnPoints[i].SetActive(true);
            }

            EnableGraves();

            yield break;
        }

        _tutorialStage = stage;

        yield break;
    }

    /// <summary>
    /// Popup action for the intro. Each call counts one message, and when the count equals the size
    /// of the current list it moves to BatteryAnimation and resets the count.
    /// </summary>
    private void EnableBatteryPlacement()
    {
        _ghostTalkIndex++;
        if (_ghostTalkIndex == ghostMessages[_heroTalkMessagesIndex].messageList.Count)
        {
            ChangeStage(TutorialStages.BatteryAnimation);
            _ghostTalkIndex = 0;
        }
    }

    /// <summary>
    /// Same counting for the closing set, ending the tutorial with Leaving.
    /// </summary>
    private void EndPanel()
    {
        _ghostTalkIndex++;
        if (_ghostTalkIndex == ghostMessages[_heroTalkMessagesIndex].messageList.Count)
        {
            ChangeStage(TutorialStages.Leaving);
            _ghostTalkIndex = 0;
        }
    }


    private void DisableAllInteractables()
    {
        for (int i = 0; i < interactables.Length; i++)
        {
            interactables[i].GetComponent<SpriteRenderer>().color = Color.gray;
            interactables[i].Disable();
            locks[i].SetActive(true);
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
    }

    private void EnableInteractables(int i)
    {
        interactables[i].GetComponent<SpriteRenderer>().color = Color.white;
        interactables[i].Enable();
        locks[i].SetActive(false);
    }

    private void EnableGraves()
    {
        for (int i = 0; i < graves.Length; i++)
        {
            graves[i].Enabled();
        }
    }

    private void DisableGraves()
    {
        for (int i = 0; i < graves.Length; i++)
        {
            graves[i].Disabled();
        }
    }

}
