// Stand-in for InControl's PlayerActionSet and PlayerAction: named actions over key bindings, loaded from a saved string.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        private readonly List<PlayerAction> actions = new List<PlayerAction>();

        protected PlayerActionSet()
        {
            Actions = new ReadOnlyCollection<PlayerAction>(actions);
        }

        public ReadOnlyCollection<PlayerAction> Actions { get; }

        protected PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name);
            actions.Add(action);
            return action;
        }

        /// <summary>Replaces the bindings of each action named in the saved text (lines "Name=Key,Key"); null or empty text keeps the defaults.</summary>
        public void Load(string data)
        {
            if (string.IsNullOrEmpty(data))
                return;
            foreach (var line in data.Split('\n'))
            {
                var parts = line.Split('=');
                if (parts.Length != 2)
                    continue;
                var action = actions.Find(a => a.Name == parts[0]);
                if (action == null)
                    continue;
                action.bindings.Clear();
                foreach (var keyName in parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Key key;
                    if (Enum.TryParse(keyName, out key))
                        action.bindings.Add(new KeyBindingSource(key));
                }
            }
        }
    }

    public class PlayerAction
    {
        internal readonly List<BindingSource> bindings = new List<BindingSource>();

        internal PlayerAction(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void AddDefaultBinding(Key key)
        {
            bindings.Add(new KeyBindingSource(key));
        }

        public bool IsPressed { get { return State(false); } }
        public bool WasPressed { get { return State(false) && !State(true); } }
        public bool WasReleased { get { return !State(false) && State(true); } }
        public float Value { get { return IsPressed ? 1f : 0f; } }

        // Any binding held this frame, or (lastFrame) in the frame before.
        private bool State(bool lastFrame)
        {
            foreach (var binding in bindings)
                if (lastFrame ? binding.GetLastState() : binding.GetState(null))
                    return true;
            return false;
        }
    }
}
