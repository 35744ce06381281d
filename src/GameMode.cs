/// <summary>
/// Game modes. None is zero; GameModeDropdown lists the others as (option index + 1).
/// </summary>
public enum GameMode
{
    None,
    Normal,
    Hardcore,
    Any,
    Unfiltered
}
