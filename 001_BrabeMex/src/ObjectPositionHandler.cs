/*
 * Records the starting world position and rotation of each listed transform. On reset, each active
 * object is handed to the master client's network ownership and then tweened back to its recorded
 * pose. PositionRotation is the stored pose pair.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

[Serializable]
public struct PositionRotation
{
    public Vector3 position;
    public Quaternion rotation;

    public PositionRotation(Vector3 pos, Quaternion rot)
    {
        position = pos;
        rotation = rot;
    }
}

public class ObjectPositionHandler : MonoBehaviour
{
    public List<Transform> ObjectsToHandle = new List<Transform>();
    /// <summary>
    /// This is filled once in Start, so a transform added to the list after that has no entry and
    /// logs a warning on reset.
    /// </summary>
    private Dictionary<Transform, PositionRotation> HandledObjects = new Dictionary<Transform, PositionRotation>();

    void Start()
    {
        foreach (Transform t in ObjectsToHandle)
        {
            HandledObjects.Add(t, new PositionRotation
            {
                position = t.position,
                rotation = t.rotation
            });
        }
    }

    public void ResetPositionAndRotationOfActiveObjects()
    {
        foreach (Transform t in ObjectsToHandle.FindAll(t => t.gameObject.activeInHierarchy))
        {
            if (HandledObjects.TryGetValue(t, out PositionRotation posRot))
            {
                t.gameObject.GetPhotonView().TransferOwnership(PhotonNetwork.MasterClient);

                // The move takes a random 0.5 to 1 seconds with an ease-in-back curve, so objects
                // arrive at staggered times, while the rotation always takes 0.5 seconds.
                LeanTween.move(t.gameObject, posRot.position, UnityEngine.Random.Range(0.5f, 1f)).setEaseInBack();
                LeanTween.rotate(t.gameObject, posRot.rotation.eulerAngles, 0.5f);
            }
            else
            {
                Debug.LogWarning($"Failure to Reset Position of Object: Object wasn't found in the list.");
            }
        }
    }
}
