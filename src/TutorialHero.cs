/*
 * Plays a hero and ghost introduction through the tutorial popup, using three message sets from
 * heroMessages in the order given by messagesIndex. Speaking opens the hero's set, either locally
 * or, online, through a master-client RPC to all clients. FinishSpeaking counts dismissals and
 * fires the Animator trigger "isDead" when the set is done. GhostAppearance then runs a timed
 * ghost sequence, and each later set's callback counts dismissals with talkIndex, ending in
 * Tutorial.HeroInitialTalk.
 */
using DG.Tweening;
using UnityEngine;

public class TutorialHero : MonoBehaviour
{
    private Tutorial tutorial;
    private TutorialPopup tutorialPopup;
    private Transform ghostTr;
    public GhostExpressions ghost;

    public int messagesIndex;
    public GhostMessages[] heroMessages;
    private int talkIndex;

    public Animator Anim { get; set; }
    public PhotonView PhotonView { get; set; }

    private void Awake()
    {
        Anim = GetComponent<Animator>();
        PhotonView = GetComponent<PhotonView>();
        // The Tutorial is found here, and its popup is read in Start, which Unity runs after the
        // Awake calls.
        tutorial = FindObjectOfType<Tutorial>();
        ghostTr = ghost.transform;
    }

    private void Start()
    {
        tutorialPopup = tutorial._tutorialPopup;
    }

    public void Speaking()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(OnSpoke(0));
        }
        else
        {
            if (!PhotonNetwork.isMasterClient)
                return;
            // Online, the master broadcasts a 0.2 s delay before the text is set; offline the
            // delay is 0.
            PhotonView.RPC(nameof(OnSpokeOnline), PhotonTargets.All, 0.2f);
        }
    }

    /// <summary>
    /// Opens the popup at the hero's position, waits the given time, then shows the current set and
    /// sends each dismissal to FinishSpeaking.
    /// </summary>
    private System.Collections.IEnumerator OnSpoke(float time)
    {
        tutorialPopup.ToggleTutorialPopup();
        tutorialPopup.ChangeRectTransform(-178, -32, 185, 55);

        yield return new WaitForSeconds(time);
        tutorialPopup.SetTutorialTexts(heroMessages[messagesIndex].messageList);
        tutorialPopup.SetAction(FinishSpeaking);
        yield return null;
    }
    
    [PunRPC]
    public void OnSpokeOnline(float time)
    {
        StartCoroutine(OnSpoke(time));
    }

    /// <summary>
    /// Each dismissal plays a sound. When talkIndex reaches the set's count, for example 2 of 2,
    /// the popup action is cleared, the death trigger fires and the counter resets for the next
    /// set.
    /// </summary>
    public void FinishSpeaking()
    {
        talkIndex++;
        AudioManager.Instance.PlayEvent("Intro_Hero_Arrow_And_Fall", gameObject, 1);

        if (talkIndex == heroMessages[messagesIndex].messageList.Count)
        {
            tutorialPopup.action = null;
            Anim.SetTrigger("isDead");
            talkIndex = 0;
        }
    }

    private void GhostAppearance()
    {
        StartCoroutine(GhostTalk());
    }
    

    /// <summary>
    /// Plays the summon sound, shows a question mark at 1.5 s and the shocked state at 2.5 s, and 2
    /// s later opens the next set with EndGhostTalk as its action. The counting starts from 0
    /// because FinishSpeaking reset talkIndex.
    /// </summary>
    private System.Collections.IEnumerator GhostTalk()
    {
        AudioManager.Instance.PlayEvent("Intro_Ghost_Summon", gameObject);

        yield return new WaitForSeconds(1.5f);

        ghost.ShowQuestionMark();
        yield return new WaitForSeconds(1f);
        ghost.Shocked(true);
        yield return new WaitForSeconds(2);

        messagesIndex += 1;
        tutorialPopup.ToggleTutorialPopup();
        tutorialPopup.SetTutorialTexts(heroMessages[messagesIndex].messageList);
        tutorialPopup.action = EndGhostTalk;
        tutorialPopup.ChangeRectTransform(-170, 0, 185, 70);
    }

    private void EndGhostTalk()
    {
        talkIndex++;
        if (talkIndex == heroMessages[messagesIndex].messageList.Count)
        {
            StartCoroutine(GhostBasementCoroutine());
        }
    }
    
    /// <summary>
    /// Moves the ghost linearly for 3 s to a fixed local position with its sprite flipped during
    /// the move, then waits 1 s more before the next talk; talkIndex is reset here for that set.
    /// </summary>
    private System.Collections.IEnumerator GhostBasementCoroutine()
    {
        var heroGhostPos = new Vector3(-2, -3.2f, 0);
        ghostTr.DOLocalMove(heroGhostPos, 3f).SetEase(Ease.Linear);
        ghost.Shocked(false);
        ghost.spr.flipX = true;
        talkIndex = 0;

        AudioManager.Instance.PlayEvent("Intro_Ghost_Move", gameObject);

        yield return new WaitForSeconds(3);

        ghost.spr.flipX = false;

        yield return new WaitForSeconds(1);
        GhostBasementTalk();
    }

    /// <summary>
    /// Moves on to the third message set and sends its dismissals to FinishGhostBasementTalk.
    /// </summary>
    private void GhostBasementTalk()
    {
        AudioManager.Instance.StopEvent("Intro_Ghost_Move", 1, gameObject);

        messagesIndex += 1;
        talkIndex = 0;

        tutorialPopup.ToggleTutorialPopup();
        tutorialPopup.ChangeRectTransform(-232, -100, 185, 66);
        tutorialPopup.SetTutorialTexts(heroMessages[messagesIndex].messageList);
        tutorialPopup.action = FinishGhostBasementTalk;
        ghost.Talk(true);

    }

    /// <summary>
    /// After the last message, the move sound stops, the ghost stops talking and control passes to
    /// the Tutorial object.
    /// </summary>
    private void FinishGhostBasementTalk()
    {
        talkIndex++;
        if (talkIndex == heroMessages[messagesIndex].messageList.Count)
        {
            AudioManager.Instance.StopEvent("Intro_Ghost_Move", 1, gameObject);
            ghost.Talk(false);
            EnableTutorial();
            talkIndex = 0;
        }
    }
    
    private void EnableTutorial()
    {
        tutorial.HeroInitialTalk();
    }
}
