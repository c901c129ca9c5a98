using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// |--ASSIGNMENT MANAGER--|
/// 
/// Nest to goals in the main scene,
/// Controls the flow from one assigment to the next,
/// This means switching displays and updating the currentAssigment
/// </summary>
public class AssigmentManager : MonoBehaviour
{
    public bool RunAsTest;
    public bool Randomize;
    private Action primeAssignments;

    /// <summary>
    /// This var controls the flow from the start of the game to the end.
    /// the first index are the goals of the first assigment. when that is done,
    /// The asigment manager switches to the seccond index, and shows those goals,
    /// this continues until it hits the end of the list
    /// </summary>
    public List<Assignment> assignments = new List<Assignment>();

    public List<Assignment> spanishAssignments = new List<Assignment>();

    public List<TaskEvalCollection> evals = new List<TaskEvalCollection>();

    /// <summary>
    /// Invoked whenever a displaysable assignment has started, 
    /// in order for the display to switch to said assignment
    /// </summary>
    public Action<Assignment> updateDisplaysAssignment;

    /// <summary>
    /// Invoked on task complete
    /// </summary>
    public Action updateDisplaysTask;

    /// <summary>
    /// Displays that will be controlled by this assigmentManager
    /// </summary>
    [SerializeField] List<AssignmentDisplay> displays;

    [SerializeField] AudioSource audioSrc;
    [SerializeField] AudioClip taskCompleteSound;
    [SerializeField] AudioClip taskRejectedSound;

    /// <summary>
    /// This is to trigger a a function on every task complete
    /// </summary>
    public UnityEvent OnTaskComplete;

    /// <summary>
    /// This is to trigger a a function on every assignment complete
    /// </summary>
    public UnityEvent OnAssignmentsComplete;

    public SessionHandler sessionHandler;
    public bool doNotRecord;
    private int assignmentIndex = 0;



    public int NumAssignments => assignments.Count;
    public int CurrentAssignmentIndex => assignmentIndex;
    public Assignment CurrentAssignment => assignments[assignmentIndex];
    public GameTask CurrentTask => CurrentAssignment.CurrentTask;

    private void Awake()
    {
        // Fisher–Yates shuffle, done before any subscription so the order of events matches the
        // shuffled order.
        if (Randomize)
        {
            int n = assignments.Count;
            while (n > 1)
            {
                n--;
                int k = UnityEngine.Random.Range(0, n + 1);
                var temp = assignments[n];
                assignments[n] = assignments[k];
                assignments[k] = temp;
            }
        }

        // A light reset first clears handlers and indices, since assignment assets persist between
        // sessions.
        for (int i = 0; i < assignments.Count; i++)
        {
            assignments[i].Reset(false);
        }

        for (int i = 0; i < assignments.Count; i++)
        {
            Assignment assignment = assignments[i];
            assignment.OnComplete += this.AssignmentComplete;
            assignment.OnStart += AssignmentStarted;
            assignment.OnNextTask += NewTaskAvailable;
            // Priming is gathered now and run only after one frame, once the displays have
            // subscribed.
            primeAssignments += assignment.Prime;
            assignment.OnTaskRejected += TaskRejected;
            assignment.Init(RunAsTest);
        }

        // set the goals to the current assigment
        foreach (AssignmentDisplay display in displays)
        {
            display.Init(this);
        }

        StartCoroutine(StartFirstAssignment());
    }

    // if someone disables the instance, we juts reset everything so it si playable again
    void OnDisable()
    {
        for (int i = 0; i < assignments.Count; i++)
        {
            assignments[i].Reset(true);
        }
    }

    IEnumerator StartFirstAssignment()
    {
        // Waits a frame so other objects' Awake and Start have run before tasks are primed.
        yield return null;
        // Throws when there are no assignments, since the delegate stays null.
        primeAssignments();
        CurrentAssignment.Start();
    }

    public void AssignmentStarted(Assignment assignment)
    {
        updateDisplaysAssignment?.Invoke(assignment);
    }

    public void TaskRejected(GameTask task)
    {
        audioSrc.PlayOneShot(taskRejectedSound);
    }

    /// <summary>
    /// triggered when an assigment is complete, where the magic happens
    /// </summary>
    internal virtual void AssignmentComplete(Assignment assignment)
    {
        Debug.Log("Assignment Complete: " + assignment.Name);
        // Ignores completions from assignments other than the current one, so late events cannot
        // skip ahead.
        if (assignment != CurrentAssignment) return;

        assignmentIndex++;

        // After the last assignment the index equals the count, and CurrentAssignment would throw
        // from then on.
        if (assignmentIndex == assignments.Count)
        {
            OnAssignmentsComplete?.Invoke();
            return;
        }
        CurrentAssignment.Start();

        // The sound plays only when another assignment follows, not after the last one.
        audioSrc.PlayOneShot(taskCompleteSound);
    }

    public void CompleteSession() { }

    private void NewTaskAvailable(GameTask task)
    {
        Debug.Log("New Task Available: Assigment manager");
        updateDisplaysTask?.Invoke();
        audioSrc.PlayOneShot(taskCompleteSound);
        OnTaskComplete?.Invoke();
    }
}

[Serializable]
public class TaskEvalCollection
{
    public List<TaskEvaluator> evals;
}
