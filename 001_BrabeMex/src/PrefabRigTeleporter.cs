using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// On enable, moves the local player to teleportLocation, only when a player already exists at that
/// moment.
/// </summary>
public class PrefabRigTeleporter : MonoBehaviour
{
    [SerializeField] private Transform teleportLocation;

    private void OnEnable()
    {
        if (LocalPlayerManager.GetInstance.aHPlayer != null)
        {
            StartCoroutine(TeleportPlayer());
        }

    }

    /// <summary>
    /// Teleports the player to the assigned teleport location after 4 frames.
    /// </summary>
    /// <returns></returns>
    public IEnumerator TeleportPlayer()
    {
        Debug.Log("Teleport player: " + gameObject + ", Position: " + teleportLocation.position);
        //wait 4 frames to ensure auto hands is initiated
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        //teleport player to the assigned location
        LocalPlayerManager.GetInstance.ManualTeleportPlayer(teleportLocation.position, teleportLocation.rotation);
        Debug.Log("finish teleporing player: " + gameObject);

        yield return null;
    }
}
