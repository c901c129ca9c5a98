/*
 * Remembers its world position at start and returns there on respawn; rotation is untouched.
 */
using UnityEngine;

public class OriginObject : MonoBehaviour
{
    private Vector3 initialPos;

    private void Start()
    {
        initialPos = this.transform.position;
    }

    public void RespawnObject()
    {
        this.transform.position = initialPos;
    }
}
