/*
 * Reacts to planes newly reported by the ARPlaneManager on the same object. An added plane whose
 * classification equals FloorClassification has its GameObject deactivated. Planes whose
 * classification is listed in VolumeClassifications are looked up for a
 * VXRL_Mixed_Reality_Volume_Visual component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

[RequireComponent(typeof(ARPlaneManager))]
public class VXRL_MixedReality_PlanesManager : MonoBehaviour
{
    ARPlaneManager planeManager;

    [Header("This disables the specified plane")]
    public PlaneClassification FloorClassification;

    [Header("This creates extra colliders to turn a Plane into a Volume")]
    public List<PlaneClassification> VolumeClassifications;

    void OnEnable()
    {
        planeManager = GetComponent<ARPlaneManager>();
        planeManager.planesChanged += PlaneManager_planesChanged;
    }

    private void PlaneManager_planesChanged(ARPlanesChangedEventArgs obj)
    {
        // Only added planes are examined, so a plane whose classification changes in a later
        // update is not revisited.
        foreach (ARPlane plane in obj.added)
        {
            if (plane.classification == FloorClassification)
            {
                plane.gameObject.SetActive(false);
            }

            foreach (PlaneClassification planeClass in VolumeClassifications)
            {
                if (plane.classification == planeClass)
                {
                    plane.TryGetComponent(out VXRL_Mixed_Reality_Volume_Visual volume);
                }
            }
        }
    }
}
