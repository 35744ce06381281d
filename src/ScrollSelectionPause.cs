/*
 * Lets a keyboard or gamepad player adjust a pause-menu volume slider on a 0–50 scale. Confirm on
 * the row moves focus to the slider and locks LevelMenuManager navigation. Held directions then
 * step _scrollValue and fire sliderAction, and cancel returns focus and unlocks navigation after a
 * short DOTween delay. Start*Volume methods load saved levels, and Change*Volume methods write the
 * rounded value to Prefs.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class ScrollSelectionPause : MonoBehaviour
{
    public Slider SliderComponent;
    public float ValueAmount;
    public Sprite sprSelected;
    public Sprite sprNormal;
    public SliderEvent sliderAction;
    public SliderEvent sliderStartAction;
    public SliderEvent Action { get; set; }
    public UniversalInputModule Module { get; set; }
    public bool Selected { get; set; }

    float _scrollValue;

    void Start()
    {
        Module = FindObjectOfType<UniversalInputModule>();
        // The cast truncates the slider's starting value; a Start*Volume handler on
        // sliderStartAction replaces it with the saved level.
        _scrollValue = (int)SliderComponent.value;
        Action = sliderAction;
        sliderStartAction.Invoke();
    }

    void Update()
    {
        ChangeValueInputs();
    }

    void ChangeValueInputs()
    {
        // Reacts only while this row is the selected object. Focus moves to the slider, and
        // pause-menu navigation stays locked until cancel.
        if(Module.UiKeyboardSubmitInput() || Module.UiConfirmInput(Module.UiDevice))
        {
            if(Module.MainEventSystem.currentSelectedGameObject == gameObject)
            {
                Selected = true;
                Module.MainEventSystem.SetSelectedGameObject(SliderComponent.gameObject);
                SliderComponent.handleRect.GetComponent<Image>().sprite = sprSelected;
                FindObjectOfType<LevelMenuManager>().CanNavigate = false;
                return;
            }
        }

        if(Module.UiKeyboardCancelInput() || Module.UiCancelInput(Module.UiDevice))
        {
            if(Module.MainEventSystem.currentSelectedGameObject == SliderComponent.gameObject)
            {
                Selected = false;
                Module.MainEventSystem.SetSelectedGameObject(gameObject);
                SliderComponent.handleRect.GetComponent<Image>().sprite = sprNormal;
                // DOVirtual.DelayedCall ignores time scale by default, so the 0.1 s delay still
                // runs out while Time.timeScale is zero during a pause.
                DOVirtual.DelayedCall(0.1f, ToggleNavigation);
                return;
            }
        }

        // Direction input is read only while the slider has been entered with confirm.
        if(!Selected) return;

        if(Module.UiHoldKeyboardLeftInput() || Module.UiHoldDpadLeftInput(Module.UiDevice) || Module.UiHoldJoystickLeftInput(Module.UiDevice))
        {
            ChangeValue(-ValueAmount);
        }

        if(Module.UiHoldKeyboardRightInput() || Module.UiHoldDpadRightInput(Module.UiDevice) || Module.UiHoldJoystickRightInput(Module.UiDevice))
        {
            ChangeValue(ValueAmount);
        }
    }

    void ChangeValue(float value)
    {
        // Each held frame adds ValueAmount / 5, clamped to 0..50. Example: ValueAmount 2 starting
        // from 10 gives 10.4 after one frame, which still saves as 10.
        _scrollValue += value/5;
        _scrollValue = Mathf.Clamp(_scrollValue, 0, 50);
        SliderComponent.value = _scrollValue;
        // Action is sliderAction copied in Start, so this relies on Start having run first.
        Action.Invoke();
    }

    void ToggleNavigation()
    {
        FindObjectOfType<LevelMenuManager>().CanNavigate = true;
    }

    public void ChangeMasterVolume()
    {
        // Convert.ToInt32 rounds to nearest with halves to even, so 12.5 is saved as 12.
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
        // Assigns the slider directly, so loading never invokes Action or writes Prefs.
        _scrollValue = Prefs.Instance.MasterVolume;
        SliderComponent.value = _scrollValue;
    }
    public void StartMusicVolume()
    {
        _scrollValue = Prefs.Instance.MusicVolume;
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
    public void StartUiVolume()
    {
        _scrollValue = Prefs.Instance.UiVolume;
        SliderComponent.value = _scrollValue;
    }
}
