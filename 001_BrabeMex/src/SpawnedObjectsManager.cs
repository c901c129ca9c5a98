/*
 * Counts spawners reporting in through OnObjectSpawned and, once the count equals the number of
 * assigned spawners, starts the delayed active-state change on URRsetActive.
 */
using UnityEngine;

public class SpawnedObjectsManager : MonoBehaviour
{
    [SerializeField] MuseumSpawner[] objectSpawners;
    [SerializeField] VXR.Utilities.SetActiveWithDelay URRsetActive;

    int spawnerReadyCount; 
    // Start is called before the first frame update
    void Start()
    {
        
    }

    void OnObjectSpawned()
    {
        spawnerReadyCount++;

        // With 3 spawners, the third call triggers it; a fourth call makes the count pass the
        // length, so it does not trigger again.
        if (spawnerReadyCount == objectSpawners.Length)
        {
            URRsetActive.RunDeactivateCoroutine();
        }
    }
}
