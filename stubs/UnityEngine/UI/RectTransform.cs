// Stand-in for Unity's RectTransform members: the anchored position is the local position, the rect is sizeDelta centred on the pivot.
namespace UnityEngine
{
    public partial class RectTransform
    {
        private Vector2 m_SizeDelta;

        public Vector2 anchoredPosition
        {
            get { var p = localPosition; return new Vector2(p.x, p.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

        /// <summary>The rectangle in local space: sizeDelta centred on the pivot.</summary>
        public Rect rect
        {
            get { return new Rect(-0.5f * m_SizeDelta.x, -0.5f * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
        }
    }
}
