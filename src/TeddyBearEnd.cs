/*
 * Runs the ending after the Teddy Bear is beaten, reusing the graves, fogs, popup, ghost and bear
 * held by TeddyBearIntro on the same GameObject. The TeddyBearDeath RPC starts a timed coroutine
 * that works on a snapshot of enemies taken when it starts and ends by starting the HeroSpawn
 * stage. HeroSpawn places and reveals the ghost, then starts HeroTalk, which fills the popup and
 * sets EndStage as its callback. EndStage counts callbacks and calls LevelComplete on the
 * GameManager after the last message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// This is the cinematic at the end of the Teddy Bear boss level.
/// All enemies surrender, the teddy bear rises and is purified in a flash of white light, the graves disappear,
/// chickens and fog are cleared and the remaining enemies die. Then the Ghost Hero appears, talks, and the level is completed.
/// </summary>

public class TeddyBearEnd : MonoBehaviour
{
    public Image whiteScreen;

    public ParticleSystem energyDeathParticles;

    [Header("Hero Messages")]
    public GhostMessages[] ghostMessages;
    
    private TeddyBearIntro intro;

    private Grave[] graves;
    

    private Fog[] fogs;
    
    private TutorialPopup _tutorialPopup;
    private GhostExpressions ghost; // Ghost variable
    private Transform teddyBearTr;

    private CinematicStages currentStage;

    private int messagesIndex;

    private int ghostTalkIndex;

    private EnemyManager _enemyManager;

    public PhotonView PhotonView { get; set; }

    private void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
    }

    void Start()
    {
        // Requires a TeddyBearIntro on this GameObject; its fields are copied once here, so later
        // reassignments on the intro are not seen.
        intro = GetComponent<TeddyBearIntro>();
        graves = intro.graves;
        fogs = intro.fogs;
        _tutorialPopup = intro._tutorialPopup;
        ghost = intro.ghost;
        teddyBearTr = intro.teddyBear.transform;

        _enemyManager = FindObjectOfType<EnemyManager>();
    }

    [PunRPC]
    public void TeddyBearDeath()
    {
        StartCoroutine(TeddyBearDeathCoroutine());
        // Runs after the coroutine's first step, so enemies surrender and the sound starts before
        // the graves are disabled, all in this frame.
        DisableAllGraves();
    }

    public void DisableAllGraves()
    {
        for (int i = 0; i < graves.Length; i++)
        {
            graves[i].Disabled();
            graves[i].GetComponent<Animator>().SetBool("isLeaving", true);
        }
    }
    /// <summary>
    /// The waits add up to 8.5s (2.5, 0.5, 1.5, 1, 1, 2) before chickens, fog and the remaining
    /// enemies are cleared.
    /// </summary>
    IEnumerator TeddyBearDeathCoroutine()
    {
        // Snapshot taken once; enemies spawned later are left out, and entries destroyed in the
        // meantime compare equal to null, which the check below relies on.
        Enemy[] allEnemies = FindObjectsOfType(typeof(Enemy)) as Enemy[];

        for (int i = 0; i < allEnemies.Length; i++)
        {
            allEnemies[i].Surrender();
        }
        
        AudioManager.Instance.PlayEvent("Cin_Teddy_Bear_End", this.gameObject);
        
        yield return new WaitForSeconds(2.5f);

        // Rises 2 units over 1s from its current local Y; the later drop subtracts 2 from whatever
        // Y it has then.
        teddyBearTr.DOLocalMoveY(teddyBearTr.localPosition.y + 2f, 1f);

        yield return new WaitForSeconds(.5f);

        energyDeathParticles.Play();

        yield return new WaitForSeconds(1.5f);
        whiteScreen.gameObject.SetActive(true);
        // Both fades start now: alpha goes to 1 over 1s, and the second tween's 3s delay keeps the
        // screen white until it fades out over the next second.
        whiteScreen.DOFade(1f, 1f);
        whiteScreen.DOFade(0f, 1f).SetDelay(3f);
        
        for (int i = 0; i < graves.Length; i++)
        {
            // Graves vanish while the screen is going white.
            graves[i].gameObject.SetActive(false);
        }
        
        yield return new WaitForSeconds(1f);
        energyDeathParticles.gameObject.SetActive(false);
        yield return new WaitForSeconds(1f);

        teddyBearTr.GetComponent<ZombieBear>().whiteAura.SetActive(true);
        
        AudioManager.Instance.PlayEvent("Cin_Teddy_Bear_End_Loop", this.gameObject);
        
        
        yield return new WaitForSeconds(2f);
        
        RoastedChicken[] chickens = FindObjectsOfType(typeof(RoastedChicken)) as RoastedChicken[];

        for (var i = 0; i < chickens.Length; i++)
        {
            chickens[i].TakeDamage(100);
        }

        for (int i = 0; i < fogs.Length; i++)
        {
            fogs[i].RemoveFog();
        }
        
        // AddEnemy(100) is called before the Death calls below.
        _enemyManager.AddEnemy(100);

        for (int i = 0; i < allEnemies.Length; i++)
        {
            // Unity's null comparison also catches enemies destroyed since the snapshot.
            if (allEnemies[i] != null)
            {
                allEnemies[i].Death();
            }
        }
        
        teddyBearTr.DOLocalMoveY(teddyBearTr.localPosition.y - 2f, 1f).SetEase(Ease.OutBounce);
        
        StartCoroutine(ChangeStage(CinematicStages.HeroSpawn));
    }

    [PunRPC]
    public void EndChangeStage(int stageIndex)
    {
        CinematicStages newStage = (CinematicStages)stageIndex;
        StartCoroutine(ChangeStage(newStage));
    }
    
    IEnumerator ChangeStage(CinematicStages stage)
    {
        // HeroTalk has no waits, so it finishes in the frame it starts.
        if (stage == CinematicStages.HeroTalk)
        {
            _tutorialPopup.ChangeBalloonSide(false, false);
            _tutorialPopup.ToggleTutorialPopup();
            _tutorialPopup.ChangeRectTransform(-225, 0, 141, 80);
            _tutorialPopup.SetTutorialTexts(ghostMessages[messagesIndex].messageList);
            _tutorialPopup.ignoreToggles = false;
            _tutorialPopup.action = EndStage;
            ghost.Talk(true);
        }
        
        if (stage == CinematicStages.HeroSpawn)
        {
            // The ghost is placed before it is shown.
            ghost.transform.localPosition = new Vector2(-7.4f, 0f);
            
            yield return new WaitForSeconds(1);
            ghost.gameObject.SetActive(true);
            
            AudioManager.Instance.PlayEvent("Intro_Ghost_Summon", this.gameObject);
            
            yield return new WaitForSeconds(1);

            ghost.ShowExclamaionMark();
            
            yield return new WaitForSeconds(1.5f);
            
            StartCoroutine(ChangeStage(CinematicStages.HeroTalk));

        }

    }

    private void EndStage()
    {
        ghostTalkIndex++;
        // Uses >= so LevelComplete fires once the count reaches the number of messages, e.g. on
        // the 2nd call for 2 lines, and the count is reset.
        if (ghostTalkIndex >= ghostMessages[messagesIndex].messageList.Count)
        {
            ghostTalkIndex = 0;
            GameManager.Instance.LevelComplete();
        }
    }

    /// <summary>
    /// The order fixes the ints that EndChangeStage accepts.
    /// </summary>
    private enum CinematicStages
    {
        HeroSpawn,
        HeroTalk,
        Leaving,
        None
    }
}
