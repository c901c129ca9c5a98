/*
 * Moves the assigned object to the world position of the teleport transform on each call.
 */
using UnityEngine;

public class SimpleForceTeleport : MonoBehaviour
{
    [SerializeField] private Transform teleport;
    [SerializeField] private GameObject item;

    public void TeleportObject()
    {
        item.transform.position = teleport.position;
    }
}
