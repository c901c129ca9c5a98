// Stands in for TextMeshPro's TMPro.TMP_Dropdown: keeps its options and value, shows the chosen option's text, raises onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    // In the engine this derives from UnityEngine.UI.Selectable.
    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public string text { get { return m_Text; } set { m_Text = value; } }
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(string text, Sprite image, Color color) { m_Text = text; this.image = image; this.color = color; }
            public Sprite image { get; set; }
            public Color color { get; set; } = Color.white;
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public int value { get { return m_Value; } set { Set(value, true); } }
        // The option list is never shown here.
        public bool IsExpanded { get { return false; } }

        public void SetValueWithoutNotify(int input) { Set(input, false); }

        /// <summary>
        /// No clamping happens here: any index is stored, and one out of range shows an empty
        /// caption. TextMeshPro's dropdown clamps the value to the option range and ignores changes
        /// while there are no options.
        /// </summary>
        void Set(int input, bool notify)
        {
            if (m_Value == input) return;
            m_Value = input;
            RefreshShownValue();
            if (notify) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count && m_Options[m_Value] != null ? m_Options[m_Value].text ?? string.Empty : string.Empty;
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
        public void Hide() { }
    }
}
