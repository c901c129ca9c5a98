// Stands in for UnityEngine.TouchScreenKeyboard: this machine has no on-screen keyboard, so one that is opened holds its text and stays inactive unless set.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }

        TouchScreenKeyboard(string text) { this.text = text ?? ""; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false) { return new TouchScreenKeyboard(text); }

        public string text { get; set; }
        public bool active { get; set; }
        public Status status { get; set; } = Status.Visible;
    }
}
