/*
 * Listens to the activity, tutorial and fire-scenario components and writes each milestone to the
 * console and, with a timestamp, to LabReport.Instance. It also times Activity One. Starting
 * resumes from the time already counted, pausing stops the timer, submitting stops it and stores
 * the formatted total, and replaying restarts the count from zero. Update keeps
 * totalActivityOneTime current while the timer runs, so the handlers read it directly.
 */
using UnityEngine;

public class FireSafetyLabReport : MonoBehaviour
{
    [SerializeField] FSRaycastablesManager raycastManager;
    [SerializeField] FSActivityOneUI activityOneUI;
    [SerializeField] FireExtinguisherTutorial extinguisherTutorial;
    [SerializeField] FireScenarioManager fireScenarioManager;
    [SerializeField] ActivityTwoCompletePage activityTwoCompletePage;

    /// <summary>
    /// Seconds counted for Activity One so far; updated every frame while the timer runs and kept
    /// across pauses.
    /// </summary>
    float totalActivityOneTime = 0;
    /// <summary>
    /// Set only on submit, so the replay message shows the time from the last submission.
    /// </summary>
    string activityOneTimeString;
    bool isTimerRunning;
    private float startTime = 0;


    private void Start()
    {
        // Every handler below is reached only through these subscriptions made in Start.
        raycastManager.OnStartActivityOne += OnStartActivityOne;
        raycastManager.OnPauseActivityOne += OnPauseActivityOne;
        activityOneUI.OnReplayActivityOne += OnReplayActivityOne;
        activityOneUI.OnSubmitActivityOne += OnSubmitActivityOne;

        extinguisherTutorial.OnCompleteGrabExercise += OnExtinguisherTutorialGrab;
        extinguisherTutorial.OnCompletePinExercise += OnExtinguisherTutorialPinGrab;
        extinguisherTutorial.OnCompleteCallExercise += OnExtinguisherTutorialCallMade;
        extinguisherTutorial.OnCompleteEvacuateExercise += OnExtinguisherTutorialEvacuate;
        extinguisherTutorial.OnCompleteFireExercise += OnExtinguisherTutorialExtinguishFire;

        fireScenarioManager.OnStartFireScenario += OnStartFireScenario;

    }

    private void Update()
    {
        if(isTimerRunning)
        {
            // Elapsed time is recomputed from startTime each frame instead of adding deltaTime, so
            // pausing just stops the updates.
            totalActivityOneTime = Time.time - startTime;
        }
    }

    void OnStartActivityOne()
    {
        Debug.LogError("Player started Activity One - Identify Fire Hazards. Timer begins.");
        // Backdating the start by the time already counted makes the timer resume: with 30 s
        // counted and Time.time at 100, startTime becomes 70 and Update continues from 30.
        startTime = Time.time - totalActivityOneTime;
        isTimerRunning = true;
        //LabReport
        LabReport.Instance.AddWithTimeStamp("Player started Activity One - Identify Fire Hazards. Timer begins.");
    }

    void OnPauseActivityOne()
    {
        Debug.LogError("Player paused Activity One - Identify Fire Hazards. Timer paused.");
        isTimerRunning = false;

        LabReport.Instance.AddWithTimeStamp("Player paused Activity One - Identify Fire Hazards. Timer paused.");
    }

    void OnSubmitActivityOne(int correctCount, int totalCorrectOptions)
    {
        activityOneTimeString = FormatTime(totalActivityOneTime);
        Debug.LogError($"Player completed Activity One - Identify Fire Hazards. Timer stop. Total time: {activityOneTimeString} --- Total Score: {correctCount}/{totalCorrectOptions}.");
        isTimerRunning = false;

        //LabReport
        LabReport.Instance.AddWithTimeStamp($"Player completed Activity One - Identify Fire Hazards. Timer stop. Total time: {activityOneTimeString} --- Total Score: {correctCount}/{totalCorrectOptions}.");

    }

    public void OnReplayActivityOne(int correctCount, int totalCorrectOptions)
    {
        Debug.LogError($"Player replayed Activity One - Identify Fire Hazards. Current score: {correctCount}/{totalCorrectOptions}. Total time: {activityOneTimeString}. Timer Restarts."); 
        // Starting from Time.time without backdating means the next Update resets the count to 0.
        startTime = Time.time;
        isTimerRunning = true;
        LabReport.Instance.AddWithTimeStamp(($"Player replayed Activity One - Identify Fire Hazards. Current score: {correctCount}/{totalCorrectOptions}. Total time: {activityOneTimeString}. Timer Restarts."));
    }

    string FormatTime(float timeInSeconds)
    {
        // Example: 125.7 s gives 2 minutes and 5 seconds, shown as 02:05; minutes above 99 print
        // with more digits.
        int minutes = Mathf.FloorToInt(timeInSeconds / 60);
        int seconds = Mathf.FloorToInt(timeInSeconds % 60);
        return string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    void OnExtinguisherTutorialGrab()
    {
        Debug.LogError("Player completed extinguisher grab section of tutorial.");
        LabReport.Instance.AddWithTimeStamp("Player completed extinguisher grab section of tutorial.");

    }

    void OnExtinguisherTutorialPinGrab()
    {
        Debug.LogError("Player completed pin grab section of the tutorial");
        LabReport.Instance.AddWithTimeStamp("Player completed pin grab section of the tutorial.");
    }

    void OnExtinguisherTutorialCallMade()
    {
        Debug.LogError("Player completed 911 call made section of the tutorial.");
        LabReport.Instance.AddWithTimeStamp("Player completed 911 call made section of the tutorial.");

    }

    void OnExtinguisherTutorialEvacuate()
    {
        Debug.LogError("Player completed evacuate section of the tutorial.");
        LabReport.Instance.AddWithTimeStamp("Player completed evacuate section of the tutorial.");

    }

    void OnExtinguisherTutorialExtinguishFire()
    {
        Debug.LogError("Player extinguished tutorial fire.");
        LabReport.Instance.AddWithTimeStamp("Player extinguished tutorial fire.");

    }

    void OnStartFireScenario(FireScenario fireScenario)
    {
        // Only the scenario's description is recorded, in both the console and the lab report.
        Debug.LogError("Player started Fire Scenario: " + fireScenario.description);
        LabReport.Instance.AddWithTimeStamp("Player started Fire Scenario: " + fireScenario.description);
    }
}
