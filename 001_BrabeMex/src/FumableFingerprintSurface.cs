/*
 * Fumed variant of the fingerprint surface that fades its own fingerprintEndColor up to
 * desiredEndLerpAlpha instead of up to 1. When the target is passed, a sound plays and the master
 * client broadcasts the final color through the base class's networked finish. That handler stops
 * the fade and marks the print ready on every client.
 */
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class FumableFingerprintSurface : FingerprintSurface, ILazyTelegram
{
    #region Lerp Variables

    /// <summary>
    /// Read whatever the bool is set to; the bool only controls whether this field shows in the
    /// inspector.
    /// </summary>
    [ShowIf("usesCustomSerializedTargetLerpAlpha")]public float desiredEndLerpAlpha = 1f;

    [Header("Audio")]
    [SerializeField] private AudioSource lerpCompleteAudioSource;
    
    [Header("Color - Make sure alpha starts at 0")]
    [SerializeField] private Color fingerprintEndColor;
    
    [Header("Target Lerp Alpha")] 
    [SerializeField] private bool usesCustomSerializedTargetLerpAlpha;

    #endregion
    
    #region Unity Methods

    protected override void Start()
    {
        base.Start();

        // Replaces the zero-alpha color set by base.Start, so the alpha stored in
        // fingerprintEndColor is the starting alpha.
        fingerprintObjectMeshRenderer.material.color = fingerprintEndColor;
    }
    
    // Overriding this because we want to have a custom color into clear
    protected override void Update()
    {
        if (isLerpingFingerprintVisibility)
        {
            UpdateFingerprintVisibility();
        }
    }
    #endregion
    
    #region Lerp Methods
    /// <summary>
    /// This private method hides the base method of the same name. The Update override is needed
    /// because the base Update calls the base version.
    /// </summary>
    private void UpdateFingerprintVisibility()
    {
        if (lerpAlpha <= desiredEndLerpAlpha)
        {
            lerpAlpha += opacityLerpRate;

            fingerprintEndColor.a = lerpAlpha;
            
            fingerprintObjectMeshRenderer.material.color = fingerprintEndColor;
        }
        else
        {
            // This branch repeats every frame until the networked FinishVisibilityLerp clears the
            // flag. Non-master clients wait for that telegram from the master.
            lerpCompleteAudioSource.Play();
            
            fingerprintEndColor.a = lerpAlpha;

            if (PhotonNetwork.IsMasterClient)
            {
                FinishVisibilityLerpNetworked(fingerprintEndColor.r, fingerprintEndColor.g, fingerprintEndColor.b, fingerprintEndColor.a);
            }
        }
    }
    #endregion
}
