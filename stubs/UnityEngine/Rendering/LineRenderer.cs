// Stand-in for Unity's LineRenderer: keeps its points; nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
    }
}
