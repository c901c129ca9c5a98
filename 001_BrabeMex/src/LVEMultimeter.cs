/*
 * Simulates a multimeter that reads a voltage only when its two probes touch the same
 * VoltageCarrier. Probe contacts arrive through the Set/Clear methods, which fill four slots: red
 * or black probe, on a positive or negative point. Each change reruns RefreshReadingSource to pick
 * the active carrier and its polarity, then UpdateDisplay writes the text. Squeezing the meter's
 * own grabbable toggles AC/DC mode and turns the dial. While a carrier is active, Update redraws
 * every frame so the Perlin-noise fluctuation keeps moving.
 */
using Autohand;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using VXR;

public class LVEMultimeter : MonoBehaviour
{
    /// <summary>
    /// Shown when no probe pair matches a carrier; the volts and AC/DC labels are hidden in that
    /// state.
    /// </summary>
    [SerializeField]
    private string noReadingText = "0.0";

    [Header("Display")]
    [SerializeField]
    private TMP_Text displayText;

    [SerializeField]
    private TMP_Text acDcLabel;
    [SerializeField]
    private GameObject voltsLabel;

    [Header("Mode")]
    [SerializeField]
    private MeterMode currentMode;

    [SerializeField]
    private Transform dial;

    /// <summary>
    /// Local Euler angles given to the dial in DC mode; acDialRotation below is used in AC mode.
    /// </summary>
    [SerializeField]
    private Vector3 dcDialRotation = new Vector3(0, 100, 0);

    [SerializeField]
    private Vector3 acDialRotation = new Vector3(0, 180, 0);

    [SerializeField]
    private AudioSource knobClickAudio;

    [Header("Probes")]
    [SerializeField]
    private Grabbable redProbeGrabbable;

    [SerializeField]
    private Grabbable blackProbeGrabbable;
    /// <summary>
    /// The meter's own Grabbable, fetched in Start; squeezing it toggles the mode.
    /// </summary>
    private Grabbable grabbable;

    /// <summary>
    /// One slot per probe and carrier point; a reading needs red-positive with black-negative, or
    /// red-negative with black-positive, on the same carrier.
    /// </summary>
    private VoltageCarrier redPositiveCarrier;
    private VoltageCarrier redNegativeCarrier;
    private VoltageCarrier blackPositiveCarrier;
    private VoltageCarrier blackNegativeCarrier;

    /// <summary>
    /// Only RefreshReadingSource sets these, recomputing both from the four contact slots.
    /// </summary>
    private VoltageCarrier activeCarrier;
    private bool isReverseReading;
    [Header("Reading Fluctuation")]
    [SerializeField]
    private float fluctuationAmount = 0.15f;

    /// <summary>
    /// Multiplies Time.time for the noise sample; higher values make the shown digits change
    /// faster.
    /// </summary>
    [SerializeField]
    private float fluctuationSpeed = 6f;

    /// <summary>
    /// Fixed per instance in Start and used as the Perlin x coordinate, so separate meters jitter
    /// differently.
    /// </summary>
    private float fluctuationSeed;

    [Header("Wrong Mode Reading")]
    [SerializeField]
    private float wrongModeFluctuationAmount = 0.03f;

    private void Start()
    {
        fluctuationSeed = Random.Range(0f, 100f);
        grabbable = GetComponent<Grabbable>();

        if (redProbeGrabbable != null)
        {
            redProbeGrabbable.OnReleaseEvent += OnProbeRelease;
        }

        if (blackProbeGrabbable != null)
        {
            blackProbeGrabbable.OnReleaseEvent += OnProbeRelease;
        }

        if (grabbable != null)
        {
            grabbable.OnSqueezeEvent += OnDialSqueezed;
        }

        // Contacts may already be set before Start runs, so the source is rebuilt and drawn once
        // here, after the dial gets its initial pose.
        ApplyDialRotation();
        RefreshReadingSource();
        UpdateDisplay();
    }

