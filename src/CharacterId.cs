/// <summary>
/// The fifteen playable characters; each value equals the Character.Id in the character database.
/// </summary>
public enum CharacterId
{
    Traitor,
    Poet,
    Blacksmith,
    Gypsy,
    Princess,
    Jester,
    Priest,
    Trainer,
    Bard,
    Chef,
    MidgetOgre,
    Waitress,
    Babushka,
    King,
    Savage
}
