/*
 * One player's input. A gamepad player reads MyDevice, the InControl device that GetDevice finds
 * for playerNumber; the keyboard player reads the keys of its CharacterActions, loaded from the
 * bindings saved in Prefs, and the fixed keys S and 1 to 4 of the communication wheel. The Get…
 * queries read the device and the Kb… queries the keyboard, so callers ask both. Online every
 * local player is Keyboard with the active device as well, and reads both. Button queries are
 * true in the frame of the press (…Up: of the release); MoveX and MoveY are 0 while the input is
 * blocked or the character disabled. A single player steers two characters and swaps between
 * them: the swap enables the other and disables this one.
 */
using InControl;
using UnityEngine;

public class PlayerInput : MonoBehaviour
{
    /// <summary>
    /// How long a VibrateController call keeps the motors running, in seconds.
    /// </summary>
    private const float VIBRATION_TIME = 0.25f;

    public PlayerNumber playerNumber;
    public InputDevice MyDevice { get; set; }

    /// <summary>
    /// Set while this character is the resting one of a single player's pair.
    /// </summary>
    public bool isDisabled;
    public bool IsBlocked { get; set; }

    /// <summary>
    /// Shown on the character the single player is steering.
    /// </summary>
    public GameObject Particle;

    public float MoveX { get; private set; }
    public float MoveY { get; private set; }

    private PlayerBase _pBase;
    private CharacterActions _keyboardActions;
    private int _enabledFrame = -1;

    public PlayerBase PlayerBase => _pBase ?? (_pBase = GetComponent<PlayerBase>());

    private bool IsKeyboard { get { return playerNumber == PlayerNumber.Keyboard; } }

    #region Gamepad
    public bool GetStartButton { get { return MyDevice != null && MyDevice.CommandWasPressed; } }
    public bool GetJumpButton { get { return MyDevice != null && MyDevice.Action1.WasPressed; } }
    public bool GetAction2ButtonDown { get { return MyDevice != null && MyDevice.Action2.WasPressed; } }
    public bool GetCannonButtonDown { get { return MyDevice != null && MyDevice.Action3.WasPressed; } }
    public bool GetActionButtonDown { get { return MyDevice != null && MyDevice.Action4.WasPressed; } }
    public bool GetActionButtonUp { get { return MyDevice != null && MyDevice.Action4.WasReleased; } }
    public bool GetLeftTriggerDown { get { return MyDevice != null && MyDevice.LeftTrigger.WasPressed; } }
    public bool GetLeftTriggerUp { get { return MyDevice != null && MyDevice.LeftTrigger.WasReleased; } }
    public bool GetRightTriggerDown { get { return MyDevice != null && MyDevice.RightTrigger.WasPressed; } }
    public bool GetRightTriggerUp { get { return MyDevice != null && MyDevice.RightTrigger.WasReleased; } }
    #endregion

    #region Keyboard
    public bool KbGetJumpButton { get { return IsKeyboard && _keyboardActions.Jump.WasPressed; } }
    public bool KbGetActionButtonDown { get { return IsKeyboard && _keyboardActions.Interact.WasPressed; } }
    public bool KbGetActionButtonUp { get { return IsKeyboard && _keyboardActions.Interact.WasReleased; } }
    public bool KbGetCannonButtonDown { get { return IsKeyboard && _keyboardActions.CannonInteract.WasPressed; } }
    public bool KbGetRawMaterialWheelDown { get { return IsKeyboard && _keyboardActions.ComNeed.WasPressed; } }
    public bool KbGetRawMaterialWheelUp { get { return IsKeyboard && _keyboardActions.ComNeed.WasReleased; } }
    public bool KbGetCraftedMaterialWheelDown { get { return IsKeyboard && _keyboardActions.ComIGet.WasPressed; } }
    public bool KbGetCraftedMaterialWheelUp { get { return IsKeyboard && _keyboardActions.ComIGet.WasReleased; } }
    public bool KbGetSButtonDown { get { return IsKeyboard && Input.GetKeyDown(KeyCode.S); } }
    public bool KbGetNumber1Pressed { get { return IsKeyboard && Input.GetKeyDown(KeyCode.Alpha1); } }
    public bool KbGetNumber2Pressed { get { return IsKeyboard && Input.GetKeyDown(KeyCode.Alpha2); } }
    public bool KbGetNumber3Pressed { get { return IsKeyboard && Input.GetKeyDown(KeyCode.Alpha3); } }
    public bool KbGetNumber4Pressed { get { return IsKeyboard && Input.GetKeyDown(KeyCode.Alpha4); } }
    #endregion

