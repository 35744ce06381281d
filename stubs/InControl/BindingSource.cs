// Stand-in for InControl's BindingSource, KeyBindingSource, Key and BindingListenOptions: what a PlayerAction is bound to.
using UnityEngine;

namespace InControl
{
    public abstract class BindingSource : InputControlSource
    {
        public abstract string Name { get; }
        public abstract float GetValue(InputDevice inputDevice);
        public abstract bool GetState(InputDevice inputDevice);
        internal abstract bool GetLastState();
    }

    /// <summary>A keyboard key, read through UnityEngine.Input.</summary>
    public class KeyBindingSource : BindingSource
    {
        public KeyBindingSource(Key key)
        {
            Control = key;
        }

        public Key Control { get; }

        public override string Name { get { return Control.ToString(); } }

        public override float GetValue(InputDevice inputDevice)
        {
            return GetState(inputDevice) ? 1f : 0f;
        }

        public override bool GetState(InputDevice inputDevice)
        {
            return Input.GetKey(KeyCodeOf(Control));
        }

        // Held in the previous frame: held now but not pressed this frame, or released this frame.
        internal override bool GetLastState()
        {
            var code = KeyCodeOf(Control);
            return Input.GetKey(code) && !Input.GetKeyDown(code) || Input.GetKeyUp(code);
        }

        private static KeyCode KeyCodeOf(Key key)
        {
            switch (key)
            {
                case Key.A: return KeyCode.A;
                case Key.C: return KeyCode.C;
                case Key.D: return KeyCode.D;
                case Key.X: return KeyCode.X;
                case Key.Z: return KeyCode.Z;
                case Key.Tab: return KeyCode.Tab;
                case Key.LeftArrow: return KeyCode.LeftArrow;
                case Key.RightArrow: return KeyCode.RightArrow;
                case Key.UpArrow: return KeyCode.UpArrow;
                case Key.DownArrow: return KeyCode.DownArrow;
                default: throw new System.ArgumentOutOfRangeException(nameof(key));
            }
        }
    }

    /// <summary>The keys CharacterActions binds.</summary>
    public enum Key
    {
        A,
        C,
        D,
        X,
        Z,
        Tab,
        LeftArrow,
        RightArrow,
        UpArrow,
        DownArrow
    }

    /// <summary>Named by src's BindingSourceListener; nothing listens for bindings here.</summary>
    public class BindingListenOptions
    {
    }
}
