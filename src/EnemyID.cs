/// <summary>
/// Every enemy kind, by realm: Noobland, Trollmeria, then Punsylvania.
/// </summary>
public enum EnemyID
{
    Swordsman,
    Archer,
    Ogre,
    Bannerman,
    Turkey,
    Eskimo,
    Whalehunter,
    Troll,
    Icewitch,
    Krampus,
    Zombie,
    Skeleton,
    Werewolf,
    MadDoctor
}
