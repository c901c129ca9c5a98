/*
 * Task evaluator that shows an explanation display or, when none is assigned, a question display.
 * The chosen display is initialised with the task and this evaluator when the task becomes
 * available, or at Start when autoload is set. Evaluation completes the task with no check.
 * Priming, completion and abandonment each run the base handling first and then hide both
 * displays.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ExplanationTE : TaskEvaluator
{
    public bool autoload;

    [SerializeField]
    private TaskExplanationDisplay display;

    [SerializeField]
    private TaskQuestionDisplay questionDisplay;

    public void Start()
    {
        // Uses the same display choice as TaskAvailable: the explanation display wins over the
        // question display.
        if(autoload)
        {
            if (display)
            {
                display.Init(task, this);
            }
            else if (questionDisplay != null)
            {
                questionDisplay.Init(task, this);
            }

        }

    }

    internal override void TaskAvailable(GameTask task)
    {
        Debug.Log("_Calling TaskAvailable from ExplanationTE_");
        base.TaskAvailable(task);

        if (display)
        {
            display.Init(task, this);
        }
        else if (questionDisplay != null)
        {
            questionDisplay.Init(task, this);
        }

    }

    /// <summary>
    /// Any call completes the task; this evaluator has no pass or fail condition.
    /// </summary>
    public override void EvaluateTask()
    {
        CompleteTask();
        
    }

    public override TaskEvaluator.Type TaskEvaluatorType => Type.Explanation;

    /// <summary>
    /// Hiding on prime means a display only shows after TaskAvailable initialises it.
    /// </summary>
    internal override void TaskPrimed(GameTask task)
    {
        base.TaskPrimed(task);

        if (display)
        {
            display.gameObject.SetActive(false);
        }

        if (questionDisplay)
        {
            questionDisplay.gameObject.SetActive(false);
        }
    }

    internal override void TaskComplete(GameTask task)
    {
        base.TaskComplete(task);

        if (display)
        {
            display.gameObject.SetActive(false);
        }

        if (questionDisplay)
        {
            questionDisplay.gameObject.SetActive(false);
        }
    }

    internal override void AbandonTask(GameTask task)
    {
        Debug.Log("Abandoning Task!!");
        base.AbandonTask(task);

        if (display)
        {
            Debug.Log("Setting Active False!!");
            display.gameObject.SetActive(false);
        }

        if (questionDisplay)
        {
            questionDisplay.gameObject.SetActive(false);
        }
    }
}
