/*
 * Drives powder dusting of a latent fingerprint. While a visibility lerp runs, each Update raises
 * the print's alpha by a fixed step, fills a progress bar and a percentage label, and replays
 * brush audio and applicator particles on a cooldown. Once alpha passes 1, the client holding or
 * owning the attached applicator calls the finish. The finish pins alpha at 1, marks the print
 * ready for collection, hides the UI and clears the applicator's powder. Separately, the UV
 * overlay methods set a target emission colour that Update eases toward, and emission is switched
 * off once the fade back to black ends.
 */
using Photon.Pun;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using NaughtyAttributes;

public class DustableFingerprintSurface : FingerprintSurface, TelegramSystem.ILazyTelegram {

    [SerializeField, Header("Audio")] private AudioSource brushCompleteFeedbackAudioSource;
    [SerializeField] private AudioSource powderBrushAudioSource;
    /// <summary>
    /// This field is both the inspector-set cooldown and the live countdown. Start copies its
    /// starting value into cachedAudioCooldownTime so it can be reset after each play.
    /// </summary>
    [SerializeField] private float audioCooldownTimeRemaining;
    private float cachedAudioCooldownTime;

    [SerializeField, Header("Emission"), Range(3, 10)] private float emissionLerpSpeed = 6;
    private Color initialDesiredEmissionColor;
    private Color currentEmissionColor;

    [SerializeField, Header("UI")] private Image progressBar;
    [SerializeField] private TextMeshProUGUI progressText;

    [Button("Start Powder Lerp", EButtonEnableMode.Playmode)]
    void StartPowderLerp() {
        EnablePowderLerp();
    }

    public bool isLerpingEmission { get; set; }
    public bool isLerpingEmissionUp { get; set; }
    public Color currentDesiredEmissionColor { get; set; }
    public MagneticApplicator setMagneticApplicator { get; set; }

    protected override void Start() {
        base.Start();

        cachedAudioCooldownTime = audioCooldownTimeRemaining;
        initialDesiredEmissionColor = Color.black;
        currentDesiredEmissionColor = initialDesiredEmissionColor;

        progressBar.gameObject.SetActive(false);
        progressBar.fillAmount = 0;

        progressText.gameObject.SetActive(false);

        // Emission stays off until ActivateUVOverlap enables the keyword, so the print does not
        // glow before the overlay is used.
        fingerprintObjectMeshRenderer.material.DisableKeyword("_EMISSION");
    }

