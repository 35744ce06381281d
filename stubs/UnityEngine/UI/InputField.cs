// Stand-in for Unity's InputField: a Selectable holding text; submit focuses it and submit again (or leaving it) ends the edit, raising onEndEdit.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's InputField, which first needs a text component with a font, this needs none.
    /// </summary>
    public class InputField : Selectable, ISubmitHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        protected string m_Text = string.Empty;
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        private bool m_HasFocus;

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>The text; a change raises onValueChanged.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value)
                    return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            m_HasFocus = true;
        }

        public void DeactivateInputField()
        {
            if (!m_HasFocus)
                return;
            m_HasFocus = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        /// <summary>
        /// Submit switches focus on and off at once in this stub, whereas Unity's InputField only
        /// starts editing on submit, at its next update, and ends it from key input.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (m_HasFocus)
                DeactivateInputField();
            else
                ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
