/*
 * Plays the closing scene after the turkey dies. TurkeyDied spawns the ghost, which talks, sees a
 * medallion rise, watches it fly off and shrink, and then ends the level. Steps run through the
 * ChangeState coroutine, and the tutorial popup's action for each message group starts the next
 * one as _messageIndex goes 0, 1, 2. The last action sets the enemy manager's count to one and
 * reports an enemy death. None of this code uses Photon.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TurkeyEndCinematics : MonoBehaviour {
    public enum ghostStates
    {
        None,
        Spawn,
        Talking,
        Moving,
        Medallion,
        MedallionGoesToHero,
    }

    public TutorialPopup _tutorialPopup;
    public GhostExpressions ghost;

    [Header("Hero Messages")]
    public GhostMessages[] ghostMessages;

    public Transform medallion;

    private int _messageIndex;
    /// <summary>
    /// Counts MedallionRises calls and is never reset, since only group 0 uses it.
    /// </summary>
    private int _balloonIndex;
    private Transform ghostTransform;
    private ghostStates _state;

    // Use this for initialization
    void Start() {
        ghostTransform=ghost.transform;
    }

    // Update is called once per frame
    void Update() {
        switch (_state) {
            case ghostStates.Spawn:

                break;
        }
    }

    private IEnumerator ChangeState(ghostStates state, float time) {
        if (state==ghostStates.Talking) 
        {
            // Every Talking call waits its time first; Spawn passes 2s and the medallion steps
            // pass 0.
            yield return new WaitForSeconds(time);
            if (_messageIndex==0) {
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messageIndex].messageList);
                _tutorialPopup.ChangeRectTransform(70f, 105f,180f,65f);
                _tutorialPopup.ChangeBalloonSide();
                _tutorialPopup.action=MedallionRises;
                ghost.Talk(true);
            }
            else if (_messageIndex==1){
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messageIndex].messageList);
                // Group 1 shows the ghost shocked instead of talking, and MedallionFliesToHero
                // clears it.
                _tutorialPopup.action=MedallionFliesToHero;
                _tutorialPopup.ChangeRectTransform(25f, 105f,180f,65f);
                _tutorialPopup.ChangeBalloonSide(false,true);
                ghost.Shocked(true);
            }
            else if (_messageIndex==2) {
                _tutorialPopup.ToggleTutorialPopup();
                _tutorialPopup.SetTutorialTexts(ghostMessages[_messageIndex].messageList);
                _tutorialPopup.action=EndGame;
                ghost.Talk(true);
            }
        }

        // Timeline: ghost placed and shown after time, grins 1s later, and Talking starts in
        // parallel. The grin ends 1.5s after that, 0.5s before the popup opens. yield break skips
        // the _state assignment.
        if (state==ghostStates.Spawn) {
            yield return new WaitForSeconds(time);
            ghostTransform.localPosition=new Vector2(3.5f, 2.3f);
            ghost.spr.flipX=true;
            ghostTransform.gameObject.SetActive(true);
            AudioManager.Instance.PlayEvent("Intro_Ghost_Summon", gameObject);
            yield return new WaitForSeconds(1f);
            ghost.Grinning(true);
            StartCoroutine(ChangeState(ghostStates.Talking,2f));
            yield return new WaitForSeconds(1.5f);
            ghost.Grinning(false);
            yield break;
        }

        // The medallion grows to full size over 2s and rises over 3s, while the ghost starts
        // moving at 2s and group 1 starts at 3.5s.
        if (state==ghostStates.Medallion) {
            ghost.Talk(false);
            ghost.ShowExclamaionMark();
            yield return new WaitForSeconds(.5f);

            medallion.DOScale(new Vector3(1,1,1),2f);
            medallion.DOLocalMoveY(2.5f, 3);
            AudioManager.Instance.PlayEvent("Cin_Krampus_End_Crown_Loop", gameObject);
            yield return new WaitForSeconds(1.5f);

            ghostTransform.DOMove(new Vector2(1,.8f),1f);
            AudioManager.Instance.PlayEvent("Intro_Ghost_Move", gameObject);
            yield return new WaitForSeconds(1.5f);

            AudioManager.Instance.StopEvent("Intro_Ghost_Move", 1, gameObject);

            _messageIndex++;
            StartCoroutine(ChangeState(ghostStates.Talking, 0f));
            yield break;

        }

        // After 1s the crown loop sound gives way to the end sound, and the medallion moves and
        // shrinks to zero over 1s. Group 2 starts 1.5s later.
        if (state == ghostStates.MedallionGoesToHero) {
            ghost.Talk(false);
            yield return new WaitForSeconds(1f);
            AudioManager.Instance.StopEvent("Cin_Krampus_End_Crown_Loop", 1, gameObject);
            AudioManager.Instance.PlayEvent("Cin_Krampus_End_Crown_End", gameObject);
            medallion.DOMove(new Vector2(1,1), 1f);
            medallion.DOScale(new Vector3(0,0,0), 1f);
            yield return new WaitForSeconds(1.5f);
            _messageIndex++;

            StartCoroutine(ChangeState(ghostStates.Talking, 0f));
        }

        _state=state;
    }


    /// <summary>
    /// First callback makes the ghost angry and the second returns it to talking. Once calls reach
    /// the group's message count, the medallion step starts; with three messages that is the third
    /// call.
    /// </summary>
    private void MedallionRises() {
        _balloonIndex++;

        if (_balloonIndex==1) {
            ghost.Talk(false);
            ghost.Angry(true);
        }
        else if (_balloonIndex==2) {
            ghost.Talk(true);
            ghost.Angry(false);
        }
        if (_balloonIndex >= ghostMessages[_messageIndex].messageList.Count) {
            StartCoroutine(ChangeState(ghostStates.Medallion, 0));
        }
    }
    private void MedallionFliesToHero() {
        StartCoroutine(ChangeState(ghostStates.MedallionGoesToHero, 0));
        ghost.Shocked(false);
    }

    /// <summary>
    /// Popup action for the last group: hands the finish to the enemy manager by setting its count
    /// to 1 and reporting one death.
    /// </summary>
    private void EndGame() {
        UIManager.Instance._enemyManager.EnemiesCount=1;
        UIManager.Instance._enemyManager.EnemyDied();
    }

    /// <summary>
    /// Entry point for the closing scene; the ghost appears after a 2s delay.
    /// </summary>
    public void TurkeyDied() {
        StartCoroutine(ChangeState(ghostStates.Spawn, 2f));
    }


}
