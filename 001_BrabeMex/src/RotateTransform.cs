/*
 * Spins this object in local space at Speed degrees per second per axis; the default turns 20
 * degrees a second about Y.
 */
using UnityEngine;

public class RotateTransform : MonoBehaviour
{
    public Vector3 Speed = new(0f, 20f, 0f);

    void Update()
    {
        transform.Rotate(Time.deltaTime * Speed);
    }
}
