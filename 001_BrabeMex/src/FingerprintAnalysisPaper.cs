/*
 * Runs a paper fingerprinting station through stages. Players press fingers on every place
 * surface, which swaps in the sprayable prints and starts a first timer. Ninhydrin or DFO sprays
 * then count toward a required total, growing a progress bar and darkening the paper until it is
 * full, at which point every unsprayed print is sprayed. Clothespins entering a trigger lose grab
 * and physics and are parented to two slots. The paper is tagged "PaperWithClothespins" once both
 * pins are on and all prints are placed, in either order. A second timer, started from outside,
 * arms a third timer that begins on the next grab and ends by tagging the paper
 * "ReadyToBeSteamed"; bottom-half prints appear after wax is applied.
 */
using UnityEngine;
using System;
using BrabeMex.Misc;
using TMPro;
using BrabeMex.Misc.Tags;

public class FingerprintAnalysisPaper : MonoBehaviour {

    #region Spray
    /// <summary>
    /// This is a float so that currentSprayCount / totalSprayRequiredCount gives a fraction rather
    /// than an integer quotient.
    /// </summary>
    [SerializeField, Header("Spray")] protected float totalSprayRequiredCount;
    [SerializeField] protected ParticleSystem sprayParticle;
    protected float currentSprayCount;
    #endregion

    #region Spray UI
    [SerializeField, Header("Spray UI")] protected GameObject sprayProgressParentObject;
    [SerializeField] protected Transform sprayProgressBackgroundTransform;
    [SerializeField] protected TextMeshProUGUI sprayProgressText;
    [SerializeField] protected float barMaxXScale;

    /// <summary>
    /// This is the bar fraction shown right now, from 0 to 1. Update eases it toward
    /// desiredSprayPercentage.
    /// </summary>
    protected float currentSprayPercentage;
    protected float desiredSprayPercentage;
    protected Vector3 sprayProgressBackgroundVector;
    #endregion

    #region Timer

    [SerializeField, Header("Timer")] protected FastTimeUI timeUI;
    [SerializeField] protected float firstTimerDurationInSeconds;
    [SerializeField] protected float secondTimerDurationInSeconds;
    [SerializeField] protected float thirdTimerDurationInSeconds;

    public delegate void FingerprintPaperDelegate();
    public FingerprintPaperDelegate onSecondTimerComplete;
    public FingerprintPaperDelegate onFullySprayed;


    public bool isFullySprayed { get; protected set; }
    #endregion

    #region Mesh Renderer
    [SerializeField, Header("Mesh Renderer")] protected MeshRenderer paperMeshRenderer;
    #endregion

    #region Fingerprinting
    [SerializeField, Header("Fingerprinting")] protected GameObject fingerprintsTopHalf;
    [SerializeField] protected GameObject fingerprintsBottomHalf;

    [SerializeField] protected WaxyPrintPad waxyPrintPad;
    #endregion

    #region Clothespins

    [SerializeField, Header("Clothespins")] protected Transform firstClothespinPosition;
    [SerializeField] protected Transform secondClothespinPosition;

    [SerializeField] protected TriggerDelegateObject clothespinsTrigger;
    [SerializeField] protected Tags tagsComponent;

    public GameObject clothespinOne { get; set; }
    public GameObject clothespinTwo { get; set; }
    public bool hasClothesPins { get; set; }

    /// <summary>
    /// Decides whether the next accepted clothespin goes to the first slot or the second.
    /// </summary>
    protected bool firstSpotIsTaken;
    #endregion

    #region Color Lerp

    [SerializeField, Header("Color Lerp")] protected float paperLerpSpeed;
    [SerializeField] protected Color desiredEndColor;

    /// <summary>
    /// This is the target colour for the paper lerp. It starts as the material colour and is
    /// multiplied by 0.95 on each counted spray.
    /// </summary>
    protected Color endColorSegment;
    protected bool isLerpingPaperColor;
    #endregion

    #region Audio

    [SerializeField, Header("Audio")] protected AudioSource taskCompleteAudioSource;
    [SerializeField] protected AudioSource clothespinAudioSource;
    #endregion

    protected FingerprintPlaceSurface[] fingerprintPlaceSurfaces;
    protected SprayableSurface[] sprayableSurfaces;
    /// <summary>
    /// Counts presses from any place surface, including repeats on the same one, and is compared
    /// against the number of place surfaces.
    /// </summary>
    protected int fingerprintPlaceCount;

