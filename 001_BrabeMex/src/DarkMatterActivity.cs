/*
 * Runs a networked dark-energy exhibit. Pressing the start button closes the door on every client,
 * and a three-second countdown begins once the door animation completes. While the simulation
 * runs, each frame blends two time curves by the dark-energy slider into a universe scale. That
 * scale drives the position, size, spin and colour of the child galaxies and the scroll and tint
 * of a starfield material. Door open and close go out as telegrams to all clients, while the
 * running flag travels through Photon serialization, whose setter starts or ends the simulation.
 * Start caches per-galaxy direction, distance and random depth that Update reads every frame.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using UnityEngine.Events;
using Autohand;
using Photon.Pun;
using TelegramSystem;

public class DarkMatterActivity : MonoBehaviourPun, ILazyTelegram, IPunObservable
{

    [Header("Galaxy Control")]
    [SerializeField] private Transform galaxyParent;
    /// <summary>
    /// Maps universeScale to the expansion factor that drives drift, apparent size, starfield
    /// scroll and tint, and galaxy colour.
    /// </summary>
    [SerializeField] private AnimationCurve expansionCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField] private Slider darkEnergySlider;
    [SerializeField] private Slider timeSlider;
    /// <summary>
    /// Recomputed every frame while the universe logic runs; GetUniverseScale and GetCosmicFate
    /// read it.
    /// </summary>
    private float universeScale;
    /// <summary>
    /// Smoothed absolute change of universeScale per second, reported by GetExpansionVelocity.
    /// </summary>
    private float currentExpansionVelocity = 0f;
    private float targetExpansionVelocity = 0f;
    [SerializeField] private float driftLerpSpeed = 0.5f;
    private float lastUniverseScale = 0f;
    private float darkEnergy => darkEnergySlider.value;
    private float time => timeSlider.value;
    /// <summary>
    /// The 0..1 value that SetDarkEnergy eases the slider toward.
    /// </summary>
    private float targetDarkEnergy;
    private float darkEnergyLerpTime = 0f;
    [SerializeField] private float darkEnergyLerpDuration = 3.5f;
    private bool isLerpingDarkEnergy = false;

    [Header("Galaxy Motion")]
    [SerializeField] private float minDriftDistance = -5f;
    [SerializeField] private float maxDriftDistance = 10f;
    [SerializeField] private float galaxyRotationSpeed = 2f;
    private List<Transform> galaxyTransforms = new();
    /// <summary>
    /// These caches are filled only once in Start, so galaxies added to galaxyParent later are not
    /// moved.
    /// </summary>
    private Dictionary<Transform, Vector3> originalDirections = new();
    private Dictionary<Transform, float> originalDistances = new();
    private Dictionary<Transform, float> galaxyDepth = new();
    /// <summary>
    /// Keyed by renderer so the colour pass can offset each galaxy's emission pulse by its depth.
    /// </summary>
    private Dictionary<Renderer, float> rendererToDepth = new();
    [SerializeField] private float minApparentScale = 0.5f;
    [SerializeField] private float maxApparentScale = 2f;

    [Header("Starfield")]
    [SerializeField] private Material starfieldMaterial;
    [SerializeField] private Color minStarColor = Color.black;
    [SerializeField] private Color maxStarColor = Color.white;
    [SerializeField] private float starScrollSpeed = 0.01f;
    [SerializeField] private float maxScrollDistance = 0.2f;
    [SerializeField] private AnimationCurve starfieldEmissionCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);

    [Header("Galaxy Visuals")]
    [SerializeField] private Gradient galaxyColorShift;
    [SerializeField] private float colorLerpSpeed = 2f;
    [SerializeField] private AnimationCurve emissionPulse = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField] private float emissionIntensity = 1f;
    [Header("Starfield Tiling")]
    [SerializeField] private float tilingTransitionTime = 1.5f;
    [SerializeField] private AnimationCurve tilingEaseOut = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Simulation State")]
    [SerializeField] private GameObject activityObject;
    [SerializeField] private TriggerDelegateObject doorTrigger;
    [SerializeField] private Animator doorAnimator;
    [SerializeField] private AudioSource doorOpenCloseAudio;
    [SerializeField] private EventsOnAnimationComplete onDoorAnimComplete;
    [SerializeField] private TriggerDelegateObject insideSphereTrigger;
    private UnityAction OnCountdownStart;

    [Header("UI References")]
    [SerializeField] private GameObject startPage;
    [SerializeField] private GameObject countdownTextObject;
    [SerializeField] private TMP_Text countdownText;
    [SerializeField] private AudioSource buttonClickAudio;
    [SerializeField] private Toggle learningToggle;
    [SerializeField] private Toggle tutorialToggle;
    [SerializeField] private TMP_Text learningText;
    [SerializeField] private TMP_Text tutorialText;
    [SerializeField] private TMP_Text startSimulationPageDescription;
    [Header("Dual Slider Curves")]
    [SerializeField] private AnimationCurve weakDarkEnergyCurve = new AnimationCurve(
    new Keyframe(0f, 0f), new Keyframe(0.5f, 0.3f), new Keyframe(1f, -0.5f));
    [SerializeField] private AnimationCurve strongDarkEnergyCurve = new AnimationCurve(
    new Keyframe(0f, 0f), new Keyframe(0.5f, 0.6f), new Keyframe(1f, 1.2f));

    [Header("Boombox")]
    [SerializeField] private BoomboxRevamped boombox;

    private bool isSimulationRunning = false;
    private bool IsSimulationRunning
    {
        get => isSimulationRunning;
        // The equality guard stops repeated serialized values from restarting or re-ending the
        // simulation.
        set
        {
            if (isSimulationRunning == value) return;

            isSimulationRunning = value;
            if (isSimulationRunning)
                StartSimulation();
            else EndSimulation();
        }
    }

    /// <summary>
    /// True only on clients whose local player was inside the sphere when the simulation started;
    /// Update does nothing otherwise.
    /// </summary>
    private bool isRunningUniverseLogic = false;
    /// <summary>
    /// Set from the button press until StartSimulation, so presses during the door close and
    /// countdown are ignored.
    /// </summary>
    private bool isWaitingforSimulationToStart = false;

    private bool isInsideSphere;
    private bool isDoorOpen;

    private void Start()
    {
        for (int i = 0; i < galaxyParent.childCount; i++)
        {
            Transform child = galaxyParent.GetChild(i);
            Vector3 fullDirection = child.localPosition;
            float distance = fullDirection.magnitude;
            // Depth between 0.2 and 1 scales each galaxy's drift distance, size, spin rate and how
            // fast it approaches its target position.
            float depth = Random.Range(.2f, 1f);

            galaxyTransforms.Add(child);
            originalDirections[child] = fullDirection.normalized;
            originalDistances[child] = distance;
            galaxyDepth[child] = depth;

            if (child.TryGetComponent(out Renderer renderer))
            {
                rendererToDepth[renderer] = depth;
            }
        }

        doorTrigger.OnTriggerEnterEvent += DoorTriggerEnter;
        insideSphereTrigger.OnTriggerEnterEvent += SphereTriggerEnter;
        insideSphereTrigger.OnTriggerExitEvent += SphereTriggerExit;
        // Seeds the ease target with the slider's starting value.
        targetDarkEnergy = darkEnergy;

        // Kept in a field so BeginCountdown can remove the same delegate instance; a new lambda
        // would not match for RemoveListener.
        OnCountdownStart = () => { StartCoroutine(BeginCountdown()); };
        learningToggle.onValueChanged.AddListener(OnLearningTabValueChanged);
        tutorialToggle.onValueChanged.AddListener(OnTutorialTabValueChanged);
        // If the toggle was off, this fires the listener above, which plays the click and shows
        // the tutorial text.
        tutorialToggle.isOn = true;

        // Registered after the setup, and Update uses SetValueWithoutNotify, so only user changes
        // reach the lab report.
        darkEnergySlider.onValueChanged.AddListener(OnDarkEnergySliderValueChanged);
        timeSlider.onValueChanged.AddListener(OnTimeSliderValueChanged);
    }
    private void Update()
    {
        if (!isRunningUniverseLogic) return;

        float weakScale = weakDarkEnergyCurve.Evaluate(time);
        float strongScale = strongDarkEnergyCurve.Evaluate(time);
        // For example, time 0.5 and darkEnergy 0.5 give weak 0.3 and strong 0.6, so the scale is
        // 0.45.
        universeScale = Mathf.Lerp(weakScale, strongScale, darkEnergy);
        float currentExpansion = Mathf.Abs(universeScale - lastUniverseScale) / Time.deltaTime;
        targetExpansionVelocity = currentExpansion;
        // Moves the smoothed velocity only a fraction Time.deltaTime * 0.5 of the way toward the
        // raw per-second change each frame.
        currentExpansionVelocity = Mathf.Lerp(currentExpansionVelocity, targetExpansionVelocity, Time.deltaTime * 0.5f);
        // Store the blended value, so the next frame's velocity compares curve output with curve
        // output.
        lastUniverseScale = universeScale;

        if (isLerpingDarkEnergy)
        {
            darkEnergyLerpTime += Time.deltaTime;
            float t = Mathf.Clamp01(darkEnergyLerpTime / darkEnergyLerpDuration);
            // A SetDarkEnergy call moves the dark energy slider toward the requested 0..1 value
            // over darkEnergyLerpDuration seconds; the blend above follows it from the next frame
            // and the slider keeps the value once t reaches 1.
            darkEnergySlider.SetValueWithoutNotify(Mathf.Lerp(darkEnergy, targetDarkEnergy, t));

            if (t >= 1f)
            {
                isLerpingDarkEnergy = false;
            }
        }

        float expansionFactor = expansionCurve.Evaluate(universeScale);
        // Inverse mapping: factor 0 gives maxApparentScale (2) and factor 1 gives minApparentScale
        // (0.5).
        float apparentScale = Mathf.Lerp(maxApparentScale, minApparentScale, expansionFactor);
        foreach (Transform galaxy in galaxyTransforms)
        {
            float depth = galaxyDepth[galaxy];
            // With depth 0.5, factor 0 pulls the galaxy 2.5 units inward and factor 1 pushes it 5
            // units outward along its cached direction.
            float distanceOffset = Mathf.Lerp(minDriftDistance * depth, maxDriftDistance * depth, expansionFactor);
            Vector3 direction = originalDirections[galaxy];
            float baseDistance = originalDistances[galaxy];
            Vector3 newPos = direction * (baseDistance + distanceOffset);

            // Eases toward the target instead of snapping, and deeper galaxies move faster.
            galaxy.localPosition = Vector3.Lerp(galaxy.localPosition, newPos, Time.deltaTime * driftLerpSpeed * depth);
            galaxy.localScale = apparentScale * depth * Vector3.one;
            galaxy.Rotate(Vector3.up, galaxyRotationSpeed * Time.deltaTime * depth);
        }
        // Skips the starfield pass when no material is assigned or the shader lacks _BaseMap.
        if (starfieldMaterial != null && starfieldMaterial.HasProperty("_BaseMap"))
        {
            float emissionFactor = starfieldEmissionCurve.Evaluate(expansionFactor);
            Color lerpedColor = Color.Lerp(minStarColor, maxStarColor, emissionFactor);

            float phase = Time.time * starScrollSpeed;
            Vector2 orbitOffset = new Vector2(Mathf.Sin(phase), Mathf.Cos(phase));
            // The offset circles with radius maxScrollDistance at factor 0 and shrinks to no
            // motion at factor 1.
            Vector2 orbitVector = (1f - expansionFactor) * maxScrollDistance * orbitOffset;

            starfieldMaterial.SetTextureOffset("_BaseMap", orbitVector);
            starfieldMaterial.SetColor("_BaseColor", lerpedColor);
        }

        Color desiredColor = galaxyColorShift.Evaluate(expansionFactor);

        foreach (var kvp in rendererToDepth)
        {
            Renderer rend = kvp.Key;
            float localDepth = kvp.Value;

            foreach (var mat in rend.materials)
            {
                if (mat.HasProperty("_BaseColor"))
                {
                    Color galaxyBaseColor = mat.GetColor("_BaseColor");

                    // Base colour eases toward the gradient colour for the current expansion
                    // factor.
                    mat.SetColor("_BaseColor", Color.Lerp(galaxyBaseColor, desiredColor, Time.deltaTime * colorLerpSpeed));
                }

                if (mat.HasProperty("_EmissionColor"))
                {
                    // Adding depth to the phase desynchronises the galaxies' pulses; the curve
                    // receives sine values from -1 to 1.
                    float pulse = emissionPulse.Evaluate(Mathf.Sin(Time.time * 0.5f + localDepth));
                    mat.SetColor("_EmissionColor", desiredColor * pulse * emissionIntensity);
                }
            }
        }
    }

    private void OnDarkEnergySliderValueChanged(float sliderValue)
    {
        // The percentage is truncated, so 0.456 logs as 45%.
        LabReport.Instance.AddWithTimeStamp($"Set dark energy levels in the dark energy activity: {(int)(sliderValue * 100)}%");
    }

    private void OnTimeSliderValueChanged(float sliderValue)
    {
        LabReport.Instance.AddWithTimeStamp($"Set time level in the dark energy activity: {(int)(sliderValue * 100)}% ");
    }

    void SphereTriggerEnter(Collider other)
    {
        // Only the local AutoHand player sets the flag, so other players entering the sphere do
        // not.
        if (other.CompareTag("Player") && other.GetComponent<AutoHandPlayer>()
            && other.GetComponent<AutoHandPlayer>() == LocalPlayerManager.GetInstance.aHPlayer)
        {
            isInsideSphere = true;
        }
    }

    void SphereTriggerExit(Collider other)
    {
        if (other.CompareTag("Player") && other.GetComponent<AutoHandPlayer>()
            && other.GetComponent<AutoHandPlayer>() == LocalPlayerManager.GetInstance.aHPlayer)
        {
            isInsideSphere = false;
        }
    }

    /// <summary>
    /// Starting closes the door everywhere and waits for the door animation to finish. Stopping
    /// clears the running flag, which ends the simulation and reopens the door.
    /// </summary>
    public void PressSimulationToggleButton()
    {
        if (isWaitingforSimulationToStart) { return; }

        if (!IsSimulationRunning)
        {
            isWaitingforSimulationToStart = true;
            startPage.SetActive(false);

            CloseDoorNetworked();
            // The countdown is chained to the next animation-complete event rather than started
            // immediately.
            onDoorAnimComplete.eventsOnAnimComplete.AddListener(OnCountdownStart);
        }
        else
        {
            IsSimulationRunning = false;
        }
    }

    private IEnumerator BeginCountdown()
    {
        // Removed first so later door animations do not start another countdown.
        onDoorAnimComplete.eventsOnAnimComplete.RemoveListener(OnCountdownStart);

        countdownTextObject.SetActive(true);

        // Shows 3, 2, 1, one second each.
        for (int i = 3; i > 0; i--)
        {
            countdownText.text = i.ToString();
            yield return new WaitForSeconds(1f);
        }

        countdownTextObject.SetActive(false);
        IsSimulationRunning = true;
    }

    /// <summary>
    /// Reached through the running-flag setter on any client, including from serialization. The
    /// visuals run only where the local player is inside the sphere.
    /// </summary>
    private void StartSimulation()
    {
        VXRLTranslationHandler.Translate(startSimulationPageDescription, "particle_physics_dark_energy_end");

        isWaitingforSimulationToStart = false;
        startPage.SetActive(false);

        if (isInsideSphere)
        {
            // The boombox is muted before the activity object is shown.
            boombox.ForceMute();
            
            isRunningUniverseLogic = true;
            activityObject.SetActive(true);
        }
    }

    private void EndSimulation()
    {
        // Setting this flag first stops Update from touching galaxies while the activity object is
        // hidden.
        isRunningUniverseLogic = false;
        VXRLTranslationHandler.Translate(startSimulationPageDescription, "particle_physics_dark_energy_intro");

        activityObject.SetActive(false);
        startPage.SetActive(true);
        // Called locally, not through the telegram, so each client reopens its own door when the
        // flag turns off.
        FennoLin();
    }

    private void OnLearningTabValueChanged(bool tabActive)
    {
        // Deselection is ignored; the newly selected tab's handler switches the text.
        if (tabActive)
        {
            buttonClickAudio.Play();
            learningText.gameObject.SetActive(true);
            tutorialText.gameObject.SetActive(false);
        }
    }

    private void OnTutorialTabValueChanged(bool tabActive)
    {
        if (tabActive)
        {
            buttonClickAudio.Play();
            learningText.gameObject.SetActive(false);
            tutorialText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Clamps the request, so 1.7 becomes 1, and restarts the ease timer even if an ease is already
    /// in progress.
    /// </summary>
    public void SetDarkEnergy(float value)
    {
        targetDarkEnergy = Mathf.Clamp01(value);
        darkEnergyLerpTime = 0f;
        isLerpingDarkEnergy = true;
    }

    void DoorTriggerEnter(Collider other)
    {
        // Any collider tagged Player opens the door, but only while it is closed and no simulation
        // is running.
        if (other.CompareTag("Player") && !isDoorOpen && !IsSimulationRunning)
        {
            FennoLinNetworked();
        }
    }

    private void FennoLinNetworked()
    {
        photonView.SendTelegram("FennoLin", RpcTarget.All);
    }

    [Button]
    public void FennoLin()
    {
        isDoorOpen = true;
        doorOpenCloseAudio.Play();
        onDoorAnimComplete.eventsOnAnimComplete.AddListener(FinalizeDoorOpen);
        doorAnimator.SetBool("IsOpen", true);
    }

    private void CloseDoorNetworked()
    {
        photonView.SendTelegram("CloseDoor", RpcTarget.All);
    }

    [Button]
    public void CloseDoor()
    {
        isDoorOpen = false;
        doorAnimator.SetBool("IsOpen", false);
        doorOpenCloseAudio.Play();
    }

    /// <summary>
    /// Removes itself, so it runs for one completion only.
    /// </summary>
    private void FinalizeDoorOpen() =>
        onDoorAnimComplete.eventsOnAnimComplete
            .RemoveListener(FinalizeDoorOpen);

    private void FinalizeDoorClose() =>
        onDoorAnimComplete.eventsOnAnimComplete
            .RemoveListener(FinalizeDoorClose);

    public float GetUniverseScale()
    {
        return universeScale;
    }
    public float GetExpansionVelocity()
    {
        return currentExpansionVelocity;
    }

    public CosmicFate GetCosmicFate()
    {
        // BigRip is checked before HeatDeath. Scales of 1.2 and above are BigRip, 1 to 1.2
        // HeatDeath, above -0.1 and below 1 Stable; for example, 0.45 is Stable.
        if (universeScale <= -0.1f)
            return CosmicFate.BigCrunch;
        else if (universeScale >= 1.2f)
            return CosmicFate.BigRip;
        else if (universeScale >= 1f)
            return CosmicFate.HeatDeath;

        return CosmicFate.Stable;
    }

    public void LazyRegister()
    {
        // These names must match the strings passed to SendTelegram in the networked door methods.
        Telegram.Register("FennoLin", photonView, FennoLin);
        Telegram.Register("CloseDoor", photonView, CloseDoor);
    }

    public void OnPhotonSerializeView(
        PhotonStream              stream,
        PhotonMessageInfo         info)
    {
        // The writing side sends only the running flag each serialization tick.
        if (stream.IsWriting)
        {
            stream.SendNext(IsSimulationRunning);
            return;
        }

        // Assigning through the property runs StartSimulation or EndSimulation on receivers when
        // the value changes.
        IsSimulationRunning = (bool)stream.ReceiveNext();
    }
}
