// Stand-in for Unity's Slider: a horizontal value between minValue and maxValue; left and right moves step it when nothing is selectable that way.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        private RectTransform m_HandleRect;
        private float m_MinValue;
        private float m_MaxValue = 1f;
        private bool m_WholeNumbers;
        protected float m_Value;

        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }

        public virtual float value
        {
            get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        private float stepSize { get { return wholeNumbers ? 1f : (maxValue - minValue) * 0.1f; } }

        private float ClampValue(float input)
        {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            return wholeNumbers ? Mathf.Round(newValue) : newValue;
        }

        /// <summary>
        /// Set only stores the clamped value, whereas Unity's Slider also raises onValueChanged and
        /// updates its visuals.
        /// </summary>
        protected virtual void Set(float input)
        {
            float newValue = ClampValue(input);
            m_Value = newValue;
        }

        /// <summary>
        /// Steps only as a horizontal, non-reversed slider, whereas Unity's Slider also steps
        /// vertical sliders on up and down and reverses the step for reversed directions.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            if (eventData.moveDir == MoveDirection.Left && FindSelectableOnLeft() == null)
                Set(value - stepSize);
            else if (eventData.moveDir == MoveDirection.Right && FindSelectableOnRight() == null)
                Set(value + stepSize);
            else
                base.OnMove(eventData);
        }

        // Automatic navigation leaves left and right to the value.
        public override Selectable FindSelectableOnLeft()
        {
            if (navigation.mode == Navigation.Mode.Automatic)
                return null;
            return base.FindSelectableOnLeft();
        }

        public override Selectable FindSelectableOnRight()
        {
            if (navigation.mode == Navigation.Mode.Automatic)
                return null;
            return base.FindSelectableOnRight();
        }
    }
}
