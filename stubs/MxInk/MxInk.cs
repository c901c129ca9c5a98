// Stands in for Logitech's MX Ink stylus SDK (DeviceHandler, MxInkHandler): no stylus ever connects here, so a handler's
// DeviceConnected is never raised and the stylus state stays at rest.
using UnityEngine;
using UnityEngine.XR;

public class DeviceHandler : MonoBehaviour
{
    public virtual void DeviceConnected(InputDevice device) { }
}

public class MxInkHandler : MonoBehaviour
{
    public struct StylusState
    {
        public bool cluster_front_value;
    }

    public StylusState CurrentState { get; private set; }
}
