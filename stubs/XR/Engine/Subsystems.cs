// Stands in for the engine's subsystem registry (UnityEngine.ISubsystem, SubsystemManager): no XR subsystem exists unless a host adds one.
using System.Collections.Generic;

namespace UnityEngine
{
    public interface ISubsystem
    {
        bool running { get; }
        void Start();
        void Stop();
    }

    public static class SubsystemManager
    {
        static readonly List<ISubsystem> all = new List<ISubsystem>();
        static SubsystemManager() { EngineLoop.EngineReset += () => all.Clear(); }

        public static void GetSubsystems<T>(List<T> subsystems) where T : ISubsystem
        {
            subsystems.Clear();
            foreach (var s in all) if (s is T t) subsystems.Add(t);
        }

        // Stand-in: a subsystem that the platform provides from now on.
        public static void Add(ISubsystem subsystem) { if (!all.Contains(subsystem)) all.Add(subsystem); }
        internal static T First<T>() where T : class, ISubsystem { foreach (var s in all) if (s is T t) return t; return null; }
    }
}
