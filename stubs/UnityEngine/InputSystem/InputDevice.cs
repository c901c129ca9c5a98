// Stands in for UnityEngine.InputSystem.InputDevice: a device holds named controls that keep what a host or test sets.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        readonly Dictionary<string, InputControl> controlsByName = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        public InputDevice() : base(null, null) { name = GetType().Name; }
        public bool enabled { get; internal set; } = true;

        internal void Register(InputControl control) { controlsByName[control.name] = control; }
        public TControl TryGetChildControl<TControl>(string path) where TControl : InputControl
        {
            return controlsByName.TryGetValue(path.TrimStart('/'), out var c) ? c as TControl : null;
        }

        // Devices that are "current" are made current again when added (InputSystem.AddDevice).
        protected internal virtual void MakeCurrent() { }
        protected internal virtual void OnRemoved() { }
    }
}
