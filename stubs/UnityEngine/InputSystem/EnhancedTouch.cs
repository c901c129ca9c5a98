// Stands in for UnityEngine.InputSystem.TouchPhase and UnityEngine.InputSystem.EnhancedTouch.Touch: no touches unless a host adds them (Touch.SetActiveTouches).
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public struct Touch
    {
        static readonly List<Touch> active = new List<Touch>();
        static Touch() { EngineLoop.EngineReset += () => active.Clear(); }

        public Touch(TouchPhase phase, Vector2 screenPosition, Vector2 delta)
        {
            this.phase = phase; this.screenPosition = screenPosition; this.delta = delta;
        }

        public TouchPhase phase { get; }
        public Vector2 screenPosition { get; }
        public Vector2 delta { get; }

        public static IReadOnlyList<Touch> activeTouches { get { return active; } }
        // Stand-in: the touches on the screen from now on.
        public static void SetActiveTouches(params Touch[] touches) { active.Clear(); active.AddRange(touches); }
    }
}
