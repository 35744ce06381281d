using System;

/// <summary>
/// A main path level with the branch levels that open from it, in the order they unlock.
/// </summary>
[Serializable]
public class LevelData : LevelBase
{
    public LevelBase[] branches;
}
