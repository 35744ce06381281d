// Stand-in for InControl's InputDevice: a gamepad's named controls, vibration, and the project's own PlayerNumber.
using System.Collections.Generic;

namespace InControl
{
    /// <summary>
    /// This stub has only these fourteen controls, unlike InControl's InputDevice, which also has
    /// the right stick, the left bumper and others.
    /// </summary>
    public class InputDevice
    {
        /// <summary>The device ActiveDevice answers when none is attached; its controls never change.</summary>
        public static readonly InputDevice Null = new InputDevice("None");

        private readonly List<InputControl> buttons = new List<InputControl>();
        private readonly List<InputControl> controls = new List<InputControl>();

        public InputDevice(string name)
        {
            Name = name;
            PlayerNumber = PlayerNumber.Unassigned;
            Action1 = Button();
            Action2 = Button();
            Action3 = Button();
            Action4 = Button();
            LeftTrigger = Button();
            RightTrigger = Button();
            RightBumper = Button();
            Command = Button();
            DPadUp = Control();
            DPadDown = Control();
            DPadLeft = Control();
            DPadRight = Control();
            LeftStickX = Control();
            LeftStickY = Control();
        }

        public string Name { get; protected set; }

        /// <summary>The project's own member: the player slot this device drives, set by character select.</summary>
        public PlayerNumber PlayerNumber { get; set; }

        public InputControl Action1 { get; }
        public InputControl Action2 { get; }
        public InputControl Action3 { get; }
        public InputControl Action4 { get; }
        public InputControl DPadUp { get; }
        public InputControl DPadDown { get; }
        public InputControl DPadLeft { get; }
        public InputControl DPadRight { get; }
        public InputControl LeftStickX { get; }
        public InputControl LeftStickY { get; }
        public InputControl LeftTrigger { get; }
        public InputControl RightTrigger { get; }
        public InputControl RightBumper { get; }
        public InputControl Command { get; }

        public bool CommandWasPressed { get { return Command.WasPressed; } }
        public bool CommandWasReleased { get { return Command.WasReleased; } }

        public bool AnyButtonWasPressed
        {
            get
            {
                foreach (var button in buttons)
                    if (button.WasPressed)
                        return true;
                return false;
            }
        }

        /// <summary>Stand-in-only: the motor strength Vibrate set, 0 when stopped.</summary>
        public float VibrationIntensity { get; private set; }

        public void Vibrate(float intensity)
        {
            VibrationIntensity = intensity;
        }

        public void StopVibration()
        {
            VibrationIntensity = 0f;
        }

        internal void Commit()
        {
            foreach (var control in controls)
                control.Commit();
        }

        private InputControl Button()
        {
            var button = Control();
            buttons.Add(button);
            return button;
        }

        private InputControl Control()
        {
            var control = new InputControl(this);
            controls.Add(control);
            return control;
        }
    }
}
