// Stands in for TextMeshPro's TMPro_EventManager and FastAction: TEXT_CHANGED_EVENT is raised with the text object whenever its text changes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public static class TMPro_EventManager
    {
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();

        static TMPro_EventManager() { EngineLoop.EngineReset += () => TEXT_CHANGED_EVENT.Clear(); }
    }

    public class FastAction<A>
    {
        readonly List<Action<A>> listeners = new List<Action<A>>();

        public void Add(Action<A> rhs) { if (!listeners.Contains(rhs)) listeners.Add(rhs); }
        public void Remove(Action<A> rhs) { listeners.Remove(rhs); }
        public void Call(A a) { foreach (var l in listeners.ToArray()) l(a); }
        internal void Clear() { listeners.Clear(); }
    }
}
