/*
 * Teleports the local player to teleport_to's position and rotation when a collider tagged Player
 * enters this trigger.
 */
using Autohand;
using UnityEngine;

public class PlayerTeleporter : MonoBehaviour
{
    [SerializeField]
    private Transform teleport_to;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            LocalPlayerManager.GetInstance.ManualTeleportPlayer(teleport_to.position, teleport_to.rotation);
        }
    }

    private void Transition()
    {
    }
}
