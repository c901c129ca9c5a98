/*
 * Moves each listed Transform back to the pose of the Transform at the same index in ResetPoints,
 * in world space or local space. Optionally, the matching Rigidbody at that index is made
 * kinematic with zero velocity during the move and then given back its earlier kinematic state.
 * ResetAllObjects runs only when the list lengths match and, if RequireMaster is set, when the
 * local Photon player is the master client.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;

public class VXRL_ResetObjects : MonoBehaviour
{
    public List<Transform> objectsToReset = new List<Transform>();
    public List<Transform> ResetPoints = new List<Transform>();
    public bool ResetRigidbodies = false;
    public bool RequireMaster = true;

    public List<Rigidbody> rigidBodies = new List<Rigidbody>();

    /// <summary>
    /// When local is true, it copies local position and rotation, which match the reset point's
    /// world pose only when both share the same parent space.
    /// </summary>
    public void ResetAllObjects(bool local)
    {
        if (objectsToReset.Count != ResetPoints.Count)
        {
            Debug.LogError("THE LIST LENGTHS MUST BE THE SAME");
            return;
        }

        // The Rigidbody list length is checked only when ResetRigidbodies is set. Otherwise that
        // list is ignored.
        if (objectsToReset.Count != rigidBodies.Count && ResetRigidbodies)
        {
            Debug.LogError("THE RB LIST LENGTHS MUST BE THE SAME");
            return;
        }

        // This check only decides whether the moves run on this client. The method itself sends
        // nothing over the network.
        if (!PhotonNetwork.LocalPlayer.IsMasterClient && RequireMaster)
        {
            Debug.LogError("YOU AIN'T THE MASTER");
            return;
        }


        int index = 0;
        foreach (Transform t in objectsToReset)
        {
            bool State = false;
            if (ResetRigidbodies)
            {
                // Saved before forcing kinematic, so a body that was already kinematic stays
                // kinematic afterwards.
                State = rigidBodies[index].isKinematic;
                // Given zero velocity before it turns kinematic for the teleport (a kinematic body
                // ignores it), so it does not keep its old motion; the original state is then restored.
                rigidBodies[index].linearVelocity = Vector3.zero;
                rigidBodies[index].isKinematic = true;
            }

            if (local)
            {
                t.localPosition = ResetPoints[index].localPosition;
                t.localRotation = ResetPoints[index].localRotation;
            }
            else
            {
                t.position = ResetPoints[index].position;
                t.rotation = ResetPoints[index].rotation;
            }
            if (ResetRigidbodies)
            {
                rigidBodies[index].isKinematic = State;
            }

            // The index stays in step with the foreach, so each object pairs with the point and
            // body at the same position.
            index++;
        }
    }
}
