// Stands in for the Input System's devices (Keyboard, Mouse, Gamepad, Touchscreen, AttitudeSensor): a keyboard and a mouse are present with nothing pressed; a gamepad, touchscreen or sensor only once a host adds one (InputSystem.AddDevice).
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Each device builds its controls, and each control registers under its name with its device;
    /// MakeCurrent sets a type's current device and OnRemoved clears it only when that device is
    /// the one removed. Unlike the Input System, the keyboard has only the keys of this Key enum,
    /// the gamepad only a right stick, and the touchscreen no touch controls.
    /// </summary>
    public class Keyboard : InputDevice
    {
        readonly KeyControl[] keys;

        public Keyboard()
        {
            var all = (Key[])Enum.GetValues(typeof(Key));
            keys = new KeyControl[all.Length];
            foreach (var k in all) if (k != Key.None) keys[(int)k] = new KeyControl(k, this);
            anyKey = new AnyKeyControl(this);
            ctrlKey = new EitherKeyControl("ctrl", this, keys[(int)Key.LeftCtrl], keys[(int)Key.RightCtrl]);
        }

        static Keyboard s_current;
        public static Keyboard current { get { InputSystem.Start(); return s_current; } internal set { s_current = value; } }
        public KeyControl this[Key key] { get { return key == Key.None ? null : keys[(int)key]; } }
        public ButtonControl anyKey { get; }
        public ButtonControl ctrlKey { get; }
        public KeyControl aKey { get { return this[Key.A]; } }
        public KeyControl dKey { get { return this[Key.D]; } }
        public KeyControl sKey { get { return this[Key.S]; } }
        public KeyControl wKey { get { return this[Key.W]; } }
        public KeyControl backspaceKey { get { return this[Key.Backspace]; } }
        public KeyControl leftAltKey { get { return this[Key.LeftAlt]; } }
        public KeyControl rightAltKey { get { return this[Key.RightAlt]; } }
        public KeyControl leftCtrlKey { get { return this[Key.LeftCtrl]; } }
        public KeyControl rightCtrlKey { get { return this[Key.RightCtrl]; } }

        public event Action<char> onTextInput;
        // Stand-in: the characters typed, as the platform would send them.
        public void SendText(string text) { foreach (char c in text) onTextInput?.Invoke(c); }

        protected internal override void MakeCurrent() { current = this; }
        protected internal override void OnRemoved() { if (current == this) current = null; }

        sealed class AnyKeyControl : ButtonControl
        {
            readonly Keyboard keyboard;
            public AnyKeyControl(Keyboard k) : base("anyKey", k) { keyboard = k; }
            public override bool isPressed { get { foreach (var k in keyboard.keys) if (k != null && k.isPressed) return true; return false; } }
            /// <summary>
            /// True when any key went down this frame, even while another key was already held; the
            /// Input System's anyKey reports a press only when it goes from no key held to some key
            /// held.
            /// </summary>
            public override bool wasPressedThisFrame { get { foreach (var k in keyboard.keys) if (k != null && k.wasPressedThisFrame) return true; return false; } }
        }

        sealed class EitherKeyControl : ButtonControl
        {
            readonly ButtonControl a, b;
            public EitherKeyControl(string name, Keyboard k, ButtonControl a, ButtonControl b) : base(name, k) { this.a = a; this.b = b; }
            public override bool isPressed { get { return a.isPressed || b.isPressed; } }
            public override bool wasPressedThisFrame { get { return a.wasPressedThisFrame || b.wasPressedThisFrame; } }
        }
    }

    public class Pointer : InputDevice
    {
        public Pointer()
        {
            position = new Vector2Control("position", this);
            delta = new Vector2Control("delta", this);
        }
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
    }

    public class Mouse : Pointer
    {
        public Mouse()
        {
            scroll = new Vector2Control("scroll", this);
            leftButton = new ButtonControl("leftButton", this);
            rightButton = new ButtonControl("rightButton", this);
        }
        static Mouse s_current;
        public static Mouse current { get { InputSystem.Start(); return s_current; } internal set { s_current = value; } }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }

        protected internal override void MakeCurrent() { current = this; }
        protected internal override void OnRemoved() { if (current == this) current = null; }
    }

    public class Gamepad : InputDevice
    {
        public Gamepad()
        {
            rightStick = new Vector2Control("rightStick", this);
        }
        static Gamepad s_current;
        public static Gamepad current { get { InputSystem.Start(); return s_current; } internal set { s_current = value; } }
        public Vector2Control rightStick { get; }

        protected internal override void MakeCurrent() { current = this; }
        protected internal override void OnRemoved() { if (current == this) current = null; }
    }

    public class Touchscreen : Pointer
    {
        static Touchscreen s_current;
        public static Touchscreen current { get { InputSystem.Start(); return s_current; } internal set { s_current = value; } }
        protected internal override void MakeCurrent() { current = this; }
        protected internal override void OnRemoved() { if (current == this) current = null; }
    }

    public class Sensor : InputDevice { }

    public class AttitudeSensor : Sensor
    {
        public AttitudeSensor() { attitude = new QuaternionControl("attitude", this); }
        static AttitudeSensor s_current;
        public static AttitudeSensor current { get { InputSystem.Start(); return s_current; } internal set { s_current = value; } }
        public QuaternionControl attitude { get; }
        protected internal override void MakeCurrent() { current = this; }
        protected internal override void OnRemoved() { if (current == this) current = null; }
    }
}
