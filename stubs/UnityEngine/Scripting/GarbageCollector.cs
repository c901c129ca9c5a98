// Stands in for UnityEngine.Scripting.GarbageCollector: keeps the mode and time slice it is set to; an incremental step runs a
// full collection of the managed heap and reports no work left.
namespace UnityEngine.Scripting
{
    public static class GarbageCollector
    {
        public enum Mode { Disabled = 0, Enabled = 1, Manual = 2 }

        static GarbageCollector() { EngineLoop.EngineReset += () => { GCMode = Mode.Enabled; incrementalTimeSliceNanoseconds = 3000000; }; }

        public static Mode GCMode { get; set; } = Mode.Enabled;
        public static bool isIncremental { get { return true; } }
        public static ulong incrementalTimeSliceNanoseconds { get; set; } = 3000000;

        public static bool CollectIncremental(ulong nanoseconds = 0)
        {
            System.GC.Collect();
            return false;
        }
    }
}
