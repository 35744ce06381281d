/*
 * Shows the sprite for one input action that matches the player's current input device. On enable,
 * SwitchControl picks keyboard, Xbox or PlayStation from a preference flag or from the UI device
 * name. SwitchSprite then maps the chosen InputType to a sprite name for that device and loads it
 * from Resources under _basePath. The sprite goes to ButtonImage when that is set, and otherwise
 * to a SpriteRenderer on the same object. The device is read only on enable, so an active prompt
 * does not follow a device change.
 */
using UnityEngine;
using InControl;

/// <summary>
/// These are the actions a prompt can stand for; SwitchSprite turns each one into a device-specific
/// sprite name.
/// </summary>
public enum InputType
{
    ACTION1,
    ACTION2,
    ACTION3,
    ACTION4,
    STARTNAVIGATION,
    START,
    LEFTNAVIGATION,
    RIGHTNAVIGATION,
    BACKNAVIGATION,
    NUMBER1,
    NUMBER2,
    NUMBER3,
    NUMBER4,
    SWAP
}

public class UIControllerButtons : MonoBehaviour
{
    /// <summary>
    /// Sets which action this prompt shows.
    /// </summary>
    public InputType Input;
    /// <summary>
    /// This is optional; when it is null, the sprite goes to a SpriteRenderer on this object
    /// instead.
    /// </summary>
    public UnityEngine.UI.Image ButtonImage;

    /// <summary>
    /// This folder inside a Resources directory is prepended to every sprite name, so it needs its
    /// trailing slash.
    /// </summary>
    public string _basePath = "UI/Inputs/";

    /// <summary>
    /// Holds the device family chosen by SwitchControl. It starts at the enum's default and keeps
    /// its last value when a device name matches neither family.
    /// </summary>
    private CONTROLLER control;

    private void OnEnable()
    {
        // The order matters because the sprite name is built from the device family chosen first.
        SwitchControl();
        SwitchSprite();
    }

    public void SwitchControl()
    {
        // A UniversalInputModule must be present in the scene; it is looked up on every enable
        // rather than cached.
        InputDevice device = FindObjectOfType<UniversalInputModule>().UiDevice;
        // The keyboard preference overrides any attached device, so the device name is only
        // consulted when this is false.
        if (Prefs.Instance.KeyboardAsFirstPlayer)
        {
            control = CONTROLLER.PC;
        }
        else
        {
            string name = device.Name;
            // Matching is by case-sensitive substring, which is why several spellings are listed;
            // for example, "Xbox 360 Pad" already matches "Xbox". A name matching neither list
            // leaves control as it was.
            if (name.Contains("XBox") || name.Contains("Xbox") || name.Contains("X box") || name.Contains("Xbox360") || name.Contains("Xbox 360") || name.Contains("XInput"))
            {
                control = CONTROLLER.XBOX;
            }

            else if (name.Contains("PS4") || name.Contains("PlayStation") || name.Contains("Playstation4") || name.Contains("Playstation3"))
            {
                control = CONTROLLER.PLAYSTATION;
            }
        }
        
    }

