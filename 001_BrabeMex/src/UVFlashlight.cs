/*
 * A flashlight that reveals fingerprints under UV light. While it is on, each frame it checks a
 * small sphere just ahead of the light for colliders tagged FingerprintSurface. Dustable surfaces
 * found there are listed and have their UV overlap turned on once; sprayable ones are listed and
 * marked for emission. When a frame finds no such surface, or the light is turned off, every
 * listed surface is switched back and both lists are cleared. So a surface only resets once the
 * beam has left all surfaces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrabeMex.Misc;

public class UVFlashlight : Flashlight
{
    #region Serialized Fields

    /// <summary>
    /// Distance along this object's forward axis from the light to the sphere centre, e.g. 0.2 puts
    /// the centre 0.2 units ahead.
    /// </summary>
    [SerializeField, Range(0.05f, 3f)] private float sphereDetectionOffset = 0.2f;
    [SerializeField, Range(0.05f, 3f)] private float sphereSize = 0.1f;

    #endregion
    
    private Transform lightTransform;
    
    /// <summary>
    /// The lists hold surfaces already switched on, so repeat hits in later frames do not activate
    /// them again.
    /// </summary>
    private List<DustableFingerprintSurface> dustableFingerprintsHit;
    private List<SprayableFingerprintSurface> sprayableFingerprintsHit;

    private RaycastHit hitObj;
    

    protected override void Start()
    {
        base.Start();
        lightTransform = spotLight.transform;
        dustableFingerprintsHit = new List<DustableFingerprintSurface>();
        sprayableFingerprintsHit = new List<SprayableFingerprintSurface>();
    }
    
    protected override void TurnOn()
    {
        base.TurnOn();
    }
    
    
    protected override void TurnOff()
    {
        base.TurnOff();
        
        foreach (var surfaces in dustableFingerprintsHit)
        {
            surfaces.DeactivateUVOverlap();
        }
        
        foreach (var surfaces in sprayableFingerprintsHit)
        {
            surfaces.isMarkedForEmission = false;
            surfaces.DisableFingerprintEmission();
        }
        
        dustableFingerprintsHit.Clear();
        sprayableFingerprintsHit.Clear();
    }
    private void Update()
    {
        if (flashlightOn)
        {
            UVLightIsHitting();
        }
    }
    
    private void UVLightIsHitting()
    {
        // The sphere is placed from the spotlight's position, but pushed along this object's
        // forward rather than the light's.
        Collider[] hitColliders = Physics.OverlapSphere(lightTransform.position + transform.forward * sphereDetectionOffset, sphereSize);

        bool hitItem = false;
        foreach (var collider in hitColliders)
        {
            if (CheckIfIsHittingFingerprint(collider))
            {
                hitItem = true;
            }
        }
        
        if (!hitItem)
        {
            foreach (var surfaces in dustableFingerprintsHit)
            {
                surfaces.DeactivateUVOverlap();
            }
            
            foreach (var surfaces in sprayableFingerprintsHit)
            {
                surfaces.isMarkedForEmission = false;
                surfaces.DisableFingerprintEmission();
            }
            
            dustableFingerprintsHit.Clear();
            sprayableFingerprintsHit.Clear();
        }
        
    }

    private bool CheckIfIsHittingFingerprint(Collider collider)
    {
        if (collider.gameObject.IsTaggedAs("FingerprintSurface"))
        {
            if (collider.gameObject.GetComponent<DustableFingerprintSurface>())
            {
                DustableFingerprintSurface fingerprintSurface =
                    collider.gameObject.GetComponent<DustableFingerprintSurface>();
                // A dustable surface returns before the sprayable check, so an object carrying
                // both components is treated only as dustable.
                if (!dustableFingerprintsHit.Contains(fingerprintSurface))
                {
                    dustableFingerprintsHit.Add(fingerprintSurface);
                    fingerprintSurface.ActivateUVOverlap();
                }

                return true;
            }

            if (collider.gameObject.GetComponent<SprayableFingerprintSurface>())
            {
                SprayableFingerprintSurface sprayableSurface =
                    collider.gameObject.GetComponent<SprayableFingerprintSurface>();
                if (!sprayableFingerprintsHit.Contains(sprayableSurface))
                {
                    sprayableFingerprintsHit.Add(sprayableSurface);
                    sprayableSurface.isMarkedForEmission = true;
                }

                return true;
            }
        }

        return false;
    }
}
