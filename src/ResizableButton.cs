/*
 * Extends the UI Button so every selection-state change toggles three overlay images, and
 * selecting or submitting plays a sound through AudioManager. Unity calls DoStateTransition on
 * each state change, and that calls ImageTransitions, so the overlays follow hover, press and
 * disable with no other code driving them.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
 
[Obsolete("Replaced by custom button.")]
public class ResizableButton : Button
{
    protected Image NormalImage;
    public Image highlightImage;
    public Image pressedImage;
    public Image disabledImage;

	public bool IsNormal()
	{
		return currentSelectionState == SelectionState.Normal;
	}

	public bool IsHighlighted()
	{
		return currentSelectionState == SelectionState.Highlighted;
	}

	public bool IsPressed()
	{
		return currentSelectionState == SelectionState.Pressed;
	}

	public bool IsDisabled()
	{
		// A button counts as disabled when its state is Disabled or when IsInteractable reports
		// false, so the disabled overlay can show before the state itself changes.
		return currentSelectionState == SelectionState.Disabled || !IsInteractable();
	}
	
	protected override void Awake()
	{
		base.Awake();
		NormalImage = GetComponent<Image>();
	}

	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		base.DoStateTransition(state, instant);
		// This runs after the base transition. All three overlay fields must be assigned before
		// any state change.
		ImageTransitions();
	}

	public virtual void ImageTransitions()
	{
        highlightImage.gameObject.SetActive(IsHighlighted());
        pressedImage.gameObject.SetActive(IsPressed());
        disabledImage.gameObject.SetActive(IsDisabled());
	}

	public override void OnSubmit(BaseEventData eventData)
	{
		base.OnSubmit(eventData);
		PlaySubmitSound();
	}

	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);
		PlayNavigateSound();
	}

	public virtual void PlayNavigateSound()
	{
		AudioManager.Instance.PlayEvent("Button_Navigate", gameObject);
	}

	public virtual void PlaySubmitSound()
	{
		AudioManager.Instance.PlayEvent("Button_Press", gameObject);
	}

	public override void OnDeselect(BaseEventData eventData)
	{
		base.OnDeselect(eventData);
	}
}
