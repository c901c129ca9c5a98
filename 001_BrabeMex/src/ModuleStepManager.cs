/*
 * Runs a module as an ordered sequence of steps. Each step shows translated text, plays its clip,
 * may fire the next TriggerTask event, and either shows the continue button or waits for a task.
 * Tasks reach CompleteTask directly or through ModuleTaskEvent, and they advance the sequence only
 * when the ID matches the current step's task. A per-ID cooldown and a one-call-per-frame flag
 * guard that entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Playables;
using BrabeMex.Misc;
using CYSAVO_HVAC; // for ModuleTaskEvent

public class ModuleStepManager : MonoBehaviour
{
    [Header("Guards")]
    [Tooltip("Min seconds between identical CompleteTask calls")]
    [SerializeField] private float taskCooldownSeconds = 0.15f;
    private readonly Dictionary<string, float> _lastTaskAt = new Dictionary<string, float>();

    
    [SerializeField] private TriggerTask triggerTask;
    [SerializeField] private GameObject continueButton;
    [SerializeField] private TextMeshProUGUI textBody;
    [SerializeField] private AudioSource StepCompleteAudioSource;
    [SerializeField] private AudioSource TTSAudioSource;
    [SerializeField] private LabReportEventUtility labReportUtil;

    [Header("Sequence")]
    public ModuleStepSequence currentSequence;
    /// <summary>
    /// Index of the next TriggerTask event to fire. It moves independently of the step index and
    /// advances only on steps flagged triggerTask.
    /// </summary>
    public int taskIndex = 0;

    private int currentStepIndex = 0;
    private bool _advancingThisFrame = false;

    void OnEnable()
    {
        // subscribe safely
        ModuleTaskEvent.OnTaskCompleted += CompleteTask;
    }

    void OnDisable()
    {
        ModuleTaskEvent.OnTaskCompleted -= CompleteTask;
    }

    public void BeginModule()
    {
        if (StepCount() == 0) { return; }
        // Clamps an index that ran past the end after the sequence finished, so calling
        // BeginModule again replays the last step.
        currentStepIndex = Mathf.Clamp(currentStepIndex, 0, StepCount() - 1);
        PlayCurrentStep();
    }

    public void NextStep()
    {
        if (StepCount() == 0) return;

        if (continueButton) continueButton.SetActive(false);

        currentStepIndex++;
        if (currentStepIndex < StepCount())
            PlayCurrentStep();
        else
            Debug.Log("[ModuleStepManager] Sequence Complete.");
    }

    public void CompleteTask(string taskID)
    {
        // per-task cooldown against repeated calls
        float now = Time.unscaledTime;
        // Example: with a 0.15 s cooldown, a call at 1.00 s is accepted, a repeat at 1.10 s is
        // dropped and one at 1.20 s goes through. The time is stored before the frame guard, so a
        // call dropped by that guard still restarts its cooldown.
        if (_lastTaskAt.TryGetValue(taskID, out float last) && (now - last) < taskCooldownSeconds)
            return;
        _lastTaskAt[taskID] = now;

        // A second call in the same frame is dropped whatever its ID, so one frame cannot advance
        // two steps.
        if (_advancingThisFrame) return;
        _advancingThisFrame = true;
       
        // The completion sound plays for any call that passes the guards, even when its ID does
        // not match the current step.
        if (StepCompleteAudioSource != null && taskIndex != 0) StepCompleteAudioSource.Play();

        if (!IsValidStepIndex(currentStepIndex)) { StartCoroutine(ClearAdvanceFlagNextFrame()); return; }

        var step = currentSequence.steps[currentStepIndex];
        if (step != null && step.taskId == taskID)
        {
            if (step.addsToLabReportAndObjectiveCompletion)
                labReportUtil.AddToReport($"Completed task with id of: {step.taskId}");

            NextStep();
        }

        StartCoroutine(ClearAdvanceFlagNextFrame());
    }

    private void PlayCurrentStep()
    {
        if (!IsValidStepIndex(currentStepIndex)) return;

        var step = currentSequence.steps[currentStepIndex];
        if (step == null) return;

        // text
        if (textBody) VXRLTranslationHandler.TranslateImmediate(textBody, step.stepTranslationKey);

        // audio
        PlayStepAudio(step);

        // next button
        if (continueButton) continueButton.SetActive(!step.waitForCompletionOfTask);

        // fire any events tied to this step (only if it says so)
        if (step.triggerTask && triggerTask != null && triggerTask.events != null)
        {
            int count = EventsCount();
            if (taskIndex >= 0 && taskIndex < count)
            {
                var ev = triggerTask.events[taskIndex];
                if (ev != null) ev.Invoke();
            }
            // Example: with three events, the index goes 0, 1, 2 and then stays at 2, so the last
            // event repeats on later flagged steps. With no events, it stays at 0.
            taskIndex = Mathf.Min(taskIndex + 1, Mathf.Max(0, count - 1));
        }
    }

   
    private void PlayStepAudio(ModuleStep step)
    {
        AudioClip next = step.audioClip;

        if (TTSAudioSource != null)
        {
            TTSAudioSource.Stop();
            TTSAudioSource.clip = next;
            if (next != null) TTSAudioSource.Play();
        }
    }

    private IEnumerator ClearAdvanceFlagNextFrame()
    {
        yield return null;
        _advancingThisFrame = false;
    }

    // ----- tiny null-safe helpers -----
    private int StepCount()
    {
        return (currentSequence == null || currentSequence.steps == null) ? 0 : currentSequence.steps.Length;
    }
    private int EventsCount()
    {
        return (triggerTask == null || triggerTask.events == null) ? 0 : triggerTask.events.Count;
    }
    private bool IsValidStepIndex(int i) => i >= 0 && i < StepCount();
}
