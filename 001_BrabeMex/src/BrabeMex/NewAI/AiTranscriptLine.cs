using TMPro;
using UnityEngine;

namespace BrabeMex.NewAI
{
    /// <summary>
    /// One spoken line of the transcript (named by the speaker).
    /// </summary>
    public class AiTranscriptLine : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text label;

        //the fixed highlight colour for anything marked up (a quoted word, a name)
        private const string NameColor = "#cfc2ff";

        //one place decides how the highlight is drawn, so the quote and the name
        //always share the same colour
        public static string Highlight(string text)
        {
            return "<color=" + NameColor + ">" + text + "</color>";
        }

        /// <summary>
        /// fromUser is not read here; the choice between user and assistant rows is made by the
        /// template used.
        /// </summary>
        public void Set(string speaker, string text, bool fromUser)
        {
            if (label == null)
                return;

            // A null text becomes an empty line instead of failing the concatenation.
            var body = text ?? string.Empty;
            //the name leads the line, so the speaker stands out from the message
            var line = string.IsNullOrWhiteSpace(speaker) ? body : Highlight(speaker + ":") + " " + body;

            // Script detection reads only the body, so the highlighted speaker name cannot decide
            // the text direction or font.
            VXRLTranslationRtl.ApplyToTmpForDetectedScript(
                label,
                line,
                label.alignment,
                scriptSample: body);
        }
    }
}
