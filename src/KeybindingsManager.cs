/*
 * The keyboard bindings panel of the settings menu, reached through Instance while it exists.
 * keyWatchPanel is shown while a key is awaited, and PreviousKeyButton holds the binding button
 * being edited; MenuManager reads both so a cancel during editing does not leave the menu.
 */
using UnityEngine;

public class KeybindingsManager : MonoBehaviour
{
    public static KeybindingsManager Instance { get; set; }

    public GameObject keyWatchPanel;

    public GameObject PreviousKeyButton { get; set; }

    private void Awake()
    {
        Instance = this;
    }
}
