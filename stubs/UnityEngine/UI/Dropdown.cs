// Stand-in for Unity's Dropdown: a list of options with a chosen value; Show opens a copy of the template with one toggle per option, Hide closes it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        /// <summary>Put on each item of an open list: cancel closes the list.</summary>
        public class DropdownItem : MonoBehaviour, ICancelHandler
        {
            public Dropdown dropdown;

            public virtual void OnCancel(BaseEventData eventData)
            {
                if (dropdown != null)
                    dropdown.Hide();
            }
        }

        [Serializable]
        public class OptionData
        {
            private string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get { return m_Text; } set { m_Text = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        private RectTransform m_Template;
        private Text m_CaptionText;
        private int m_Value;
        private List<OptionData> m_Options = new List<OptionData>();
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        private GameObject m_Dropdown;
        private readonly List<Toggle> m_Items = new List<Toggle>();

        public RectTransform template { get { return m_Template; } set { m_Template = value; } }
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>The chosen option; a change (ignored while there are no options) refreshes the caption and raises onValueChanged.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0)
                    return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText == null)
                return;
            m_CaptionText.text = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)].text : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options)
                this.options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }

        public virtual void OnSubmit(BaseEventData eventData) { Show(); }

        public virtual void OnCancel(BaseEventData eventData) { Hide(); }

        protected override void OnDisable()
        {
            if (m_Dropdown != null)
                Destroy(m_Dropdown);
            m_Dropdown = null;
            m_Items.Clear();
            base.OnDisable();
        }

        /// <summary>Opens the list: a copy of the template with one item toggle per option, the chosen one selected.</summary>
        public void Show()
        {
            // A missing template just leaves the list closed; Unity's Show also logs an error when
            // the template is missing or invalid.
            if (!IsActive() || !IsInteractable() || m_Dropdown != null || m_Template == null)
                return;

            m_Dropdown = Instantiate(m_Template.gameObject, transform);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.SetActive(true);

            var itemTemplate = m_Dropdown.GetComponentInChildren<Toggle>(true);
            if (itemTemplate == null)
                return;
            itemTemplate.gameObject.SetActive(true);
            Toggle previous = null;
            for (int i = 0; i < options.Count; i++)
            {
                var itemObject = Instantiate(itemTemplate.gameObject, itemTemplate.transform.parent);
                itemObject.name = "Item " + i + ": " + options[i].text;
                var item = itemObject.GetComponent<DropdownItem>();
                if (item == null)
                    item = itemObject.AddComponent<DropdownItem>();
                item.dropdown = this;
                var label = itemObject.GetComponentInChildren<Text>();
                if (label != null)
                    label.text = options[i].text;

                var toggle = itemObject.GetComponent<Toggle>();
                toggle.isOn = i == m_Value;
                toggle.onValueChanged.AddListener(x => OnSelectItem(toggle));

                // Items are linked up and down in order.
                var nav = new Navigation { mode = Navigation.Mode.Explicit };
                // Only up and down are linked here; Unity also links left to the previous item and
                // right to the next.
                if (previous != null)
                {
                    nav.selectOnUp = previous;
                    var previousNav = previous.navigation;
                    previousNav.selectOnDown = toggle;
                    previous.navigation = previousNav;
                }
                toggle.navigation = nav;
                m_Items.Add(toggle);
                previous = toggle;
            }
            itemTemplate.gameObject.SetActive(false);

            if (m_Items.Count > 0 && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(m_Items[Mathf.Clamp(m_Value, 0, m_Items.Count - 1)].gameObject);
        }

        private void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn)
                toggle.isOn = true;
            int index = m_Items.IndexOf(toggle);
            if (index < 0)
                return;
            value = index;
            Hide();
        }

        /// <summary>Closes the list (destroyed at the end of the frame) and selects the dropdown again.</summary>
        public void Hide()
        {
            // The list is forgotten at once and destroyed at the end of the frame, so Show can
            // reopen it right away; Unity fades the list out and destroys it only after a short
            // delay, and it cannot reopen before then.
            if (m_Dropdown != null)
            {
                Destroy(m_Dropdown);
                m_Dropdown = null;
                m_Items.Clear();
            }
            Select();
        }
    }
}
