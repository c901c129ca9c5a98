/*
 * Enables the profiler and allocation call stack capture on Awake.
 */
using UnityEngine;
using UnityEngine.Profiling;

public class AllocationCallStackFinder : MonoBehaviour
{
    void Awake()
    {
        Profiler.enabled = true;
        Profiler.enableAllocationCallstacks = true;
    }
}