    private void Awake()
    {
        _keyboardActions = new CharacterActions();
        _keyboardActions.Load(Prefs.Instance.KeyboardKeybindings);
    }

    private void Update()
    {
        if (IsBlocked || isDisabled)
        {
            MoveX = 0;
            MoveY = 0;
            return;
        }

        MoveX = ReadAxis(_keyboardActions.MoveLeft, _keyboardActions.MoveRight, MyDevice == null ? null : MyDevice.LeftStickX);
        MoveY = ReadAxis(_keyboardActions.MoveDown, _keyboardActions.MoveUp, MyDevice == null ? null : MyDevice.LeftStickY);

        // The character enabled by a swap this frame does not read the same press again.
        if (PlayerBase != null && PlayerBase.isSinglePlayer && _enabledFrame != Time.frameCount && GetSwapButton())
        {
            SwapChar();
        }
    }

    /// <summary>
    /// The keyboard pair wins when held; otherwise the stick's value.
    /// </summary>
    private float ReadAxis(PlayerAction negative, PlayerAction positive, InputControl stick)
    {
        if (IsKeyboard && (negative.IsPressed || positive.IsPressed))
        {
            return positive.Value - negative.Value;
        }

        return stick == null ? 0 : stick.Value;
    }

    private bool GetSwapButton()
    {
        return (MyDevice != null && MyDevice.RightBumper.WasPressed) || (IsKeyboard && _keyboardActions.Swap.WasPressed);
    }

    private void SwapChar()
    {
        DisableChar();
        foreach (PlayerBase player in GameManager.Instance.players)
        {
            if (player.PlayerInput != this)
            {
                player.PlayerInput.EnableChar();
            }
        }
    }

    /// <summary>
    /// Resolves the device for playerNumber: First to Fourth index InputManager.Devices (null past
    /// its end), Keyboard takes the active device, Unassigned none.
    /// </summary>
    public InputDevice GetDevice()
    {
        if (playerNumber == PlayerNumber.Keyboard)
        {
            return InputManager.ActiveDevice;
        }

        if (playerNumber == PlayerNumber.Unassigned || (int)playerNumber >= InputManager.Devices.Count)
        {
            return null;
        }

        return InputManager.Devices[(int)playerNumber];
    }

    /// <summary>
    /// Called with IsBlocked set: drops the movement read so far, so the character stands still at once.
    /// </summary>
    public void BlockPlayerInput()
    {
        MoveX = 0;
        MoveY = 0;
    }

    public void EnableChar()
    {
        isDisabled = false;
        _enabledFrame = Time.frameCount;
        Particle.SetActive(true);
    }

    public void DisableChar()
    {
        isDisabled = true;
        MoveX = 0;
        MoveY = 0;
        Particle.SetActive(false);
    }

    /// <summary>
    /// Runs the device's motors at the given strength (0 to 1) for VIBRATION_TIME.
    /// </summary>
    public void VibrateController(float intensity)
    {
        if (MyDevice == null)
        {
            return;
        }

        MyDevice.Vibrate(intensity);
        CancelInvoke("StopVibration");
        Invoke("StopVibration", VIBRATION_TIME);
    }

    private void StopVibration()
    {
        if (MyDevice != null)
        {
            MyDevice.StopVibration();
        }
    }
}
