/*
 * The keyboard bindings panel of the settings menu, reached through Instance while it exists.
 * WatchKey (a KeybindButton confirmed) shows keyWatchPanel and makes the button PreviousKeyButton;
 * the next key pressed replaces that button's action's key, the bindings are saved to
 * Prefs.KeyboardKeybindings and the panel hides. Escape instead hides the panel and keeps the old
 * key. MenuManager reads both so a cancel during editing does not leave the menu.
 */
using System.Linq;
using InControl;
using UnityEngine;

public class KeybindingsManager : MonoBehaviour
{
    public static KeybindingsManager Instance { get; set; }

    public GameObject keyWatchPanel;

    public GameObject PreviousKeyButton { get; set; }

    private CharacterActions _keyboardActions;

    private void Awake()
    {
        Instance = this;
        _keyboardActions = new CharacterActions();
        _keyboardActions.Load(Prefs.Instance.KeyboardKeybindings);
    }

    public void WatchKey(KeybindButton button)
    {
        PreviousKeyButton = button.gameObject;
        keyWatchPanel.SetActive(true);
        var action = _keyboardActions.Actions.First(a => a.Name == button.action.ToString());
        action.ListenOptions = new BindingListenOptions
        {
            MaxAllowedBindings = 1,
            OnBindingFound = (found, binding) =>
            {
                if (!binding.Equals(new KeyBindingSource(Key.Escape)))
                {
                    return true;
                }
                found.StopListeningForBinding();
                keyWatchPanel.SetActive(false);
                return false;
            },
            OnBindingAdded = (added, binding) =>
            {
                Prefs.Instance.KeyboardKeybindings = _keyboardActions.Save();
                keyWatchPanel.SetActive(false);
            }
        };
        action.ListenForBinding();
    }
}
