/// <summary>
/// Game modes. None is zero; GameModeDropdown lists the others in this order as (option index + 1),
/// leaving Hardcore out until it is unlocked, so Hardcore comes last.
/// </summary>
public enum GameMode
{
    None,
    Normal,
    Any,
    Unfiltered,
    Hardcore
}
