// Stand-in for Unity's ToggleGroup: the enabled toggles that name it as their group, at most one of them on (unless allowSwitchOff lets all be off).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ToggleGroup : UIBehaviour
    {
        private bool m_AllowSwitchOff;
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        /// <summary>Turns the group's other toggles off.</summary>
        internal void NotifyToggleOn(Toggle toggle)
        {
            for (var i = 0; i < m_Toggles.Count; i++)
            {
                if (m_Toggles[i] != toggle)
                    m_Toggles[i].isOn = false;
            }
        }

        internal void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }

        internal void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        internal bool AnyTogglesOn() { return m_Toggles.Exists(t => t.isOn); }
    }
}
