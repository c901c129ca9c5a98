/*
 * Moves any collider tagged "Player" that enters this trigger to the destination's world position.
 */
using UnityEngine;

public class TeleportOnEnter : MonoBehaviour
{
    public Transform destination;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            other.transform.position = destination.position;
        }
    }
}
