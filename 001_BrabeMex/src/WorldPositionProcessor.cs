/*
 * Input processors that ignore the incoming value and instead return the tracked device's world
 * position or orientation for the configured hand.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class WorldPositionProcessor : InputProcessor<Vector3>
{
    
    public VRInputDeviceType hand;

    public override Vector3 Process(Vector3 value, InputControl control) =>
        TrackedDevice.WorldPosition(hand);

    /// <summary>
    /// Registration runs at runtime load, before bindings that name this processor are resolved.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Initialize()
    {
        InputSystem.RegisterProcessor<WorldPositionProcessor>();
    }
}

public class WorldOrientationProcessor : InputProcessor<Quaternion>
{
    public VRInputDeviceType hand;

    public override Quaternion Process(Quaternion value, InputControl control) =>
        TrackedDevice.WorldOrientation(hand);

    [RuntimeInitializeOnLoadMethod]
    static void Initialize()
    {
        InputSystem.RegisterProcessor<WorldOrientationProcessor>();
    }
}
