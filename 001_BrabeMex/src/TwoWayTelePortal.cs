using UnityEngine;

/// <summary>
/// <see cref="TelePortalBase"/> variant with two destinations — the trigger picks
/// whichever side of the portal the player is currently closer to and ships them to
/// the other, so stepping in either direction flips them to the opposite spot.
/// </summary>
public class TwoWayTelePortal : TelePortalBase
{
    [SerializeField] Transform destinationA;
    [SerializeField] Transform destinationB;

    protected override Transform GetTeleportDestination()
    {
        // Pick the destination FARTHER from the player so the portal reliably flips them
        // to the opposite side.
        Vector3 playerPos = LocalPlayerManager.GetInstance.aHPlayer.transform.position;
        // With the player beside A, distToA is small, so B is returned; equal distances also
        // return B.
        float distToA = Vector3.Distance(playerPos, destinationA.position);
        float distToB = Vector3.Distance(playerPos, destinationB.position);

        return distToA > distToB ? destinationA : destinationB;
    }
}
