/*
 * Runs a scanning station. Colliders reported by a trigger are resolved to an AlgebraScannable
 * through their attached rigidbody, and the station keeps an ordered list of those inside. The
 * newest one drives the display: translated title and description (with inverted variants), an
 * optional capability value, particles and the scan page. When the list empties, everything resets
 * to the waiting page. Each accepted entry marks the scannable, calls GetScanned, raises
 * OnPieceScanned and starts the start-then-loop scan audio. Every frame the scanner head eases
 * toward the newest scannable, or back to its original rotation when none are present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class AlgebraItemAnalyzer : MonoBehaviour
{
    public delegate void TutorialDelegate();
    /// <summary>
    /// Raised once per accepted entry, right after the scannable's GetScanned call.
    /// </summary>
    public TutorialDelegate OnPieceScanned;
    
    [SerializeField] private TriggerDelegateObject trigger;

    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text capabilityText;
    [SerializeField] private TMP_Text capabilityLabel;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private GameObject scanPage;
    [SerializeField] private GameObject waitingForScanPage;
    [SerializeField] private ParticleSystem laserParticle;
    [SerializeField] private ParticleSystem wispsParticle;

    [Header("Audio")]
    [SerializeField] private AudioSource scanStart;
    [SerializeField] private AudioSource scanContinuous;
    [SerializeField] private AudioSource scanEnd;

    [Header("Scanner Head")]
    [SerializeField] private Transform scannerHead;
    [SerializeField] private Transform scannerHeadPivot;
    [SerializeField, Min(0.01f)] private float headRotateLerp = 10f;

    [Tooltip("Offset if model forward is not +Z")]
    [SerializeField] private Vector3 headModelEulerOffset = Vector3.zero;

    /// <summary>
    /// Order matters: the last element is the newest and is the one displayed and tracked.
    /// Destroyed entries are pruned in the Update rotation pass and in DisplayTop.
    /// </summary>
    private readonly List<AlgebraScannable> scannablesInZone = new List<AlgebraScannable>();

    /// <summary>
    /// Captured in Awake; the head eases back here when the zone is empty.
    /// </summary>
    private Quaternion scannerHeadOriginalLocalRot;

    private Coroutine scanRoutine;
    /// <summary>
    /// Shared with PlayScanSequence, which checks it each frame and stops if it turns false.
    /// </summary>
    private bool shouldBeScanning;

    private void Awake()
    {
        // The trigger is dereferenced here without a check, so it must be assigned. The
        // subscriptions are removed in OnDestroy.
        trigger.OnTriggerEnterEvent += OnAnalyzerTriggerEnter;
        trigger.OnTriggerExitEvent += OnAnalyzerTriggerExit;

        if (scannerHead != null)
            scannerHeadOriginalLocalRot = scannerHead.localRotation;

        ClearUI();

        if (scanPage != null) scanPage.SetActive(false);
        if (waitingForScanPage != null) waitingForScanPage.SetActive(true);
    }

    private void OnDestroy()
    {
        if (trigger == null) return;
        trigger.OnTriggerEnterEvent -= OnAnalyzerTriggerEnter;
        trigger.OnTriggerExitEvent -= OnAnalyzerTriggerExit;
    }

    private void Update()
    {
        UpdateScannerHeadRotation();
    }

    /// <summary>
    /// Walking backward lets RemoveAt drop destroyed entries without skipping any. The factor 1 -
    /// exp(-k·dt) is frame-rate independent: with k = 10 at dt = 0.016 the head covers about 15% of
    /// the remaining angle per frame.
    /// </summary>
    private void UpdateScannerHeadRotation()
    {
        if (scannerHead == null) return;

        // Remove any null references safely
        for (int i = scannablesInZone.Count - 1; i >= 0; i--)
            if (scannablesInZone[i] == null)
                scannablesInZone.RemoveAt(i);

        if (scannablesInZone.Count == 0)
        {
            scannerHead.localRotation = Quaternion.Slerp(
                scannerHead.localRotation,
                scannerHeadOriginalLocalRot,
                1f - Mathf.Exp(-headRotateLerp * Time.deltaTime));
            return;
        }

        var target = scannablesInZone[^1];
        if (target == null) return;

        Transform pivot = scannerHeadPivot != null ? scannerHeadPivot : scannerHead;

        Vector3 dir = target.transform.position - pivot.position;
        // Skips frames where the target sits on the pivot, since a zero direction has no look
        // rotation.
        if (dir.sqrMagnitude < 0.0001f) return;

        Quaternion worldTarget =
            Quaternion.LookRotation(dir.normalized, Vector3.up) *
            Quaternion.Euler(headModelEulerOffset);

        // Removes the parent's world rotation so the target can be applied as a local rotation.
        Quaternion localTarget =
            scannerHead.parent != null
                ? Quaternion.Inverse(scannerHead.parent.rotation) * worldTarget
                : worldTarget;

        scannerHead.localRotation = Quaternion.Slerp(
            scannerHead.localRotation,
            localTarget,
            1f - Mathf.Exp(-headRotateLerp * Time.deltaTime));
    }

    private void OnAnalyzerTriggerEnter(Collider other)
    {
        if (!TryGetScannable(other, out var scannable)) return;

        // A scannable already flagged, for example when a second collider on the same body enters,
        // is ignored until an exit clears the flag.
        if (scannable.isBeingScanned) return;

        scannable.isBeingScanned = true;
        scannable.GetScanned();
        OnPieceScanned?.Invoke();

        // Removing and then adding moves the scannable to the end, making it the newest.
        scannablesInZone.Remove(scannable);
        scannablesInZone.Add(scannable);

        shouldBeScanning = true;

        // A sequence already running is left alone rather than restarted.
        if (scanRoutine == null)
            scanRoutine = StartCoroutine(PlayScanSequence());

        DisplayTop();
    }

    private void OnAnalyzerTriggerExit(Collider other)
    {
        if (!TryGetScannable(other, out var scannable)) return;

        // Any exiting collider of the scannable clears its flag and removes it, even if another of
        // its colliders is still inside.
        scannable.isBeingScanned = false;
        scannablesInZone.Remove(scannable);

        if (scannablesInZone.Count == 0)
            shouldBeScanning = false;

        DisplayTop();
    }

    /// <summary>
    /// Plays the start clip and waits its length, aborting if the zone empties; then the loop sound
    /// starts if scanning is still wanted. With no start clip the length is 0 and the loop starts
    /// at once.
    /// </summary>
    private IEnumerator PlayScanSequence()
    {
        if (scanStart != null) scanStart.Stop();
        if (scanContinuous != null) scanContinuous.Stop();

        if (scanStart != null) scanStart.Play();

        float t = 0f;
        float len = (scanStart != null && scanStart.clip != null) ? scanStart.clip.length : 0f;

        while (t < len)
        {
            if (!shouldBeScanning)
            {
                scanRoutine = null;
                yield break;
            }

            t += Time.deltaTime;
            yield return null;
        }

        if (shouldBeScanning && scanContinuous != null)
            scanContinuous.Play();

        scanRoutine = null;
    }

    /// <summary>
    /// Resets the UI, particles, pages and audio. The end sound plays only if the loop was actually
    /// playing, so clearing an idle station is silent.
    /// </summary>
    private void ClearUI()
    {
        if (titleText != null) VXRLTranslationHandler.Clear(titleText);
        if (capabilityText != null) capabilityText.text = "";
        if (descriptionText != null) VXRLTranslationHandler.Clear(descriptionText);

        if (laserParticle != null) laserParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        if (wispsParticle != null) wispsParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        if (scanPage != null) scanPage.SetActive(false);
        if (waitingForScanPage != null) waitingForScanPage.SetActive(true);

        shouldBeScanning = false;
        if (scanRoutine != null) { StopCoroutine(scanRoutine); scanRoutine = null; }

        if (scanStart != null) scanStart.Stop();

        if (scanContinuous != null && scanContinuous.isPlaying)
        {
            scanContinuous.Stop();
            if (scanEnd != null) scanEnd.Play();
        }
    }

    // Display the most recently added scannable that still exists
    private void DisplayTop()
    {
        // Prunes destroyed entries first, so the displayed scannable always exists.
        for (int i = scannablesInZone.Count - 1; i >= 0; i--)
            if (scannablesInZone[i] == null)
                scannablesInZone.RemoveAt(i);

        if (scannablesInZone.Count == 0)
        {
            ClearUI();
            return;
        }

        if (scanPage != null) scanPage.SetActive(true);
        if (waitingForScanPage != null) waitingForScanPage.SetActive(false);

        if (laserParticle != null) laserParticle.Play();
        if (wispsParticle != null)wispsParticle.Play();
        
        var scannable = scannablesInZone[^1];

        if (titleText != null)
        {
            // For inverted items, the item's title key is passed as an argument to the inverted
            // template key. The description key is always the title key plus "_desc".
            if (scannable.Inverted)
            {
                VXRLTranslationHandler.Translate(titleText, "algebra_factory_item_inverted",
                new VXRLTranslation(scannable.TitleKey));
            }
            else
            {
                VXRLTranslationHandler.Translate(titleText, scannable.TitleKey);
            }
        }
        if (descriptionText != null)
        {
            if (scannable.Inverted)
            {
                VXRLTranslationHandler.Translate(descriptionText, "algebra_factory_item_inverted_desc",
                new VXRLTranslation(scannable.TitleKey + "_desc"));
            }
            else
            {
                VXRLTranslationHandler.Translate(descriptionText, scannable.TitleKey + "_desc");
            }
        }
            

        if (capabilityText != null)
        {
            // capabilityLabel is dereferenced whenever capabilityText is assigned, and it is shown
            // only alongside a capability value.
            if (scannable.UsesCapability)
            {
                capabilityLabel.gameObject.SetActive(true);
                capabilityText.text = scannable.Capability.ToString();
            }
            else
            {
                capabilityLabel.gameObject.SetActive(false);
                capabilityText.text = "";
            }
        }
    }

    /// <summary>
    /// Only colliders with an attached rigidbody can match. The component is looked up on the
    /// rigidbody's object first, then on its parents.
    /// </summary>
    private bool TryGetScannable(Collider other, out AlgebraScannable scannable)
    {
        scannable = null;
        if (other == null) return false;

        var rb = other.attachedRigidbody;
        if (rb == null) return false;

        if (!rb.TryGetComponent(out scannable))
            scannable = rb.GetComponentInParent<AlgebraScannable>();

        return scannable != null;
    }
}
