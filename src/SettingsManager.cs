/*
 * Drives the main-menu settings panel. At Start it mirrors the current screen mode, the saved
 * input choice and the current language onto their toggles, loads keyboard bindings, and shows the
 * matching bindings panel. Toggle handlers write choices to Screen, Prefs, PlayerPrefs and the
 * localization system. They then refresh dependent UI such as every TextLanguage text or the
 * gamepad artwork. SetCurrentControl swaps the keyboard and controller panels, records the choice,
 * and then updates the back button.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsManager : MonoBehaviour {

    public Toggle soundToggle;
    public Toggle KeyboardToggle;
    public Toggle ControllerToggle;
    public Toggle controlTab;     // to go back
    public Toggle FullScreenToggle;
    public Toggle WindowedToggle;
    public Toggle EnglishToggle;
    public Toggle PortugueseToggle;
    public Toggle JapaneseToggle;

    public UniversalInputModule Module;
    public Sprite ControllerImage;
    public Sprite KeyboardImage;
    public GameObject keyboardBindingsContentGo;
    public GameObject controllerActionsContentGo;
    public GameObject KeyboardBindingsPanel;
    public GameObject ControllerBindingsPanel;
    public GameObject XBOXContainer;
    public GameObject PSContainer;
    public UIControllerButtons BackButton;

    [SerializeField]
    public CharacterActions KeyboardKeybindings { get; set; }

    CONTROLTYPE currentControl;

    void Start()
    {
        Module = FindObjectOfType<UniversalInputModule>();

        // Set toggle to appropriate value on start
        if (Screen.fullScreen)
        {
            // Only the toggle for the current mode is switched on; the other one keeps whatever
            // state the scene gave it.
            FullScreenToggle.isOn = true;
        }
        else
        {
            WindowedToggle.isOn = true;
        }

        // Keyboard Bindings
        KeyboardKeybindings = new CharacterActions();
        // A fresh CharacterActions is filled from the bindings saved in Prefs each time this panel
        // starts.
        KeyboardKeybindings.Load(Prefs.Instance.KeyboardKeybindings);
        if (Prefs.Instance.KeyboardAsFirstPlayer)
        {
            currentControl = CONTROLTYPE.KEYBOARD;
            KeyboardToggle.isOn = true;
            ControllerToggle.isOn = false;
        }
        else
        {
            currentControl = CONTROLTYPE.CONTROLLER;
            KeyboardToggle.isOn = false;
            ControllerToggle.isOn = true;
            // Gamepad artwork is chosen only when controller input is the saved choice.
            CheckController();
        }

        // Toggle Language
        string current_lang = LocalizationText.GetLanguage();
        // Reapplying the current language also syncs the three language toggles and refreshes
        // every TextLanguage in the scene.
        ToggleLanguage(current_lang);

        // Runs last, so the panels and the back button reflect the input type chosen above.
        SetCurrentControl(currentControl);
    }

    public void ToggleFullscreen()
    {
        FullScreenToggle.isOn = true;
        WindowedToggle.isOn = false;
        Screen.fullScreen = true;
    }

    public void ToggleWindowed()
    {
        FullScreenToggle.isOn = false;
        WindowedToggle.isOn = true;
        Screen.fullScreen = false;
    }

    /// <summary>
    /// Any code other than EN, PT or JP leaves the toggles, the language and PlayerPrefs unchanged,
    /// but texts are still refreshed. Saved indices are EN 0, PT 1, JP 2.
    /// </summary>
    public void ToggleLanguage(string language)
    {
        // Change language
        if (language == "EN")
        {
            EnglishToggle.isOn = true;
            PortugueseToggle.isOn = false;
            JapaneseToggle.isOn = false;
            LocalizationText.SetLanguage("EN");
            PlayerPrefs.SetInt("Language", 0);
        }

        if (language == "PT")
        {
            EnglishToggle.isOn = false;
            PortugueseToggle.isOn = true;
            JapaneseToggle.isOn = false;
            LocalizationText.SetLanguage("PT");
            PlayerPrefs.SetInt("Language", 1);
        }
        else if (language == "JP")
        {
            EnglishToggle.isOn = false;
            PortugueseToggle.isOn = false;
            JapaneseToggle.isOn = true;
            LocalizationText.SetLanguage("JP");
            PlayerPrefs.SetInt("Language", 2);
        }

        // Change all texts
        TextLanguage[] texts = FindObjectsOfType<TextLanguage>();
        // FindObjectsOfType returns only active objects, so texts under inactive objects are not
        // refreshed by this loop.
        foreach (TextLanguage text in texts)
        {
            text.ChangeText();
        }
    }

    public void ToggleSound(Toggle toggle)
    {
        // Flips the passed toggle itself and hands the new state on. Example: a toggle that was on
        // becomes off, and AudioManager.ToggleSound receives false.
        toggle.isOn = !toggle.isOn;
        AudioManager.Instance.ToggleSound(toggle.isOn);
    }

    public void ToggleSfx()
    {
        Debug.LogWarning("Utility not implemented yet");
    }

    public void ToggleBgm()
    {
        Debug.LogWarning("Utility not implemented yet");
    }

    // Core code
    public void ToggleFirstPlayerKeyboard(Toggle toggle)    // bool parameter available on Editor only
    {
        // Saves the state the toggle already has; no panels or toggles change.
        Prefs.Instance.KeyboardAsFirstPlayer = toggle.isOn;
    }

    public void ToggleKeyboard()
    {
        KeyboardToggle.isOn = true;
        ControllerToggle.isOn = false;
        Prefs.Instance.KeyboardAsFirstPlayer = true;
        SetCurrentControl(CONTROLTYPE.KEYBOARD);
        KeyboardBindingsPanel.SetActive(true);
        ControllerBindingsPanel.SetActive(false);
    }

    public void ToggleController()
    {
        KeyboardToggle.isOn = false;
        ControllerToggle.isOn = true;
        Prefs.Instance.KeyboardAsFirstPlayer = false;
        SetCurrentControl(CONTROLTYPE.CONTROLLER);
        KeyboardBindingsPanel.SetActive(false);
        ControllerBindingsPanel.SetActive(true);
        CheckController();
    }

    void CheckController()
    {
        // With no device yet, the Xbox layout is shown by default.
        if (Module.UiDevice == null)
        {
            XBOXContainer.SetActive(true);
            PSContainer.SetActive(false);
            return;
        }
        var deviceName = Module.UiDevice.Name;
        // Contains is case-sensitive, hence the several spellings. A name matching neither list
        // leaves both containers as they were.
        if (deviceName.Contains("XBox") || deviceName.Contains("Xbox") || deviceName.Contains("X box") || deviceName.Contains("Xbox360") || deviceName.Contains("Xbox 360"))
        {
            XBOXContainer.SetActive(true);
            PSContainer.SetActive(false);
        }
        else if (deviceName.Contains("PS4") || deviceName.Contains("PlayStation") || deviceName.Contains("Playstation4") || deviceName.Contains("Playstation3"))
        {
            XBOXContainer.SetActive(false);
            PSContainer.SetActive(true);
        }
    }

    void SetCurrentControl(CONTROLTYPE control)
    {
        switch (control)
        {
            case CONTROLTYPE.CONTROLLER:
                KeyboardBindingsPanel.SetActive(false);
                ControllerBindingsPanel.SetActive(true);
                break;

            case CONTROLTYPE.KEYBOARD:
                KeyboardBindingsPanel.SetActive(true);
                ControllerBindingsPanel.SetActive(false);
                break;
        }

        // Stored before the back button refreshes. The panels are set here even when the caller
        // has already set them.
        currentControl = control;
        BackButton.SwitchControl();
        BackButton.SwitchSprite();
    }
}
