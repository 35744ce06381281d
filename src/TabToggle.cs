/*
 * A Toggle that shows its tab's content while on, and turns itself on as soon as it becomes
 * highlighted, so moving the selection across tabs opens them. Every state change refreshes the
 * highlight, pressed and disabled overlay images. Update shows the active image and fires the
 * Animator's Move trigger once when the tab is not highlighted and ActiveObject is active. It
 * fires MoveBack when the tab is highlighted again.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabToggle : Toggle
{
    public RectTransform myTab;
    public Image activeImage;
    public Image highlightImage;
    public Image pressedImage;
    public Image disabledImage;
    public GameObject normalImage;
    public GameObject ActiveObject;
    /// <summary>
    /// True once the active image and Move trigger have been applied, which keeps Update from
    /// firing the trigger again every frame.
    /// </summary>
    bool bActivated;

    public UniversalInputModule Module { get; set; }

    protected override void Start()
    {
        // Registered before base.Start, so the content follows every later change of isOn.
        onValueChanged.AddListener(ToggleContent);
        base.Start();
        Module = FindObjectOfType<UniversalInputModule>();
    }


    public void ToggleContent(bool value)
    {
        myTab.gameObject.SetActive(value);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);
        if (state == SelectionState.Highlighted)
        {
            // Setting isOn fires onValueChanged, which shows myTab through ToggleContent.
            isOn = true;
        }
        ImageTransitions();
    }
        

    public virtual void ImageTransitions()
    {
        highlightImage.gameObject.SetActive(IsHighlighted());
        pressedImage.gameObject.SetActive(IsPressed());
        disabledImage.gameObject.SetActive(!IsInteractable());
    }

    public bool IsHighlighted()
    {
        return currentSelectionState == SelectionState.Highlighted;
    }

    void Update()
    {
        if (IsHighlighted())
        {
            if (bActivated)
            {
                bActivated = false;
                SwitchSprite(false);
            }
            return;
        }
        if (!ActiveObject.activeSelf || bActivated)
        {
            return;
        }
        SwitchSprite(true);
        bActivated = true;
    }

    private void SwitchSprite(bool b)
    {
        activeImage.gameObject.SetActive(b);
        if (GetComponent<Animator>() == null)
        {
            return;
        }
        if (b)
        {
            // The trigger names must match parameters in the Animator controller.
            GetComponent<Animator>().SetTrigger("Move");
        }
        else
        {
            GetComponent<Animator>().SetTrigger("MoveBack");
        }
    }

    protected override void OnDisable()
    {
        // Cleared so that Update reapplies the active image and Move trigger after the tab is
        // enabled again.
        bActivated = false;
        highlightImage.gameObject.SetActive(false);
        base.OnDisable();
    }
}
