/*
 * Reads the joystick value each frame and, only when it differs from the last value sent, raises
 * events for the vector, each axis and its length. The last value starts at zero, so the first
 * events come only once the value leaves zero.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

public class PhysicsGadgetJoystick_Event : PhysicsGadgetJoystick
{
    public UnityEvent<Vector2> JoystickAxisChange;
    public UnityEvent<float> JoystickAxisXChange,JoystickAxisYChange;
    public UnityEvent<float> JoystickAxisMagnitude;
    [HideInInspector]public Vector2 currentValue;
    private Vector2 lastVectorTwo = Vector2.zero;

    void Update()
    {
        currentValue = GetValue();
        if (lastVectorTwo!=currentValue)
        {
            JoystickAxisChange?.Invoke(currentValue);
            JoystickAxisXChange?.Invoke(currentValue.x);
            JoystickAxisYChange?.Invoke(currentValue.y);
            JoystickAxisMagnitude?.Invoke(currentValue.magnitude);
            lastVectorTwo = currentValue;
        }
    }
}
