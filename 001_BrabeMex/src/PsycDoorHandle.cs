/*
 * Lets physics move a door once a collider tagged Hand enters this trigger; nothing here makes it
 * kinematic again.
 */
using UnityEngine;

public class PsycDoorHandle : MonoBehaviour
{
    [SerializeField] private Rigidbody door;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Hand"))
        {
            door.isKinematic = false;
        }
    }
}
