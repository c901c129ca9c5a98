using System;
using UnityEngine;

/// <summary>
/// Used for having randomized hazards in certain template scenario parts.
/// Put the directly children of the hazards in the hazardsets array. 
/// </summary>
public class RandomizationManager : MonoBehaviour
{
    public GameObject[] HazardSets;

    private void Awake()
    {
        // Range(1, 100) returns 1 to 99, so the modulo is slightly uneven unless Length divides
        // 99. An empty array throws. The other sets are not deactivated.
        int RandomVal = UnityEngine.Random.Range(1, 100) % HazardSets.Length;
        HazardSets[RandomVal].SetActive(true);
    }
}
