/*
 * Sets up fingerprint surfaces once at scene start. It can randomly activate some of the listed
 * dustable surfaces, can remove each surface's camera UI child, and always destroys the object
 * holding the spawn transforms.
 */
using System.Collections.Generic;
using UnityEngine;

public class FingerprintSpawnRandomizer : MonoBehaviour
{
    [SerializeField] private bool randomize;
    [SerializeField] private bool deleteUI;
    
    [SerializeField] private DustableFingerprintSurface[] allFingerprintSurfaces;

    [SerializeField] private List<Transform> allPossibleFingerprintSpawnTransforms;

    [SerializeField] private GameObject fingerprintSpawnTransformsParent;
    
    private void Start()
    {
        if (randomize)
        {
            RandomizeFingerprintSpawns();
        }

        if (deleteUI)
        {
            foreach (DustableFingerprintSurface dustableFingerprintSurface in allFingerprintSurfaces)
            {
                // Relies on the camera UI being the third child (index 2); any other layout logs
                // an error and leaves the child in place.
                if (dustableFingerprintSurface.transform.GetChild(2).name == "Camera UI")
                {
                    Destroy(dustableFingerprintSurface.transform.GetChild(2).gameObject);
                }
                else
                {
                    Debug.LogError("Cannot delete Camera UI child of fingerprint because it is in the wrong place!");
                }
            }
        }
        
        // Runs whether or not randomizing happened.
        Destroy(fingerprintSpawnTransformsParent);
    }

    private void RandomizeFingerprintSpawns()
    {
        // Each surface is activated when its roll is at or below 0.8, which is about 80% of the
        // rolled range.
        float numberRequired = .8f;

        foreach (DustableFingerprintSurface dustableFingerprintSurface in allFingerprintSurfaces)
        {
                // For example, a roll of 0.63 activates the surface and a roll of 0.91 leaves it
                // as it was. Surfaces are only ever switched on here, never off.
                float randomNumber = Random.Range(.001f, 1.00001f);

                if (randomNumber <= numberRequired)
                {
                    dustableFingerprintSurface.gameObject.SetActive(true);
                }
                
        }
    }
}
