/*
 * Keeps a list of notch positions, which must be sorted ascending for the binary search, and
 * tracks which one is nearest a given value. Init must run first: it supplies a default notch and
 * registers the callback. Each UpdateNotchIndex call searches the whole list again and invokes the
 * callback with the side of the notch (-1, 0 or 1) when the value crosses from one side of the
 * same nearest notch to the other.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

[Serializable]
public class Notches
{
    [SerializeField, ReorderableList] public List<float> notches;

    [SerializeField, ReadOnly] NotchIndex notchIndex;
    Action<int> callback;

    [NonSerialized] bool initialized;

    /// <summary>
    /// Side and notch from the previous update, compared against the new ones to detect a crossing.
    /// </summary>
    int prevDirection;
    int prevNearest;

    public float this[int key] => notches[key];
    public float Nearest => notches[notchIndex.nearest];
    public int NearestIndex => notchIndex.nearest;

    public void UpdateNotchIndex(float value) {
        if(notches.Count < 1) {
            return;
        }
        
        notchIndex.Reset(0, notches.Count - 1);
        Search(value);

        int nearest = notchIndex.nearest;
        int direction = value.CompareTo(notches[notchIndex.nearest]);

        // Example with notches 0, 0.5, 1: value 0.4 finds notch 1 from below (-1); value 0.6 finds
        // notch 1 from above (1), so the callback gets 1.
        if(direction != prevDirection && nearest == prevNearest) {
            callback?.Invoke(direction);
        }

        prevNearest = nearest;
        prevDirection = direction;
    }

    //Works under the assuption that Notch.Init is only called once for each notch set, otherwise multiple callbacks will be added
    public bool Init(float value, Action<int> callback) {
        if(initialized) {
            return false;
        }

        if(notches == null) {
            notches = new List<float>();
        }

        if(notches.Count <= 0) {
            notches.Add(0.5f);
        }

        this.callback += callback;
        notchIndex = new NotchIndex(notches.Count);
        Search(value);

        initialized = true;
        return true;
    }

    [Serializable]
    public struct NotchIndex
    {
        public int lower;
        public int upper;
        public int nearest;

        public NotchIndex(int count) {
            lower = 0;
            upper = count - 1;
            nearest = upper / 2;
        }

        public void Reset(int lower, int upper) {
            this.lower = lower;
            this.upper = upper;
            this.nearest = (upper + lower) / 2;
        }
    }

    /// <summary>
    /// Binary search that leaves nearest on the closest notch; after a miss, lower and upper
    /// straddle the value and the closer one wins, with ties going to upper.
    /// </summary>
    void Search(float value) {
        // With a single notch no search is needed; nearest stays at the 0 the index reset gave it.
        if(notches.Count == 1) { return; }

        while(notchIndex.lower <= notchIndex.upper) {
            notchIndex.nearest = (notchIndex.lower + notchIndex.upper) / 2;
            int compareResults = value.CompareTo(notches[notchIndex.nearest]);

            if(compareResults == 0) {
                return;
            }

            if(compareResults < 0) {
                notchIndex.upper = notchIndex.nearest - 1;
            }
            else {
                notchIndex.lower = notchIndex.nearest + 1;
            }
        }

        // upper below 0 means the value lies below every notch, so lower (0) is used; lower past
        // the end means it lies above every notch, so upper (the last index) is used.
        if(notchIndex.nearest >= notches.Count || notchIndex.upper < 0) {
            notchIndex.nearest = notchIndex.lower;
        }
        else if(notchIndex.nearest < 0 || notchIndex.lower >= notches.Count) {
            notchIndex.nearest = notchIndex.upper;
        }
        else if(notches[notchIndex.lower] - value < value - notches[notchIndex.upper]) {
            notchIndex.nearest = notchIndex.lower;
        }
        else
        {
            notchIndex.nearest = notchIndex.upper;
        }
    }
}
