using System;
using Photon.Pun;
using UnityEngine;

public class RemoveDuplicates : MonoBehaviourPun
{
    [SerializeField]
    private Component TypeToLookFor;

    private void OnEnable()
    {
        // The type is taken from the referenced component to find every live component of the
        // referenced component's type.
        foreach (Component c in FindObjectsByType(TypeToLookFor.GetType(), FindObjectsSortMode.None))
        {
            // Scanning ends as soon as the referenced component's own object turns up, so only
            // objects found before it are removed.
            if (c.gameObject == TypeToLookFor.gameObject)
                return;
            // When networked, this object's own view is destroyed rather than the duplicate found.
            if (photonView && PhotonNetwork.IsConnectedAndReady)
                PhotonNetwork.Destroy(photonView);
            else
                Destroy(c.gameObject);
        }

        return;
    }

    private void Update()
    {
    }
}
