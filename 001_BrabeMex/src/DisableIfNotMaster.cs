/*
 * Waits until Photon is connected, in a room and knows its master client, then deactivates this
 * GameObject on every client but the master.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

// disables the gameObject if the local PhotonNetwork is not the master

public class DisableIfNotMaster : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(DisableIfNotMasterCoroutine());
    }

    IEnumerator DisableIfNotMasterCoroutine()
    {
        yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady);
        yield return new WaitUntil(() => PhotonNetwork.InRoom);
        yield return new WaitUntil(() => PhotonNetwork.MasterClient != null);

        // Runs once; nothing here re-enables the object later.
        if (!PhotonNetwork.IsMasterClient)
        {
            gameObject.SetActive(false);
        }
    }

}