    private void Update()
    {
        // Only an active carrier needs per-frame redraws, because the noise changes with time;
        // with none, the text keeps the last value written.
        if (activeCarrier != null)
        {
            UpdateDisplay();
        }
    }

    private void OnDestroy()
    {
        if (redProbeGrabbable != null)
        {
            redProbeGrabbable.OnReleaseEvent -= OnProbeRelease;
        }

        if (blackProbeGrabbable != null)
        {
            blackProbeGrabbable.OnReleaseEvent -= OnProbeRelease;
        }

        if (grabbable != null)
        {
            grabbable.OnSqueezeEvent -= OnDialSqueezed;
        }
    }

    private void OnProbeRelease(Hand hand, Grabbable grabbable)
    {
        // A probe sitting in a MultimeterProbe custom place point keeps its current parent.
        if (grabbable.GetComponent<MultimeterProbe>() && grabbable.GetComponent<MultimeterProbe>().isInsideCustomMultimeterPlacepoint)
            return;
        
        Debug.LogError("Set parent -> Multimeter");
        // Otherwise a released probe whose placePoint check fails is parented under the meter, so
        // it moves with the meter.
        if (grabbable.placePoint == false)
        {
            grabbable.transform.parent = this.transform;
        }
    }

    private void OnDialSqueezed(Hand hand, Grabbable grabbable)
    {
        ToggleMode();
    }

    [Button]
    public void ToggleMode()
    {
        // There are only two modes, so each call flips DC to AC or AC to DC.
        currentMode = currentMode == MeterMode.DC ? MeterMode.AC : MeterMode.DC;

        // Stopping first restarts the click from the beginning, even if the previous click is
        // still playing.
        knobClickAudio.Stop();
        knobClickAudio.Play();

        ApplyDialRotation();
        UpdateDisplay();
    }

    private void ApplyDialRotation()
    {
        if (dial == null)
        {
            return;
        }

        dial.localEulerAngles = currentMode == MeterMode.DC
            ? dcDialRotation
            : acDialRotation;
    }

    public void SetRedProbePositiveContact(VoltageCarrier carrier)
    {
        redPositiveCarrier = carrier;
        RefreshReadingSource();
        UpdateDisplay();
    }

    public void ClearRedProbePositiveContact(VoltageCarrier carrier)
    {
        // The slot is cleared only if it still holds this carrier, so a late clear from an old
        // contact cannot erase a newer contact on the same probe.
        if (redPositiveCarrier == carrier)
        {
            redPositiveCarrier = null;
        }

        RefreshReadingSource();
        UpdateDisplay();
    }

    public void SetRedProbeNegativeContact(VoltageCarrier carrier)
    {
        redNegativeCarrier = carrier;
        RefreshReadingSource();
        UpdateDisplay();
    }

    public void ClearRedProbeNegativeContact(VoltageCarrier carrier)
    {
        if (redNegativeCarrier == carrier)
        {
            redNegativeCarrier = null;
        }

        RefreshReadingSource();
        UpdateDisplay();
    }

    public void SetBlackProbePositiveContact(VoltageCarrier carrier)
    {
        blackPositiveCarrier = carrier;
        RefreshReadingSource();
        UpdateDisplay();
    }

    public void ClearBlackProbePositiveContact(VoltageCarrier carrier)
    {
        if (blackPositiveCarrier == carrier)
        {
            blackPositiveCarrier = null;
        }

        RefreshReadingSource();
        UpdateDisplay();
    }

    public void SetBlackProbeNegativeContact(VoltageCarrier carrier)
    {
        blackNegativeCarrier = carrier;
        RefreshReadingSource();
        UpdateDisplay();
    }

    public void ClearBlackProbeNegativeContact(VoltageCarrier carrier)
    {
        if (blackNegativeCarrier == carrier)
        {
            blackNegativeCarrier = null;
        }

        RefreshReadingSource();
        UpdateDisplay();
    }

