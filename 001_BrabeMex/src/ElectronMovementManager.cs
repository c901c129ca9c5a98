/*
 * Updates each electron once per frame from a single snapshot of all positions taken before any of
 * them moves, so every electron sees the same positions for repulsion; the snapshot array is
 * reallocated only when the electron count changes.
 */
using UnityEngine;

public class ElectronMovementManager : MonoBehaviour
{
    [SerializeField] private ElectronMovement[] electrons;
    private Vector3[] cachedPositions;

    private void Update()
    {
        if (cachedPositions == null || cachedPositions.Length != electrons.Length)
        {
            cachedPositions = new Vector3[electrons.Length];
        }

        for (int i = 0; i < electrons.Length; i++)
        {
            cachedPositions[i] = electrons[i].transform.position;
        }

        for (int i = 0; i < electrons.Length; i++)
        {
            electrons[i].UpdateElectron(cachedPositions, i);
        }
    }
}
