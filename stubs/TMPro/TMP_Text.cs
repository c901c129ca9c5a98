// Stands in for TextMeshPro's TMPro.TMP_Text: the text component base; keeps what it is set to, no layout.
using System.Globalization;
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        [SerializeField] string m_text = string.Empty;
        [SerializeField] Color m_fontColor = Color.white;
        [SerializeField] bool m_isRichText = true;
        [SerializeField] TMP_FontAsset m_fontAsset;
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] FontStyles m_fontStyle;
        [SerializeField] TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] Vector4 m_margin;
        [SerializeField] int m_maxVisibleCharacters = 99999;
        [SerializeField] bool m_isRightToLeft;
        TMP_TextInfo info;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                value = value ?? string.Empty;
                if (m_text == value) return;
                m_text = value; havePropertiesChanged = true;
                TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
            }
        }
        public override Color color { get { return m_fontColor; } set { m_fontColor = value; } }
        // The alpha of the text colour.
        public float alpha { get { return m_fontColor.a; } set { m_fontColor.a = value; } }
        public bool richText { get { return m_isRichText; } set { m_isRichText = value; } }
        public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
        public Vector4 margin { get { return m_margin; } set { m_margin = value; } }
        public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }
        public bool isRightToLeftText { get { return m_isRightToLeft; } set { m_isRightToLeft = value; } }
        public bool havePropertiesChanged { get; set; }

        // No layout here: the text takes no room.
        public Bounds textBounds { get { return default(Bounds); } }
        public float preferredHeight { get { return 0f; } }

        // Built by ForceMeshUpdate; empty before the first one.
        public TMP_TextInfo textInfo { get { return info ?? (info = new TMP_TextInfo(string.Empty)); } }

        public void SetText(string sourceText) { text = sourceText; }
        /// <summary>
        /// This formats with string.Format, while TextMeshPro parses its own placeholders, where
        /// {0:2} means two decimal places.
        /// </summary>
        public void SetText(string sourceText, float arg0) { text = string.Format(CultureInfo.InvariantCulture, sourceText, arg0); }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            info = new TMP_TextInfo(m_text);
            havePropertiesChanged = false;
        }
        /// <summary>
        /// This does nothing here, while TextMeshPro pushes the changed vertex data into the mesh.
        /// </summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
    }
}
