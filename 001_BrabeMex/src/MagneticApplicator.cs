/*
 * Handles a held magnetic applicator that picks up powder and dusts fingerprint surfaces, with
 * each step sent to all clients by telegram. Touching a FingerprintPowder-tagged object while
 * empty makes SetPowderOnApplicator run everywhere, which starts the powder's flight to the tip;
 * the powder then calls EnablePowderOnApplicator. Touching a FingerprintSurface-tagged object
 * while loaded runs BeginPowderLerp on that surface, and the owner leaving the surface runs
 * EndPowderLerp.
 */
using TelegramSystem;
using UnityEngine;
using Autohand;
using Photon.Pun;
using BrabeMex.Misc;

public class MagneticApplicator : MonoBehaviour, ILazyTelegram
{
    [SerializeField] private TriggerDelegateObject trigger;

    [SerializeField] private GameObject magnetizedPowderObject;
    
    [SerializeField] private Transform tipOfApplicator;
    
    [SerializeField] private AudioSource powderCollectAudioSource;

    public ParticleSystem powderParticles;
    
    public bool usesCustomPowderColor { get; set; }
    
    private MeshRenderer magnetizedPowderMeshRenderer;
    
    /// <summary>
    /// Decides which tag an entering object must have: powder when empty, fingerprint surface when
    /// loaded.
    /// </summary>
    private bool isPowderOnApplicator = false;

    /// <summary>
    /// Filled in Start from this object's own components.
    /// </summary>
    [HideInInspector]public PhotonView photonView;

    [HideInInspector]public Grabbable grabComponent;

    private void Start()
    {
        trigger.OnTriggerEnterEvent += ParseTriggerEnterObj;
        trigger.OnTriggerExitEvent += ParseTriggerExitObj;

        magnetizedPowderMeshRenderer = magnetizedPowderObject.GetComponent<MeshRenderer>();

        photonView = GetComponent<PhotonView>();
        grabComponent = GetComponent<Grabbable>();
    }

    // Called from OnTriggerEnter from physics event, parses appropriate enter action based on object that was entered, or returns
    private void ParseTriggerEnterObj(Collider other)
    {
        // Only a loaded applicator that is currently held starts dusting.
        if (isPowderOnApplicator && other.gameObject.IsTaggedAs("FingerprintSurface"))
        {
            if (grabComponent.IsHeld())
            {
                BeginPowderLerpNetworked(other.gameObject.GetPhotonView().ViewID);
            }
        }
        else if (!isPowderOnApplicator && other.gameObject.IsTaggedAs("FingerprintPowder"))
        {
            if (grabComponent.IsHeld())
            {
                // Uses the attached rigidbody's object, so the powder's PhotonView is found even
                // when the collider sits on a child.
                SetPowderOnApplicatorNetworked(other.attachedRigidbody.gameObject.GetPhotonView().ViewID);
            }
        }
    }

    private void BeginPowderLerpNetworked(int fingerprintView)
    {
        photonView.SendTelegram("BeginPowderLerp", RpcTarget.All, fingerprintView);
    }
    
    /// <summary>
    /// Runs on every client and looks up the surface by its PhotonView ID.
    /// </summary>
    private void BeginPowderLerp(int fingerprintView)
    {
        DustableFingerprintSurface fingerprintSurface = PhotonView
            .Find(fingerprintView).GetComponent<DustableFingerprintSurface>();

        // Surfaces that are already ready for collection are left alone.
        if (!fingerprintSurface.isFingerprintReadyForCollection)
        {
            fingerprintSurface.setMagneticApplicator = this;

            if (usesCustomPowderColor)
            {
                fingerprintSurface.EnablePowderLerp(magnetizedPowderMeshRenderer.material.color);
            }
            else
            {
                // Without a custom powder color the surface is dusted in black.
                fingerprintSurface.EnablePowderLerp(Color.black);
            }
        }
    }

    private void SetPowderOnApplicatorNetworked(int powderView)
    {
        photonView.SendTelegram("SetPowderOnApplicator", RpcTarget.All, powderView);
    }
    
    private void SetPowderOnApplicator(int powderView)
    {
        powderCollectAudioSource.Play();
        
        FingerprintPowder fingerprintPowder = PhotonView.Find(powderView).GetComponent<FingerprintPowder>();

        // The applicator is recolored only for powders marked with a custom color.
        if (fingerprintPowder.usesCustomColor)
        {
            SetPowderOnApplicatorColor(fingerprintPowder.customColor);
        }
        
        // The back-reference must be set before MagnetizePowder, because the powder calls
        // EnablePowderOnApplicator on it when it arrives.
        fingerprintPowder.setMagneticApplicator = this;
        
        fingerprintPowder.MagnetizePowder(tipOfApplicator);

        // Set right away on every client, although the powder visual appears on the tip only when
        // the flight ends.
        isPowderOnApplicator = true;
    }

    private void ParseTriggerExitObj(Collider other)
    {
        // Only the owner of the applicator's PhotonView sends the end message. Entering a surface
        // instead depends on whether the applicator is held.
        if (other.gameObject.IsTaggedAs("FingerprintSurface") && photonView.IsMine)
        {
            EndPowderLerpNetworked(other.gameObject.GetPhotonView().ViewID);
        }
    }
    
    private void EndPowderLerpNetworked(int fingerprintView)
    {
        photonView.SendTelegram("EndPowderLerp", RpcTarget.All, fingerprintView);
    }
    
    private void EndPowderLerp(int fingerprintView)
    {
        PhotonView.Find(fingerprintView).GetComponent<DustableFingerprintSurface>().DisablePowderLerp();
    }

    /// <summary>
    /// Called by FingerprintPowder when its flight reaches the tip.
    /// </summary>
    public void EnablePowderOnApplicator() => magnetizedPowderObject.SetActive(true);
    
    /// <summary>
    /// Clears the loaded state so the next powder can be picked up.
    /// </summary>
    public void DisablePowderOnApplicator()
    {
        isPowderOnApplicator = false;
        
        magnetizedPowderObject.SetActive(false);
    }

    private void SetPowderOnApplicatorColor(Color newColor)
    {
        // Colors a new copy of the current material and matches the particles' start color to it.
        Material newMaterial = new Material(magnetizedPowderMeshRenderer.material);
        newMaterial.color = newColor;
        magnetizedPowderMeshRenderer.material = newMaterial;

        ParticleSystem.MainModule mainModule = powderParticles.main;

        mainModule.startColor = newColor;

        // Nothing in this class sets it back, so later dusting uses the renderer's color instead
        // of black.
        usesCustomPowderColor = true;
    }
    
    /// <summary>
    /// These names must match the strings passed to SendTelegram.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register<int>("SetPowderOnApplicator", photonView, SetPowderOnApplicator);
        Telegram.Register<int>("BeginPowderLerp", photonView, BeginPowderLerp);
        Telegram.Register<int>("EndPowderLerp", photonView, EndPowderLerp);
    }
}
