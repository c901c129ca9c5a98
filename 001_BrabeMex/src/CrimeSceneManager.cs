/*
 * Hands the crime scene asset set in the Inspector to the tool spawn manager when Start runs.
 */
using UnityEngine;

public class CrimeSceneManager : MonoBehaviour
{
    [SerializeField]
    private CrimeSceneSO currentCrimeScene;

    [SerializeField]
    private ForensicsToolSpawnManager toolSpawnManager;

    private void Start()
    {
        toolSpawnManager.currentCrimeScene = currentCrimeScene;
    }
}