    protected Autohand.Grabbable grabComponent;
    protected bool hasAllFingerprintsPlaced;
    /// <summary>
    /// Set when the second timer ends and cleared by the next grab, which starts the third timer.
    /// </summary>
    protected bool readyToStartThirdTimer;
    protected bool hasPlayedSprayParticle;

    /// <summary>
    /// Becomes true after a single DFO spray and then decides which liquid the final automatic
    /// spray uses.
    /// </summary>
    protected bool hasDFO;

    public SprayableFingerprintSurface[] sprayableFingerprintsOnPaper { get; protected set; }
    public bool areFingerprintsVisible;

    protected virtual void Start() {
        // Passing true includes inactive children, so prints that start hidden are still found and
        // wired.
        fingerprintPlaceSurfaces = GetComponentsInChildren<FingerprintPlaceSurface>(true);
        sprayableFingerprintsOnPaper = GetComponentsInChildren<SprayableFingerprintSurface>(true);

        // Get a unique instance of the material so our color lerp does not throw a fit when multiple papers are spawned.
        paperMeshRenderer.material = new Material(paperMeshRenderer.material);

        // Each SprayableFingerprintSurface needs a SprayableSurface on the same object; a missing
        // one leaves a null entry, and the subscription line would then throw.
        sprayableSurfaces = new SprayableSurface[sprayableFingerprintsOnPaper.Length];
        for (int i = 0; i < sprayableFingerprintsOnPaper.Length; i++) {
            sprayableSurfaces[i] = sprayableFingerprintsOnPaper[i].GetComponent<SprayableSurface>();
            sprayableSurfaces[i].OnSpray += OnFingerprintSprayed;
        }

        foreach (FingerprintPlaceSurface fingerprintPlaceSurface in fingerprintPlaceSurfaces) {
            fingerprintPlaceSurface.OnFingerprintPress += OnFingerprintPress;
        }

        endColorSegment = paperMeshRenderer.material.color;

        // The bar starts at zero width. Its x scale is later set directly to
        // currentSprayPercentage, so full progress is an x scale of 1.
        sprayProgressBackgroundVector = new Vector3(0, sprayProgressBackgroundTransform.localScale.y, sprayProgressBackgroundTransform.localScale.z);
        sprayProgressBackgroundTransform.localScale = sprayProgressBackgroundVector;

        timeUI.gameObject.SetActive(false);
        sprayProgressParentObject.SetActive(false);

        grabComponent = GetComponent<Autohand.Grabbable>();
        grabComponent.OnGrabEvent += OnGrabPaper;

        waxyPrintPad.OnFingerTouched += OnWaxApplied;
        fingerprintsBottomHalf.SetActive(false);

        clothespinsTrigger.OnTriggerEnterEvent += OnClothespinEnter;

        // Top-half prints get a fainter target alpha (0.1 to 0.55) than bottom-half prints (0.7 to
        // 1.0), so the two halves reveal with different strength.
        foreach (SprayableFingerprintSurface fingerprint in fingerprintsTopHalf.GetComponentsInChildren<SprayableFingerprintSurface>(true)) {
            fingerprint.desiredEndLerpAlpha = UnityEngine.Random.Range(0.1f, 0.55f);
        }

        foreach (SprayableFingerprintSurface fingerprint in fingerprintsBottomHalf.GetComponentsInChildren<SprayableFingerprintSurface>(true)) {
            fingerprint.desiredEndLerpAlpha = UnityEngine.Random.Range(0.7f, 1.0f);
        }
    }

    #region DEBUG
    [NaughtyAttributes.Button("StartFume", NaughtyAttributes.EButtonEnableMode.Playmode)]
    void TestFume() {
        StartFingerprintVisibilityLerp();
    }

    [NaughtyAttributes.Button("Add Spray", NaughtyAttributes.EButtonEnableMode.Playmode)]
    void TestSpray() {
        OnFingerprintSprayed(SpritzerLiquidType.Ninhydrin);
    }

    [NaughtyAttributes.Button("Add Press", NaughtyAttributes.EButtonEnableMode.Playmode)]
    void TestPress()
    {
        OnFingerprintPress();
    }
    #endregion

