using System;

/// <summary>
/// Counts GC allocation samples on this thread between construction and Stop(). Each instance can
/// be stopped only once.
/// </summary>
public class AllocCounter {
    UnityEngine.Profiling.Recorder rec;
    public AllocCounter() {
        rec = UnityEngine.Profiling.Recorder.Get("GC.Alloc");
        rec.enabled = false;
        rec.FilterToCurrentThread(); //this line is optional, but has the benefit of Stop() not capturing any allocations from other threads.
        rec.enabled = true;
    }
    public int Stop() {
        if (rec is null) {
            throw new System.InvalidOperationException($"{nameof(AllocCounter)} was not started.");
        }
        rec.enabled = false;
        rec.CollectFromAllThreads(); //if AllocCounter() did not call FilterToCurrentThread(), then data from all worker threads is collected here. this is slow!
        int count = rec.sampleBlockCount;
        // Clearing the recorder makes a second Stop() throw instead of returning a stale count.
        rec = null;
        return count;
    }
}
