/*
 * Runs a scripted intro or skips it, based on the saved TutorialPlayed flag. Offline the choice
 * runs locally. Online, only the master client decides and broadcasts it by RPC, while other
 * clients wait. The stages chain through StateChangeCoroutine: the ghost spawns, talks until the
 * popup callback TorchTutorial reaches the end of its messages, then asks for torches. Update
 * polls player torch counts during that stage. The leave stage unlocks the interactables, takes
 * braziers out of tutorial mode, enables enemy spawns and saves the flag. Skipping applies that
 * same end state at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialTorch : MonoBehaviour
{
	public enum TutorialStages { heroSpawn = 0, heroTalk = 1, getTorch = 2, leave = 3, none = 4 }

	public TutorialPopup _tutorialPopup;
    public GameObject waitingForMasterClientPanel;    
    public GhostExpressions ghost;
	public GameObject[] enemySpawnPoints;

	[Header("Animations")]
	public GameObject torchAnimation;
	public InteractableObject[] interactables;
	public GameObject[] locks;
	public Brazier[] braziers;

	[Header("Hero Messages")]
	public GhostMessages[] ghostMessages;

	/// <summary>
	/// The current stage is written at the end of StateChangeCoroutine, after its waits, so it lags
	/// a requested stage while a coroutine is pending.
	/// </summary>
	private TutorialStages tutorialStage;
	/// <summary>
	/// Selects which ghostMessages entry the popup shows.
	/// </summary>
	private int messagesIndex;
    /// <summary>
    /// Counts popup callbacks toward the end of the current message list.
    /// </summary>
    private int ghostTalkIndex;

	public PhotonView PhotonView { get; set; }
    /// <summary>
    /// This latch makes the online torch check in Update fire only once per client; the leave stage
    /// also sets it.
    /// </summary>
    public bool WereTorchesSpawned { get; set; }

    void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
    }

    void Start () 
    {
        ghost.gameObject.SetActive(false); 
             
        // Offline play and the online master decide alike from the saved flag; other online
        // clients do nothing here and wait for the master's RPC.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            if (Prefs.Instance.TutorialPlayed)
            {
                SkipTutorial();
            }
            else
            {
                DontSkipTutorial();
            }
        }
        else if (PhotonNetwork.isMasterClient)
        {
            if (Prefs.Instance.TutorialPlayed)
            {
                SkipTutorial();
            }
            else
            {
                DontSkipTutorial();
            }
        }
    }

    private void SkipTutorial()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnTutorialSkipped();
        }
        else if (PhotonNetwork.isMasterClient)
        {
            PhotonView.RPC("OnTutorialSkipped", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void OnTutorialSkipped()
    {
        // Only non-master online clients hide the waiting panel.
        if (PhotonNetwork.connectionState == ConnectionState.Connected && !PhotonNetwork.isMasterClient)
        {
            waitingForMasterClientPanel.SetActive(false);
        }
        // Time scale returns to 1 so gameplay runs at normal speed from here.
        Time.timeScale = 1;
        GameManager.Instance.EnableAllPlayerInputs(true);
        tutorialStage = TutorialStages.none;
        EnableInteractables();
        EnableBrazierEffect();

        for (int i = 0; i < enemySpawnPoints.Length; i++)
        {
            enemySpawnPoints[i].SetActive(true);
        }

		AudioManager.Instance.PlayEvent("Resume_All_Events", this.gameObject);
    }

    private void DontSkipTutorial()
    {
        
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnTutorialStarted();
        }
        else if (PhotonNetwork.isMasterClient)
        {
            PhotonView.RPC("OnTutorialStarted", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void OnTutorialStarted()
    {
        GameManager.Instance.EnableAllPlayerInputs(true);
        DisableAllInteractables();
        DisableBrazierEffect();
        // The chain starts at heroSpawn, which moves on to heroTalk by itself.
        StartCoroutine(StateChangeCoroutine(TutorialStages.heroSpawn));
        for (int i = 0; i < enemySpawnPoints.Length; i++)
        {
            enemySpawnPoints[i].SetActive(false);
        }

        AudioManager.Instance.PlayEvent("Resume_All_Events", this.gameObject);
    }

    void Update()
    {
        // Only during getTorch, spawned torches are summed across all players. Advancing needs 1
        // torch with a single selected character and 2 otherwise; for example, two players with
        // one torch each give 2, which passes.
        if (tutorialStage == TutorialStages.getTorch)
        {
            int spawnedTorches = 0;
            for (int i = 0, playersCount = GameManager.Instance.players.Count; i < playersCount; i++)
            {
                if (GameManager.Instance.players[i].PlayerStatistics.PlayerActions.SpawnedTorches > 0)
                {
                    spawnedTorches += GameManager.Instance.players[i].PlayerStatistics.PlayerActions.SpawnedTorches;
                }
            }

            int minTorchesNeeded;

            if (GameManager.Instance.selectedCharacters.Count == 1)
            {
                minTorchesNeeded = 1;
            }
            else
            {
                minTorchesNeeded = 2;
            }

            if (spawnedTorches >= minTorchesNeeded)
            {
                if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                {
                    StartCoroutine(StateChangeCoroutine(TutorialStages.leave));
                }
                else
                {
                    // Online, each client runs this check but only the master sends the RPC, where
                    // 3 is TutorialStages.leave. Each client sets the latch so the check acts
                    // once.
                    if (WereTorchesSpawned == true) return;
                    else if(PhotonNetwork.isMasterClient)
                    { 
                        PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, 0x3);
                    }
                    WereTorchesSpawned = true;
                }
            }
        }
    }

    [PunRPC]
    public void StageChange(int stage)
    {
        // Any stage coroutine still waiting is stopped so two stages cannot both proceed.
        StopAllCoroutines();
        StartCoroutine(StateChangeCoroutine((TutorialStages)stage));
    }

    IEnumerator StateChangeCoroutine(TutorialStages state)
    {
		if(state == TutorialStages.heroTalk)
        {
            // Only the first message set opens the talk popup; it registers TorchTutorial as the
            // popup callback that drives the next stage.
            if (messagesIndex == 0)
            {
					yield return new WaitForSeconds(2f);
					_tutorialPopup.ToggleTutorialPopupOn(ghostMessages[messagesIndex].messageList);
					_tutorialPopup.ChangeRectTransform(-36, 135f, 180, 63);
					_tutorialPopup.action = TorchTutorial;
					ghost.Talk(true);
            }
        }
        else if (state == TutorialStages.getTorch)
        {
            _tutorialPopup.ToggleTutorialPopupOff();
            yield return new WaitForSeconds(0.5f);
            // Moves to the next message set, index 1 after the talk stage, then sets ignoreToggles
            // on the popup before showing the torch animation.
            messagesIndex++;                   
            _tutorialPopup.ToggleTutorialPopupOn(ghostMessages[messagesIndex].messageList);
            _tutorialPopup.ChangeRectTransform(-36, 133f, 180, 85);            
            _tutorialPopup.ignoreToggles = true;
            torchAnimation.SetActive(true);

            ghost.Talk(true);           
        }
        else if (state == TutorialStages.heroSpawn)
        {
            // A short wait comes before interactables are disabled again, then a longer one before
            // the ghost appears. heroTalk then starts and yield break exits, so tutorialStage is
            // never assigned heroSpawn.
            yield return new WaitForSeconds(0.1f);
            DisableAllInteractables();
            yield return new WaitForSeconds(2f);

			AudioManager.Instance.PlayEvent("Intro_Ghost_Summon", this.gameObject);

            ghost.gameObject.SetActive(true);          
			StartCoroutine(StateChangeCoroutine(TutorialStages.heroTalk));
            yield break;
        }
		else if(state == TutorialStages.leave)
		{
            // The latch and stage none are set first so Update stops checking torches during the
            // waits; the assignment at the end still leaves tutorialStage at leave.
            WereTorchesSpawned = true;
            tutorialStage = TutorialStages.none;
            yield return new WaitForSeconds(4f);
            _tutorialPopup.ToggleTutorialPopupOff();
			ghost.Talk(false);
			yield return new WaitForSeconds(1f);
			ghost.LeaveStage();
			EnableInteractables();
			EnableBrazierEffect();
            for (int i = 0; i < enemySpawnPoints.Length; i++)
            {
                enemySpawnPoints[i].SetActive(true);
            }
            // Saving this flag makes later Start calls skip the tutorial.
            Prefs.Instance.TutorialPlayed = true;

			for (int i = 0; i < braziers.Length; i++)
			{
					braziers[i].Replenish();
			}
		}
        tutorialStage = state;
    }

    void TorchTutorial()
    {
        ghostTalkIndex++;

        // When the callback count equals the current set's message count, the offline game or the
        // master moves on; 2 is TutorialStages.getTorch.
        if (ghostTalkIndex == ghostMessages[messagesIndex].messageList.Count)
        {
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                StartCoroutine(StateChangeCoroutine(TutorialStages.getTorch));
            }
            else if (PhotonNetwork.isMasterClient)
            {
                PhotonView.RPC("StageChange", PhotonTargets.AllViaServer, 0x2);
            }
        }
    }

	void DisableAllInteractables()
	{
		// locks is indexed in step with interactables, so it needs at least as many entries;
		// disabled items are greyed and locked.
		for (int i = 0; i < interactables.Length; i++)
		{
			interactables[i].GetComponent<SpriteRenderer>().color = Color.gray;
			interactables[i].Disable();
			locks[i].SetActive(true);
		}
	}

	void EnableInteractables()
	{
		for (int i = 0; i < interactables.Length; i++)
		{
			interactables[i].GetComponent<SpriteRenderer>().color = Color.white;
			interactables[i].Enable();            
			locks[i].SetActive(false);
		}       
	}

    /// <summary>
    /// Unlocks and re-enables just the one interactable at index i, together with its lock at the
    /// same index.
    /// </summary>
    void EnableInteractables(int i)
    {
        interactables[i].GetComponent<SpriteRenderer>().color = Color.white;
        interactables[i].Enable();
        locks[i].SetActive(false);
    }

	void EnableBrazierEffect()
	{
		// Each brazier leaves tutorial mode here; DisableBrazierEffect sets IsTutorial true while
		// the tutorial runs.
		for (int i = 0; i < braziers.Length; i++)
		{
			braziers[i].IsTutorial = false;
		}
	}

	void DisableBrazierEffect()
	{
		for (int i = 0; i < braziers.Length; i++)
		{
			braziers[i].IsTutorial = true;
		}
	}
}