    protected void Update() {

        if (isLerpingPaperColor) {

            // The bar only moves upward, at t = deltaTime * 4 (about 0.067 at 60 fps). Because
            // Lerp approaches asymptotically, the label relies on rounding; for example, 0.499
            // shows 50%.
            if (currentSprayPercentage < desiredSprayPercentage) {
                currentSprayPercentage = Mathf.Lerp(currentSprayPercentage, desiredSprayPercentage, Time.deltaTime * 4);
                sprayProgressBackgroundVector.x = currentSprayPercentage;
                sprayProgressBackgroundTransform.localScale = sprayProgressBackgroundVector;

                sprayProgressText.text = string.Format("Spray Progress: {0}%", Mathf.RoundToInt(currentSprayPercentage * 100));
            }

            // The paper colour lerp ends when the colours compare equal, which also clears the
            // flag that drives the bar.
            if (paperMeshRenderer.material.color != endColorSegment) {
                paperMeshRenderer.material.color = Color.Lerp(paperMeshRenderer.material.color, endColorSegment, paperLerpSpeed * Time.deltaTime);
            }
            else {
                isLerpingPaperColor = false;
            }
        }
    }

    protected void OnGrabPaper(Autohand.Hand hand, Autohand.Grabbable grabbable) {
        // The third timer starts on the first grab after the second timer has finished, and only
        // once.
        if (readyToStartThirdTimer) {
            StartThirdTimer();
            readyToStartThirdTimer = false;
        }
    }

    protected void OnFingerprintPress() {
        fingerprintPlaceCount++;

        // For example, with 10 place surfaces the 10th press completes the stage. The place
        // surfaces are hidden, the sprayable prints shown and the first timer started.
        if (fingerprintPlaceCount >= fingerprintPlaceSurfaces.Length) {
            taskCompleteAudioSource.Play();

            hasAllFingerprintsPlaced = true;
            foreach (FingerprintPlaceSurface fingerprintPlaceSurface in fingerprintPlaceSurfaces) {
                fingerprintPlaceSurface.gameObject.SetActive(false);
            }

            foreach (SprayableFingerprintSurface sprayableFingerprintPlaceSurface in sprayableFingerprintsOnPaper) {
                sprayableFingerprintPlaceSurface.gameObject.SetActive(true);
            }

            // This covers pins that were attached before placing finished; OnClothespinEnter
            // covers the reverse order.
            if (hasClothesPins) {
                tagsComponent.AddTag("PaperWithClothespins");
            }

            StartFirstTimer();
        }
    }

