// Stands in for the legacy UnityEngine.Input class and KeyCode: every key, button and axis is at rest unless a host or test sets it (SetKey, SetMouseButton, SetAxis, mousePosition, inputString).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, Space, Escape, D, P, Q, LeftArrow, RightArrow, LeftShift, LeftAlt, RightAlt }

    public static class Input
    {
        struct ButtonState { public bool down; public int pressedFrame, releasedFrame; }
        static readonly Dictionary<KeyCode, ButtonState> keys = new Dictionary<KeyCode, ButtonState>();
        static readonly Dictionary<int, ButtonState> mouseButtons = new Dictionary<int, ButtonState>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        static Input() { EngineLoop.EngineReset += () => { keys.Clear(); mouseButtons.Clear(); axes.Clear(); mousePosition = Vector3.zero; inputString = ""; }; }

        public static Vector3 mousePosition { get; set; }
        public static string inputString { get; set; } = "";

        public static bool GetKey(KeyCode key) { return keys.TryGetValue(key, out var s) && s.down; }
        public static bool GetKeyDown(KeyCode key) { return keys.TryGetValue(key, out var s) && s.pressedFrame == Time.frameCount; }
        public static bool GetMouseButton(int button) { return mouseButtons.TryGetValue(button, out var s) && s.down; }
        public static bool GetMouseButtonDown(int button) { return mouseButtons.TryGetValue(button, out var s) && s.pressedFrame == Time.frameCount; }
        public static bool GetMouseButtonUp(int button) { return mouseButtons.TryGetValue(button, out var s) && s.releasedFrame == Time.frameCount; }
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out var v) ? v : 0f; }

        // Stand-in: a key or mouse button goes down or up; "down this frame" holds in the frame running now, or the next one when set between frames.
        public static void SetKey(KeyCode key, bool down) { keys[key] = Step(keys.TryGetValue(key, out var s) ? s : new ButtonState { pressedFrame = -1, releasedFrame = -1 }, down); }
        public static void SetMouseButton(int button, bool down) { mouseButtons[button] = Step(mouseButtons.TryGetValue(button, out var s) ? s : new ButtonState { pressedFrame = -1, releasedFrame = -1 }, down); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        static ButtonState Step(ButtonState s, bool down)
        {
            if (down && !s.down) s.pressedFrame = Time.frameCount;
            if (!down && s.down) s.releasedFrame = Time.frameCount;
            s.down = down;
            return s;
        }
    }
}
