/*
 * Teleport only logs an error; it moves nothing and raises no onTeleport event.
 */
using UnityEngine;
using UnityEngine.Events;

public class TeleportInstance : MonoBehaviour
{
    [SerializeField]
    private AutohandTeleporter teleporter;
    [SerializeField]
    private Transform destination;

    public UnityEvent onTeleport;

    public void Teleport()
    {
        Debug.LogError("This should not be used anymore. Use official teleportals now");
    }
}
