/*
 * Handles collision entry with an empty body, so collisions run nothing here.
 */
using UnityEngine;

public class IgnoreCollision : MonoBehaviour
{
    public void OnCollisionEnter(Collision collision)
    {
    }
}
