// Stands in for RTLTMPro's RTLSupport, FastStringBuilder and TextUtils: no glyph shaping here, FixRTL hands the text on as it is.
using System.Text;

namespace RTLTMPro
{
    public static class RTLSupport
    {
        public static void FixRTL(string input, FastStringBuilder output, bool farsi = true, bool fixTextTags = true, bool preserveNumbers = false)
        {
            output.Append(input);
        }
    }

    public class FastStringBuilder
    {
        readonly StringBuilder builder;

        public FastStringBuilder(int capacity) { builder = new StringBuilder(capacity); }

        internal void Append(string text) { builder.Append(text); }
        public void Clear() { builder.Clear(); }
        public void Reverse()
        {
            for (int i = 0, j = builder.Length - 1; i < j; i++, j--) { char c = builder[i]; builder[i] = builder[j]; builder[j] = c; }
        }
        public override string ToString() { return builder.ToString(); }
    }

    public static class TextUtils
    {
        // Unicode blocks: Arabic, Arabic Supplement, Arabic Extended-A, Arabic Presentation Forms-A and -B.
        public static bool IsArabicCharacter(char ch)
        {
            return (ch >= '\u0600' && ch <= '\u06FF') || (ch >= '\u0750' && ch <= '\u077F') || (ch >= '\u08A0' && ch <= '\u08FF') || (ch >= '\uFB50' && ch <= '\uFDFF') || (ch >= '\uFE70' && ch <= '\uFEFF');
        }

        // Unicode blocks: Hebrew and the Hebrew presentation forms.
        public static bool IsHebrewCharacter(char ch)
        {
            return (ch >= '\u0590' && ch <= '\u05FF') || (ch >= '\uFB1D' && ch <= '\uFB4F');
        }
    }
}
