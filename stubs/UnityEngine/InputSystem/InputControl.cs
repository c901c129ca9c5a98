// Stands in for UnityEngine.InputSystem.InputControl and InputControl<T>: a control keeps the value a host or test sets (Set); nothing changes it by itself.
namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        readonly InputDevice owner;
        protected InputControl(string name, InputDevice device) { this.name = name; owner = device; device?.Register(this); }

        public string name { get; protected set; }
        public InputDevice device { get { return owner ?? this as InputDevice; } }
        public override string ToString() { return owner != null ? "/" + owner.name + "/" + name : "/" + name; }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        protected TValue current;
        protected InputControl(string name, InputDevice device) : base(name, device) { }

        public TValue value { get { return current; } }
        public virtual TValue ReadValue() { return current; }
        // Stand-in: the value this control reads from now on.
        public virtual void Set(TValue newValue) { current = newValue; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        public AxisControl(string name, InputDevice device) : base(name, device) { }
    }

    public class ButtonControl : AxisControl
    {
        int pressedFrame = -1;
        public ButtonControl(string name, InputDevice device) : base(name, device) { }

        public virtual bool isPressed { get { return current >= 0.5f; } }
        public virtual bool wasPressedThisFrame { get { return pressedFrame == Time.frameCount; } }

        // The frame a press lands in is the one now running, or the next one when set between frames.
        public override void Set(float newValue)
        {
            bool was = isPressed;
            base.Set(newValue);
            if (!was && isPressed) pressedFrame = Time.frameCount;
        }
        public void Press() { Set(1f); }
        public void Release() { Set(0f); }
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(Key key, InputDevice device) : base(key.ToString(), device) { }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public Vector2Control(string name, InputDevice device) : base(name, device) { }
    }

    public class QuaternionControl : InputControl<Quaternion>
    {
        public QuaternionControl(string name, InputDevice device) : base(name, device) { }
    }
}
