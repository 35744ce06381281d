/*
 * Turns one player's keyboard keys or gamepad buttons into Unity UI move, submit and cancel
 * events, each sent to the event system's currently selected object. Every frame the event system
 * calls UpdateModule. Unless LockAllInputs is set, UpdateModule picks the keyboard path or the
 * controller path from playerNumber and sends events through ExecuteEvents. Process only forwards
 * the update event, so the base module's own axis and pointer handling never runs. The public Ui*
 * predicates read one press or release edge, or a held state, and other scripts can poll them too.
 * Keyboard predicates return false unless playerNumber is Keyboard, and device predicates return
 * false on a null device.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using InControl;


public class UniversalInputModule : StandaloneInputModule
{
    /// <summary>
    /// Dead band for the stick direction: a stick edge counts only when its value is beyond ±0.03.
    /// For example, LeftStickX at -0.5 reads as left, and at 0.01 as neither side.
    /// </summary>
    private const float JOYSTICK_SENSITIVITY = 0.03f;
    /// <summary>
    /// Axis and button names that Awake copies into the base module's Input Manager fields.
    /// </summary>
    private const string HORIZONTAL_AXIS_NAME = "Horizontal";

    private const string VERTICAL_AXIS_NAME = "Vertical";

    private const string SUBMIT_NAME = "Submit";

    private const string CANCEL_NAME = "Cancel";

    /// <summary>
    /// The EventSystem on this same GameObject, fetched in Awake and made current there.
    /// </summary>
    public EventSystem MainEventSystem { get; set; }
    /// <summary>
    /// Flipped by MouseSwitcher and exposed read-only through GetMouseState.
    /// </summary>
    protected bool _isMouseInputActive = false;

    public bool GetMouseState { get { return _isMouseInputActive; } }

    public bool allPlayersCanControl;
    /// <summary>
    /// Chooses the input source: Keyboard selects the key path and Unassigned disables both paths.
    /// Any other value is cast to an index into InputManager.Devices.
    /// </summary>
    public PlayerNumber playerNumber;

    public bool AllPlayersCanControl { get { return false; } }

    /// <summary>
    /// Resolves the gamepad by casting playerNumber to an index into InputManager.Devices. It
    /// returns null when no device is attached, when the index is 4 or more, or when the index is
    /// past the device count. For example, index 2 with two devices gives null, and every device
    /// predicate then returns false.
    /// </summary>
    public InputDevice UiDevice
    {
        get
        {
            if (!InputManager.Devices.Any())
            {
                return null;
            }

            if (AllPlayersCanControl)
            {
                return InputManager.ActiveDevice;
            }

            return (int) playerNumber >= 4 || (int) playerNumber >= InputManager.Devices.Count ? null : InputManager.Devices[(int) playerNumber];
        }
    }

    /// <summary>
    /// Horizontal move locks, checked only after a left or right edge has already been detected in
    /// the navigation methods.
    /// </summary>
    public bool LockLeftInput { get; set; }
    public bool LockRightInput { get; set; }

    /// <summary>
    /// When set, UpdateModule returns before reading any input, so no move, submit or cancel event
    /// is sent.
    /// </summary>
    public bool LockAllInputs { get; set; }

    /// <summary>
    /// Points the base module's axis and button names at this class's constants, registers its own
    /// EventSystem as current and clears all three locks.
    /// </summary>
    protected override void Awake()
    {
        horizontalAxis = HORIZONTAL_AXIS_NAME;
        verticalAxis = VERTICAL_AXIS_NAME;
        submitButton = SUBMIT_NAME;
        cancelButton = CANCEL_NAME;
        MainEventSystem = GetComponent<EventSystem>();
        EventSystem.current = MainEventSystem;
        LockLeftInput = false;
        LockRightInput = false;
        LockAllInputs = false;

        Start();
    }
    public void MouseSwitcher()
    {
        _isMouseInputActive = !_isMouseInputActive;
    }

    /// <summary>
    /// Navigation runs before submit and cancel, and each send reads currentSelectedGameObject
    /// again. So within one frame, a move can change the selection and the submit then goes to the
    /// newly selected object.
    /// </summary>
    public override void UpdateModule()
    {
        if (LockAllInputs)
        {
            return;
        }

        if (playerNumber == PlayerNumber.Keyboard)
        {
            KeyboardUiNavigationInputs();
            KeyboardSubmitInput();
            KeyboardCancelInput();
        }
        else if (playerNumber != PlayerNumber.Unassigned)
        {
            ControllerUiNavigationInputs();
            ControllerSubmitInput();
            ControllerCancelInput();
        }
    }

    /// <summary>
    /// Only the update event is sent here. All input-driven events come from UpdateModule, so the
    /// base module's pointer and axis processing is bypassed.
    /// </summary>
    public override void Process()
    {
        SendUpdateEventToSelectedObject();
    }

    /// <summary>
    /// Confirm, cancel, delete, secondary and start are true on the frame the button is released.
    /// The navigation, D-pad and stick predicates are true on the frame of the press. The Hold
    /// variants stay true on every frame the control is down.
    /// </summary>
    public bool UiConfirmInput(InputDevice device)
    {
        return device != null && device.Action1.WasReleased;
    }

    public bool UiCancelInput(InputDevice device)
    {
        return device != null && device.Action2.WasReleased;
    }

    public bool UiDeleteInput(InputDevice device)
    {
        return device != null && device.Action3.WasReleased;
    }

    public bool UiSecondaryActionInput(InputDevice device)
    {
        return device != null && device.Action4.WasReleased;
    }

    public bool UiStartInput(InputDevice device)
    {
        return device != null && device.CommandWasReleased;
    }

    public bool UiNavigationRight(InputDevice device)
    {
        return device != null && device.RightTrigger.WasPressed;
    }

    public bool UiNavigationLeft(InputDevice device)
    {
        return device != null && device.LeftTrigger.WasPressed;
    }

    public bool UiDpadDownInput(InputDevice device)
    {
        return device != null && device.DPadDown.WasPressed;
    }

    public bool UiDpadUpInput(InputDevice device)
    {
        return device != null && device.DPadUp.WasPressed;
    }

    public bool UiDpadLeftInput(InputDevice device)
    {
        return device != null && device.DPadLeft.WasPressed;
    }

    public bool UiHoldDpadLeftInput(InputDevice device)
    {
        return device != null && device.DPadLeft.IsPressed;
    }

    public bool UiDpadRightInput(InputDevice device)
    {
        return device != null && device.DPadRight.WasPressed;
    }

    public bool UiHoldDpadRightInput(InputDevice device)
    {
        return device != null && device.DPadRight.IsPressed;
    }

    public bool UiAny(InputDevice device)
    {
        return device != null && device.AnyButtonWasPressed;
    }

    /// <summary>
    /// One stick axis covers both directions, so WasPressed alone does not tell the side. The sign
    /// of the value beyond JOYSTICK_SENSITIVITY decides it: LeftStickY at -0.8 on its press frame
    /// counts as down, not up.
    /// </summary>
    public bool UiJoystickDownInput(InputDevice device)
    {
        return device != null && device.LeftStickY.WasPressed && device.LeftStickY.Value < -JOYSTICK_SENSITIVITY;
    }

    public bool UiJoystickUpInput(InputDevice device)
    {
        return device != null && device.LeftStickY.WasPressed && device.LeftStickY.Value > JOYSTICK_SENSITIVITY;
    }

    public bool UiJoystickLeftInput(InputDevice device)
    {
        return device != null && device.LeftStickX.WasPressed && device.LeftStickX.Value < -JOYSTICK_SENSITIVITY;
    }

    /// <summary>
    /// Uses IsPressed, so it stays true for every frame the stick is held past the threshold on the
    /// left side.
    /// </summary>
    public bool UiHoldJoystickLeftInput(InputDevice device)
    {
        return device != null && device.LeftStickX.IsPressed && device.LeftStickX.Value < -JOYSTICK_SENSITIVITY;
    }

    public bool UiJoystickRightInput(InputDevice device)
    {
        return device != null && device.LeftStickX.WasPressed && device.LeftStickX.Value > JOYSTICK_SENSITIVITY;
    }

    public bool UiHoldJoystickRightInput(InputDevice device)
    {
        return device != null && device.LeftStickX.IsPressed && device.LeftStickX.Value > JOYSTICK_SENSITIVITY;
    }

    public bool UiJoystickStartInput(InputDevice device)
    {
        return device != null && device.CommandWasPressed;
    }

    /// <summary>
    /// Returns false for any playerNumber other than Keyboard, so a gamepad player's module ignores
    /// key presses. Z submits on key release.
    /// </summary>
    public bool UiKeyboardSubmitInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKeyUp(KeyCode.Z);
    }

    public bool UiKeyboardStartButtonInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        // Either Enter key counts, read on release.
        return Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Return);
    }

    public bool UiKeyboardCancelInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKeyUp(KeyCode.X);
    }

    public bool UiKeyboardDeleteInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        // C is also read by UiKeyboardSecondaryActionInput, so a single C release satisfies both.
        return Input.GetKeyUp(KeyCode.Backspace) || Input.GetKeyUp(KeyCode.C);
    }

    public bool UiKeyboardCancelInput(out bool wasPressed)
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            wasPressed = false;
            return false;
        }

        wasPressed = true;
        return Input.GetKeyUp(KeyCode.X);
    }

    public bool UiKeyboardCancelEscapeInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKeyUp(KeyCode.Escape);
    }

    public bool UiKeyboardCancelEscapeInput(out bool wasPressed)
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            wasPressed = false;
            return false;
        }

        wasPressed = false;
        return Input.GetKeyUp(KeyCode.Escape);
    }

    public bool UiKeyboardSecondaryActionInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKeyUp(KeyCode.C);
    }

    public bool UiKeyboardTerciaryActionInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKeyUp(KeyCode.V);
    }

    /// <summary>
    /// W and Q step right and left on release. They are separate from the arrow keys that drive
    /// move events.
    /// </summary>
    public bool UiKeyboardNavigationRight()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKeyUp(KeyCode.W);
    }

    public bool UiKeyboardNavigationLeft()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKeyUp(KeyCode.Q);
    }

    /// <summary>
    /// Arrow keys fire on key down, unlike the release-based action keys, so a move happens as soon
    /// as the key goes down. The Hold versions use GetKey and stay true while the key is held.
    /// </summary>
    public bool UiKeyboardLeftInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKeyDown(KeyCode.LeftArrow);
    }

    public bool UiHoldKeyboardLeftInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKey(KeyCode.LeftArrow);
    }

    public bool UiKeyboardRightInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKeyDown(KeyCode.RightArrow);
    }

    public bool UiHoldKeyboardRightInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKey(KeyCode.RightArrow);
    }
    public bool UiKeyboardUpInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKeyDown(KeyCode.UpArrow);
    }

    public bool UiKeyboardDownInput()
    {
        if (playerNumber != PlayerNumber.Keyboard)
        {
            return false;
        }

        return Input.GetKeyDown(KeyCode.DownArrow);
    }


    /// <summary>
    /// Sends a submit event to the selected object when the resolved device's Action1 is released.
    /// </summary>
    protected void ControllerSubmitInput()
    {
        if (!InputManager.Devices.Any())
        {
            return;
        }

        var activeControllerDevice = UiDevice;
        if (UiConfirmInput(activeControllerDevice))
        {
            // GetAxisEventData(0, 0, 0.6) gives a MoveDirection of None, because neither value
            // passes the 0.6 dead zone, so the data carries no direction.
            var submitEvent = GetAxisEventData(0f, 0f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, submitEvent, ExecuteEvents.submitHandler);
        }
    }

    protected void ControllerCancelInput()
    {
        if (!InputManager.Devices.Any())
        {
            return;
        }
        var activeControllerDevice = UiDevice;
        if (UiCancelInput(activeControllerDevice))
        {
            var cancelEvent = GetAxisEventData(0f, 0f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, cancelEvent, ExecuteEvents.cancelHandler);
        }
    }

    /// <summary>
    /// Each D-pad or stick edge sends one move event. Checks run up, down, left, right, with the
    /// D-pad before the stick. So D-pad up and stick down on the same frame send two moves, one
    /// after the other.
    /// </summary>
    protected void ControllerUiNavigationInputs()
    {
        var activeControllerDevice = UiDevice;

        if (UiDpadUpInput(activeControllerDevice))
        {
            // With x 0 and y 1 against a 0.6 dead zone, the event's moveDir is Up. Likewise y -1
            // gives Down, x -1 gives Left and x 1 gives Right.
            var axisEvent = GetAxisEventData(0f, 1f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }

        if (UiDpadDownInput(activeControllerDevice))
        {
            var axisEvent = GetAxisEventData(0f, -1f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }

        if (UiDpadLeftInput(activeControllerDevice))
        {
            // Returning here also skips every check below it for this frame, including the right
            // and stick checks.
            if (LockLeftInput)
            {
                return;
            }

            var axisEvent = GetAxisEventData(-1f, 0f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }

        if (UiDpadRightInput(activeControllerDevice))
        {
            if (LockRightInput)
            {
                return;
            }

            var axisEvent = GetAxisEventData(1f, 0f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }

        if (UiJoystickUpInput(activeControllerDevice))
        {
            var axisEvent = GetAxisEventData(0f, 1f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }

        if (UiJoystickDownInput(activeControllerDevice))
        {
            var axisEvent = GetAxisEventData(0f, -1f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }

        if (UiJoystickLeftInput(activeControllerDevice))
        {
            if (LockLeftInput)
            {
                return;
            }

            var axisEvent = GetAxisEventData(-1f, 0f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }

        if (UiJoystickRightInput(activeControllerDevice))
        {
            if (LockRightInput)
            {
                return;
            }

            var axisEvent = GetAxisEventData(1f, 0f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }
    }

    /// <summary>
    /// A release of Z or either Enter key sends submit. The || short-circuits, so Enter is not read
    /// once Z has matched.
    /// </summary>
    protected void KeyboardSubmitInput()
    {
        if (UiKeyboardSubmitInput() || UiKeyboardStartButtonInput())
        {
            var submitEvent = GetAxisEventData(0f, 0f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, submitEvent, ExecuteEvents.submitHandler);
        }
    }

    /// <summary>
    /// A release of X or Escape sends cancel to the selected object.
    /// </summary>
    protected void KeyboardCancelInput()
    {
        if (UiKeyboardCancelInput() || UiKeyboardCancelEscapeInput())
        {
            var cancelEvent = GetAxisEventData(0f, 0f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, cancelEvent, ExecuteEvents.cancelHandler);
        }
    }

    /// <summary>
    /// Same flow as the controller navigation, but on the arrow keys' down edge. A locked left
    /// arrow returns before the right arrow is checked.
    /// </summary>
    protected void KeyboardUiNavigationInputs()
    {
        if (UiKeyboardUpInput())
        {
            var axisEvent = GetAxisEventData(0f, 1f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }

        if (UiKeyboardDownInput())
        {
            var axisEvent = GetAxisEventData(0f, -1f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }

        if (UiKeyboardLeftInput())
        {
            if (LockLeftInput)
            {
                return;
            }

            var axisEvent = GetAxisEventData(-1f, 0f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }

        if (UiKeyboardRightInput())
        {
            if (LockRightInput)
            {
                return;
            }

            var axisEvent = GetAxisEventData(1f, 0f, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
        }
    }
}
