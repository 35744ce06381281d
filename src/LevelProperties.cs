using System.Linq;

/// <summary>
/// Answers progression questions over the saved levels: the furthest realm unlocked, whether a
/// realm level is unlocked in a game mode, the highest unlocked main path level, and the lowest
/// progression shared by all the players of a room.
/// </summary>
public class LevelProperties
{
    private readonly FileManager _fileManager = new FileManager();

    public Realm FurthestUnlockedRealm { get; private set; }

    /// <summary>
    /// Loads the three realms of this game mode into the DataManager and finds the furthest realm
    /// whose first level is unlocked.
    /// </summary>
    public void ReadData(GameMode gameMode)
    {
        DataManager data = DataManager.Instance;
        data.LoadLevelsData(gameMode);

        if (data.PunsylvaniaData[0].isUnlocked)
            FurthestUnlockedRealm = Realm.Punsylvania;
        else if (data.TrollmeriaData[0].isUnlocked)
            FurthestUnlockedRealm = Realm.Trollmeria;
        else if (data.NooblandData[0].isUnlocked)
            FurthestUnlockedRealm = Realm.Noobland;
        else
            FurthestUnlockedRealm = Realm.None;
    }

    /// <summary>
    /// Whether the level with this id (main path or branch) is unlocked in the saved progression of
    /// the game mode. Realm.None stands for any realm.
    /// </summary>
    public bool IsRealmLevelUnlocked(GameMode gameMode, Realm realm, int level)
    {
        if (realm == Realm.None)
            return true;

        LevelData[] levels = _fileManager.LoadData(realm, gameMode);

        LevelBase target = levels.FirstOrDefault(l => l.id == level);
        if (target == null)
            target = levels.SelectMany(l => l.branches).FirstOrDefault(b => b.id == level);

        return target != null && target.isUnlocked;
    }

    /// <summary>
    /// The highest unlocked main path level of the realm in the loaded data, -1 when none is.
    /// </summary>
    public int GetRealmMainPathMaxUnlockedLevel(Realm realm)
    {
        int maxLevel = -1;

        foreach (LevelData level in DataManager.Instance.GetRealmData(realm))
        {
            if (level.isUnlocked && level.id > maxLevel)
                maxLevel = level.id;
        }

        return maxLevel;
    }

    /// <summary>
    /// A realm progression in which each level is unlocked, or complete, only when it is so in
    /// every one of the given progressions.
    /// </summary>
    public LevelData[] CreateLowestPossibleRealmProgression(Realm realm, LevelData[][] progressions)
    {
        LevelData[] first = progressions[0];
        LevelData[] lowest = new LevelData[first.Length];

        for (int i = 0; i < first.Length; i++)
        {
            lowest[i] = new LevelData
            {
                id = first[i].id,
                name = first[i].name,
                isBranch = first[i].isBranch,
                isChallenge = first[i].isChallenge,
                isDeactivated = first[i].isDeactivated,
                isUnlocked = progressions.All(p => p[i].isUnlocked),
                isComplete = progressions.All(p => p[i].isComplete),
                branches = new LevelBase[first[i].branches.Length]
            };

            for (int j = 0; j < first[i].branches.Length; j++)
            {
                LevelBase branch = first[i].branches[j];
                lowest[i].branches[j] = new LevelBase
                {
                    id = branch.id,
                    name = branch.name,
                    isBranch = branch.isBranch,
                    isChallenge = branch.isChallenge,
                    isDeactivated = branch.isDeactivated,
                    isUnlocked = progressions.All(p => p[i].branches[j].isUnlocked),
                    isComplete = progressions.All(p => p[i].branches[j].isComplete)
                };
            }
        }

        return lowest;
    }
}
