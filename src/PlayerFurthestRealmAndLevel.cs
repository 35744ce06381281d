/// <summary>
/// A room player's furthest realm and level with the progression of each realm, as read from the
/// player's custom properties.
/// </summary>
public class PlayerFurthestRealmAndLevel
{
    public string PlayerName { get; private set; }
    public Realm FurthestRealm { get; private set; }
    public int FurthestLevel { get; private set; }
    public LevelData[] NooblandLevelProgression { get; private set; }
    public LevelData[] TrollmeriaLevelProgression { get; private set; }
    public LevelData[] PunsylvaniaLevelProgression { get; private set; }

    public PlayerFurthestRealmAndLevel(string playerName, Realm furthestRealm, int furthestLevel,
        LevelData[] nooblandLevels, LevelData[] trollmeriaLevels, LevelData[] punsylvaniaLevels)
    {
        PlayerName = playerName;
        FurthestRealm = furthestRealm;
        FurthestLevel = furthestLevel;
        NooblandLevelProgression = nooblandLevels;
        TrollmeriaLevelProgression = trollmeriaLevels;
        PunsylvaniaLevelProgression = punsylvaniaLevels;
    }
}
