/*
 * Splits a cube into eight half-sized networked copies of itself. Break asks the master client, by
 * telegram, to instantiate eight copies from the pool entry that Awake registered under this
 * object's name plus view ID. For each copy the master broadcasts its index and view ID, and each
 * receiver places, scales and launches that piece, then hides the original. Each piece is a copy
 * carrying this component, so it can break again.
 */
using System;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class CubeBreakNetworked : MonoBehaviourPun, ILazyTelegram
{
    public float force = 10f;

    [SerializeField]
    private GameObject prefab;

    /// <summary>
    /// These are the centers of the eight octants of a unit cube in local space. Index i picks the
    /// corner each piece moves to and is pushed toward.
    /// </summary>
    private Vector3[] offsets = new Vector3[8]
    {
        new Vector3(0.25f, 0.25f, 0.25f),
        new Vector3(-0.25f, 0.25f, 0.25f),
        new Vector3(0.25f, 0.25f, -0.25f),
        new Vector3(-0.25f, 0.25f, -0.25f),
        new Vector3(0.25f, -0.25f, 0.25f),
        new Vector3(-0.25f, -0.25f, 0.25f),
        new Vector3(0.25f, -0.25f, -0.25f),
        new Vector3(-0.25f, -0.25f, -0.25f)
    };

    private int randID;

    [Button("Break")]
    private void Test()
    {
        Break();
    }

    private void Awake()
    {
        randID = UnityEngine.Random.Range(1, 10000);
        // Each instance registers under its own name plus view ID, so a cube's pieces are copies
        // of that cube.
        PhotonNetwork.PrefabPool.RegisterPrefab(
            $"{gameObject.name}{gameObject.GetPhotonView().ViewID}",
            gameObject
        );
    }

    [ContextMenu("Break")]
    public void Break()
    {
        MasterClientInstantiateNetworked();
    }

    private void MasterClientInstantiateNetworked()
    {
        photonView.SendTelegram(
            nameof(MasterClientInstantiate),
            PhotonNetwork.MasterClient,
            Array.Empty<object>()
        );
    }

    private void MasterClientInstantiate()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            for (int i = 0; i < 8; i++)
            {
                var networkedSpawnedObject = PhotonNetwork.Instantiate(
                    $"{gameObject.name}{gameObject.GetPhotonView().ViewID}",
                    transform.position,
                    transform.rotation
                );
                var spawnedViewID = networkedSpawnedObject.GetPhotonView().ViewID;
                InitializeSmallerCubeNetworked(i, spawnedViewID);
            }
        }
    }

    private void InitializeSmallerCubeNetworked(int i, int viewID)
    {
        photonView.SendTelegram(nameof(InitializeSmallerCube), RpcTarget.All, i, viewID);
    }

    private void InitializeSmallerCube(int i, int viewID)
    {
        GameObject tempCube = PhotonView.Find(viewID).gameObject;
        foreach (FixedJoint component in tempCube.GetComponents<FixedJoint>())
        {
            Destroy(component);
        }
        try
        {
            // Parenting first makes the offset below apply in the original's local space, so the
            // offset scales and turns with the cube before the piece is unparented.
            tempCube.transform.parent = transform;
        }
        catch
        {
        }
        tempCube.transform.localPosition += offsets[i];
        tempCube.transform.parent = null;
        tempCube.transform.localScale = transform.localScale / 2f;
        tempCube.layer = LayerMask.NameToLayer(Autohand.Hand.grabbableLayerNameDefault);
        Rigidbody pieceRigidbody = tempCube.GetComponent<Rigidbody>();
        pieceRigidbody.ResetCenterOfMass();
        pieceRigidbody.ResetInertiaTensor();
        pieceRigidbody.linearVelocity = GetComponent<Rigidbody>().linearVelocity;
        // Example: with force 10, offsets[i] has length about 0.433, so each piece gets an impulse
        // of about 4.33 along its rotated corner direction.
        pieceRigidbody.AddForce(transform.rotation * (offsets[i] * force), ForceMode.Impulse);
        pieceRigidbody.AddTorque(
            transform.rotation
                * (offsets[i] * force + Vector3.one * (UnityEngine.Random.value / 200f)),
            ForceMode.Impulse
        );
        pieceRigidbody.mass /= 2f;
        tempCube.GetComponent<Autohand.Grabbable>().jointBreakForce /= 2f;
        // Example: a cube of scale 0.1 breaks into pieces of 0.05, and those break into 0.025,
        // which is below 0.03 and so becomes single-hand only.
        if (tempCube.transform.localScale.x < 0.03f)
        {
            tempCube.GetComponent<Autohand.Grabbable>().singleHandOnly = true;
        }
        gameObject.SetActive(value: false);
    }

    public void LazyRegister()
    {
        Telegram.Register(nameof(InitializeSmallerCube), photonView, (Action<int, int>)InitializeSmallerCube);
        Telegram.Register(
            nameof(MasterClientInstantiate),
            photonView,
            (Action)MasterClientInstantiate
        );
    }
}
