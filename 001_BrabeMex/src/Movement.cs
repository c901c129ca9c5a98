/*
 * Moves the object each frame by movementVector units per second, independent of frame rate.
 */
using UnityEngine;

public class Movement : MonoBehaviour
{
    public Vector3 movementVector;

    private void Update()
    {
        transform.position += movementVector * Time.deltaTime;
    }
}
