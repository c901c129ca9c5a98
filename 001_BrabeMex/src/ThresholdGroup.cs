/*
 * Counts how many child ThresholdReader components currently report their threshold reached. It
 * raises OnAllThresholdsReached when the count hits the total, and OnAllThresholdsLost when the
 * count drops from all to one fewer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;
using System;

public class ThresholdGroup : MonoBehaviour
{
    [SerializeField, ReadOnly]
    private int completedReaders;

    public int CompletedReaders => completedReaders;

    private List<ThresholdReader> thresholdReaders = new();

    public UnityEvent OnAllThresholdsReached = new();

    public UnityEvent OnAllThresholdsLost = new();

    void Awake()
    {
        // Collects only the readers that are active at Awake; with none, AllThresholdReached is
        // true at once and OnEnable raises it.
        GetComponentsInChildren(thresholdReaders);
        foreach (var r in thresholdReaders)
        {
            r.OnThresholdReached.AddListener(ThresholdReached);
            r.OnThresholdLost.AddListener(ThresholdLost);
        }
    }

    public bool AllThresholdReached => completedReaders == thresholdReaders.Count;

    private void OnEnable()
    {
        if (AllThresholdReached)
        {
            OnAllThresholdsReached?.Invoke();
        }
    }
    private void ThresholdReached()
    {
        completedReaders++;
        if (AllThresholdReached)
        {
            OnAllThresholdsReached?.Invoke();
        }
    }

    private void ThresholdLost()
    {
        completedReaders = Math.Max(0, completedReaders - 1);
        // Example: with three readers, going from 3 to 2 raises the lost event, while going from 2
        // to 1 does not.
        if (completedReaders == thresholdReaders.Count - 1)
        {
            OnAllThresholdsLost?.Invoke();
        }
    }
}
