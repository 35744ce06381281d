/*
 * Runs the intro to the Krampus boss fight, or skips it when the stored TutorialPlayed flag is
 * already set. The played path is a chain: HeroSpawn shows the ghost, and HeroTalk plays message
 * groups 0 to 4 chosen by _messagesIndex. Each group sets a popup callback that, after counting
 * through its messages, advances the index and starts the next group. Group 3 ends in the
 * KrampusCrashing stage, which brings in Krampus and his sack and queues group 4, whose callback
 * ends in Leave. Both paths finish with Krampus walking and the interactables and braziers
 * enabled; online, only the master client sends the RPCs that drive each step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class KrampusIntro : MonoBehaviour
{
    public TutorialPopup _tutorialPopup;
    public GhostExpressions ghost;

    public Krampus krampus;
    public GameObject KrampusSack;
    /// <summary>
    /// Tweens move this holder for both sled flights; its child Animator carries the sled's
    /// exclamation flag and sprite.
    /// </summary>
    public Transform krampusSledHolder;

    public ParticleSystem sledParticle;
    private Animator krampusIntroAnimation;
    public ParticleSystem sledBreakParticle;

    public InteractableObject[] interactables;

    /// <summary>
    /// Read with the interactables' indices, so it needs at least as many entries as interactables.
    /// </summary>
    public GameObject[] locks;
    
    public Brazier[] braziers;

    [Header("Hero Messages")]
    public GhostMessages[] ghostMessages;

    /// <summary>
    /// Stage of the last finished coroutine; set to None when the intro is skipped.
    /// </summary>
    private TutorialStages _tutorialStage;

    /// <summary>
    /// Which message group HeroTalk shows (0 to 4); each popup callback sets the next value before
    /// the following HeroTalk starts.
    /// </summary>
    private int _messagesIndex;

    /// <summary>
    /// Counts popup callbacks within the current group; reset to 0 when a group finishes.
    /// </summary>
    private int _ghostTalkIndex;

    public PhotonView PhotonView { get; set; }

    private void Awake()
    {
        // RPCs below are sent through this PhotonView, so one must sit on the same GameObject.
        PhotonView = GetComponent<PhotonView>();
    }

    private void Start()
    {
        krampusIntroAnimation = krampusSledHolder.transform.GetComponentInChildren<Animator>();
        UIManager.Instance.SetBossEnemiesText();
        // Start runs on every client, but online only the master goes on to send an RPC, so the
        // master's flag decides played or skipped for everyone.
        if (!Prefs.Instance.TutorialPlayed)
        {
            DontSkipIntro();
        }
        else
        {
            SkipIntro();
        }
    }

    #region RPC Calls

    public void DontSkipIntro()
    {
        // Offline the handler is called directly; online the master sends it to all clients
        // including itself, and other clients do nothing here.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnIntroPlayed();
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                this.PhotonView.RPC("OnIntroPlayed", PhotonTargets.All);
            }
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
            if (PhotonNetwork.isMasterClient)
            {
                this.PhotonView.RPC("OnIntroSkipped", PhotonTargets.All);
            }
        }
    }
    
    [PunRPC]
    public void OnIntroPlayed()
    {
        // HeroSpawn stops at its first wait and returns, so Krampus, the sack and the
        // interactables are hidden and locked in this frame, before the ghost appears.
        StartCoroutine(ChangeStageCoroutine(TutorialStages.HeroSpawn));
        krampus.gameObject.SetActive(false);
        KrampusSack.SetActive(false);
        DisableInteractables();
    }

    [PunRPC]
    public void OnIntroSkipped()
    {
        // Krampus and the sack appear at once with the sled-break particles; the Skipped stage
        // waits 1s before Krampus walks and the interactables unlock.
        ghost.gameObject.SetActive(false);
        _tutorialStage = TutorialStages.None;
        krampus.gameObject.SetActive(true);
        KrampusSack.SetActive(true);
        StartCoroutine(ChangeStageCoroutine(TutorialStages.Skipped));
        sledBreakParticle.Play();
    }

    [PunRPC]
    public void ChangeStage(int stage)
    {
        // The int is cast to TutorialStages: 2 means KrampusCrashing and 3 means Leave.
        StartCoroutine(ChangeStageCoroutine((TutorialStages)stage));
    }

    [PunRPC]
    public void ChangeHeroTalkStage(int messageIndex)
    {
        // The group index comes from the master, so every client sets _messagesIndex from the
        // message rather than from its own count.
        StartCoroutine(HeroTalkChangeStageOnline(messageIndex));
    }
    #endregion
    
    /// <summary>
    /// The checks are separate ifs, and follow-on stages start as new coroutines. This HeroTalk
    /// branch is the offline path; HeroTalkChangeStageOnline repeats the same steps online, so a
    /// change to one group's timing or popup layout belongs in both.
    /// </summary>
    IEnumerator ChangeStageCoroutine(TutorialStages stage)
    {

        if (stage == TutorialStages.HeroTalk)
        {
            if (_messagesIndex == 0)
            {
                
                yield return new WaitForSeconds(1.0f);
                
                ghost.ShowQuestionMark();
                
                yield return new WaitForSeconds(2f);
                
                _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.ChangeRectTransform(-225, 50, 180, 55);
                // Christmas counts through group 0 and then moves to group 1.
                _tutorialPopup.action = Christmas;
                
                ghost.Talk(true);
                
            }
            else if (_messagesIndex == 1)
            {
                // Closes group 0's popup and stops the talking before the shocked reaction and
                // group 1's popup.
                _tutorialPopup.ToggleTutorialPopup();
                ghost.Talk(false);
                yield return new WaitForSeconds(0.5f);
                
                ghost.ShowExclamaionMark();
                ghost.Shocked(true);
                
                yield return new WaitForSeconds(1.5f);
                
                _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.ChangeRectTransform(-225, 50, 165, 45);
                _tutorialPopup.action = KrampusPassesBy;
            }
            else if (_messagesIndex == 2)
            {
                AudioManager.Instance.PlayEvent("Krampus_Sled_Fly", this.gameObject);
                // Sled flies out to local x 25 over 6s; group 2's popup opens 4s in, while the
                // sled is still moving, and the stop event is sent with 1.25 as its third
                // argument.
                krampusSledHolder.DOLocalMoveX(25f, 6f).SetEase(Ease.Linear);
                
                yield return new WaitForSeconds(2f);

                ghost.ShowExclamaionMark();
                ghost.Shocked(true);
                
                yield return new WaitForSeconds(2);
                
                _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.ChangeRectTransform(-225, 50, 165, 55);
                // KrampusReturns moves on at its first call, without counting group 2's messages.
                _tutorialPopup.action = KrampusReturns;
                AudioManager.Instance.PlayEvent("Stop_Krampus_Sled_Fly", this.gameObject, 1.25f);
            }
            else if (_messagesIndex == 3)
            {
                AudioManager.Instance.PlayEvent("Krampus_Sled_Fly", this.gameObject);
                // Return flight to local x -7.5 over 4.5s; the trail particle's local x is
                // mirrored, e.g. 1.5 becomes -1.5, and the sprite is flipped so both face the new
                // direction.
                krampusSledHolder.DOLocalMoveX(-7.5f, 4.5f).SetEase(Ease.Linear);
                
                Vector3 sledParticlePosition = sledParticle.transform.localPosition;
                float newLocalX = sledParticlePosition.x * -1;
                sledParticle.transform.localPosition = 
                    new Vector2(newLocalX , sledParticle.transform.localPosition.y);
                krampusIntroAnimation.GetComponent<SpriteRenderer>().flipX = true;
                
                // 4.2s ends just before the 4.5s flight does, so the talk starts as the sled
                // arrives.
                yield return new WaitForSeconds(4.2f);
                
                AudioManager.Instance.PlayEvent("Stop_Krampus_Sled_Fly", this.gameObject);
                ghost.Shocked(false);
                ghost.Talk(true);
                _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
                _tutorialPopup.ChangeRectTransform(-225, 50, 165, 55);
                
                // Particles stop and the exclamation shows half a second after the popup opens;
                // the crash callback is set only after that.
                yield return new WaitForSeconds(.5f);
                
                sledParticle.Stop();
                krampusIntroAnimation.SetBool("isExclamation", true);
                
                _tutorialPopup.action = KrampusCrashing;
            }
            else if (_messagesIndex == 4)
            {
                yield return new WaitForSeconds(3f);
                
                _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
                
                _tutorialPopup.ChangeRectTransform(-270, 90, 165, 55);
                
                // The balloon switches sides for the final group, whose EndPanel callback ends the
                // intro.
                _tutorialPopup.ChangeBalloonSide(false, true);
                
                _tutorialPopup.action = EndPanel;
            }
            
        }

        if (stage == TutorialStages.KrampusCrashing)
        {
            // The flight sound, its stop (2.5 as third argument) and the break sound (2) are all
            // sent at once; the visible crash follows on the 3s and 0.5s waits.
            AudioManager.Instance.PlayEvent("Krampus_Sled_Fly", this.gameObject);
            AudioManager.Instance.PlayEvent("Stop_Krampus_Sled_Fly", this.gameObject, 2.5f);

            ghost.Talk(false);

            krampusIntroAnimation.SetBool("isExclamation", false);
            // Uses world X through DOMoveX, while both earlier flights used local X.
            krampusSledHolder.DOMoveX(-25f, 3f).SetEase(Ease.Linear);
            
            sledParticle.Play();
            
            AudioManager.Instance.PlayEvent("Krampus_Sled_Break", this.gameObject, 2f);

            yield return new WaitForSeconds(3f);

            // The ghost turns and shows a question mark after the sled has gone, then Krampus and
            // the sack appear with the break particles.
            ghost.spr.flipX = true;
            ghost.ShowQuestionMark();

            yield return new WaitForSeconds(.5f);

            sledBreakParticle.Play();
            krampus.gameObject.SetActive(true);
            KrampusSack.SetActive(true);
            
            // Set before HeroTalk starts so it shows the final group; online this stage reaches
            // every client by RPC, so each sets it locally.
            _messagesIndex = 4;
            
            yield return new WaitForSeconds(1f);
            
            // HeroTalk runs to its 3s wait and returns, so the angry face and unflipped sprite
            // below are set before the final popup opens.
            StartCoroutine(ChangeStageCoroutine(TutorialStages.HeroTalk));
            
            ghost.Angry(true);
            ghost.spr.flipX = false;
        }

        if (stage == TutorialStages.HeroSpawn)
        {
            yield return new WaitForSeconds(.1f);
            // The ghost is hidden for 1.5s and comes back with the summon sound just before group
            // 0 starts.
            ghost.gameObject.SetActive(false);
            DisableInteractables();
            yield return new WaitForSeconds(1.5f);
            AudioManager.Instance.PlayEvent("Intro_Ghost_Summon", this.gameObject);
            ghost.gameObject.SetActive(true);
            StartCoroutine(ChangeStageCoroutine(TutorialStages.HeroTalk));
        }
        
        if (stage == TutorialStages.Leave)
        {
            yield return new WaitForSeconds(1f);
            AudioManager.Instance.PlayBossMusic();
            ghost.LeaveStage();
            EnableInteractables();
            krampus.StartWalking();
            // Saving the flag makes later loads take the skip path in Start.
            Prefs.Instance.TutorialPlayed = true;
        }
        
        if (stage == TutorialStages.Skipped)
        {
            yield return new WaitForSeconds(1f);
            krampus.StartWalking();
            EnableInteractables();
        }

        _tutorialStage = stage;
    }

    /// <summary>
    /// The index from the RPC is assigned first, then the same timed steps as the HeroTalk branch
    /// run for that group; _tutorialStage is left unchanged.
    /// </summary>
    IEnumerator HeroTalkChangeStageOnline(int messagesIndex)
    {
        _messagesIndex = messagesIndex;
        
        if (_messagesIndex == 0)
        {
                
            yield return new WaitForSeconds(1.0f);
                
            ghost.ShowQuestionMark();
                
            yield return new WaitForSeconds(2f);
                
            _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.ChangeRectTransform(-225, 50, 180, 55);
            _tutorialPopup.action = Christmas;
                
            ghost.Talk(true);
                
        }
        else if (_messagesIndex == 1)
        {
            _tutorialPopup.ToggleTutorialPopup();
            ghost.Talk(false);
            yield return new WaitForSeconds(0.5f);
                
            ghost.ShowExclamaionMark();
            ghost.Shocked(true);
                
            yield return new WaitForSeconds(1.5f);
                
            _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.ChangeRectTransform(-225, 50, 165, 45);
            _tutorialPopup.action = KrampusPassesBy;
        }
        else if (_messagesIndex == 2)
        {
            AudioManager.Instance.PlayEvent("Krampus_Sled_Fly", this.gameObject);
            krampusSledHolder.DOLocalMoveX(25f, 6f).SetEase(Ease.Linear);
                
            yield return new WaitForSeconds(2f);

            ghost.ShowExclamaionMark();
            ghost.Shocked(true);
                
            yield return new WaitForSeconds(2);
                
            _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.ChangeRectTransform(-225, 50, 165, 55);
            _tutorialPopup.action = KrampusReturns;
            AudioManager.Instance.PlayEvent("Stop_Krampus_Sled_Fly", this.gameObject, 1.25f);
        }
        else if (_messagesIndex == 3)
        {
            AudioManager.Instance.PlayEvent("Krampus_Sled_Fly", this.gameObject);
            krampusSledHolder.DOLocalMoveX(-7.5f, 4.5f).SetEase(Ease.Linear);
                
            Vector3 sledParticlePosition = sledParticle.transform.localPosition;
            float newLocalX = sledParticlePosition.x * -1;
            sledParticle.transform.localPosition = 
                new Vector2(newLocalX , sledParticle.transform.localPosition.y);
            krampusIntroAnimation.GetComponent<SpriteRenderer>().flipX = true;
                
            yield return new WaitForSeconds(4.2f);
                
            AudioManager.Instance.PlayEvent("Stop_Krampus_Sled_Fly", this.gameObject);
            ghost.Shocked(false);
            ghost.Talk(true);
            _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
            _tutorialPopup.ChangeRectTransform(-225, 50, 165, 55);
                
            yield return new WaitForSeconds(.5f);
                
            sledParticle.Stop();
            krampusIntroAnimation.SetBool("isExclamation", true);
                
            _tutorialPopup.action = KrampusCrashing;
        }
        else if (_messagesIndex == 4)
        {
            yield return new WaitForSeconds(3f);
                
            _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[_messagesIndex].messageList);
                
            _tutorialPopup.ChangeRectTransform(-270, 90, 165, 55);
                
            _tutorialPopup.ChangeBalloonSide(false, true);
                
            _tutorialPopup.action = EndPanel;
        }
        
    }
    
    void Christmas()
    {
        // Counts group 0 calls; when the count reaches the group size, e.g. the 4th call for 4
        // lines, it moves to group 1. Online the master sends the new index, and every client
        // resets its own count.
        _ghostTalkIndex++;

        if (_ghostTalkIndex == ghostMessages[_messagesIndex].messageList.Count)
        {
            _messagesIndex = 1;
            
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                StartCoroutine(ChangeStageCoroutine(TutorialStages.HeroTalk));
            }
            else
            {
                if (PhotonNetwork.isMasterClient)
                {
                    this.PhotonView.RPC("ChangeHeroTalkStage", PhotonTargets.AllViaServer, _messagesIndex);
                }
            }
            
            _ghostTalkIndex = 0;
        }

    }

    void KrampusPassesBy()
    {
        // Same counting as Christmas, moving from group 1 to group 2 and clearing the ghost's
        // shocked face.
        _ghostTalkIndex++;
        if (_ghostTalkIndex == ghostMessages[_messagesIndex].messageList.Count)
        {
            _messagesIndex = 2;
            
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                StartCoroutine(ChangeStageCoroutine(TutorialStages.HeroTalk));
            }
            else
            {
                if (PhotonNetwork.isMasterClient)
                {
                    this.PhotonView.RPC("ChangeHeroTalkStage", PhotonTargets.AllViaServer, _messagesIndex);
                }
            }
            
            _ghostTalkIndex = 0;
            ghost.Shocked(false);
        }
    }
    
    void KrampusReturns()
    {
        // The first call moves to group 3; nothing is counted here.
        _messagesIndex = 3;
        
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(ChangeStageCoroutine(TutorialStages.HeroTalk));
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                this.PhotonView.RPC("ChangeHeroTalkStage", PhotonTargets.AllViaServer, _messagesIndex);
            }
        }
    }

    void KrampusCrashing()
    {
        // Runs the crash stage locally offline; online the master sends 2, which ChangeStage casts
        // to KrampusCrashing.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(ChangeStageCoroutine(TutorialStages.KrampusCrashing));
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                this.PhotonView.RPC("ChangeStage", PhotonTargets.AllViaServer, (int)TutorialStages.KrampusCrashing);
            }
        }
    }

    void EndPanel()
    {
        // The first call unflips the ghost; once all of group 4's lines are counted, the Leave
        // stage runs.
        _ghostTalkIndex++;

        if (_ghostTalkIndex == 1)
        {
            ghost.spr.flipX = false;
        }
        
        if (_ghostTalkIndex == ghostMessages[_messagesIndex].messageList.Count)
        {
            _ghostTalkIndex = 0;

            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                StartCoroutine(ChangeStageCoroutine(TutorialStages.Leave));
            }
            else
            {
                if (PhotonNetwork.isMasterClient)
                {
                    this.PhotonView.RPC("ChangeStage", PhotonTargets.AllViaServer, (int)TutorialStages.Leave);
                }
            }
        }
    }

    void EnableInteractables()
    {
        // Restores the white tint, enables each interactable and hides its lock, then enables
        // every brazier.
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

    void EnableInteractables(int i)
    {
        // Same steps as the loop above, for the single interactable and lock at index i.
        interactables[i].GetComponent<SpriteRenderer>().color = Color.white;
        interactables[i].Enable();
        locks[i].SetActive(false);
    }

    void DisableInteractables()
    {
        // Mirrors EnableInteractables: grey tint, disable, show the lock, and disable every
        // brazier.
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

    /// <summary>
    /// Cast from ints in ChangeStage, so this order fixes the numbers the RPCs carry.
    /// </summary>
    enum TutorialStages
    {
        HeroSpawn,
        HeroTalk,
        KrampusCrashing,
        Leave,
        Skipped,
        None
    }
}
