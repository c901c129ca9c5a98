// Stands in for TextMeshPro's TMPro.TMP_TextInfo, TMP_CharacterInfo and TMP_MeshInfo: one entry per character, no glyph geometry
// (so no mesh pages).
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo;
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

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

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public int vertexCount;
        public Material material;
    }
}
