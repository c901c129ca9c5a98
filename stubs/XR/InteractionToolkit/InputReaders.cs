// Stands in for XR Interaction Toolkit's input readers (XRInputValueReader, XRInputValueReader<T>, XRInputButtonReader): they keep their name and source mode; nothing is read here.
using System;

namespace UnityEngine.XR.Interaction.Toolkit.Inputs.Readers
{
    /// <summary>
    /// Unlike the toolkit's readers, these keep only a name and source mode and read no input:
    /// there is no ReadValue or TryReadValue here.
    /// </summary>
    [Serializable]
    public abstract class XRInputValueReader
    {
        public enum InputSourceMode { Unused, InputAction, InputActionReference, ObjectReference, ManualValue }

        [SerializeField] string m_Name;
        [SerializeField] InputSourceMode m_InputSourceMode = InputSourceMode.InputActionReference;
        protected XRInputValueReader() { }
        protected XRInputValueReader(string name, InputSourceMode inputSourceMode) { m_Name = name; m_InputSourceMode = inputSourceMode; }
    }

    [Serializable]
    public class XRInputValueReader<TValue> : XRInputValueReader where TValue : struct
    {
        public XRInputValueReader() { }
        public XRInputValueReader(string name = null, InputSourceMode inputSourceMode = InputSourceMode.InputActionReference) : base(name, inputSourceMode) { }
    }

    [Serializable]
    public class XRInputButtonReader : XRInputValueReader
    {
        [SerializeField] string m_ValueName;
        [SerializeField] bool m_WantsInitialStateOnlyOnPress;

        public XRInputButtonReader() { }
        public XRInputButtonReader(string name = null, string valueName = null, bool wantsInitialStateOnlyOnPress = false, InputSourceMode inputSourceMode = InputSourceMode.InputActionReference)
            : base(name, inputSourceMode) { m_ValueName = valueName; m_WantsInitialStateOnlyOnPress = wantsInitialStateOnlyOnPress; }
    }
}
