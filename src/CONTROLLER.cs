/// <summary>
/// Device family whose button artwork the prompts show: PC is the keyboard.
/// </summary>
public enum CONTROLLER
{
    PC,
    XBOX,
    PLAYSTATION
}
