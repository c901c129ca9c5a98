using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Chooses which students raise their hands and when, using random intervals, a global backoff
/// after questions and a cooldown per student.
/// </summary>
public class AIStudentManager : MonoBehaviour
{
    public AIStudentController[] studentControllers;
    [Header("Desk Work")]
    [SerializeField] private GameObject regularDesksParent;
    [SerializeField] private GameObject worksheetDesksParent;

    [Header("Hand Raise Settings")]
    [SerializeField] private bool autoRaiseHands = true;
    [Min(0f)][SerializeField] private float minIntervalMinutes = 2f;
    [Min(0f)][SerializeField] private float maxIntervalMinutes = 4f;
    [SerializeField] private int maxConcurrentHands = 2;
    [SerializeField] private bool allowUpToTwoAtOnce = true;

    [Header("Rapid Test Mode")]
    [SerializeField] private bool testMode = false;
    [NaughtyAttributes.ShowIf("testMode")][SerializeField] private float testMinSeconds = 8f;
    [NaughtyAttributes.ShowIf("testMode")][SerializeField] private float testMaxSeconds = 16f;

    private bool areNamePlatesActive = false;
    /// <summary>
    /// Students the manager thinks have a hand up; OnLowerHand removes them, so maxConcurrentHands
    /// counts only hands still raised.
    /// </summary>
    private readonly HashSet<AIStudentController> currentlyRaised = new HashSet<AIStudentController>();
    private Coroutine autoRaiseLoop;

    // Randomization & backoff state
    [Header("After-Question Cooldown (global)")]
    [Tooltip("Base cooldown after any question begins (seconds). Next wait will be at least this long.")]
    [SerializeField] private float postQuestionMinSeconds = 30f;
    [SerializeField] private float postQuestionMaxSeconds = 75f;

    [Tooltip("If a new question started within this window, increase cooldown multiplier (burst protection).")]
    [SerializeField] private float burstWindowSeconds = 25f;
    [Tooltip("Multiply the cooldown when questions happen back-to-back.")]
    [SerializeField] private float burstBackoffMultiplier = 1.6f;
    [Tooltip("Upper bound for the backoff multiplier.")]
    [SerializeField] private float maxBackoffMultiplier = 4f;
    [Tooltip("If enough time passes without a question, bleed the multiplier back toward 1.")]
    [SerializeField] private float backoffEasePerSecond = 0.25f;

    [Header("Per-Student Cooldown (optional)")]
    [SerializeField] private float perStudentCooldownSeconds = 40f;

    // runtime state
    private float nextOverrideWaitSeconds = -1f; // set after a question to dictate next wait
    private float lastQuestionStartTime = -9999f;
    private float currentBackoff = 1f;

    // per-student availability
    private readonly Dictionary<AIStudentController, float> studentNextEligible = new Dictionary<AIStudentController, float>();

    // tick timing (for easing backoff between loop iterations)
    private float lastTickTime = -1f;

    private void Start()
    {
        foreach (AIStudentController controller in studentControllers)
        {
            controller.OnLowerHand += OnStudentHandLowered;

            // init eligibility
            studentNextEligible[controller] = 0f;
        }
    }

    public void OnStudentHandLowered(AIStudentController controller)
    {
        if (controller != null)
            currentlyRaised.Remove(controller);
    }

    public void ToggleNamePlates()
    {
        areNamePlatesActive = !areNamePlatesActive;

        foreach (var controller in studentControllers)
        {
            controller.ActivateNamePlate(areNamePlatesActive);
        }
    }

    #region desk work
    [NaughtyAttributes.Button]
    public void BeginDeskWork()
    {
        regularDesksParent.SetActive(false);
        worksheetDesksParent.SetActive(true);

        // ensure nobody is holding a hand up into a worksheet state
        foreach (var sc in currentlyRaised.ToArray())
        {
            sc.ForceLowerHandWithoutSpeaking();
        }
        currentlyRaised.Clear();

        // Inform individual controllers
        foreach (AIStudentController controller in studentControllers)
        {
            controller.BeginDeskWork();
        }

        // Re-enable and speed up hand raises once desk work begins
        this.minIntervalMinutes = 0.15f;
        this.maxIntervalMinutes = 0.5f;

        StartAutoRaiseLoop();
    }

    [NaughtyAttributes.Button]
    public void EndDeskWork()
    {
        regularDesksParent.SetActive(true);
        worksheetDesksParent.SetActive(false);

        // Inform individual controllers
        foreach (AIStudentController controller in studentControllers)
        {
            controller.EndDeskWork();
        }

        // pause loop when not at desks
        StopAutoRaiseLoop();

        // ensure nobody leaves with a raised/worksheet hand
        foreach (var sc in currentlyRaised.ToArray())
        {
            sc.ForceLowerHandWithoutSpeaking();
        }
        currentlyRaised.Clear();
    }

    [NaughtyAttributes.Button("Start Auto Raise Loop")]
    public void StartAutoRaiseLoop()
    {
        // Stopped first so that restarting never leaves two loops running together.
        StopAutoRaiseLoop();
        autoRaiseLoop = StartCoroutine(AutoRaiseHandsLoop());
    }

    [NaughtyAttributes.Button("Stop Auto Raise Loop")]
    public void StopAutoRaiseLoop()
    {
        if (autoRaiseLoop != null)
        {
            StopCoroutine(autoRaiseLoop);
            autoRaiseLoop = null;
        }
    }

