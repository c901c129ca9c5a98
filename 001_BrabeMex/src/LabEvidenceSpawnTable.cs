/*
 * Lays out the lab copies of an evidence box's items on this table and makes them spin until
 * picked up. SetEvidence moves each item not flagged dontShowInLab to its spawn point, parents it
 * here, makes it kinematic, activates it and adds a RotateTransform. The first grab broadcasts the
 * item's PhotonView ID to all clients, and each one destroys the spinner and drops the grab
 * handler.
 */
using Autohand;
using Newtonsoft.Json;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class LabEvidenceSpawnTable : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField]
    private ForensicsEvidenceBox respectiveEvidenceBox;

    [SerializeField]
    private Transform[] spawnPoints;

    public void SetEvidence()
    {
        for (int i = 0; i < respectiveEvidenceBox.evidenceInBox.Count; i++)
        {
            if (!respectiveEvidenceBox.evidenceInBox[i].dontShowInLab)
            {
                var incomingEvidenceObj = respectiveEvidenceBox.evidenceInBox[i].gameObject;
                var grabComponent = incomingEvidenceObj.GetComponent<Grabbable>();

                // Spawn point i pairs with evidence index i, so hidden items leave their point
                // empty and spawnPoints needs at least as many entries as the box holds.
                incomingEvidenceObj.transform.position = spawnPoints[i].position;
                incomingEvidenceObj.transform.rotation = Quaternion.identity;
                incomingEvidenceObj.transform.parent = transform;

                incomingEvidenceObj.GetComponent<Rigidbody>().isKinematic = true;
                incomingEvidenceObj.SetActive(true);
                incomingEvidenceObj.AddComponent<RotateTransform>().Speed.y = 30f;
                grabComponent.OnGrabEvent += RemoveRotateTransformNetworked;
            }
        }
    }

    private void RemoveRotateTransformNetworked(Hand hand, Grabbable grabbable)
    {
        photonView.SendTelegram("RemoveRotateTransform", RpcTarget.All, grabbable.gameObject.GetPhotonView().ViewID);
    }

    private void RemoveRotateTransform(int viewID)
    {
        var grabbableObj = PhotonView.Find(viewID).gameObject;
        if (grabbableObj.GetComponent<RotateTransform>())
        {
            Destroy(grabbableObj.GetComponent<RotateTransform>());
        }

        grabbableObj.GetComponent<Grabbable>().OnGrabEvent -= RemoveRotateTransformNetworked;
    }

    public void LazyRegister()
    {
        Telegram.Register<int>("RemoveRotateTransform", photonView, RemoveRotateTransform);
    }
}
