// Stands in for TextMeshPro's TMPro.TMP_InputField: keeps its text and raises onValueChanged when it changes.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    // In the engine this derives from UnityEngine.UI.Selectable.
    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = string.Empty;
        [SerializeField] TMP_Text m_TextComponent;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public string text
        {
            get { return m_Text; }
            // The value is stored as given: this stub has no character limit or content-type
            // validation to trim or filter it, unlike TextMeshPro's input field.
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                if (m_TextComponent != null) m_TextComponent.text = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }
}
