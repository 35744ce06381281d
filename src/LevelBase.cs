using System;

/// <summary>
/// One level's saved progress. Main path levels have their index as id (0 to 11, 11 the boss);
/// branch and challenge levels have ids from 12 up.
/// </summary>
[Serializable]
public class LevelBase
{
    public int id;
    public string name;
    public bool isComplete;
    public bool isUnlocked;
    public bool isBranch;
    public bool isChallenge;
    public bool isDeactivated;
}
