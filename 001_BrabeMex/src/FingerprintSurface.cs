/*
 * Base class for surfaces where a hidden fingerprint fades into view. Start copies the fingerprint
 * material, sets its alpha to 0 and hides the object. ActivateVisibilityLerp shows the object and
 * starts the fade, which Update advances every frame until the alpha passes 1.
 * FinishVisibilityLerp, reached through the "FinishVisibilityLerp" telegram registered in
 * LazyRegister, applies a final color, marks the print ready and raises OnFingerprintFinishLerp.
 */
using System;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public abstract class FingerprintSurface : MonoBehaviourPun, ILazyTelegram
{
    public delegate void OnFingerprintFinishLerpDelegate();

    #region Lerp Variables

    public OnFingerprintFinishLerpDelegate OnFingerprintFinishLerp;
    public OnFingerprintFinishLerpDelegate OnFingerprintBeginLerp;
    
    [Header("FingerprintCardInfo")] 
    public string caseNumber;
    public string houseAddress;
    public string locationOfPrint;

    /// <summary>
    /// Set when a fade finishes. MagneticApplicator.BeginPowderLerp skips surfaces where this is
    /// already true.
    /// </summary>
    public bool isFingerprintReadyForCollection { get; protected set; }

    public GameObject fingerprintObject;
    public Transform tapePlaceOffset;

    protected bool isLerpingFingerprintVisibility;

    public MeshFilter fingerprintObjectMeshFilter;
    public MeshRenderer fingerprintObjectMeshRenderer;
    /// <summary>
    /// Captured in Awake, before any Start runs.
    /// </summary>
    public Mesh originalFingerprintMesh;
    protected Material fingerprintObjectMaterialCopy;

    [SerializeField] protected GameObject fingerprintCameraUIObject;
    /// <summary>
    /// Keeps its serialized or previous value; Start does not reset it.
    /// </summary>
    public float lerpAlpha;
    /// <summary>
    /// Added once per frame and not scaled by time, so the fade length depends on frame rate. A
    /// rate of 0.02 from 0 takes about 51 frames.
    /// </summary>
    [SerializeField] protected float opacityLerpRate;
    /// <summary>
    /// Working color whose alpha is rewritten on every fade step.
    /// </summary>
    protected Color newColor;

    // Testing variables
    protected float testStartSeconds;
    protected float testEndSeconds;
    #endregion

    #region Unity Methods

    private void Awake()
    { 
        originalFingerprintMesh = fingerprintObjectMeshFilter.sharedMesh;
    }
    
    protected virtual void Start()
    {
        fingerprintObjectMeshRenderer = fingerprintObject.GetComponent<MeshRenderer>();
        
        // Copy of same material assigned to fingerprint
        fingerprintObjectMaterialCopy = new Material(fingerprintObjectMeshRenderer.material);

        // Using the copy means alpha changes affect only this fingerprint's renderer.
        fingerprintObjectMeshRenderer.material = fingerprintObjectMaterialCopy;

        fingerprintObjectMeshRenderer.material.color = new Color(fingerprintObjectMaterialCopy.color.r, fingerprintObjectMaterialCopy.color.g,
            fingerprintObjectMaterialCopy.color.b, 0);

        // Keeps the copied RGB with alpha 0 as the starting point for the fade.
        newColor = fingerprintObjectMeshRenderer.material.color;
        
        fingerprintObject.SetActive(false);
    }

    protected virtual void Update()
    {
        if (isLerpingFingerprintVisibility)
        {
            UpdateFingerprintVisibility();
        }
    }
    
    #endregion
    
    #region Lerp Methods

    private void UpdateFingerprintVisibility()
    {
        // With a rate of 0.25 from 0, the alpha goes 0.25, 0.5, 0.75, 1 and then 1.25, because 1
        // still passes the check. The next frame takes the else branch.
        if (lerpAlpha <= 1)
        {
            lerpAlpha += opacityLerpRate;

            newColor.a = lerpAlpha;
            
            fingerprintObjectMeshRenderer.material.color = newColor;
        }
        else
        {
            newColor.a = lerpAlpha;
            
            lerpAlpha = 1;
            
            fingerprintObjectMeshRenderer.material.color = newColor;
    
            // This path marks the print ready but does not raise OnFingerprintFinishLerp; only
            // FinishVisibilityLerp does that.
            isFingerprintReadyForCollection = true;
            
            isLerpingFingerprintVisibility = false;
        }
    }

    /// <summary>
    /// Also registered as the "ActivateVisibilityLerp" telegram.
    /// </summary>
    public void ActivateVisibilityLerp()
    {
        isLerpingFingerprintVisibility = true;

        if (fingerprintCameraUIObject)
        {
            fingerprintCameraUIObject.SetActive(false);
        }

        fingerprintObject.SetActive(true);

        testStartSeconds = DateTime.Now.Second;
        
        OnFingerprintBeginLerp?.Invoke();
    }

    /// <summary>
    /// Keeps lerpAlpha, so a later ActivateVisibilityLerp continues from the same alpha.
    /// </summary>
    public void PauseVisibilityLerp() => isLerpingFingerprintVisibility = false;

    protected void FinishVisibilityLerpNetworked(float r, float g, float b, float a)
    {
        // Sent with RpcTarget.AllBuffered, so the final color is delivered on every client through
        // the registered handler.
        photonView.SendTelegram("FinishVisibilityLerp", RpcTarget.AllBuffered, r, g, b, a);
    }
    
    protected virtual void FinishVisibilityLerp(float r, float g, float b, float a)
    {
        // This local variable hides the newColor field, which stays unchanged.
        Color newColor = new Color(r, g, b, a);
        
        if (fingerprintCameraUIObject)
        {
            fingerprintCameraUIObject.SetActive(false);
        }

        lerpAlpha = 1;
        
        fingerprintObjectMeshRenderer.material.color = newColor;
    
        isFingerprintReadyForCollection = true;
            
        isLerpingFingerprintVisibility = false;
        
        OnFingerprintFinishLerp?.Invoke();
    }
    #endregion

    #region RPC Methods
    public void LazyRegister()
    {
        // These names must match the strings passed to SendTelegram.
        Telegram.Register("ActivateVisibilityLerp", photonView, ActivateVisibilityLerp);
        Telegram.Register<float, float, float, float>("FinishVisibilityLerp", photonView, FinishVisibilityLerp);
    }
    #endregion
}
