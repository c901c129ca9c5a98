/*
 * Once started with the flag set, polls every frame until PhotonNetwork.InRoom is true, then logs
 * and deactivates its own GameObject. Clearing the flag leaves it active.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

public class DeactivateAfterPhotonConnect : MonoBehaviour
{
    [SerializeField] private bool disableAfterConnectedToPhoton = true;

    private void Start()
    {
        if (disableAfterConnectedToPhoton)
        {
            StartCoroutine(DeactivateAfterWait());
        }
    }

    IEnumerator DeactivateAfterWait()
    {
        while (!PhotonNetwork.InRoom)
        {
            yield return null;
        }
        Debug.LogError("DISABLING: " + this);
        this.gameObject.SetActive(false);
    }
}
