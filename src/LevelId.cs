/// <summary>
/// Level ids that end a scene name: the level with index n is Ln, e.g. NB_03_ST_L3. L0 to L11 are a
/// realm's main path (L11 its boss), L12 to L17 its branch and challenge levels.
/// </summary>
public enum LevelId
{
    L0, L1, L2, L3, L4, L5, L6, L7, L8, L9, L10, L11,
    L12, L13, L14, L15, L16, L17
}
