// Stands in for NaughtyAttributes' ButtonAttribute and EButtonEnableMode: marks a method the inspector shows as a button.
using System;

namespace NaughtyAttributes
{
    public enum EButtonEnableMode { Always, Editor, Playmode }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
        public string Text { get; private set; }
        public EButtonEnableMode SelectedEnableMode { get; private set; }

        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always)
        {
            Text = text;
            SelectedEnableMode = enabledMode;
        }
    }
}
