/*
 * The game's menu button. Besides Unity's Button behaviour it plays a navigate sound when it is
 * selected and a submit sound when it is pressed (subclasses override either), and it shows its
 * state through optional extra images: highlightImage while it is highlighted and disabledImage
 * while it is not interactable. NormalImage is the button's own Image.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomButton : Button
{
    public Image highlightImage;
    public Image disabledImage;

    private Image _normalImage;

    /// <summary>
    /// Read lazily, so a state change that reaches the button before its Awake still finds it.
    /// </summary>
    public Image NormalImage { get { return _normalImage ?? (_normalImage = GetComponent<Image>()); } }

    protected override void Awake()
    {
        base.Awake();
        _normalImage = GetComponent<Image>();
    }

    protected override void Start()
    {
        base.Start();
        ImageTransitions();
    }

    public bool IsHighlighted()
    {
        return IsHighlighted(new BaseEventData(EventSystem.current));
    }

    public virtual void PlaySubmitSound()
    {
        AudioManager.Instance.PlayEvent("Button_Press", gameObject);
    }

    public virtual void PlayNavigateSound()
    {
        AudioManager.Instance.PlayEvent("Button_Navigate", gameObject);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        PlayNavigateSound();
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        if (IsActive() && IsInteractable())
        {
            PlaySubmitSound();
        }

        base.OnSubmit(eventData);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);
        ImageTransitions();
    }

    /// <summary>
    /// Shows the highlight image while highlighted and the disabled image while not interactable;
    /// a button without those images keeps only Unity's own transition.
    /// </summary>
    protected void ImageTransitions()
    {
        if (highlightImage != null)
        {
            highlightImage.enabled = IsInteractable() && IsHighlighted();
        }

        if (disabledImage != null)
        {
            disabledImage.enabled = !IsInteractable();
        }
    }
}
