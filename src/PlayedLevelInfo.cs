/*
 * Holds one played level's realm, game mode, level index and victory-animation flag; the private
 * setters mean only the constructors assign them.
 */
using System;

[Serializable()]
public class PlayedLevelInfo
{
    public PlayedLevelInfo() {}

    public PlayedLevelInfo(Realm realm, GameMode gameMode, int levelIndex, bool playVictoryAnimation)
    {
        Realm = realm;
        GameMode = gameMode;
        LevelIndex = levelIndex;
        PlayVictoryAnimation = playVictoryAnimation;
    }

    public Realm Realm { get; private set; }

    public GameMode GameMode { get; private set; }

    public int LevelIndex { get; private set; }

    public bool PlayVictoryAnimation { get; private set; }
}
