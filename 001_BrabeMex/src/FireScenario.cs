/*
 * Runs one fire drill. StartScenario resets state, hooks the phone call, the door-handle grab that
 * counts as evacuation, and each fire's extinguished event, then starts either the extinguish
 * timer or, for non-extinguishable scenarios, the evacuate timer. When every listed fire reports
 * out, the scenario locks the door, raises OnFireExtinguishedDelegate and sums the fires' sweep
 * scores. Grabbing the door raises OnEvacuateDelegate and stops the fire particles. phone must be
 * assigned before StartScenario, since both it and ResetScenario use it.
 */
using Autohand;
using NaughtyAttributes;
using UnityEngine;

public class FireScenario : MonoBehaviour
{
    public delegate void OnFireScenarioCompleteDelegate(FireScenario scenario);

    public OnFireScenarioCompleteDelegate OnFireExtinguishedDelegate;
    public OnFireScenarioCompleteDelegate OnEvacuateDelegate;

    public string description;
    public bool usesFog;
    public bool isExtinguishable;

    [SerializeField]
    [ShowIf("isExtinguishable")]
    private Fire[] firesToExtinguish;
    [SerializeField]
    [HideIf("isExtinguishable")]
    private ParticleSystem[] fireParticles;

    [HideInInspector]
    public FSPhone phone;

    private bool callMade;
    private bool isFireExtinguished;
    private bool evacuated;
    /// <summary>
    /// Starts true and only turns false when the evacuate timer passes evacuateTimeLimit.
    /// </summary>
    bool evacuatedOnTime = true;
    private ExtinguisherType lastExtinguisherUsed;

    [NaughtyAttributes.Button("Extinguish")]
    void ExtinguishTest()
    {
        firesToExtinguish[0].ExtinguishFire();
    }

    [NaughtyAttributes.Button("Evacuate")]
    void EvacuateTest()
    {
        // Passes a null hand and grabbable; OnEvacuate does not read them.
        OnEvacuate(null,null);
    }

    public bool CallMade => callMade;
    public bool WasFireExtinguished => isFireExtinguished;
    public bool Evacuated => evacuated;
    public bool EvacuatedOnTime => evacuatedOnTime;
    public ExtinguisherType LastExtinguisherUsed => lastExtinguisherUsed;

    [SerializeField]
    private Autohand.Grabbable doorHandleGrabbable;

    private int firesExtinguishedCount;

    [HideInInspector]
    public float evacuateTime = 0f;
    private const float evacuateTimeLimit = 40f;
    private bool evacuateTimerIsRunning;

    [HideInInspector]
    public float extinguishTime = 0f;
    private bool extinguishTimerIsRunning;

    float scenarioSweepScore = 0f;
    public float ScenarioSweepScore => scenarioSweepScore;

    public void StartScenario()
    {
        ResetScenario();

        phone.On911CallMade += OnMadeCall;
        doorHandleGrabbable.OnBeforeGrabEvent += OnEvacuate;
        // Door grabbing is enabled for the run and turned off again once all fires are out.
        doorHandleGrabbable.handType = HandType.both;

        foreach (var fire in firesToExtinguish)
        {
            fire.StartFire();
            // The fire handler is removed before it is added, so each fire keeps a single handler
            // across repeated starts.
            fire.OnFireExtinguished -= OnFireExtinguished;
            fire.OnFireExtinguished += OnFireExtinguished;
        }

        if(isExtinguishable == false)
        {
            evacuateTimerIsRunning = true;
        }
        else
        {
            extinguishTimerIsRunning = true;
        }

        if (usesFog) RenderSettings.fog = true;
    }

    private void OnFireExtinguished(ExtinguisherType type)
    {
        firesExtinguishedCount++;

        // Example with two fires: the second report completes the task, and any later report is
        // skipped by isFireExtinguished.
        if (!isFireExtinguished && firesExtinguishedCount >= firesToExtinguish.Length)
        {
            extinguishTimerIsRunning = false;

            doorHandleGrabbable.handType = HandType.none;

            Debug.LogError("TaskComplete!");

            // Listeners run before isFireExtinguished and lastExtinguisherUsed are set, so
            // WasFireExtinguished still reads false inside the callback.
            OnFireExtinguishedDelegate?.Invoke(this);

            isFireExtinguished = true;
            lastExtinguisherUsed = type;

            foreach (var fire in firesToExtinguish)
            {
                scenarioSweepScore += fire.GetSweepingScore();
            }
        }
    }

    private void OnEvacuate(Hand hand, Grabbable grabbable)
    {
        evacuated = true;
        evacuateTimerIsRunning = false;

        OnEvacuateDelegate?.Invoke(this);

        foreach (var fireParticle in fireParticles)
        {
            fireParticle.Stop();
        }
    }

    private void OnMadeCall()
    {
        callMade = true;
        
        // Unsubscribes after the first call, so later calls do not run this again.
        phone.On911CallMade -= OnMadeCall;
    }

    private void ResetScenario()
    {
        evacuateTimerIsRunning = false;
        extinguishTimerIsRunning = false;

        evacuateTime = 0f;
        extinguishTime = 0f;

        callMade = false;
        isFireExtinguished = false;
        evacuated = false;
        evacuatedOnTime = true;

        firesExtinguishedCount = 0;

        scenarioSweepScore = 0f;

        foreach (var fire in firesToExtinguish)
        {
            fire.ResetFire();
        }

        phone.On911CallMade -= OnMadeCall;
        // Unhooking here keeps a restarted scenario from holding duplicate handlers, since
        // StartScenario adds them again right after.
        doorHandleGrabbable.OnBeforeGrabEvent -= OnEvacuate;
    }

    private void FixedUpdate()
    {
        if (evacuateTimerIsRunning)
        {
            evacuateTime += Time.fixedDeltaTime;

            // Once past 40 seconds the timer stops, so evacuateTime stays just over the limit
            // instead of growing.
            if(evacuateTime > evacuateTimeLimit)
            {
                evacuatedOnTime = false;
                evacuateTimerIsRunning = false;
            }
        }

        if (extinguishTimerIsRunning)
        {
            // Keeps running until the last fire is out; evacuating does not stop it.
            extinguishTime += Time.fixedDeltaTime;
        }
    }
}
