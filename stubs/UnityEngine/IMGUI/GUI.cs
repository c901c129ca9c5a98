// Stands in for UnityEngine.GUI, GUILayout, GUILayoutOption, GUILayoutUtility and GUIUtility (OnGUI panels): nothing is drawn; controls hand back the
// value they were given (a button is never pressed); the colour and the clipboard keep what they are set to.
namespace UnityEngine
{
    public static partial class GUI
    {
        static GUISkin skinRaw;
        static GUI() { EngineLoop.EngineReset += () => { color = Color.white; GUIUtility.systemCopyBuffer = ""; }; }
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get { return skinRaw ?? (skinRaw = new GUISkin()); } }

        public static void Box(Rect position, string text) { }
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public sealed class GUILayoutOption
    {
        internal readonly float value;
        internal GUILayoutOption(float value) { this.value = value; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(width); }
        public static void Space(float pixels) { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(string style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
    }

    public static class GUILayoutUtility
    {
        // No layout is computed: the rectangle asked for, at the origin.
        public static Rect GetRect(float width, float height) { return new Rect(0f, 0f, width, height); }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
