// Stands in for UnityEngine.XR's devices: InputDevices, InputDevice, XRNode, InputDeviceCharacteristics. No headset or
// controller is connected on this host: lookups find no device, and a default device is not valid and reports no feature.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    /// <summary>
    /// Lookups clear the caller's list instead of filling it, feature reads return false with zero
    /// or identity values, and deviceConnected and deviceDisconnected are never raised.
    /// </summary>
    public enum XRNode { Head = 3, LeftHand = 4, RightHand = 5 }

    [Flags]
    public enum InputDeviceCharacteristics : uint { None = 0, HeadMounted = 1, Controller = 64, Right = 512 }

    public struct InputDevice
    {
        public bool isValid => false;
        public string name => null;
        public string manufacturer => null;
        public InputDeviceCharacteristics characteristics => InputDeviceCharacteristics.None;

        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value) { value = false; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value) { value = 0f; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value) { value = Vector2.zero; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<Vector3> usage, out Vector3 value) { value = Vector3.zero; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<Quaternion> usage, out Quaternion value) { value = Quaternion.identity; return false; }
    }

    public static class InputDevices
    {
        public static event Action<InputDevice> deviceConnected;
        public static event Action<InputDevice> deviceDisconnected;

        public static InputDevice GetDeviceAtXRNode(XRNode node) => default;
        public static void GetDevicesAtXRNode(XRNode node, List<InputDevice> inputDevices) => inputDevices.Clear();
        public static void GetDevices(List<InputDevice> inputDevices) => inputDevices.Clear();
        public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics desiredCharacteristics, List<InputDevice> inputDevices) => inputDevices.Clear();
    }
}
