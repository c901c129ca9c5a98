/*
 * On the master client only, resets the items through the stored ResetPrefab reference and logs
 * the section load.
 */
using UnityEngine;
using Photon.Pun;

public class SimulationSection : MonoBehaviour
{
    private ResetPrefab resetPrefab;

    private void EnterSection()
    {
        if (!PhotonNetwork.IsMasterClient) { return; }

        // Reset all of the items
        resetPrefab.ResetObject();

        Debug.Log("Load Section");
    }
}
