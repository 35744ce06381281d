// Stand-in for Unity's LayerMask: a 32-bit layer mask, and the project's layer names with fixed numbers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        // Unity's builtin layers keep Unity's numbers; "LiquidSurface" is 8 as the game's code says; the
        // other names the code uses follow.
        static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
            { "LiquidSurface", 8 }, { "Item", 9 }, { "GrabbedItem", 10 }, { "Chicken", 11 },
        };

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        /// <summary>The layer number of a name, or -1 for an unknown name.</summary>
        public static int NameToLayer(string layerName)
        {
            int layer;
            return layerName != null && s_Layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }
}
