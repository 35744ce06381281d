/// <summary>
/// Input the settings panels show bindings for: the keyboard or a gamepad.
/// </summary>
public enum CONTROLTYPE
{
    KEYBOARD,
    CONTROLLER
}