    [NaughtyAttributes.Button("Enable Test Mode (fast intervals)")]
    public void EnableTestMode()
    {
        testMode = true;
        // Test mode only restarts the loop when autoRaiseHands is set; otherwise the new timing
        // applies whenever the loop next starts.
        if (autoRaiseHands)
            StartAutoRaiseLoop(); // restart with fast timings
    }

    [NaughtyAttributes.Button("Disable Test Mode (real intervals)")]
    public void DisableTestMode()
    {
        testMode = false;
        if (autoRaiseHands)
            StartAutoRaiseLoop(); // restart with normal timings
    }
    #endregion

    private IEnumerator AutoRaiseHandsLoop()
    {
        // initialize elapsed timing
        lastTickTime = Time.time;

        while (true)
        {
            // Wait either (a) override after-question delay, (b) test window, or (c) normal window,
            // all multiplied by the current backoff factor.
            float wait = nextOverrideWaitSeconds > 0f ? nextOverrideWaitSeconds : GetNextWaitSeconds();
            nextOverrideWaitSeconds = -1f; // consume override

            if (wait > 0f)
                yield return new WaitForSeconds(wait);

            TryRaiseRandomHands();

            // Ease backoff back toward 1 over elapsed real time
            float elapsed = Time.time - lastTickTime;
            EaseBackoffTowardOne(elapsed);
            lastTickTime = Time.time;
        }
    }

    private float GetNextWaitSeconds()
    {
        if (testMode)
        {
            // Floors at 0.1s so a zero or negative setting cannot spin the loop every frame.
            float min = Mathf.Max(0.1f, testMinSeconds);
            float max = Mathf.Max(min, testMaxSeconds);
            return Random.Range(min, max) * currentBackoff;
        }

        float minSec = Mathf.Max(0f, minIntervalMinutes * 60f);
        float maxSec = Mathf.Max(minSec, maxIntervalMinutes * 60f);
        // Example: 2 to 4 minutes is 120 to 240s; with a backoff of 1.6 that becomes 192 to 384s.
        return Random.Range(minSec, maxSec) * currentBackoff;
    }

    private void EaseBackoffTowardOne(float elapsedSeconds)
    {
        if (currentBackoff <= 1f) return;
        // With 0.25 per second, a backoff of 4 returns to 1 after 12s of elapsed time.
        currentBackoff = Mathf.MoveTowards(currentBackoff, 1f, backoffEasePerSecond * Mathf.Max(0f, elapsedSeconds));
    }

    private void ApplyPostQuestionCooldown(int questionsStartedNow)
    {
        // Base delay after a question begins
        float baseDelay = testMode
            ? Random.Range(Mathf.Max(2f, testMinSeconds * 0.75f), testMaxSeconds) // snappier in test
            : Random.Range(postQuestionMinSeconds, postQuestionMaxSeconds);      // 30–75s default

        // Burst protection: if another question happened within burst window (or multiple started now),
        // increase backoff to prevent a flurry.
        if (Time.time - lastQuestionStartTime <= burstWindowSeconds)
            currentBackoff = Mathf.Min(maxBackoffMultiplier, currentBackoff * burstBackoffMultiplier);

        // If 2 questions started in the same tick, count it as burst too
        for (int i = 1; i < questionsStartedNow; i++)
            currentBackoff = Mathf.Min(maxBackoffMultiplier, currentBackoff * burstBackoffMultiplier);

        // Remember the most recent question time
        lastQuestionStartTime = Time.time;

        // Because we raise the multiplier above, the next wait will already be longer on average
        // We still enforce a floor so there is a meaningful break after a question starts.
        nextOverrideWaitSeconds = baseDelay * currentBackoff;
    }

    private void TryRaiseRandomHands()
    {
        if (studentControllers == null || studentControllers.Length == 0) return;

        int slots = Mathf.Max(0, maxConcurrentHands - currentlyRaised.Count);
        if (slots == 0) return;

        // The int overload of Random.Range excludes the upper bound, so this gives 1 or 2.
        int toRaise = allowUpToTwoAtOnce ? Random.Range(1, 3) : 1;
        // Limited to the free slots, so the concurrent cap is never passed.
        toRaise = Mathf.Clamp(toRaise, 1, slots);

        // Eligible: not already raised, and passes per-student cooldown
        float now = Time.time;
        List<AIStudentController> eligible = studentControllers
            .Where(sc => sc != null && !currentlyRaised.Contains(sc))
            .Where(sc => !studentNextEligible.TryGetValue(sc, out float next) || now >= next)
            .ToList();

        if (eligible.Count == 0) return;

        // Shuffle (Fisher-Yates)
        for (int i = eligible.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (eligible[i], eligible[j]) = (eligible[j], eligible[i]);
        }

        int acceptedCount = 0;
        foreach (var sc in eligible)
        {
            if (acceptedCount >= toRaise) break;

            sc.RaiseHand();
            currentlyRaised.Add(sc);

            // Set this student's cooldown
            studentNextEligible[sc] = now + perStudentCooldownSeconds;

            acceptedCount++;
        }

        // If at least one question actually started, apply the big cooldown/backoff
        if (acceptedCount > 0)
            ApplyPostQuestionCooldown(acceptedCount);
    }

    private void OnDisable()
    {
        StopAutoRaiseLoop();
    }
}
