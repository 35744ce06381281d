/// <summary>
/// A room player's progression of each realm, as read from the player's custom properties; the
/// furthest realm and level it is given are not kept.
/// </summary>
public class PlayerFurthestRealmAndLevel
{
    public LevelData[] NooblandLevelProgression { get; private set; }
    public LevelData[] TrollmeriaLevelProgression { get; private set; }
    public LevelData[] PunsylvaniaLevelProgression { get; private set; }

    public PlayerFurthestRealmAndLevel(string playerName, Realm furthestRealm, int furthestLevel,
        LevelData[] nooblandLevels, LevelData[] trollmeriaLevels, LevelData[] punsylvaniaLevels)
    {
        NooblandLevelProgression = nooblandLevels;
        TrollmeriaLevelProgression = trollmeriaLevels;
        PunsylvaniaLevelProgression = punsylvaniaLevels;
    }
}
