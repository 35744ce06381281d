/*
 * Plays the Krampus ending as timed coroutine stages that start one another, driven by callbacks
 * placed on the shared tutorial popup. Every stage trigger runs the stage locally when offline;
 * online, only the master client sends EndChangeState to all clients, so every client plays the
 * same stage. _messagesIndex chooses which message group and popup callback the HeroTalk stage
 * uses: 0 leads to FlyTowardsCrown and the Crown stage, 1 leads to EndGame and the HeroLeave
 * stage, which ends by calling EnemyDied(0) on the EnemyManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// This is the cinematic at the end of the Krampus boss level.
/// After Krampus is defeated the Ghost Hero appears and talks, the Krampus bag is destroyed and a crown appears.
/// The hero moves to the crown and talks again; after the last message the crown goes to the hero and the level ends.
/// </summary>
public class KrampusEnd : MonoBehaviour
{
    public TutorialPopup _tutorialPopup;
    public GhostExpressions ghost; // Ghost variable

    public Animator krampusBagAnim;
    
    public Transform crown;

    [Header("Hero Messages")]
    public GhostMessages[] ghostMessages;

    private EnemyManager _enemyManager;
    private CinematicStage _cinematicStage;

    /// <summary>
    /// Selects the message group and callback for HeroTalk; 0 is the first speech, and the Crown
    /// stage sets it to 1 for the final one.
    /// </summary>
    private int _messagesIndex;

    /// <summary>
    /// Counts EndGame calls during the final speech and is compared against that group's message
    /// count.
    /// </summary>
    private int _ghostTalkIndex;

    public PhotonView PhotonView { get; set; }

    private void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
    }

    void Start()
    {
        _cinematicStage = CinematicStage.None;

        _enemyManager = FindObjectOfType<EnemyManager>();
    }

    /// <summary>
    /// RPC entry: the int is cast to CinematicStage, so senders pass 0 for HeroSpawn, 1 for
    /// HeroLeave and 2 for Crown; reordering the enum changes what each sender triggers.
    /// </summary>
    [PunRPC]
    public void EndChangeState(int stageIndex)
    {
        CinematicStage newStage = (CinematicStage) stageIndex;
        StartCoroutine(ChangeStageCoroutine(newStage));
    }

    /// <summary>
    /// The stage checks are separate ifs, so HeroSpawn and Crown move on by launching a new
    /// coroutine instead of falling through; _cinematicStage is written only after the stage's
    /// waits end.
    /// </summary>
    IEnumerator ChangeStageCoroutine(CinematicStage stage)
    {
        if (stage == CinematicStage.HeroTalk)
        {
            if (_messagesIndex == 0)
            {
                yield return new WaitForSeconds(1.5f);
                ghost.Talk(true);
                _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.ChangeRectTransform(-230, 50, 215, 60);
                // Once the popup invokes this callback, the sequence moves on to the Crown stage.
                _tutorialPopup.action = FlyTowardsCrown;
                _tutorialPopup.ChangeBalloonSide(true, false);
            }
            else if (_messagesIndex == 1)
            {
                // This 2s wait matches the ghost's 2s move started in the Crown stage, so the
                // speech opens as the ghost arrives.
                yield return new WaitForSeconds(2f);
                ghost.Talk(true);
                _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.ChangeRectTransform(-165, -35, 215, 70);
                _tutorialPopup.action = EndGame;
                _tutorialPopup.ChangeBalloonSide(true, false);
            }
        }
        if (stage == CinematicStage.HeroSpawn)
        {
            yield return new WaitForSeconds(3f);
            ghost.gameObject.SetActive(true);
            // The nested coroutine runs up to its first wait at once, so the bag's scared flag is
            // set in the same frame the talk is queued.
            StartCoroutine(ChangeStageCoroutine(CinematicStage.HeroTalk));
            krampusBagAnim.SetBool("isScared", true);
        }

        if (stage == CinematicStage.Crown)
        {
            // Turning off the bag's KrampusSpawn component stops its updates while the bag is
            // moved away.
            krampusBagAnim.GetComponent<KrampusSpawn>().enabled = false;
            krampusBagAnim.transform.DOLocalMove(new Vector2(-7f, -2.5f), 2f).SetDelay(.5f).SetEase(Ease.Linear);
            AudioManager.Instance.PlayEvent("Cin_Krampus_End_Bag_Destroy", this.gameObject, .5f);
            // Three seconds covers the bag's 0.5s delay plus its 2s slide before the crown
            // appears.
            yield return new WaitForSeconds(3f);
            crown.gameObject.SetActive(true);
            AudioManager.Instance.PlayEvent("Cin_Krampus_End_Crown_Loop", this.gameObject, .5f);
            krampusBagAnim.SetBool("isDead", true);
            krampusBagAnim.SetBool("isScared", false);
            ghost.ShowExclamaionMark();
            yield return new WaitForSeconds(1f);
            crown.DOScale(new Vector2(.7f, .7f), .5f);
            yield return new WaitForSeconds(1f);
            ghost.transform.DOLocalMove(new Vector2(-8, -1), 2f).SetEase(Ease.Linear);
            // Must be set before HeroTalk starts, since that stage reads it to pick the final
            // group and EndGame.
            _messagesIndex = 1;
            StartCoroutine(ChangeStageCoroutine(CinematicStage.HeroTalk));
        }

        if (stage == CinematicStage.HeroLeave)
        {
            crown.DOScale(new Vector2(1f, 1f), .5f);
            yield return new WaitForSeconds(.5f);
            // The crown loop is stopped (5 passed as the second argument) before the end sound is
            // played.
            AudioManager.Instance.StopEvent("Cin_Krampus_End_Crown_Loop", 5, this.gameObject);
            AudioManager.Instance.PlayEvent("Cin_Krampus_End_Crown_End", this.gameObject);
            crown.DOScale(new Vector2(0, 0), 1f);
            // The crown shrinks to zero while it moves toward the ghost; the 2s wait outlasts both
            // 1s tweens before the enemy manager is called.
            crown.DOMove(ghost.transform.localPosition, 1f);
            yield return new WaitForSeconds(2f);
            _enemyManager.EnemyDied(0);
        }

        _cinematicStage = stage;
    }

    private void FlyTowardsCrown()
    {
        // Online, non-master clients send nothing and wait for the master's RPC; Talk(false) below
        // runs on every caller either way.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(ChangeStageCoroutine(CinematicStage.Crown));
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                this.PhotonView.RPC("EndChangeState", PhotonTargets.All, 2);
            }
        }
        
        ghost.Talk(false);
    }

    /// <summary>
    /// Advances the final dialogue; after the last message the hero takes the crown and the level ends.
    /// </summary>
    void EndGame()
    {
        // Each call counts one step of the final speech; the hero leaves only when the count
        // equals the list size, e.g. on the third call for three messages.
        _ghostTalkIndex++;

        if (_ghostTalkIndex == ghostMessages[_messagesIndex].messageList.Count)
        {
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                StartCoroutine(ChangeStageCoroutine(CinematicStage.HeroLeave));
            }
            else
            {
                if (PhotonNetwork.isMasterClient)
                {
                    this.PhotonView.RPC("EndChangeState", PhotonTargets.All, 1);
                }
            }
            
            ghost.Talk(false);
        }
    }

    /// <summary>
    /// Starts the ending; online the master sends 0, which the RPC casts to HeroSpawn.
    /// </summary>
    public void KrampusDead()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(ChangeStageCoroutine(CinematicStage.HeroSpawn));
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                this.PhotonView.RPC("EndChangeState", PhotonTargets.All, 0);
            }
        }
    }

    /// <summary>
    /// Values travel as ints through EndChangeState, so their order matters.
    /// </summary>
    private enum CinematicStage
    {
        HeroSpawn,
        HeroLeave,
        Crown,
        HeroTalk,
        None
    }
}
