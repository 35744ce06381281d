/*
 * Sets the visible state of the level flags on the level-select map for three realms. Start picks
 * a path: when disconnected from Photon or outside a room, UnlockLevels applies locally saved
 * progress. In a room, only the master client reads every player's saved progress from Photon
 * custom properties, reduces each realm to one progression and sends it by RPC so all clients
 * apply the same result. Both paths end in SetFlagsProperties, which maps LevelData entries onto
 * LevelButtons and consumes the GameManager's LastBeatenLevel and LevelsToUnlock to play
 * completing and unlocking animations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;

public class LevelUnlocker : MonoBehaviour
{
	[Header("Flag parents")]
	public Transform nooblandLevelsParent;
	public Transform trollmeriaLevelsParent;
	public Transform punsylvaniaLevelsParent;

	/// <summary>
	/// Both are looked up on this GameObject in Awake, so LevelSelect and LevelDisabler must sit
	/// beside this component.
	/// </summary>
	private LevelSelect _levelSelect;
	private LevelDisabler _disabler;
    private DataManager _dataManager;
	
	/// <summary>
	/// Rebuilt by AddLevelFlagsToList from the direct children of each parent, in child order.
	/// </summary>
	public List<LevelButton> NooblandFlags { get; set; }
	
	public List<LevelButton> TrollmeriaFlags { get; set; }
	
	public List<LevelButton> PunsylvaniaFlags { get; set; }

	void Awake()
	{
		_levelSelect = GetComponent<LevelSelect>();
		_disabler = GetComponent<LevelDisabler>();
	}
	
	void Start()
	{
        _dataManager = DataManager.Instance; 
		
		// Offline, UnlockLevels does its own data load and flag collection, so Start returns
		// before repeating them.
		if (IsOffline())
		{
			UnlockLevels();
			return;
		}

		// Online, every client loads data and builds the flag lists here, so a non-master client
		// has flags ready when the master's RpcUnlockLevels arrives.
		_dataManager.LoadLevelsData();
		AddLevelFlagsToList();
		
		if (IsInSinglePlayerMode())
		{
			UnlockLevels();	
			return;
		}

		if (IsInPhotonMasterClient())
		{
            UnlockLevelsOnline();
		}
	}
	
	/// <summary>
	/// Local path: loads saved data, rebuilds the flag lists, applies each realm's data and then
	/// runs DisableLevels, which the RPC path does not.
	/// </summary>
	public void UnlockLevels()
	{
		_dataManager.LoadLevelsData();
		AddLevelFlagsToList();
		
        SetFlagsProperties(NooblandFlags, _dataManager.NooblandData);
        SetFlagsProperties(TrollmeriaFlags, _dataManager.TrollmeriaData);
        SetFlagsProperties(PunsylvaniaFlags, _dataManager.PunsylvaniaData);
		_levelSelect.HighlightLastPlayedLevel();
		
		_disabler.DisableLevels();
	}

    public void UnlockLevelsOnline()
    {
        List<PhotonPlayer> playerList = PhotonNetwork.playerList.ToList();

        LevelProperties levelConfig = DataManager.Instance.LevelProperties;

    	List<PlayerFurthestRealmAndLevel> playersFurthestRealmAndLevel = new List<PlayerFurthestRealmAndLevel>();

    	foreach (PhotonPlayer player in playerList)
    	{
    		string playerName = (string) player.CustomProperties["PlayerName"];
    		Realm furthestRealm = (Realm)Convert.ToInt32(player.CustomProperties["FurthestRealm"]);
    		int realmFurthestLevel = Convert.ToInt32(player.CustomProperties["RealmFurthestLevel"]);
    	
    		byte[] nooblandLevelBytes = (byte[])player.CustomProperties["NooblandLevelData"];
    		byte[] trollmeriaLevelBytes = (byte[])player.CustomProperties["TrollmeriaLevelData"];
    		byte[] punsylvaniaLevelBytes = (byte[])player.CustomProperties["PunsylvaniaLevelData"];

    		// Each realm's progress travels as a byte array and is turned back into a LevelData
    		// array here.
    		LevelData[] nooblandLevels = (LevelData[]) CustomStream.ByteArrayToObject(nooblandLevelBytes);
    		LevelData[] trollmeriaLevels = (LevelData[]) CustomStream.ByteArrayToObject(trollmeriaLevelBytes);
    		LevelData[] punsylvaniaLevels = (LevelData[]) CustomStream.ByteArrayToObject(punsylvaniaLevelBytes);

            PlayerFurthestRealmAndLevel playerFurthestRealmAndLevel = new PlayerFurthestRealmAndLevel(playerName, furthestRealm, realmFurthestLevel, nooblandLevels, trollmeriaLevels, punsylvaniaLevels);
            playersFurthestRealmAndLevel.Add(playerFurthestRealmAndLevel);   		
    	}

        LevelData[][] nooblandProgressions = playersFurthestRealmAndLevel.Select(p => p.NooblandLevelProgression).ToArray();
        LevelData[][] trollmeriaProgressions = playersFurthestRealmAndLevel.Select(p => p.TrollmeriaLevelProgression).ToArray();
        LevelData[][] punsylvaniaProgressions = playersFurthestRealmAndLevel.Select(p => p.PunsylvaniaLevelProgression).ToArray();

    	LevelData[] lowestUnlockedLevelsInNoobland = levelConfig.CreateLowestPossibleRealmProgression(Realm.Noobland, nooblandProgressions); 
        LevelData[] lowestUnlockedLevelsInTrollmeria = levelConfig.CreateLowestPossibleRealmProgression(Realm.Trollmeria, trollmeriaProgressions);
        LevelData[] lowestUnlockedLevelsInPunsylvania = levelConfig.CreateLowestPossibleRealmProgression(Realm.Punsylvania, punsylvaniaProgressions);

    	byte[] lowestNooblandBytes = CustomStream.ObjectToByteArray(lowestUnlockedLevelsInNoobland);
        byte[] lowestTrollmeriaBytes = CustomStream.ObjectToByteArray(lowestUnlockedLevelsInTrollmeria);
        byte[] lowestPunsylvaniaBytes = CustomStream.ObjectToByteArray(lowestUnlockedLevelsInPunsylvania);
    	// PhotonTargets.All runs RpcUnlockLevels on this master client as well, so it applies the
    	// same arrays as everyone else; the call goes through LevelSelect's PhotonView, whose
    	// GameObject also holds this component.
    	_levelSelect.PhotonView.RPC("RpcUnlockLevels", PhotonTargets.All, lowestNooblandBytes, lowestTrollmeriaBytes, lowestPunsylvaniaBytes);
    }

    /// <summary>
    /// Applies the arrays sent by the master; it relies on the flag lists built in Start.
    /// </summary>
    [PunRPC]
    public void RpcUnlockLevels(byte[] lowestNooblandBytes, byte[] lowestTrollmeriaBytes, byte[] lowestPunsylvaniaBytes)
    {
        LevelData[] lowestNooblandData = (LevelData[])CustomStream.ByteArrayToObject(lowestNooblandBytes);
        LevelData[] lowestTrollmeriaData = (LevelData[])CustomStream.ByteArrayToObject(lowestTrollmeriaBytes);
        LevelData[] lowestPunsylvaniaData = (LevelData[])CustomStream.ByteArrayToObject(lowestPunsylvaniaBytes);

        SetFlagsProperties(NooblandFlags, lowestNooblandData);
        SetFlagsProperties(TrollmeriaFlags, lowestTrollmeriaData);
        SetFlagsProperties(PunsylvaniaFlags, lowestPunsylvaniaData);

        _levelSelect.HighlightLastPlayedLevel();
    }
	
	/// <summary>
	/// The lists are replaced, not appended to; a child without a LevelButton adds a null entry.
	/// </summary>
	public void AddLevelFlagsToList()
	{
		NooblandFlags = new List<LevelButton>();
		TrollmeriaFlags = new List<LevelButton>();
		PunsylvaniaFlags = new List<LevelButton>();

        foreach (Transform flag in nooblandLevelsParent)
        {
            LevelButton button = flag.GetComponent<LevelButton>();
            NooblandFlags.Add(button);
        }

        foreach (Transform flag in trollmeriaLevelsParent)
        {
            LevelButton button = flag.GetComponent<LevelButton>();
            TrollmeriaFlags.Add(button);
        }

        foreach (Transform flag in punsylvaniaLevelsParent)
        {
            LevelButton button = flag.GetComponent<LevelButton>();
            PunsylvaniaFlags.Add(button);
        }
    }
	
	/// <summary>
	/// Main-path flags take data entries by position, and branch flags take, by position, the
	/// branches gathered from those entries. Complete flags show their complete state or the
	/// completing animation, flags listed in LevelsToUnlock are revealed after a delay, and the
	/// rest appear only if unlocked.
	/// </summary>
	public void SetFlagsProperties(List<LevelButton> flags, LevelData[] data)
	{
        GameManager gameManager = GameManager.Instance;

        GameMode currentGameMode = gameManager.SelectedGameMode;
        PlayedLevelInfo lastplayedLevel = gameManager.LastBeatenLevel;
        // ToList copies the pending unlocks, so clearing gameManager.LevelsToUnlock below doesn't
        // empty this local list.
        List<PlayedLevelInfo> levelsToUnlock = gameManager.LevelsToUnlock.ToList();
        int lastLevelIndex = lastplayedLevel == null ? -99 : lastplayedLevel.LevelIndex;
		List<int> levelsToUnlockIndexes = !levelsToUnlock.Any() ? new List<int>() : levelsToUnlock.Select(l => l.LevelIndex).ToList();

		// Reassigns the local list only. Main-path flags come first, ordered by levelIndex, so
		// data[i] lines up with the i-th main-path flag; for example, main flags 2, 0, 1 and
		// branch 4 become 0, 1, 2, 4.
		flags = flags.OrderByDescending(f => f.IsMainPathLevel).ThenBy(l => l.levelIndex).ToList();

        // the last played level was played in a GameMode other than the selected one: ignore it
        if (lastplayedLevel != null && lastplayedLevel.GameMode != currentGameMode)
        {
            lastplayedLevel = null;
        }

        List<LevelBase> branches = new List<LevelBase>();
        for (int i = 0; i < flags.Count(f => f.IsMainPathLevel); i++)
        {
            LevelButton flag = flags[i];

            flag.CanonicalName = data[i].name;            
            flag.IsLevelComplete = data[i].isComplete;

            if (flag.IsLevelComplete)
            {
                flag.gameObject.SetActive(data[i].isUnlocked);

                if (lastplayedLevel != null)
                { 
                    // Only the flag matching both the beaten level's index and realm animates;
                    // clearing LastBeatenLevel makes that animation play once.
                    if (lastLevelIndex == flag.levelIndex && lastplayedLevel.Realm == flag.realm)
                    {
                        flag.PlayCompletingAnimation();
                        gameManager.LastBeatenLevel = null;
                    }
                    else
                    {
                        flag.SetCompleteState();
                    }
                }
                else
                {
                    flag.SetCompleteState();
                }
            }
            else if (levelsToUnlockIndexes.Contains(flag.levelIndex))
            {
				Realm realmToUnlock = levelsToUnlock.FirstOrDefault(l => l.LevelIndex == flag.levelIndex).Realm;

                // The pending unlock is matched by level index only; when its Realm is another
                // realm, the first flag of Trollmeria or Punsylvania, by child order, is revealed
                // instead and that realm becomes the last played.
                if (flag.realm != realmToUnlock)
				{
					Prefs.Instance.LastPlayedLevel = 11;
					
                    // Trollmeria
					if (realmToUnlock == Realm.Trollmeria)
					{
						LevelButton trollmeriaFlagToUnlock = TrollmeriaFlags[0];
					
						Prefs.Instance.LastPlayedRealm = Realm.Trollmeria;
					
						// Hides the flag now and shows it with the unlocking animation two seconds
						// later.
						StartCoroutine(UnlockFlagWithDelay(2f, trollmeriaFlagToUnlock));

						levelsToUnlockIndexes.Remove(flag.levelIndex);	
					}

                    // Punsylvania
					if (realmToUnlock == Realm.Punsylvania)
					{
						LevelButton punsylvaniaFlagToUnlock = PunsylvaniaFlags[0];
					
						Prefs.Instance.LastPlayedRealm = Realm.Punsylvania;
					
						StartCoroutine(UnlockFlagWithDelay(2f, punsylvaniaFlagToUnlock));

						levelsToUnlockIndexes.Remove(flag.levelIndex);	
					}

                    // Consumes all pending unlocks in GameManager; the local index list still
                    // drives the rest of this call.
                    gameManager.LevelsToUnlock.Clear();

					_levelSelect.HighlightLastPlayedLevel();
				}
				else
				{
					StartCoroutine(UnlockFlagWithDelay(2f, flag));

					levelsToUnlockIndexes.Remove(flag.levelIndex);

                    gameManager.LevelsToUnlock.Clear();
				}
            }
            else
            {
                // Neither complete nor pending: shown only if unlocked, and SetUnlockedState runs
                // only if the flag is active in the hierarchy, which also needs its parents
                // active.
                flag.gameObject.SetActive(data[i].isUnlocked);

                if (flag.gameObject.activeInHierarchy)
                {
                    flag.SetUnlockedState();
                }
            }
            
			flag.ForceStartProperties();
			
			// Branches are gathered in main-path order; branch flags below are matched to them by
			// position.
			if (data[i].branches.Any())
			{
                foreach (LevelBase branch in data[i].branches)
				{
					branches.Add(branch);
				}
			}
        }

        // Branch flags keep their levelIndex order from the sort, so branches must hold an entry
        // for each.
        List<LevelButton> branchFlags = flags.Where(f => !f.IsMainPathLevel).ToList();

        for (int i = 0; i < branchFlags.Count(); i++)
        {
            LevelButton flag = branchFlags[i];
            
            flag.IsLevelComplete = branches[i].isComplete;
            flag.CanonicalName = branches[i].name;

            if (flag.IsLevelComplete)
            {
                flag.gameObject.SetActive(branches[i].isUnlocked);

                if (lastplayedLevel != null)
                {
                    if (lastLevelIndex == flag.levelIndex && lastplayedLevel.Realm == flag.realm)
                    {
                        flag.PlayCompletingAnimation();
                        gameManager.LastBeatenLevel = null;
                    }
                    else
                    {
                        flag.SetCompleteState();
                    }
                }
                else
                {
                    flag.SetCompleteState();
                }
            }
            else if (levelsToUnlockIndexes.Contains(flag.levelIndex))
            {
                StartCoroutine(UnlockFlagWithDelay(2f, flag));

                levelsToUnlockIndexes.Remove(flag.levelIndex);

                gameManager.LevelsToUnlock.Clear();
            }
            else
            {
                flag.gameObject.SetActive(branches[i].isUnlocked);

                if (flag.gameObject.activeInHierarchy)
                {
                    flag.SetUnlockedState();
                }
            }
            
            flag.ForceStartProperties();
        }
	}
	
	/// <summary>
	/// Runs as a coroutine on this component: the flag is hidden at once, then after the delay it
	/// is shown and animated, and the last played level is re-highlighted.
	/// </summary>
	private IEnumerator<WaitForSeconds> UnlockFlagWithDelay(float seconds, LevelButton flag)
	{
		flag.gameObject.SetActive(false);
		yield return new WaitForSeconds(seconds);
		flag.gameObject.SetActive(true);
		flag.SetUnlockingAnimation();
		_levelSelect.HighlightLastPlayedLevel();
	}
	
	private bool IsOffline()
	{
		return PhotonNetwork.connectionState == ConnectionState.Disconnected;
	}
	
	private bool IsInSinglePlayerMode()
	{
		// Connected but not in a room counts as single player.
		return PhotonNetwork.room == null;
	}
	
	private bool IsInPhotonMasterClient()
	{
		return PhotonNetwork.isMasterClient;
	}
}
