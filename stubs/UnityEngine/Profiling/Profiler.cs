// Stands in for UnityEngine.Profiling.Profiler and Recorder: no profiler runs; the memory figures are the process's managed heap and
// a recorder counts no samples.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static bool enableAllocationCallstacks { get; set; }
        public static long GetTotalReservedMemoryLong() { return System.GC.GetGCMemoryInfo().HeapSizeBytes; }
        public static long GetTotalAllocatedMemoryLong() { return System.GC.GetTotalMemory(false); }
    }

    public sealed class Recorder
    {
        Recorder() { }
        public static Recorder Get(string samplerName) { return new Recorder(); }
        public bool enabled { get; set; }
        public int sampleBlockCount { get { return 0; } }
        public void FilterToCurrentThread() { }
        public void CollectFromAllThreads() { }
    }
}
