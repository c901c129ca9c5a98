/*
 * On every client but the master, deactivates or destroys this object as set in the inspector.
 * Awake runs the check at once if already in a room; otherwise it runs on joining.
 */
using Photon.Pun;
using UnityEngine;

public class KeepOnlyIfHost : MonoBehaviourPunCallbacks
{
    public enum NotHostBehavior { Deactivate, Destroy }

    [SerializeField]
    private NotHostBehavior notHostBehavior;

    private void Awake()
    {
        if (PhotonNetwork.InRoom)
        {
            OnJoinedRoom();
        }
    }

    public override void OnJoinedRoom()
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            switch (notHostBehavior)
            {
                case NotHostBehavior.Deactivate:
                    gameObject.SetActive(false);
                    break;
                case NotHostBehavior.Destroy:
                    Destroy(gameObject);
                    break;
            }
            return;
        }
    }
}
