// Stands in for UnityEngine.InputSystem.InputSystem: the device list (a keyboard and a mouse to start with) and onAfterUpdate, raised only when a host calls Update().
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static readonly List<InputDevice> deviceList = new List<InputDevice>();

        static InputSystem() { EngineLoop.EngineReset += ResetDevices; ResetDevices(); }
        internal static void Start() { }

        static void ResetDevices()
        {
            foreach (var d in deviceList.ToArray()) RemoveDevice(d);
            onAfterUpdate = null;
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
        }

        public static event Action onAfterUpdate;

        // Stand-in for a manual input update: raises onAfterUpdate once.
        public static void Update() { onAfterUpdate?.Invoke(); }

        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            var d = new TDevice();
            deviceList.Add(d);
            d.MakeCurrent();
            return d;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (!deviceList.Remove(device)) return;
            device.OnRemoved();
        }

        public static void EnableDevice(InputDevice device) { if (device == null) throw new ArgumentNullException(nameof(device)); device.enabled = true; }
        public static void DisableDevice(InputDevice device) { if (device == null) throw new ArgumentNullException(nameof(device)); device.enabled = false; }

        /// <summary>
        /// This has an empty body: unlike Unity, the processor is not registered under the name, so
        /// nothing can refer to it.
        /// </summary>
        public static void RegisterProcessor<T>(string name = null) { }
    }

    public abstract class InputProcessor
    {
    }

    public abstract class InputProcessor<TValue> : InputProcessor where TValue : struct
    {
        public abstract TValue Process(TValue value, InputControl control);
    }
}
