/*
 * Teleports the local player to the given transform's position and rotation.
 */
using UnityEngine;

public class RespawnPlayer : MonoBehaviour
{
    public void Respawn(Transform endTransfrom)
    {
        LocalPlayerManager.GetInstance.ManualTeleportPlayer
            (endTransfrom.position, endTransfrom.rotation);
    }
}
