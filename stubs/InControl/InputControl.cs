// Stand-in for InControl's InputControl: one button or axis of a device, its value set by the host or a test.
namespace InControl
{
    public class InputControl
    {
        private readonly InputDevice device;
        private float lastValue;

        internal InputControl(InputDevice device)
        {
            this.device = device;
        }

        /// <summary>0 at rest; 1 for a held button; -1..1 for a stick axis.</summary>
        public float Value { get; private set; }

        public bool IsPressed { get { return Value != 0f; } }
        public bool WasPressed { get { return Value != 0f && lastValue == 0f; } }
        public bool WasReleased { get { return Value == 0f && lastValue != 0f; } }

        /// <summary>
        /// Stand-in-only: sets the control's value from now on (a button 1 or 0, an axis -1..1). Set it
        /// between frames: the next frame sees the change (WasPressed/WasReleased for that frame only).
        /// </summary>
        public void SetValue(float value)
        {
            Value = value;
            if (value != 0f)
                InputManager.DeviceChanged(device);
        }

        internal void Commit()
        {
            lastValue = Value;
        }
    }
}
