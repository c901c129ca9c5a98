/*
 * When randomizeEvidence is set, Start gathers every ForensicsPhysicalEvidence in the scene once.
 * It keeps only those marked isRandomizable and asks each kept one to RandomizeSpawn. With the
 * flag off, nothing is searched or moved.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvidenceRandomizer : MonoBehaviour
{
    private ForensicsPhysicalEvidence[] allEvidenceInScene;
    [SerializeField] private bool randomizeEvidence;
    private List<ForensicsPhysicalEvidence> randomizableEvidenceInScene = new List<ForensicsPhysicalEvidence>();

    private void Start()
    {
        if (randomizeEvidence)
        {
            // FindObjectsSortMode.None skips sorting, so the order of the RandomizeSpawn calls is
            // not fixed.
            allEvidenceInScene = FindObjectsByType<ForensicsPhysicalEvidence>(FindObjectsSortMode.None);
            foreach (var evidence in allEvidenceInScene)
            {
                if (evidence.isRandomizable)
                {
                    randomizableEvidenceInScene.Add(evidence);
                }
            }
            RandomizeAllEvidence();
        }
    }

    private void RandomizeAllEvidence()
    {
        foreach (var evidence in randomizableEvidenceInScene)
        {
            evidence.RandomizeSpawn();
        }
    }
}
