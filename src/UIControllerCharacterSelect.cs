/*
 * Shows an input prompt on the character-select screen for the device of one character slot rather
 * than for the shared UI device. The slot's CharacterSelector comes from the Inspector, or from
 * the first slot when offline, or, when online, from the local player's "SlotId" custom property.
 * SwitchControl reads that slot's module device to pick keyboard, Xbox or PlayStation, and
 * SwitchSprite loads the matching sprite. The STARTNAVIGATION sprite also varies with the current
 * language. Both OnEnable and Start refresh the prompt, so it updates again whenever the object is
 * re-enabled.
 */
using UnityEngine;
using InControl;

public class UIControllerCharacterSelect : MonoBehaviour
{
    public InputType Input;
    public UnityEngine.UI.Image ButtonImage;

    public string _basePath = "UI/Inputs/";

    /// <summary>
    /// Holds the device family from the last SwitchControl that got past its early returns; it is
    /// kept when the slot has no usable device.
    /// </summary>
    CONTROLLER controler;

    /// <summary>
    /// This is the character slot whose input device the prompt follows. It can be set in the
    /// Inspector, filled in on enable when offline, or replaced by SwitchControl when online.
    /// </summary>
    public CharacterSelector module;  

    private void OnEnable()
    {
        // When offline with no slot assigned, the component falls back to the first slot of the
        // scene's CharacterSelect, which must exist.
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            if(module == null)
            {
                CharacterSelect character = FindObjectOfType<CharacterSelect>();
                module = character.characterSlots[0];
            }
        }

        SwitchControl();
        SwitchSprite();
    }

    void Start()
    {
        // The refresh repeats here so the prompt is rebuilt once more before the first frame,
        // after the first OnEnable.
        SwitchControl();
        SwitchSprite();
    }

    public void SwitchControl()
    {
        // When online, the slot always comes from the local player's "SlotId" property, overriding
        // any Inspector assignment. That property must hold an int that is a valid index into
        // characterSlots.
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            CharacterSelect character = FindObjectOfType<CharacterSelect>();
            CharacterSelector chars = character.characterSlots[(int)PhotonNetwork.player.CustomProperties["SlotId"]];
            module = chars;
        }

        // Returns early, leaving controler unchanged, when the slot, its module or its UI device
        // is missing, or when the device has no player number yet.
        if (module == null || module.Module == null || module.Module.UiDevice == null)
            return;
        if (module.Module.UiDevice.PlayerNumber == PlayerNumber.Unassigned)
            return;

        InputDevice device = module.Module.UiDevice;
        // Keyboard use is decided by this slot's own player number, not by a global preference.
        if (module.PlayerInputNumber == PlayerNumber.Keyboard)
        {
            controler = CONTROLLER.PC;
        }
        else
        {
            string name = device.Name;
            // This uses the same case-sensitive substring test on the device name; a name matching
            // neither list keeps the earlier family.
            if (name.Contains("XBox") || name.Contains("Xbox") || name.Contains("X box") || name.Contains("Xbox360") || name.Contains("Xbox 360") || name.Contains("XInput"))
            {
                controler = CONTROLLER.XBOX;
            }

            else if (name.Contains("PS4") || name.Contains("PlayStation") || name.Contains("Playstation4") || name.Contains("Playstation3"))
            {
                controler = CONTROLLER.PLAYSTATION;
            }
        }
    }

    public void SwitchSprite()
    {
        // The name stays empty for NUMBER1 to NUMBER4, for SWAP, and for languages other than EN,
        // PT and JP, because none of those has a case here.
        string path = string.Empty;
        // PC
        if (controler == CONTROLLER.PC)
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
                case InputType.START:
                    path = "UI_KEYBOARD_START_BUTTON";
                    break;
                case InputType.STARTNAVIGATION:
                    // The start-navigation sprite has a variant per language code; for example, PT
                    // on the keyboard gives "UI_KEYBOARD_START_NAVIGATION_BUTTON_PT".
                    switch (LocalizationText.GetLanguage())
                    {
                        case "EN":
                            path = "UI_KEYBOARD_START_NAVIGATION_BUTTON_EN";
                            break;
                        case "PT":
                            path = "UI_KEYBOARD_START_NAVIGATION_BUTTON_PT";
                            break;
                        case "JP":
                            path = "UI_KEYBOARD_START_NAVIGATION_BUTTON_JP";
                            break;
                    }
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
            }
        }
        // XBOX
        if (controler == CONTROLLER.XBOX)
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
                    switch (LocalizationText.GetLanguage())
                    {
                        case "EN":
                            path = "UI_XBOX_START_NAVIGATION_BUTTON_EN";
                            break;
                        case "PT":
                            path = "UI_XBOX_START_NAVIGATION_BUTTON_PT";
                            break;
                        case "JP":
                            path = "UI_XBOX_START_NAVIGATION_BUTTON_JP";
                            break;
                    }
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
            }
        }
        //PLAYSTATION
        if (controler == CONTROLLER.PLAYSTATION)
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
                    switch (LocalizationText.GetLanguage())
                    {
                        case "EN":
                            path = "UI_PS_START_NAVIGATION_BUTTON_EN";
                            break;
                        case "PT":
                            path = "UI_PS_START_NAVIGATION_BUTTON_PT";
                            break;
                        case "JP":
                            path = "UI_PS_START_NAVIGATION_BUTTON_JP";
                            break;
                    }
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
            }
        }

        // There is no SpriteRenderer fallback here, so ButtonImage must be assigned.
        Sprite newSprite = Resources.Load<Sprite>(_basePath + path);
        ButtonImage.sprite = newSprite;
    }
}