    public void SwitchSprite()
    {
        // This stays empty when the device/action pair has no case, and then only _basePath is
        // passed to Resources.Load.
        string path = string.Empty;
        // PC
        if (control == CONTROLLER.PC)
        {
            switch (Input)
            {
                case InputType.ACTION1:
                    path = "UI_KEYBOARD_ACTION_1_BUTTON";
                    break;
                case InputType.ACTION2:
                    path = "UI_KEYBOARD_ACTION_2_BUTTON";
                    break;
                case InputType.ACTION3:
                    path = "UI_KEYBOARD_ACTION_3_BUTTON";
                    break;
                case InputType.ACTION4:
                    path = "UI_KEYBOARD_ACTION_4_BUTTON";
                    break;
                case InputType.STARTNAVIGATION:
                    path = "UI_KEYBOARD_START_NAVIGATION_BUTTON";
                    break;
                case InputType.START:
                    path = "UI_KEYBOARD_START_BUTTON";
                    break;
                case InputType.LEFTNAVIGATION:
                    path = "UI_KEYBOARD_LEFT_NAVIGATION_BUTTON";
                    break;
                case InputType.RIGHTNAVIGATION:
                    path = "UI_KEYBOARD_RIGHT_NAVIGATION_BUTTON";
                    break;
                case InputType.BACKNAVIGATION:
                    path = "UI_KEYBOARD_BACK_NAVIGATION_BUTTON";
                    break;
                case InputType.NUMBER1:
                    path = "UI_KEYBOARD_NUMBER_1_BUTTON";
                    break;
                case InputType.NUMBER2:
                    path = "UI_KEYBOARD_NUMBER_2_BUTTON";
                    break;
                case InputType.NUMBER3:
                    path = "UI_KEYBOARD_NUMBER_3_BUTTON";
                    break;
                case InputType.NUMBER4:
                    path = "UI_KEYBOARD_NUMBER_4_BUTTON";
                    break;
                case InputType.SWAP:
                    path = "UI_KEYBOARD_SWAP_BUTTON";
                    break;
            }
        }
        // XBOX
        if (control == CONTROLLER.XBOX)
        {
            switch (Input)
            {
                case InputType.ACTION1:
                    path = "UI_XBOX_ACTION_1_BUTTON";
                    break;
                case InputType.ACTION2:
                    path = "UI_XBOX_ACTION_2_BUTTON";
                    break;
                case InputType.ACTION3:
                    path = "UI_XBOX_ACTION_3_BUTTON";
                    break;
                case InputType.ACTION4:
                    path = "UI_XBOX_ACTION_4_BUTTON";
                    break;
                case InputType.START:
                    path = "UI_XBOX_START_BUTTON";
                    break;
                case InputType.STARTNAVIGATION:
                    path = "UI_XBOX_START_NAVIGATION_BUTTON";
                    break;
                case InputType.LEFTNAVIGATION:
                    path = "UI_XBOX_LEFT_NAVIGATION_BUTTON";
                    break;
                case InputType.RIGHTNAVIGATION:
                    path = "UI_XBOX_RIGHT_NAVIGATION_BUTTON";
                    break;
                case InputType.BACKNAVIGATION:
                    path = "UI_XBOX_BACK_NAVIGATION_BUTTON";
                    break;
                // NUMBER1 to NUMBER4 reuse the ACTION1 to ACTION4 face-button sprites on
                // controllers; only the keyboard has separate number sprites.
                case InputType.NUMBER1:
                    path = "UI_XBOX_ACTION_1_BUTTON";
                    break;
                case InputType.NUMBER2:
                    path = "UI_XBOX_ACTION_2_BUTTON";
                    break;
                case InputType.NUMBER3:
                    path = "UI_XBOX_ACTION_3_BUTTON";
                    break;
                case InputType.NUMBER4:
                    path = "UI_XBOX_ACTION_4_BUTTON";
                    break;
                case InputType.SWAP:
                    path = "UI_XBOX_SWAP_BUTTON";
                    break;
            }
        }
        //PLAYSTATION
        if (control == CONTROLLER.PLAYSTATION)
        {
            switch (Input)
            {
                case InputType.ACTION1:
                    path = "UI_PS_ACTION_1_BUTTON";
                    break;
                case InputType.ACTION2:
                    path = "UI_PS_ACTION_2_BUTTON";
                    break;
                case InputType.ACTION3:
                    path = "UI_PS_ACTION_3_BUTTON";
                    break;
                case InputType.ACTION4:
                    path = "UI_PS_ACTION_4_BUTTON";
                    break;
                case InputType.START:
                    path = "UI_PS_START_BUTTON";
                    break;
                case InputType.STARTNAVIGATION:
                    path = "UI_PS_START_NAVIGATION_BUTTON";
                    break;
                case InputType.LEFTNAVIGATION:
                    path = "UI_PS_LEFT_NAVIGATION_BUTTON";
                    break;
                case InputType.RIGHTNAVIGATION:
                    path = "UI_PS_RIGHT_NAVIGATION_BUTTON";
                    break;
                case InputType.BACKNAVIGATION:
                    path = "UI_PS_BACK_NAVIGATION_BUTTON";
                    break;
                // The PlayStation branch reuses the face-button sprites for number inputs in the
                // same way as Xbox.
                case InputType.NUMBER1:
                    path = "UI_PS_ACTION_1_BUTTON";
                    break;
                case InputType.NUMBER2:
                    path = "UI_PS_ACTION_2_BUTTON";
                    break;
                case InputType.NUMBER3:
                    path = "UI_PS_ACTION_3_BUTTON";
                    break;
                case InputType.NUMBER4:
                    path = "UI_PS_ACTION_4_BUTTON";
                    break;
                case InputType.SWAP:
                    path = "UI_PS_SWAP_BUTTON";
                    break;
            }
        }

        // For example, ACTION2 on a PlayStation pad loads "UI/Inputs/UI_PS_ACTION_2_BUTTON".
        Sprite newSprite = Resources.Load<Sprite>(_basePath + path);

        // Without ButtonImage, the object must carry a SpriteRenderer.
        if (ButtonImage == null)
            GetComponent<SpriteRenderer>().sprite = newSprite;
        else
            ButtonImage.sprite = newSprite;
    }
}
