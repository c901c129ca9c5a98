/*
 * Moves the player rig straight away, with no fade, to this object's position and heading, using
 * the same yaw change and horizontal player-offset correction as Teleport.AttemptTeleport.
 */
using UnityEngine;
using UnityEngine.UI;
public class TeleportPlayerHere : MonoBehaviour
{
    public PlayerRig playerRig;
    
    public void AttemptTeleport()
    {
        Vector3 desiredPosition =  transform.position;
        Quaternion desiredRotation = Quaternion.LookRotation(transform.forward,transform.up);
        
        Quaternion change = desiredRotation * Quaternion.Inverse(playerRig.player.rotation);
        var euler = playerRig.rig.eulerAngles;

        playerRig.rig.eulerAngles = new Vector3(euler.x,
            (change * (playerRig.rig.rotation)).eulerAngles.y,
            playerRig.rig.eulerAngles.z);
        // Computed after the rig's rotation has already been set, so any player position that
        // depends on that rotation is read in its turned state.
        playerRig.rig.position = desiredPosition
                                 - ((new Vector3(
                                     playerRig.player.position.x, 0,
                                     playerRig.player.position.z)
                                     - new Vector3(
                                         playerRig.rig.position.x, 0,
                                         playerRig.rig.position.z)
                                     ));

    }
}