    public void EnablePowderLerp() {

        // The guard stops a repeat call from restarting a lerp that is already running.
        if (!isLerpingFingerprintVisibility) {
            ActivateVisibilityLerp();
            progressBar.gameObject.SetActive(true);
            progressText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// newColor is the colour whose alpha UpdateFingerprintVisibility raises, so setting it here
    /// makes the print reveal in customColor rather than its previous colour.
    /// </summary>
    public void EnablePowderLerp(Color customColor) {

        if (!isLerpingFingerprintVisibility) {
            fingerprintObjectMeshRenderer.material.color = customColor;
            initialDesiredEmissionColor = customColor;
            newColor = customColor;

            progressBar.gameObject.SetActive(true);
            progressText.gameObject.SetActive(true);

            ActivateVisibilityLerp();
        }
    }

    protected override void Update() {

        if (isLerpingFingerprintVisibility) {
            UpdateFingerprintVisibility();
        }

        // UV Overlay Emission Handling
        if (isLerpingEmission) {

            // Going from min to fully on.
            if (isLerpingEmissionUp) {

                // Color.Lerp with t = deltaTime * speed closes a fixed share of the gap each
                // frame. At 60 fps and speed 6, t is 0.1, so each frame moves 10% closer. The lerp
                // stops only once the two colours compare equal.
                if (currentEmissionColor != currentDesiredEmissionColor) {
                    currentEmissionColor = Color.Lerp(currentEmissionColor, currentDesiredEmissionColor, Time.deltaTime * emissionLerpSpeed);
                    fingerprintObjectMeshRenderer.material.SetColor("_EmissionColor", currentEmissionColor);
                }
                else {
                    isLerpingEmission = false;
                }
            }
            // Going from on to off.
            else {

                if (currentEmissionColor != currentDesiredEmissionColor) {

                    currentEmissionColor = Color.Lerp(currentEmissionColor, currentDesiredEmissionColor, Time.deltaTime * emissionLerpSpeed);
                    fingerprintObjectMeshRenderer.material.SetColor("_EmissionColor", currentEmissionColor);
                }
                else {
                    // The keyword is disabled only after the fade reaches black, so the fade-out
                    // itself stays visible.
                    fingerprintObjectMeshRenderer.material.DisableKeyword("_EMISSION");
                    isLerpingEmission = false;
                }
            }
        }
    }

    /// <summary>
    /// opacityLerpRate is added once per call and is not scaled by deltaTime. The reveal therefore
    /// takes a fixed number of frames; for example, a rate of 0.01 needs about 101 frames to pass
    /// 1.
    /// </summary>
    protected void UpdateFingerprintVisibility() {

        // Because the test is <= 1, a step that lands exactly on 1 still runs this branch. The
        // finish branch below runs only once lerpAlpha exceeds 1.
        if (lerpAlpha <= 1) {
            lerpAlpha += opacityLerpRate;

            // Brush audio and particles fire each time the countdown runs out, then the countdown
            // resets. With a 0.5 s cooldown they repeat about every half second of dusting.
            if (audioCooldownTimeRemaining > 0) {
                audioCooldownTimeRemaining -= Time.deltaTime;
            }
            else {
                powderBrushAudioSource.Play();

                if (setMagneticApplicator) {
                    setMagneticApplicator.powderParticles.Play();
                }

                audioCooldownTimeRemaining = cachedAudioCooldownTime;
            }

            newColor.a = lerpAlpha;
            fingerprintObjectMeshRenderer.material.color = newColor;

            // UI
            progressBar.fillAmount = lerpAlpha;
            // The cast truncates toward zero, so a lerpAlpha of 0.437 shows "43%".
            progressText.text = string.Format("{0}%", (int)(lerpAlpha * 100));
        }
        // Fully lerped
        else {

            // With no applicator set, nothing happens here and isLerpingFingerprintVisibility
            // stays true.
            if (setMagneticApplicator)
            {
                // The finish call and the +15 points run only on a client where the applicator is
                // held or its photon view is owned locally.
                if (setMagneticApplicator.grabComponent.IsHeld() || setMagneticApplicator.photonView.IsMine) {
                    // The haptic pulse fires only while a hand is holding the applicator.
                    if (setMagneticApplicator.grabComponent.IsHeld()) {
                        setMagneticApplicator.grabComponent.GetHeldBy()[0].PlayHapticVibration(0.2f, 0.5f);
                    }

                    FinishVisibilityLerpNetworked(newColor.r, newColor.g, newColor.b, newColor.a);
                    LabReport.Instance.AddWithTimeStamp("Fully dusted a latent fingerprint.");

                    LabReport.Instance.SessionPointsTotal += 15;
                    LabReport.Instance.AddWithTimeStamp(string.Format("|+15 pts for dusting fingerprint. Total player score: {0}", LabReport.Instance.SessionPointsTotal));
                }

            }
        }
    }

    /// <summary>
    /// This runs at the end of dusting. It pins lerpAlpha to 1 so the reveal branch stops, applies
    /// the final colour built from the passed components, and flags the print collectable. It then
    /// raises OnFingerprintFinishLerp, plays the completion sound and hides the progress UI.
    /// </summary>
    protected override void FinishVisibilityLerp(float r, float g, float b, float a) {
        Color finallerpColor = new Color(r, g, b, a);

        if (fingerprintCameraUIObject) {
            fingerprintCameraUIObject.SetActive(false);
        }

        lerpAlpha = 1;
        fingerprintObjectMeshRenderer.material.color = finallerpColor;
        isFingerprintReadyForCollection = true;
        isLerpingFingerprintVisibility = false;

        OnFingerprintFinishLerp?.Invoke();

        brushCompleteFeedbackAudioSource.Play();

        if (setMagneticApplicator) {
            setMagneticApplicator.DisablePowderOnApplicator();
        }

        // Keeps newColor's alpha in step with the pinned lerpAlpha of 1.
        newColor.a = lerpAlpha;

        progressBar.gameObject.SetActive(false);
        progressText.gameObject.SetActive(false);
    }

    #region UV Overlay
    /// <summary>
    /// Turns the overlay on: the target becomes green and Update eases the emission up from its
    /// current colour.
    /// </summary>
    public void ActivateUVOverlap() {

        // Enable emission keyword! We will disable this again once our lerp back to normal is complete.
        fingerprintObjectMeshRenderer.material.EnableKeyword("_EMISSION");
        currentDesiredEmissionColor = Color.green;
        isLerpingEmission = true;
        isLerpingEmissionUp = true;
    }

    /// <summary>
    /// The keyword is left enabled here so the fade to black can be seen; Update disables it when
    /// the fade finishes.
    /// </summary>
    public void DeactivateUVOverlap() {
        currentDesiredEmissionColor = Color.black;
        isLerpingEmission = true;
        isLerpingEmissionUp = false;
    }
    #endregion

    /// <summary>
    /// Only stops the reveal; the progress bar and text keep their current state.
    /// </summary>
    public void DisablePowderLerp() {
        isLerpingFingerprintVisibility = false;
    }

}
