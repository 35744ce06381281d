using System;

/// <summary>
/// A realm's main path levels, as written to its save file.
/// </summary>
[Serializable]
public class LevelWrapper
{
    public LevelData[] levels;
}
