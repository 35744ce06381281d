// Stand-in for InControl's BindingSource, KeyBindingSource, Key and BindingListenOptions: what a PlayerAction is bound to.
using System;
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

        public override bool Equals(object other)
        {
            return other is KeyBindingSource key && key.Control == Control;
        }

        public override int GetHashCode()
        {
            return Control.GetHashCode();
        }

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
                case Key.Space: return KeyCode.Space;
                case Key.Escape: return KeyCode.Escape;
                case Key.LeftArrow: return KeyCode.LeftArrow;
                case Key.RightArrow: return KeyCode.RightArrow;
                case Key.UpArrow: return KeyCode.UpArrow;
                case Key.DownArrow: return KeyCode.DownArrow;
                default: throw new System.ArgumentOutOfRangeException(nameof(key));
            }
        }
    }

    /// <summary>The keys CharacterActions binds by default, and Space and Escape.</summary>
    public enum Key
    {
        A,
        C,
        D,
        X,
        Z,
        Tab,
        Space,
        Escape,
        LeftArrow,
        RightArrow,
        UpArrow,
        DownArrow
    }

    /// <summary>How PlayerAction.ListenForBinding takes the next key: OnBindingFound may refuse it (false); the
    /// oldest bindings go so that at most MaxAllowedBindings (0: no limit) stay; OnBindingAdded hears of it.</summary>
    public class BindingListenOptions
    {
        public uint MaxAllowedBindings;
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
    }
}
