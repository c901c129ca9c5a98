/*
 * Syncs the active state of a child object through its parent PhotonView. The writing side sends
 * activeSelf on each serialization, and readers apply the received value with SetActive. A
 * one-time check requires the component to sit on a different transform than the PhotonView; if
 * that check fails, serialization is skipped.
 */
using Photon.Pun;
using UnityEngine;

public class PhotonActiveObjectView : MonoBehaviourPun, IPunObservable
{
    private bool hasChecked;
    private bool disabled;

    private void Start()
    {
        if (hasChecked)
            return;

        if (photonView == null || photonView.transform.Equals(transform))
        {
            Debug.LogError("PhotonActiveObjectView only works if it is a child of its PhotonView");
            disabled = true;
        }

        hasChecked = true;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Serialization can arrive before Start has run, so the placement check is forced here
        // first.
        if (!hasChecked)
            Start();

        if (disabled)
            return;

        if (stream.IsWriting)
        {
            stream.SendNext(gameObject.activeSelf);
            return;
        }

        gameObject.SetActive((bool)stream.ReceiveNext());
    }
}
