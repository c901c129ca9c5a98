using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Runs its child MonoStates in order, one shown at a time, from the first at Start. Leaving the
/// last state exits the machine and raises onExitState.
/// </summary>
public class MonoStateController : MonoBehaviour
{
    public UnityEvent onExitState;

    private readonly List<MonoState> states = new List<MonoState>();
    private int current = -1;

    private void Awake()
    {
        foreach (Transform child in transform)
        {
            var state = child.GetComponent<MonoState>();
            if (state != null) { states.Add(state); }
        }
    }

    private void Start()
    {
        if (current < 0) { Restart(); }
    }

    private void Update()
    {
        if (current >= 0 && current < states.Count)
        {
            Events(states[current])?.onUpdate?.Invoke();
        }
    }

    /// <summary>
    /// Leaves the current state and enters the first one again.
    /// </summary>
    public void Restart()
    {
        Exit();
        foreach (var state in states) { state.gameObject.SetActive(false); }
        Enter(0);
    }

    /// <summary>
    /// Leaves the current state for the next one; after the last, raises onExitState.
    /// </summary>
    public void Next()
    {
        if (current < 0 || current >= states.Count) { return; }
        int next = current + 1;
        Exit();
        states[next - 1].gameObject.SetActive(false);
        if (next < states.Count) { Enter(next); }
        else { current = states.Count; onExitState?.Invoke(); }
    }

    private void Enter(int index)
    {
        current = index;
        if (index >= states.Count) { return; }
        states[index].gameObject.SetActive(true);
        Events(states[index])?.onEnter?.Invoke();
    }

    private void Exit()
    {
        if (current >= 0 && current < states.Count)
        {
            Events(states[current])?.onExit?.Invoke();
        }
        current = -1;
    }

    private static MonoStateEvents Events(MonoState state)
    {
        return state.GetComponent<MonoStateEvents>();
    }
}
