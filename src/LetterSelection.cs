/*
 * The name panel of a character select slot. The player's name is spelt by the panel's letter
 * boxes: up and down on the selected box roll its letter through A to Z. ClosePanel sends the
 * spelt name to the slot, which shows it in LetterBox, and gives the selection back to the
 * character frame. CanAnimate lets the letters roll; MenuManager clears it when character select
 * is left, and it is set again whenever the panel opens.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LetterSelection : MonoBehaviour
{
    public GameObject LetterBox;
    public Text[] letters;

    public bool CanAnimate { get; set; }

    private CharacterSelector _selector;

    private void Awake()
    {
        _selector = GetComponentInParent<CharacterSelector>();
    }

    private void OnEnable()
    {
        CanAnimate = true;
    }

    private void Update()
    {
        if (!CanAnimate || !_selector.LetterPanelIsOpen)
            return;

        GameObject selected = _selector.SlotEventSystem.currentSelectedGameObject;
        int index = Array.FindIndex(letters, l => l.gameObject == selected);
        if (index < 0)
            return;

        CharacterSelectInputModule module = _selector.Module;
        if (module.UiKeyboardUpInput() || module.UiDpadUpInput(module.UiDevice) || module.UiJoystickUpInput(module.UiDevice))
        {
            RollLetter(letters[index], 1);
        }
        else if (module.UiKeyboardDownInput() || module.UiDpadDownInput(module.UiDevice) || module.UiJoystickDownInput(module.UiDevice))
        {
            RollLetter(letters[index], -1);
        }
    }

    private void RollLetter(Text letter, int step)
    {
        int current = letter.text.Length == 0 ? 0 : letter.text[0] - 'A';
        int next = ((current + step) % 26 + 26) % 26;
        letter.text = ((char)('A' + next)).ToString();
    }

    public void ClosePanel()
    {
        _selector.SetPlayerName(string.Concat(letters.Select(l => l.text)));

        _selector.LetterPanelIsOpen = false;
        _selector.LetterPanel.SetActive(false);
        // Shown again only where the slot showed it: offline gamepad slots.
        _selector.disableControlLabel.SetActive(PhotonNetwork.connectionState == ConnectionState.Disconnected && _selector.PlayerInputNumber != PlayerNumber.Keyboard);
        _selector.SlotEventSystem.SetSelectedGameObject(_selector.characterFrame.gameObject);
    }
}
