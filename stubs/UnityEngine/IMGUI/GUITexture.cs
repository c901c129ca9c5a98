// Part of the stand-in for UnityEngine.GUI and GUIStyle: texture drawing and text style (nothing is drawn).
namespace UnityEngine
{
    public static partial class GUI
    {
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public partial class GUIStyle
    {
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
    }
}
