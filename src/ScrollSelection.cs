/*
 * Lets a keyboard or gamepad player adjust a volume slider. Confirm while this row is selected
 * moves focus onto the slider and locks MenuManager navigation; cancel hands focus back and
 * unlocks navigation shortly after. Held left or right moves the value in between, on a 0–50 scale
 * kept in _scrollValue. Each step invokes sliderAction, which the Change*Volume methods can serve
 * by writing the rounded value to Prefs. At Start, sliderStartAction can call a Start*Volume
 * method to load the saved level.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The event carries no argument, so handlers such as Change*Volume read the value from this
/// component instead of receiving it.
/// </summary>
[Serializable]
public class SliderEvent : UnityEvent { }

public class ScrollSelection : MonoBehaviour
{
    public Slider SliderComponent;
    public SliderEvent sliderAction;
    public SliderEvent sliderStartAction;
    public float ValueAmount;
    public Sprite sprSelected;
    public Sprite sprNormal;
    public SliderEvent Action { get; set; }
    public UniversalInputModule Module { get; set; }
    public bool Selected { get; set; }

    /// <summary>
    /// Kept as a float so that small per-frame steps accumulate before they show on the slider or
    /// in the saved integer.
    /// </summary>
    float _scrollValue;

    void Start()
    {
        Module = FindObjectOfType<UniversalInputModule>();
        // The cast truncates the slider's starting value; a Start*Volume handler on
        // sliderStartAction then replaces it with the saved level.
        _scrollValue = (int) SliderComponent.value;
        Action = sliderAction;
        sliderStartAction.Invoke();
    }

    void Update()
    {
        ChangeValueInputs();
    }

    void ChangeValueInputs()
    {
        // Confirm counts only while this row itself is selected. Returning skips the cancel and
        // direction checks for the rest of this frame.
        if (Module.UiKeyboardSubmitInput() || Module.UiConfirmInput(Module.UiDevice))
        {
            if (Module.MainEventSystem.currentSelectedGameObject == gameObject)
            {
                Selected = true;
                Module.MainEventSystem.SetSelectedGameObject(SliderComponent.gameObject);
                SliderComponent.handleRect.GetComponent<Image>().sprite = sprSelected;
                FindObjectOfType<MenuManager>().CanNavigate = false;
                return;
            }
        }

        if (Module.UiKeyboardCancelInput() || Module.UiCancelInput(Module.UiDevice))
        {
            if (Module.MainEventSystem.currentSelectedGameObject == SliderComponent.gameObject)
            {
                Selected = false;
                Module.MainEventSystem.SetSelectedGameObject(gameObject);
                SliderComponent.handleRect.GetComponent<Image>().sprite = sprNormal;
                // Invoke finds the method by its name string, so renaming ToggleNavigation breaks
                // this without a compile error. Navigation returns 0.1 s after focus goes back to
                // the row.
                Invoke("ToggleNavigation", 0.1f);
                return;
            }
        }

        // Left and right move the value only after confirm has put focus on the slider.
        if (!Selected) return;

        if (Module.UiHoldKeyboardLeftInput() || Module.UiHoldDpadLeftInput(Module.UiDevice) ||
            Module.UiHoldJoystickLeftInput(Module.UiDevice))
        {
            ChangeValue(-ValueAmount);
        }

        if (Module.UiHoldKeyboardRightInput() || Module.UiHoldDpadRightInput(Module.UiDevice) ||
            Module.UiHoldJoystickRightInput(Module.UiDevice))
        {
            ChangeValue(ValueAmount);
        }
    }

    void ChangeValue(float value)
    {
        // Each held frame adds a fifth of ValueAmount, clamped to 0..50. Example: ValueAmount 1
        // held for 10 frames adds 2.0.
        _scrollValue += value / 5;
        _scrollValue = Mathf.Clamp(_scrollValue, 0, 50);
        SliderComponent.value = _scrollValue;
        Action.Invoke();
    }

    void ToggleNavigation()
    {
        FindObjectOfType<MenuManager>().CanNavigate = true;
    }

    public void ChangeMasterVolume()
    {
        // Convert.ToInt32 rounds to the nearest integer with halves going to even, so 12.5 is
        // saved as 12 and 13.5 as 14.
        Prefs.Instance.MasterVolume = Convert.ToInt32(_scrollValue);
    }
    public void ChangeMusicVolume()
    {
        Prefs.Instance.MusicVolume = Convert.ToInt32(_scrollValue);
    }
    public void ChangeUiVolume()
    {
        Prefs.Instance.UiVolume = Convert.ToInt32(_scrollValue);
    }
    public void ChangeCraftingVolume()
    {
        Prefs.Instance.CraftingSoundsVolume = Convert.ToInt32(_scrollValue);
    }
    public void ChangeEnemiesVolume()
    {
        Prefs.Instance.EnemySoundsVolume = Convert.ToInt32(_scrollValue);
    }
    public void StartMasterVolume()
    {
        // Sets the slider directly without going through ChangeValue, so loading never invokes
        // Action or writes Prefs.
        _scrollValue = Prefs.Instance.MasterVolume;
        SliderComponent.value = _scrollValue;
    }
    public void StartMusicVolume()
    {
        _scrollValue = Prefs.Instance.MusicVolume;
        SliderComponent.value = _scrollValue;
    }
    public void StartUiVolume()
    {
        _scrollValue = Prefs.Instance.UiVolume;
        SliderComponent.value = _scrollValue;
    }
    public void StartCraftingVolume()
    {
        _scrollValue = Prefs.Instance.CraftingSoundsVolume;
        SliderComponent.value = _scrollValue;
    }
    public void StartEnemiesVolume()
    {
        _scrollValue = Prefs.Instance.EnemySoundsVolume;
        SliderComponent.value = _scrollValue;
    }
}
