/*
 * The scene's message popups, reached through Instance. The OK popup shows a message with one
 * button; the yes-or-no popup asks a question with two. Opening either remembers the selected UI
 * object in PreviousSelectedGameObject and selects the popup's first button. Answering hides the popup
 * and then calls the action given for that answer, if any. DefaultAction is the answer a cancel
 * input gives: No.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PopupManager : MonoBehaviour
{
    public static PopupManager Instance { get; set; }

    public GameObject okPopup;
    public Text okText;
    public Button okButton;

    public GameObject yesOrNoPopup;
    public Text yesOrNoText;
    public Button yesButton;
    public Button noButton;

    public GameObject PreviousSelectedGameObject { get; set; }

    public bool OkPopupIsActive { get { return okPopup.activeSelf; } }

    public bool AnyPopupIsActive { get { return okPopup.activeSelf || yesOrNoPopup.activeSelf; } }

    private UnityAction _okAction;
    private UnityAction _yesAction;
    private UnityAction _noAction;

    private void Awake()
    {
        Instance = this;

        okButton.onClick.AddListener(Ok);
        yesButton.onClick.AddListener(Yes);
        noButton.onClick.AddListener(No);
    }

    public void ToggleOkPopup(string message, UnityAction action = null)
    {
        _okAction = action;
        okText.text = message;

        PreviousSelectedGameObject = EventSystem.current.currentSelectedGameObject;
        okPopup.SetActive(true);
        EventSystem.current.SetSelectedGameObject(okButton.gameObject);
    }

    public void ToggleYesOrNoPopup(string message, UnityAction yes, UnityAction no)
    {
        _yesAction = yes;
        _noAction = no;
        yesOrNoText.text = message;

        PreviousSelectedGameObject = EventSystem.current.currentSelectedGameObject;
        yesOrNoPopup.SetActive(true);
        EventSystem.current.SetSelectedGameObject(yesButton.gameObject);
    }

    public void Ok()
    {
        UnityAction action = _okAction;
        _okAction = null;

        okPopup.SetActive(false);
        Answer(action);
    }

    public void Yes()
    {
        UnityAction action = _yesAction;
        _yesAction = null;
        _noAction = null;

        yesOrNoPopup.SetActive(false);
        Answer(action);
    }

    public void No()
    {
        UnityAction action = _noAction;
        _yesAction = null;
        _noAction = null;

        yesOrNoPopup.SetActive(false);
        Answer(action);
    }

    public void DefaultAction()
    {
        No();
    }

    private void Answer(UnityAction action)
    {
        if (action != null)
        {
            action();
        }
    }
}
