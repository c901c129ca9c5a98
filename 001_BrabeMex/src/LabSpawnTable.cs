/*
 * Places evidence objects one at a time on the next free spawn point, resets their pose and scale,
 * prepares physical evidence for the lab and sets them spinning; a grab removes the spinner on
 * every client through a telegram.
 */
using Autohand;
using Newtonsoft.Json;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class LabSpawnTable : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField]
    private Transform[] spawnPoints;

    private int spawnIndex;
    public bool isFullOfEvidence { get; set; }

    public void SetEvidence(GameObject incomingEvidenceObj)
    {
        var grabComponent = incomingEvidenceObj.GetComponent<Grabbable>();

        // Callers must check isFullOfEvidence first: once spawnIndex reaches spawnPoints.Length
        // this indexing throws. With three points, the third call sets the flag.
        incomingEvidenceObj.transform.position = spawnPoints[spawnIndex].position;
        incomingEvidenceObj.transform.rotation = Quaternion.identity;
        incomingEvidenceObj.transform.localScale = Vector3.one;
        incomingEvidenceObj.transform.parent = transform;

        incomingEvidenceObj.GetComponent<Rigidbody>().isKinematic = true;

        if (incomingEvidenceObj.GetComponent<ForensicsPhysicalEvidence>())
        {
            incomingEvidenceObj.GetComponent<ForensicsPhysicalEvidence>().InitForLab();
        }
        incomingEvidenceObj.SetActive(true);
        spawnIndex++;

        if (spawnIndex >= spawnPoints.Length)
        {
            isFullOfEvidence = true;
        }

        incomingEvidenceObj.AddComponent<RotateTransform>().Speed.y = 30f;
        // RemoveRotateTransform unsubscribes this again, so later grabs send nothing more.
        grabComponent.OnGrabEvent += RemoveRotateTransformNetworked;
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
