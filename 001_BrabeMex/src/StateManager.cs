/*
 * Runs a linear sequence of named states, where index -1 means the manager is inactive.
 * ChangeState does all the work: it exits the old state and enters the new one. On leaving -1 or
 * returning to it, it also runs begin or quit events, swaps two object lists and logs to
 * LabReport. The other public methods only choose the target index.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;
using System.Collections.Generic;

public class StateManager : MonoBehaviour
{
    [SerializeField] private string activityName;

    /// <summary>
    /// Index into states, or -1 when no state is active.
    /// </summary>
    [ShowNonSerializedField] private int getState = -1;
    public int GetState { get => getState; private set { getState = value; } }
    [ShowNonSerializedField] private string stateName = "N/A";

    [System.Serializable]
    public struct State
    {
        public string name;
        public UnityEvent onEnter;
        public UnityEvent onExit;
        [Tooltip("These gameobjects are activated when entering the state, and deactivated when exiting the state")]
        public List<GameObject> activateTheseOnlyIfInState;
    }

    private PhotonView photonView;

    public List<State> states = new();
    public UnityEvent onBegin;
    public UnityEvent onQuit;

    /// <summary>
    /// Invoked after each change into a valid state, but not on quit.
    /// </summary>
    [ExecuteAlways] public System.Action onStateChange;


    public List<GameObject> activateTheseOnlyIfStateManagerActive;
    public List<GameObject> activateTheseOnlyIfStateManagerInactive;

    public bool resetOnDisable = true;
    /// <summary>
    /// Despite the name, Begin runs on every enable, restarting at state 0.
    /// </summary>
    public bool beginOnAwake;

    void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }

    void OnEnable()
    {
        if (beginOnAwake)
        {
            Begin();
        }
    }

    void OnDisable()
    {
        if (resetOnDisable)
        {
            Quit();
        }
    }

    void Start()
    {
        
    }

    // Editor set state

    [Button]
    public void EditorNext()
    {
        if (GetState == states.Count - 1)
        {
            return;
        }
        // Mirrors Next, exposed as an inspector button.
        ChangeState(GetState + 1);
    }

    [Button]
    public void EditorPrevious()
    {
        if (GetState == -1)
        {
            return;
        }
        // Mirrors Previous, exposed as an inspector button.
        ChangeState(GetState - 1);
    }

    // State CHangers

    public void Next()
    {
        // At the last state this does nothing; from -1 it goes to 0, taking the begin path. With
        // no states, Count - 1 is -1, so nothing happens.
        if (GetState == states.Count - 1)
        {
            return;
        }
        ChangeState(GetState + 1);
    }


    public void Previous()
    {
        if (GetState == -1)
        {
            return;
        }
        // From state 0 this goes to -1, which quits.
        ChangeState(GetState - 1);
    }

    public void ChangeStateTo(int newState)
    {
        // The index is unchecked: anything other than -1 or a valid index makes the states list
        // throw.
        ChangeState(newState);
    }

    public void Begin()
    {
        ChangeState(0);
    }

    public void Quit()
    {
        ChangeState(-1);
    }

    public void ResetCurrentState()
    {
        // This re-runs the exit and enter of the same state; at -1 it runs the quit path again.
        ChangeState(GetState);
    }

    void ChangeState(int newState)
    {
        var oldState = GetState;

        // The index is set before any callback, so handlers reading GetState already see the new
        // state.
        GetState = newState;

        // Exit runs before enter, so an object listed in both states ends up active.
        if (oldState != -1)
        {
            states[oldState].onExit?.Invoke();
            foreach (GameObject obj in states[oldState].activateTheseOnlyIfInState)
            {
                obj.SetActive(false);
            }
        }

        if (newState != -1)
        {
            states[newState].onEnter?.Invoke();
            foreach (GameObject obj in states[newState].activateTheseOnlyIfInState)
            {
                obj.SetActive(true);
            }
        }
        else
        {
            stateName = "N/A";
            onQuit?.Invoke();
            foreach (GameObject obj in activateTheseOnlyIfStateManagerActive)
            {
                obj.SetActive(false);
            }
            foreach (GameObject obj in activateTheseOnlyIfStateManagerInactive)
            {
                obj.SetActive(true);
            }
            // An empty activity name skips the lab report entry.
            if (activityName.Length > 0)
                LabReport.Instance.AddWithTimeStamp($"Quit {activityName}");
            // Returning here skips onStateChange for a quit.
            return;
        }

        // Only a move from -1 to 0 counts as beginning; jumping from -1 to another index skips
        // onBegin.
        if (newState == 0 && oldState == -1)
        {
            // This runs after state 0's onEnter has already fired.
            onBegin?.Invoke();
            foreach (GameObject obj in activateTheseOnlyIfStateManagerActive)
            {
                obj.SetActive(true);
            }
            foreach (GameObject obj in activateTheseOnlyIfStateManagerInactive)
            {
                obj.SetActive(false);
            }
            if (activityName.Length > 0)
                LabReport.Instance.AddWithTimeStamp($"Began {activityName}");
        }

        stateName = states[GetState].name;
        onStateChange?.Invoke();
    }
}
