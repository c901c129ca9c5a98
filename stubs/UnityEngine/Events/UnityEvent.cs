// Stands in for the Unity engine's UnityEvent and UnityAction (UnityEngine.Events): runtime listeners only, no persistent calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> calls;

        private List<Delegate> Calls => calls ??= new List<Delegate>();

        internal void AddCall(Delegate call) => Calls.Add(call);

        // Like the engine: every registration of the same target and method goes at once.
        internal void RemoveCall(Delegate call) => Calls.RemoveAll(c => c != null && c.Equals(call));

        // Listeners added or removed while the event runs take effect from the next Invoke.
        internal List<T> Snapshot<T>() where T : Delegate => Calls.ConvertAll(c => (T)c);

        // A listener whose target object has been destroyed is no longer called.
        internal static bool Alive(Delegate call) => !(call?.Target is UnityEngine.Object o) || o != null;

        public void RemoveAllListeners() => Calls.Clear();

        /// <summary>
        /// This stub always gives 0 here, null from GetPersistentTarget and an empty string from
        /// GetPersistentMethodName, whatever the index; Unity reports the calls set up in the
        /// Inspector.
        /// </summary>
        public int GetPersistentEventCount() => 0;

        public UnityEngine.Object GetPersistentTarget(int index) => null;

        public string GetPersistentMethodName(int index) => string.Empty;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (var call in Snapshot<UnityAction>())
                if (Alive(call)) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in Snapshot<UnityAction<T0>>())
                if (Alive(call)) call(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var call in Snapshot<UnityAction<T0, T1>>())
                if (Alive(call)) call(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var call in Snapshot<UnityAction<T0, T1, T2>>())
                if (Alive(call)) call(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (var call in Snapshot<UnityAction<T0, T1, T2, T3>>())
                if (Alive(call)) call(arg0, arg1, arg2, arg3);
        }
    }
}
