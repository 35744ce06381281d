// Stand-in for Unity's Input: keys and named buttons fed by the host (stand-in-only Press/Release/SetButton); Down/Up hold for the next frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        static HashSet<KeyCode> _downNext = new HashSet<KeyCode>(), _upNext = new HashSet<KeyCode>();
        static HashSet<KeyCode> _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        static readonly HashSet<string> HeldButtons = new HashSet<string>();
        static HashSet<string> _buttonDownNext = new HashSet<string>(), _buttonDown = new HashSet<string>();

        /// <summary>Stand-in-only: the key goes down (GetKeyDown is true in the next frame).</summary>
        public static void Press(KeyCode key) { if (Held.Add(key)) _downNext.Add(key); }

        /// <summary>Stand-in-only: the key goes up (GetKeyUp is true in the next frame).</summary>
        public static void Release(KeyCode key) { if (Held.Remove(key)) _upNext.Add(key); }

        /// <summary>Stand-in-only: a named button (as in the input manager, e.g. "Cancel") goes down or up.</summary>
        public static void SetButton(string buttonName, bool pressed)
        {
            if (pressed) { if (HeldButtons.Add(buttonName)) _buttonDownNext.Add(buttonName); }
            else HeldButtons.Remove(buttonName);
        }

        public static bool GetKey(KeyCode key) { return Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }

        public static bool GetButtonDown(string buttonName) { return _buttonDown.Contains(buttonName); }

        public static bool anyKey { get { return Held.Count > 0 || HeldButtons.Count > 0; } }

        internal static void BeginFrame()
        {
            _down = _downNext; _downNext = new HashSet<KeyCode>();
            _up = _upNext; _upNext = new HashSet<KeyCode>();
            _buttonDown = _buttonDownNext; _buttonDownNext = new HashSet<string>();
        }

        internal static void EndFrame()
        {
            _down.Clear(); _up.Clear(); _buttonDown.Clear();
        }

        internal static void Reset()
        {
            Held.Clear(); HeldButtons.Clear();
            _downNext.Clear(); _upNext.Clear(); _buttonDownNext.Clear();
            EndFrame();
        }
    }
}
