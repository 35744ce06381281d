/*
 * A button of the keyboard bindings list, standing for one CharacterActions action. Confirming it
 * has KeybindingsManager await that action's new key; MenuManager keeps the settings menu open
 * when a cancel arrives while one of them is selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeybindButton : MonoBehaviour
{
    public PlayerActionEnum action;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() => KeybindingsManager.Instance.WatchKey(this));
    }
}
