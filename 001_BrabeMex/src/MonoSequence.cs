/*
 * Runs a list of events one after another in a coroutine, skipping disabled entries and repeating
 * the whole list while loop is set. Each entry waits beginDelay before its onExecute and endDelay
 * after it. StopSequence halts every coroutine on this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MonoSequence : MonoBehaviour
{
    [System.Serializable]
    public class MonoEvent
    {
        public UnityEvent onExecute;
        public float beginDelay;
        public float endDelay;
        public bool enabled = true;
    }

    public List<MonoEvent> eventSequence = new List<MonoEvent>();
    [SerializeField]
    private bool beginOnEnable;
    [SerializeField]
    private bool loop;
    private int index;

    private void OnEnable()
    {
        if (beginOnEnable)
        {
            BeginSequence();
        }
    }

    public void BeginSequence()
    {
        // Each call starts a new coroutine, so calling it twice runs two sequences side by side.
        StartCoroutine(SequenceRoutine());
    }

    public void StopSequence()
    {
        StopAllCoroutines();
    }

    IEnumerator SequenceRoutine()
    {
        // loop is read after each full pass, so clearing it lets the current pass finish and then
        // ends the coroutine.
        do
        {
            for (int i = 0; i < eventSequence.Count; i++)
            {
                index = i;
                var currentEvent = eventSequence[index];
                if (currentEvent.enabled)
                {
                    // A zero or negative delay yields nothing, so entries with no delays all fire
                    // in the same frame.
                    if (currentEvent.beginDelay > 0) { yield return new WaitForSeconds(currentEvent.beginDelay); }

                    currentEvent.onExecute?.Invoke();

                    if (currentEvent.endDelay > 0) { yield return new WaitForSeconds(currentEvent.endDelay); }
                }
            }
        }
        while (loop);
        
    }
}
