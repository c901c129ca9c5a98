// Stands in for UnityEngine.InputSystem.InputAction: keeps its value; nothing performs it but a host or test (Perform/Cancel); no binding path is resolved.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public class InputAction
    {
        [SerializeField] string m_Name = "";
        [SerializeField] List<string> m_Bindings = new List<string>();
        [NonSerialized] bool isEnabled, inProgress;
        [NonSerialized] object value;
        [NonSerialized] int performedFrame = -1, releasedFrame = -1;
        [NonSerialized] readonly List<InputControl> boundControls = new List<InputControl>();
        [NonSerialized] Action<CallbackContext> onStarted, onPerformed, onCanceled;

        public InputAction() { }
        public InputAction(string name = null, string binding = null)
        {
            m_Name = name ?? "";
            if (binding != null) m_Bindings.Add(binding);
        }

        public string name { get { return m_Name; } }
        public bool enabled { get { return isEnabled; } }
        public bool triggered { get { return performedFrame == Time.frameCount; } }
        // The controls a host has bound (BindControl).
        public IReadOnlyList<InputControl> controls { get { return boundControls; } }

        public event Action<CallbackContext> started { add { onStarted += value; } remove { onStarted -= value; } }
        public event Action<CallbackContext> performed { add { onPerformed += value; } remove { onPerformed -= value; } }
        public event Action<CallbackContext> canceled { add { onCanceled += value; } remove { onCanceled -= value; } }

        public void AddBinding(string path) { m_Bindings.Add(path); }
        public void BindControl(InputControl control) { boundControls.Add(control); }

        // The control names of the bindings ("<Keyboard>/space" shows as "space"), joined by " | ".
        public string GetBindingDisplayString()
        {
            var names = new List<string>();
            foreach (var b in m_Bindings) { int slash = b.LastIndexOf('/'); names.Add(slash >= 0 ? b.Substring(slash + 1) : b); }
            return string.Join(" | ", names);
        }

        public void Enable() { isEnabled = true; }
        public void Disable()
        {
            if (!isEnabled) return;
            Cancel();
            isEnabled = false;
        }

        public TValue ReadValue<TValue>() where TValue : struct { return Convert<TValue>(isEnabled ? value : null); }
        public bool IsPressed() { return isEnabled && AsButton(value); }
        public bool WasReleasedThisFrame() { return releasedFrame == Time.frameCount; }
        public bool WasPerformedThisFrame() { return performedFrame == Time.frameCount; }

        // Stand-in: the bound control acts with this value (a button: 1f). Started (when at rest before), then performed. Nothing while disabled.
        public void Perform(object newValue = null)
        {
            if (!isEnabled) return;
            value = newValue ?? 1f;
            if (!inProgress) { inProgress = true; onStarted?.Invoke(new CallbackContext(this)); }
            performedFrame = Time.frameCount;
            onPerformed?.Invoke(new CallbackContext(this));
        }

        // Stand-in: the control goes back to rest; canceled is raised with the value at rest.
        public void Cancel()
        {
            if (!isEnabled || !inProgress) return;
            if (AsButton(value)) releasedFrame = Time.frameCount;
            value = null;
            inProgress = false;
            onCanceled?.Invoke(new CallbackContext(this));
        }

        static bool AsButton(object v)
        {
            if (v is bool b) return b;
            if (v is float f) return f >= 0.5f;
            if (v is Vector2 v2) return v2.sqrMagnitude > 0f;
            return v != null;
        }

        static TValue Convert<TValue>(object v) where TValue : struct
        {
            if (v is TValue t) return t;
            if (v == null) return default(TValue);
            if (typeof(TValue) == typeof(float) && v is bool b) return (TValue)(object)(b ? 1f : 0f);
            // Unlike Unity, which throws when the requested type differs from the value's type, a
            // value that implements IConvertible is converted here, so reading an int from a float
            // value succeeds.
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue))) return (TValue)System.Convert.ChangeType(v, typeof(TValue));
            throw new InvalidOperationException("Cannot read value of type " + typeof(TValue).Name + " from " + v.GetType().Name);
        }

        public struct CallbackContext
        {
            readonly InputAction owner;
            readonly object callbackValue;
            internal CallbackContext(InputAction a) { owner = a; callbackValue = a.value; }

            /// <summary>
            /// This is always the first control a host bound, or null when none is, not the control
            /// that caused this callback as in Unity.
            /// </summary>
            public InputControl control { get { return owner != null && owner.boundControls.Count > 0 ? owner.boundControls[0] : null; } }
            public TValue ReadValue<TValue>() where TValue : struct { return Convert<TValue>(callbackValue); }
        }
    }
}
