/*
 * Extends FingerprintSurface with a required SprayableSurface and two per-frame effects: fading
 * the print in and easing its emission glow up or down. Start applies fingerprintEndColor and, if
 * enabled, the emission color, with the desired glow starting at black. Update runs the visibility
 * fade while the inherited flag is set and steps the emission color toward
 * currentDesiredEmissionColor. It turns the _EMISSION keyword off once a fade down arrives. When
 * the fade passes desiredEndLerpAlpha, only the master client sends the final color through
 * FinishVisibilityLerpNetworked. Glowing up happens only while isMarkedForEmission is true.
 */
using Autohand;
using Newtonsoft.Json;
using UnityEngine;
using VXR.SDK.CaseManagement;

/// <summary>
/// Guarantees the SprayableSurface that Awake fetches exists on the same object.
/// </summary>
[RequireComponent(typeof(SprayableSurface))]
public class SprayableFingerprintSurface : FingerprintSurface, TelegramSystem.ILazyTelegram {

    //defaults to false, but can be true via another script
    public bool isMarkedForEmission { get; set; }

    public SprayableSurface sprayableComponent { get; private set; }

    [NaughtyAttributes.ShowIf("usesCustomSerializedTargetLerpAlpha")]
    public float desiredEndLerpAlpha = 1f;

    [SerializeField] GameObject UIFeedbackObject;
    [SerializeField] Color fingerprintEndColor;

    [Header("Emission")]

    [SerializeField] private bool usesEmission;

    [NaughtyAttributes.ShowIf("usesEmission")][SerializeField] public Color emissionColor;

    /// <summary>
    /// Multiplied by deltaTime as the lerp factor. At 6 and 60 frames per second, each frame closes
    /// about 10% of the remaining gap.
    /// </summary>
    [SerializeField, Range(3f, 10f)] float emissionLerpSpeed = 6f;


    [NaughtyAttributes.Button("Lerp", NaughtyAttributes.EButtonEnableMode.Always)]
    void Lerp() {
        ActivateVisibilityLerp();
    }

    [Header("Target Lerp Alpha")]
    [SerializeField] private bool usesCustomSerializedTargetLerpAlpha;

    [NaughtyAttributes.Button("Up", NaughtyAttributes.EButtonEnableMode.Always)]
    void Test() {
        isMarkedForEmission = true;
        EnableFingerprintEmission();
    }
    [NaughtyAttributes.Button("Down", NaughtyAttributes.EButtonEnableMode.Always)]
    void Test2() {
        isMarkedForEmission = false;
        DisableFingerprintEmission();
    }

    public bool isLerpingEmission { get; set; }
    public bool isLerpingEmissionUp { get; set; }
    Color initialDesiredEmissionColor;
    public Color currentDesiredEmissionColor { get; set; }
    Color currentEmissionColor;

    void Awake() {
        // Fetched in Awake so the reference exists earlier than Start.
        sprayableComponent = GetComponent<SprayableSurface>();
    }

    protected override void Start() {
        base.Start();

        fingerprintObjectMeshRenderer.material.color = fingerprintEndColor;

        if (usesEmission)
            fingerprintObjectMeshRenderer.material.SetColor("_EmissionColor", emissionColor);

        // Black is the resting glow target until EnableFingerprintEmission raises it.
        initialDesiredEmissionColor = Color.black;
        currentDesiredEmissionColor = initialDesiredEmissionColor;

    }

    #region Opacity

    protected override void Update() {

        if (isLerpingFingerprintVisibility)
            UpdateFingerprintVisibility();

        if (isLerpingEmission) {

            if (isLerpingEmissionUp) {

                // Lerp approaches the target gradually. The ease ends on the frame the two colors
                // compare equal.
                if (currentEmissionColor != currentDesiredEmissionColor) {
                    currentEmissionColor = Color.Lerp(currentEmissionColor, currentDesiredEmissionColor, Time.deltaTime * emissionLerpSpeed);
                    fingerprintObjectMeshRenderer.material.SetColor("_EmissionColor", currentEmissionColor);
                } else {
                    isLerpingEmission = false;

                }
            } else {
                if (currentEmissionColor != currentDesiredEmissionColor) {
                    currentEmissionColor = Color.Lerp(currentEmissionColor, currentDesiredEmissionColor, Time.deltaTime * emissionLerpSpeed);
                    fingerprintObjectMeshRenderer.material.SetColor("_EmissionColor", currentEmissionColor);
                } else {
                    // The keyword is dropped only after the color reaches black, so the glow
                    // visibly fades out first.
                    fingerprintObjectMeshRenderer.material.DisableKeyword("_EMISSION");
                    isLerpingEmission = false;

                }
            }

        }

    }

    void UpdateFingerprintVisibility() {

        // Each frame adds opacityLerpRate. With rate 0.25 and an end of 1 starting from 0, the
        // alpha goes 0.25, 0.5, 0.75, 1.0 and then 1.25, and the next frame takes the else branch.
        if (lerpAlpha <= desiredEndLerpAlpha) {
            lerpAlpha += opacityLerpRate;
            fingerprintEndColor.a = lerpAlpha;
            fingerprintObjectMeshRenderer.material.color = fingerprintEndColor;
        } else {

            fingerprintEndColor.a = lerpAlpha;
            testEndSeconds = System.DateTime.Now.Second;
            Debug.LogError(((testEndSeconds - testStartSeconds).ToString()) + " seconds");

            // Only the master client broadcasts the finished color, sent as four separate float
            // components.
            if (Photon.Pun.PhotonNetwork.IsMasterClient)
                FinishVisibilityLerpNetworked(fingerprintEndColor.r, fingerprintEndColor.g, fingerprintEndColor.b, fingerprintEndColor.a);
        }
    }

    #endregion


    public void EnableFingerprintEmission() {
        // Does nothing unless the surface was marked first.
        if (isMarkedForEmission) {
            fingerprintObjectMeshRenderer.material.EnableKeyword("_EMISSION");
            currentDesiredEmissionColor = emissionColor;
            isLerpingEmission = true;
            isLerpingEmissionUp = true;

        }
    }

    public void DisableFingerprintEmission() {
        // Fading down does not check the mark, so it always targets black.
        currentDesiredEmissionColor = Color.black;
        isLerpingEmission = true;
        isLerpingEmissionUp = false;

    }

}
