// Stands in for TextMeshPro's TMPro.TMP_TextInfo and TMP_CharacterInfo: one entry per character, no glyph geometry.
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo;

        internal TMP_TextInfo(string text)
        {
            characterCount = text.Length;
            characterInfo = new TMP_CharacterInfo[text.Length];
            for (int i = 0; i < text.Length; i++)
                characterInfo[i] = new TMP_CharacterInfo { character = text[i], isVisible = !char.IsWhiteSpace(text[i]) };
        }
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight;
    }
}
