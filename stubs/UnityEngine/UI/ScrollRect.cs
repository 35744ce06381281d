// Stand-in for Unity's ScrollRect: its content moves by velocity each frame, slowing down and kept inside the scrollable range.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        private RectTransform m_Content;
        private float m_DecelerationRate = 0.135f;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public Vector2 velocity { get; set; }

        protected virtual void LateUpdate()
        {
            if (m_Content == null || velocity == Vector2.zero)
                return;
            float deltaTime = Time.unscaledDeltaTime;
            var position = m_Content.anchoredPosition + velocity * deltaTime;

            // The content may move until its far edge reaches the view's edge.
            var view = transform as RectTransform;
            var viewSize = view != null ? view.rect.size : Vector2.zero;
            var range = m_Content.rect.size - viewSize;
            position.x = Mathf.Clamp(position.x, -Mathf.Max(0f, range.x), 0f);
            position.y = Mathf.Clamp(position.y, 0f, Mathf.Max(0f, range.y));
            m_Content.anchoredPosition = position;

            velocity *= Mathf.Pow(m_DecelerationRate, deltaTime);
            if (velocity.sqrMagnitude < 1f)
                velocity = Vector2.zero;
        }
    }
}