    protected void OnClothespinEnter(Collider other) {
        // A pin is accepted only while the second slot is still empty.
        if (!hasClothesPins && other.gameObject.IsTaggedAs("Clothespin")) {
            GameObject clothespinGO = other.gameObject;

            // Hands are released before the network controller, grabbable and rigidbody are
            // destroyed, so the pin then stays fixed under the paper's transform.
            clothespinGO.GetComponent<Autohand.Grabbable>().ForceHandsRelease();
            Destroy(clothespinGO.GetComponent<GrabbableNetworkController>());
            Destroy(clothespinGO.GetComponent<Autohand.Grabbable>());
            Destroy(clothespinGO.GetComponent<Rigidbody>());

            PlayClipSound();

            // The first pin fills the first slot; the second fills the other slot and sets
            // hasClothesPins.
            if (!firstSpotIsTaken) {
                clothespinGO.transform.parent = firstClothespinPosition;
                firstSpotIsTaken = true;
                clothespinOne = clothespinGO;
            }
            else {
                clothespinGO.transform.parent = secondClothespinPosition;
                hasClothesPins = true;
                clothespinTwo = clothespinGO;

                if (hasAllFingerprintsPlaced) {
                    tagsComponent.AddTag("PaperWithClothespins");
                }
            }

            // Snaps the pin to its slot's origin with a fixed -90 degree turn about y.
            clothespinGO.transform.localPosition = Vector3.zero;
            clothespinGO.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0));
        }
    }

    protected void OnWaxApplied() {
        // The bottom-half prints are revealed on the first wax touch; later touches change
        // nothing.
        if (fingerprintsBottomHalf.activeInHierarchy == false) {
            fingerprintsBottomHalf.SetActive(true);
        }
    }

    protected void OnFingerprintSprayed(SpritzerLiquidType liquidType) {

        // Other liquids, and any spray after the paper is full, are ignored.
        if (isFullySprayed || (liquidType != SpritzerLiquidType.Ninhydrin && liquidType != SpritzerLiquidType.DFO)) {
            return;
        }

        if (liquidType == SpritzerLiquidType.DFO) {
            hasDFO = true;
        }

        if (!hasPlayedSprayParticle) {
            sprayParticle.Play();
            hasPlayedSprayParticle = true;
        }

        currentSprayCount++;

        if (!sprayProgressParentObject.activeInHierarchy) {
            sprayProgressParentObject.SetActive(true);
        }

        // Color * float scales all four channels, alpha included. For example, with 10 sprays
        // required, the third spray sets the target fraction to 0.3 and the end colour to 0.95^3 ≈
        // 0.857 of the original.
        desiredSprayPercentage = currentSprayCount / totalSprayRequiredCount;
        endColorSegment *= 0.95f;
        isLerpingPaperColor = true;

        if (currentSprayCount >= totalSprayRequiredCount) {
            isFullySprayed = true;

            onFullySprayed?.Invoke();

            // After we have finished spraying our paper we will set our finger distinctions.
            foreach (SprayableSurface sprayableSurface in sprayableSurfaces) {
                if (!sprayableSurface.hasBeenSprayed) {
                    sprayableSurface.RecieveSpray(hasDFO ? SpritzerLiquidType.DFO : SpritzerLiquidType.Ninhydrin);
                }
            }

            taskCompleteAudioSource.Play();

            sprayProgressParentObject.SetActive(false);
        }
    }

    public void StartFingerprintVisibilityLerp() {
        // areFingerprintsVisible is set inside the loop, so it stays false when there are no
        // prints.
        foreach (SprayableFingerprintSurface sprayableFingerprintPlaceSurface in sprayableFingerprintsOnPaper) {
            sprayableFingerprintPlaceSurface.ActivateVisibilityLerp();
            areFingerprintsVisible = true;
        }
    }

    protected void StartFirstTimer() {
        // All three timers reuse the same timeUI. Between setups only the duration and the
        // second-to-last argument differ.
        timeUI.SetupTimer(firstTimerDurationInSeconds, false, true, false, 0, 5, 0);
        timeUI.gameObject.SetActive(true);
        timeUI.enabled = true;
        timeUI.StartTimer();
    }

    public void StartSecondTimer() {
        // Each start adds a handler that removes itself on completion. This leaves one pending
        // subscription per start.
        timeUI.OnFastTimerComplete += PingSecondTimerFinished;

        timeUI.SetupTimer(secondTimerDurationInSeconds, false, true, false, 0, 1, 0);
        timeUI.gameObject.SetActive(true);
        timeUI.enabled = true;
        timeUI.StartTimer();
    }

    public void StartThirdTimer() {
        timeUI.OnFastTimerComplete += PingThirdTimerFinished;

        timeUI.SetupTimer(thirdTimerDurationInSeconds, false, true, false, 0, 3, 0);
        timeUI.gameObject.SetActive(true);
        timeUI.enabled = true;
        timeUI.StartTimer();
    }

    protected void PingSecondTimerFinished() {
        // Removing the handler first keeps it from firing again when the third timer completes on
        // the same timeUI.
        timeUI.OnFastTimerComplete -= PingSecondTimerFinished;

        onSecondTimerComplete?.Invoke();
        readyToStartThirdTimer = true;
    }

    protected void PingThirdTimerFinished() {
        timeUI.OnFastTimerComplete -= PingThirdTimerFinished;

        tagsComponent.AddTag("ReadyToBeSteamed");
    }

    public void PlayClipSound() {
        // A random pitch from 0.75 to 1.1 varies repeated clip sounds.
        clothespinAudioSource.pitch = UnityEngine.Random.Range(0.75f, 1.1f);
        clothespinAudioSource.Play();
    }

    /// <summary>
    /// Forwards the emission change to every sprayable print, including inactive ones.
    /// </summary>
    public void ActivateAllFingerprintEmission() {

        foreach (SprayableFingerprintSurface sprayableFingerprintPlaceSurface in sprayableFingerprintsOnPaper) {
            sprayableFingerprintPlaceSurface.EnableFingerprintEmission();
        }
    }

    public void DeactivateAllFingerprintEmission() {

        foreach (SprayableFingerprintSurface sprayableFingerprintPlaceSurface in sprayableFingerprintsOnPaper) {
            sprayableFingerprintPlaceSurface.DisableFingerprintEmission();
        }
    }
}
