// Stand-in for InControl's PlayerActionSet and PlayerAction: named actions over key bindings, saved to and loaded from a string, rebound by listening for a key.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using UnityEngine;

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

        /// <summary>The bindings as the text Load reads back: a line "Name=Key,Key" per action.</summary>
        public string Save()
        {
            return string.Join("\n", actions.ConvertAll(a => a.Name + "=" + string.Join(",", a.bindings.ConvertAll(b => b.Name))));
        }
    }

    public class PlayerAction
    {
        // The action that awaits a key: each frame, after Update, the first key pressed goes to it.
        private static PlayerAction listening;

        internal readonly List<BindingSource> bindings = new List<BindingSource>();

        static PlayerAction()
        {
            Engine.Updated += Listen;
            Engine.WorldReset += () => listening = null;
        }

        internal PlayerAction(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public BindingListenOptions ListenOptions { get; set; }

        /// <summary>Awaits the next key pressed and binds it as ListenOptions say; one action listens at a time.</summary>
        public void ListenForBinding()
        {
            listening = this;
        }

        public void StopListeningForBinding()
        {
            if (listening == this)
                listening = null;
        }

        private static void Listen()
        {
            if (listening == null)
                return;
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                var binding = new KeyBindingSource(key);
                if (binding.GetState(null) && !binding.GetLastState())
                {
                    listening.Found(binding);
                    return;
                }
            }
        }

        private void Found(BindingSource binding)
        {
            if (ListenOptions.OnBindingFound != null && !ListenOptions.OnBindingFound(this, binding))
                return;
            listening = null;
            while (ListenOptions.MaxAllowedBindings > 0 && bindings.Count >= ListenOptions.MaxAllowedBindings)
                bindings.RemoveAt(0);
            bindings.Add(binding);
            if (ListenOptions.OnBindingAdded != null)
                ListenOptions.OnBindingAdded(this, binding);
        }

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