    private void RefreshReadingSource()
    {
        // Standard polarity is tried first, so if both pairs match, the reading is not treated as
        // reversed.
        VoltageCarrier standardMatch = GetStandardMatchCarrier();

        if (standardMatch != null)
        {
            activeCarrier = standardMatch;
            isReverseReading = false;
            return;
        }

        VoltageCarrier reverseMatch = GetReverseMatchCarrier();

        if (reverseMatch != null)
        {
            activeCarrier = reverseMatch;
            isReverseReading = true;
            return;
        }

        // With no matching pair, UpdateDisplay falls back to noReadingText.
        activeCarrier = null;
        isReverseReading = false;
    }

    private void UpdateDisplay()
    {
        if (displayText == null)
        {
            return;
        }

        bool hasReading = activeCarrier != null;

        if (voltsLabel != null)
        {
            voltsLabel.SetActive(hasReading);
        }

        if (acDcLabel != null)
        {
            acDcLabel.gameObject.SetActive(hasReading);
        }

        // The labels are toggled before this return, so they disappear together with the reading.
        if (!hasReading)
        {
            displayText.text = noReadingText;
            return;
        }

        if (acDcLabel != null)
        {
            acDcLabel.text = currentMode == MeterMode.AC ? "AC" : "DC";
        }

        float readingToShow = GetModeAdjustedReading();

        // One decimal place; for example, 12 V DC with +0.09 noise shows "12.1".
        displayText.text = readingToShow.ToString("0.0");
    }

    private float GetModeAdjustedReading()
    {
        // A matched but unconnected carrier shows 0 without any noise, unlike the wrong-mode case.
        if (!activeCarrier.isConnected)
        {
            return 0f;
        }

        bool carrierIsAc = activeCarrier.Type == VoltageCarrier.VoltageType.AC;
        bool multimeterIsAc = currentMode == MeterMode.AC;

        // A type mismatch skips the real voltage entirely; for example, a DC carrier read in AC
        // mode shows only ±0.03 noise.
        if (carrierIsAc != multimeterIsAc)
        {
            return GetWrongModeReading();
        }

        float reading = activeCarrier.CurrentVoltage;

        // Only DC is negated on reversed probes; for example, a 12 V DC carrier read
        // red-on-negative gives -12 plus noise, while AC keeps its sign.
        if (isReverseReading && activeCarrier.Type == VoltageCarrier.VoltageType.DC)
        {
            reading = -reading;
        }

        reading += GetFluctuation(fluctuationAmount);

        return reading;
    }

    private float GetWrongModeReading()
    {
        return GetFluctuation(wrongModeFluctuationAmount);
    }

    private float GetFluctuation(float amount)
    {
        // The result lies roughly between 0 and 1 and drifts smoothly over time at this instance's
        // seeded x coordinate.
        float noise = Mathf.PerlinNoise(fluctuationSeed, Time.time * fluctuationSpeed);

        // Lerp clamps its factor, so the result stays within ±amount; for example, amount 0.15 and
        // noise 0.8 give -0.15 + 0.3 × 0.8 = 0.09.
        return Mathf.Lerp(-amount, amount, noise);
    }

    /// <summary>
    /// Returns a carrier only when the red positive contact and the black negative contact are the
    /// same object; a null slot gives null.
    /// </summary>
    private VoltageCarrier GetStandardMatchCarrier()
    {
        if (redPositiveCarrier == null || blackNegativeCarrier == null)
        {
            return null;
        }

        if (redPositiveCarrier != blackNegativeCarrier)
        {
            return null;
        }

        return redPositiveCarrier;
    }

    /// <summary>
    /// Mirrors the standard check for red on negative and black on positive; a match here makes
    /// RefreshReadingSource mark the reading as reversed.
    /// </summary>
    private VoltageCarrier GetReverseMatchCarrier()
    {
        if (redNegativeCarrier == null || blackPositiveCarrier == null)
        {
            return null;
        }

        if (redNegativeCarrier != blackPositiveCarrier)
        {
            return null;
        }

        return redNegativeCarrier;
    }

    

    private enum MeterMode
    {
        DC,
        AC
    }
}
