/*
 * The speech balloon of the tutorials and cinematics. It shows one message of its list at a time
 * (a text key, or the text itself). While it is shown and ignoreToggles is off, a player's confirm
 * (the jump button) advances it: the action is called first, once for every advance, so callers
 * count the calls to know when their list is done; then the next message shows, or the balloon
 * hides after the last one. An action that hands the balloon new messages starts them at their
 * first. ignoreToggles leaves a message up, unanswerable, while the players act on it.
 * ChangeRectTransform places and sizes the balloon and ChangeBalloonSide mirrors its tail.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialPopup : MonoBehaviour
{
    public GameObject panel;
    public Text tutorialText;
    /// <summary>
    /// The balloon graphic whose scale ChangeBalloonSide flips; the text is not flipped.
    /// </summary>
    public RectTransform balloon;

    public Action action;
    public bool ignoreToggles;

    private List<string> _texts = new List<string>();
    private int _index;
    /// <summary>
    /// Counts the lists set, so Advance sees when an action has set a new one.
    /// </summary>
    private int _textsVersion;

    private void Update()
    {
        if (ignoreToggles || !panel.activeSelf)
            return;

        if (AnyPlayerConfirmed())
        {
            Advance();
        }
    }

    private bool AnyPlayerConfirmed()
    {
        foreach (PlayerBase player in GameManager.Instance.players)
        {
            if (player.PlayerInput.GetJumpButton || player.PlayerInput.KbGetJumpButton)
                return true;
        }
        return false;
    }

    private void Advance()
    {
        int version = _textsVersion;

        if (action != null)
        {
            action();
        }

        if (version != _textsVersion)
            return;

        _index++;

        if (_index < _texts.Count)
        {
            ShowText();
        }
        else
        {
            panel.SetActive(false);
        }
    }

    private void ShowText()
    {
        if (_texts.Count == 0)
            return;

        // Past the end, as when the balloon is toggled on again after its last message, that
        // message stays.
        tutorialText.text = LocalizationText.GetText(_texts[Mathf.Min(_index, _texts.Count - 1)]);
    }

    public void ToggleTutorialPopup()
    {
        panel.SetActive(!panel.activeSelf);

        if (panel.activeSelf)
        {
            ShowText();
        }
    }

    public void ToggleTutorialPopupOn(List<string> texts)
    {
        SetTutorialTexts(texts);
        panel.SetActive(true);
    }

    public void ToggleTutorialPopupOff()
    {
        panel.SetActive(false);
    }

    public void SetTutorialTexts(List<string> texts)
    {
        _texts = texts;
        _index = 0;
        _textsVersion++;
        ShowText();
    }

    public void SetAction(Action newAction)
    {
        action = newAction;
    }

    /// <summary>
    /// Places the balloon's rect: anchored position x, y and size width, height.
    /// </summary>
    public void ChangeRectTransform(float x, float y, float width, float height)
    {
        RectTransform rectTr = GetComponent<RectTransform>();
        rectTr.anchoredPosition = new Vector2(x, y);
        rectTr.sizeDelta = new Vector2(width, height);
    }

    /// <summary>
    /// Mirrors the balloon horizontally and, or, vertically; with no arguments, horizontally only.
    /// </summary>
    public void ChangeBalloonSide(bool flipHorizontal = true, bool flipVertical = false)
    {
        balloon.localScale = new Vector3(flipHorizontal ? -1f : 1f, flipVertical ? -1f : 1f, 1f);
    }

    /// <summary>
    /// Hides the balloon for good, as when the tutorial is skipped.
    /// </summary>
    public void DeactivatePanel()
    {
        action = null;
        panel.SetActive(false);
    }
}
