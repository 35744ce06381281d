/*
 * Pause-menu settings. At Start it mirrors the screen mode onto the full-screen or windowed
 * toggle, loads the saved keyboard bindings, and shows the bindings panel for the saved input
 * type. Its handlers switch the screen mode and the input type, and store the input choice in
 * Prefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsManagerPause : MonoBehaviour {

    public Toggle controlTab;     // to go back
    public Toggle FullScreenToggle;
    public Toggle WindowedToggle;
    public GameObject keyboardBindingsContentGo;
    public GameObject controllerActionsContentGo;
    public GameObject KeyboardBindingsPanel;
    public GameObject ControllerBindingsPanel;
    public UniversalInputModule Module;

    [SerializeField]
    public CharacterActions KeyboardKeybindings { get; set; }

    CONTROLTYPE currentControl;

    void Start()
    {
        Module = FindObjectOfType<UniversalInputModule>();

        // Set toggle to appropriate value on start
        if (Screen.fullScreen)
        {
            // Only the toggle for the current mode is switched on; the other keeps its scene
            // state.
            FullScreenToggle.isOn = true;
        }
        else
        {
            WindowedToggle.isOn = true;
        }

        // Keyboard Bindings
        KeyboardKeybindings = new CharacterActions();
        KeyboardKeybindings.Load(Prefs.Instance.KeyboardKeybindings);
        // The panels follow the saved choice directly. SetCurrentControl is not called here, so
        // neither content object is activated at Start.
        if (Prefs.Instance.KeyboardAsFirstPlayer)
        {
            currentControl = CONTROLTYPE.KEYBOARD;
            KeyboardBindingsPanel.SetActive(true);
            ControllerBindingsPanel.SetActive(false);
        }
        else
        {
            currentControl = CONTROLTYPE.CONTROLLER;
            KeyboardBindingsPanel.SetActive(false);
            ControllerBindingsPanel.SetActive(true);
        }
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

    // Core code
    public void ToggleFirstPlayerKeyboard(Toggle toggle)    // bool parameter available on Editor only
    {
        // Saves the state the toggle already has; the panels do not change.
        Prefs.Instance.KeyboardAsFirstPlayer = toggle.isOn;
    }

    public void ToggleKeyboard()
    {
        // The preference is saved first, then the content object and the keyboard panel are shown.
        Prefs.Instance.KeyboardAsFirstPlayer = true;
        SetCurrentControl(CONTROLTYPE.KEYBOARD);
        KeyboardBindingsPanel.SetActive(true);
        ControllerBindingsPanel.SetActive(false);
    }

    public void ToggleController()
    {
        Prefs.Instance.KeyboardAsFirstPlayer = false;
        SetCurrentControl(CONTROLTYPE.CONTROLLER);
        KeyboardBindingsPanel.SetActive(false);
        ControllerBindingsPanel.SetActive(true);
    }

    void SetCurrentControl(CONTROLTYPE control)
    {
        // Shows the chosen input type's content object and hides the other's.
        switch (control)
        {
            case CONTROLTYPE.CONTROLLER:
                controllerActionsContentGo.SetActive(true);
                keyboardBindingsContentGo.SetActive(false);
                break;

            case CONTROLTYPE.KEYBOARD:
                keyboardBindingsContentGo.SetActive(true);
                controllerActionsContentGo.SetActive(false);
                break;
        }

        currentControl = control;
    }
}
