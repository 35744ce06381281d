/*
 * Holds the level progress of the three realms and moves it between memory and FileManager saves.
 * LoadLevelsData fills one LevelData array per realm for a game mode. GetRealmData hands out those
 * same arrays, so the verify, unlock and lock methods all read and change one shared state, and
 * they must run after a load. The unlock and lock methods change flags in place and then save the
 * realms they touched. UnlockNextLevel runs the progress step after a level is beaten, saving only
 * when SaveGame allows, and reports the result through GameManager's LastBeatenLevel and
 * LevelsToUnlock.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

public class DataManager : MonoBehaviour
{
    private readonly FileManager _fileManager = new FileManager();

    /// <summary>
    /// Set in Awake; if several instances wake, the last one is kept.
    /// </summary>
    public static DataManager Instance;

    public LevelData[] NooblandData;
    public LevelData[] TrollmeriaData;
    public LevelData[] PunsylvaniaData;

    public LevelProperties LevelProperties { get; private set; }

    /// <summary>
    /// Gates disk writes in UnlockNextLevel, which sets it to true and then to false when the level
    /// was already complete, so replays change memory but not the save.
    /// </summary>
    public bool SaveGame { get; set; }

    void Awake()
    {
        Instance = this;
        LevelProperties = new LevelProperties();
        SaveGame = false;
    }

	/// <summary>
	/// Replaces all three realm arrays with what FileManager loads for the game mode GameManager
	/// has selected; changes not yet saved are lost from these fields.
	/// </summary>
	public void LoadLevelsData() 
    {
        GameMode currentMode = GameManager.Instance.SelectedGameMode;
        NooblandData = _fileManager.LoadData(Realm.Noobland, currentMode);
        TrollmeriaData = _fileManager.LoadData(Realm.Trollmeria, currentMode);
        PunsylvaniaData = _fileManager.LoadData(Realm.Punsylvania, currentMode);
	}

    /// <summary>
    /// Same as the other overload, but the caller gives the mode instead of it being read from
    /// GameManager.
    /// </summary>
    public void LoadLevelsData(GameMode gm)
    {
        NooblandData = _fileManager.LoadData(Realm.Noobland, gm);
        TrollmeriaData = _fileManager.LoadData(Realm.Trollmeria, gm);
        PunsylvaniaData = _fileManager.LoadData(Realm.Punsylvania, gm);
    }
	
	// Update is called once per frame
	public void Update () 
    {
	    
	}

    /// <summary>
    /// Checks the realms in order and stops at the first one that has an incomplete main level or
    /// branch.
    /// </summary>
    public bool VerifyAllLevelsComplete()
    {
        if(VerifyAllRealmLevelsComplete(Realm.Noobland) == false)
        {
            return false;
        }

        if (VerifyAllRealmLevelsComplete(Realm.Trollmeria) == false)
        {
            return false;
        }

        if (VerifyAllRealmLevelsComplete(Realm.Punsylvania) == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Looks only at main levels; branches are not checked.
    /// </summary>
    public bool VerifyMainPathComplete(Realm realm)
    {
        LevelData[] levels = GetRealmData(realm);

        if (levels.Any(l => !l.isComplete))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reloads all three realms for gm before checking, so afterwards the fields hold that mode's
    /// data even if another mode was loaded.
    /// </summary>
    public bool VerifyMainPathComplete(Realm realm, GameMode gm)
    {
        LoadLevelsData(gm);

        LevelData[] levels = GetRealmData(realm);

        if (levels.Any(l => !l.isComplete))
        {
            return false;
        }

        return true;
    }
    
    public bool VerifyAllRealmLevelsComplete(Realm realm)
    {
        LevelData[] levels = GetRealmData(realm);

        if (levels.Any(l => !l.isComplete))
        {
            return false;
        }
        // Flattens every level's branch array into one list so all branches of the realm are
        // checked together.
        List<LevelBase> branches = levels.SelectMany(l => l.branches).ToList();
        if (branches.Any(b => !b.isComplete))
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Checks branches only, whatever the state of the main levels.
    /// </summary>
    public bool VerifyBranchCompletion(Realm realm)
    {
        LevelData[] levels = GetRealmData(realm);
        List<LevelBase> branches = levels.SelectMany(l => l.branches).ToList();
        if (branches.Any(b => !b.isComplete))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Marks every main level, and every branch that is not deactivated, as unlocked and complete;
    /// deactivated branches keep their flags.
    /// </summary>
    public void UnlockAllRealmLevels(Realm realm, GameMode gameMode)
    {
        LevelData[] levels = GetRealmData(realm);
        
        foreach (LevelData level in levels)
        {
            level.isUnlocked = true;
            level.isComplete = true;

            if (level.branches.Any())
            {
                foreach (LevelBase branch in level.branches)
                {
                    if (branch.isDeactivated)
                        continue;

                    branch.isUnlocked = true;
                    branch.isComplete = true;
                }
            }
        }

        // Realms form the chain Noobland, Trollmeria, Punsylvania. The next realm gets its first
        // level unlocked and is saved too, while Punsylvania has no next realm.
        LevelData[] nextRealmLevels = new LevelData[0];
        Realm nextRealm = Realm.None;
        if (realm == Realm.Noobland)
        {
            nextRealm = Realm.Trollmeria;
            nextRealmLevels = TrollmeriaData;
        }
        if (realm == Realm.Trollmeria)
        {
            nextRealm = Realm.Punsylvania;
            nextRealmLevels = PunsylvaniaData;
        }

        if (realm != Realm.Punsylvania && realm != Realm.None)
            nextRealmLevels[0].isUnlocked = true;

        LevelWrapper wrapper = new LevelWrapper { levels = levels };
        _fileManager.SaveData(realm, wrapper, gameMode);

        // The next realm's array is the loaded field itself, so it is saved with whatever other
        // state it holds in memory.
        if (nextRealm != Realm.None)
        {
            wrapper = new LevelWrapper { levels = nextRealmLevels };
            _fileManager.SaveData(nextRealm, wrapper, gameMode);
        }

        Debug.Log("All " + realm + " levels unlocked successfully !");
    }

    /// <summary>
    /// Works like UnlockAllRealmLevels but leaves the level with id 11, and its branches,
    /// untouched.
    /// </summary>
    public void UnlockAllRealmLevelsExceptBoss(Realm realm, GameMode gameMode)
    {
        LevelData[] levels = GetRealmData(realm);

        foreach (LevelData level in levels)
        {
            if (level.id == 11)
                continue;

            level.isUnlocked = true;
            level.isComplete = true;

            if (level.branches.Any())
            {
                foreach (LevelBase branch in level.branches)
                {
                    if (branch.isDeactivated)
                        continue;

                    branch.isUnlocked = true;
                    branch.isComplete = true;
                }
            }
        }

        LevelData[] nextRealmLevels = new LevelData[0];
        Realm nextRealm = Realm.None;
        if (realm == Realm.Noobland)
        {
            nextRealm = Realm.Trollmeria;
            nextRealmLevels = TrollmeriaData;
        }
        if (realm == Realm.Trollmeria)
        {
            nextRealm = Realm.Punsylvania;
            nextRealmLevels = PunsylvaniaData;
        }

        if (realm != Realm.Punsylvania && realm != Realm.None)
            nextRealmLevels[0].isUnlocked = true;

        LevelWrapper wrapper = new LevelWrapper { levels = levels };
        _fileManager.SaveData(realm, wrapper, gameMode);

        if (nextRealm != Realm.None)
        {
            wrapper = new LevelWrapper { levels = nextRealmLevels };
            _fileManager.SaveData(nextRealm, wrapper, gameMode);
        }

        Debug.Log("All " + realm + " levels unlocked successfully !");
    }

    /// <summary>
    /// Clears both flags on all levels and branches, deactivated branches included, then reopens an
    /// entry point.
    /// </summary>
    public void LockAllRealmLevels(Realm realm, GameMode gameMode)
    {
        LevelData[] levels = GetRealmData(realm);

        foreach (LevelData level in levels)
        {
            level.isUnlocked = false;
            level.isComplete = false;

            if (level.branches.Any())
            {
                foreach (LevelBase branch in level.branches)
                {
                    branch.isUnlocked = false;
                    branch.isComplete = false;
                }
            }
        }

        // Noobland gets its first level unlocked again. For a later realm, the previous realm's
        // element at index 11 is marked incomplete and that realm is saved. This indexes by
        // position, so the previous realm needs at least twelve levels.
        if (realm == Realm.Noobland)
        {
            levels[0].isUnlocked = true;
        }
        else if (realm == Realm.Trollmeria)
        {
            LevelData[] noobLevels = GetRealmData(Realm.Noobland);
            noobLevels[11].isComplete = false;

            LevelWrapper noobWrapper = new LevelWrapper { levels = noobLevels };
            _fileManager.SaveData(Realm.Noobland, noobWrapper, gameMode);
        }
        else if (realm == Realm.Punsylvania)
        {
            LevelData[] trollLevels = GetRealmData(Realm.Trollmeria);
            trollLevels[11].isComplete = false;

            LevelWrapper noobWrapper = new LevelWrapper { levels = trollLevels };
            _fileManager.SaveData(Realm.Trollmeria, noobWrapper, gameMode);
        }
        
        LevelWrapper wrapper = new LevelWrapper { levels = levels };
        _fileManager.SaveData(realm, wrapper, gameMode);
    }

    /// <summary>
    /// Reloads the selected mode from disk, finds the played level through GameManager's
    /// SelectedLevelIndex, marks it complete and unlocks what follows it.
    /// </summary>
    public void UnlockNextLevel()
    {
        SaveGame = true;
        LoadLevelsData();
        Realm currentRealm = GameManager.Instance.SelectedRealm;
        int currentLevelIndex = GameManager.Instance.SelectedLevelIndex;
        GameManager GameMgr = GameManager.Instance;
        GameMode gm = GameMgr.SelectedGameMode;

        LevelData[] currentRealms = GetRealmData(currentRealm);

        // The index is matched against level ids, first among main levels and then among all
        // branches; if neither has it, the method returns before marking anything.
        LevelBase currentLevel = currentRealms.FirstOrDefault(l => l.id == (currentLevelIndex));

        if (currentLevel == null)
            currentLevel = currentRealms.SelectMany(l => l.branches).FirstOrDefault(l => l.id == (currentLevelIndex));

        if (currentLevel == null)
        {
            return;
        }

        // Replaying a completed level turns saving off. Offline the method stops here, while
        // online it goes on so GameManager still gets the unlock report, though nothing is saved.
        if (currentLevel.isComplete)
        {
            SaveGame = false;

            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                return;
        }

        currentLevel.isComplete = true;
       
        // A challenge level unlocks nothing further; only its completion is saved and reported.
        if (currentLevel.isChallenge)
        {
            var wrapper = new LevelWrapper { levels = currentRealms };
            if(SaveGame)
                _fileManager.SaveData(currentRealm, wrapper, gm);
            GameMgr.LastBeatenLevel = new PlayedLevelInfo(currentRealm, gm, currentLevel.id, true);
        }
        else
        {
            // Id 11 is the last main level of a realm. Finishing it unlocks level 0 of the next
            // realm and saves both realms. Punsylvania has no next realm, and in Hardcore the
            // remembered last-played position is reset to Noobland level 0.
            if (currentLevel.id == 11)
            {
                if (currentRealm == Realm.Noobland)
                {
                    TrollmeriaData[0].isUnlocked = true;
                    var nooblandWrapper = new LevelWrapper { levels = currentRealms };
                    var trollmeriaWrapper = new LevelWrapper { levels = TrollmeriaData };
                    if (SaveGame)
                    {
                        _fileManager.SaveData(Realm.Noobland, nooblandWrapper, gm);
                        _fileManager.SaveData(Realm.Trollmeria, trollmeriaWrapper, gm);
                    }
                    GameMgr.LastBeatenLevel = new PlayedLevelInfo(currentRealm, gm, currentLevel.id, true);
                    GameMgr.LevelsToUnlock.Add(new PlayedLevelInfo(Realm.Trollmeria, gm, 0, false));
                }
                else if (currentRealm == Realm.Trollmeria)
                {
                    PunsylvaniaData[0].isUnlocked = true;
                    var trollmeriaWrapper = new LevelWrapper { levels = currentRealms };
                    var punsylvaniaWrapper = new LevelWrapper { levels = PunsylvaniaData };
                    if (SaveGame)
                    {
                        _fileManager.SaveData(Realm.Trollmeria, trollmeriaWrapper, gm);
                        _fileManager.SaveData(Realm.Punsylvania, punsylvaniaWrapper, gm);
                    }
                    GameMgr.LastBeatenLevel = new PlayedLevelInfo(currentRealm, gm, currentLevel.id, true);
                    GameMgr.LevelsToUnlock.Add(new PlayedLevelInfo(Realm.Punsylvania, gm, 0, false));
                }
                else if (currentRealm == Realm.Punsylvania)
                {
                    var punsylvaniaWrapper = new LevelWrapper { levels = currentRealms };
                    if (SaveGame)
                    {
                        _fileManager.SaveData(currentRealm, punsylvaniaWrapper, gm);
                    }
                    if (gm == GameMode.Hardcore)
                    {
                        Prefs.Instance.LastPlayedLevelHardcore = 0;
                        Prefs.Instance.LastPlayedRealmHardcore = Realm.Noobland;
                    }
                }
            }
            else
            {
                // A main level unlocks the array element at its id plus one, e.g. id 4 unlocks
                // currentRealms[5], so ids must match array positions. Its first branch opens too
                // unless that branch is deactivated.
                if (!currentLevel.isBranch)
                {
                    currentRealms[currentLevel.id + 1].isUnlocked = true;
                    GameMgr.LevelsToUnlock.Add(new PlayedLevelInfo(currentRealm, gm, currentLevel.id + 1, false));
                    if (currentLevel is LevelData)
                    {
                        LevelData data = (LevelData)currentLevel;
                        if (data.branches.Any())
                        {
                            if (!data.branches[0].isDeactivated)
                            {
                                data.branches[0].isUnlocked = true;
                                GameMgr.LevelsToUnlock.Add(new PlayedLevelInfo(currentRealm, gm, data.branches[0].id, false));
                            }
                        }
                    }
                    GameMgr.LastBeatenLevel = new PlayedLevelInfo(currentRealm, gm, currentLevel.id, true);
                }
                else
                {
                    // For a branch, the owning level is found by searching each level's branch
                    // array for it.
                    LevelBase[] branches = new LevelBase[0];

                    foreach (LevelData data in currentRealms.Where(l => l.branches.Any()))
                    {
                        if (data.branches.Contains(currentLevel))
                        {
                            branches = data.branches;
                        }
                    }

                    // The next branch in the same array is unlocked, e.g. position 0 opens
                    // position 1; when that branch is deactivated, nothing is unlocked or reported
                    // as beaten.
                    int index = Array.IndexOf(branches, currentLevel);
                    if (!branches[index + 1].isDeactivated)
                    {
                        branches[index + 1].isUnlocked = true;
                        GameMgr.LastBeatenLevel = new PlayedLevelInfo(currentRealm, gm, branches[index].id, true);
                        GameMgr.LevelsToUnlock.Add(new PlayedLevelInfo(currentRealm, gm, branches[index + 1].id, false));
                    }
                }
                // Main-level and branch progress share this single save of the current realm.
                var wrapper = new LevelWrapper { levels = currentRealms };
                if (SaveGame)
                    _fileManager.SaveData(currentRealm, wrapper, gm);
            }
        }
    }

    /// <summary>
    /// Returns the field array itself, not a copy, so changes made by callers alter this manager's
    /// state; Realm.None or any other value gives null.
    /// </summary>
    public LevelData[] GetRealmData(Realm realm)
    {
        switch (realm)
        {
            case Realm.Noobland:
                return NooblandData;
            case Realm.Trollmeria:
                return TrollmeriaData;
            case Realm.Punsylvania:
                return PunsylvaniaData;
        }
        return null;
    }
}
