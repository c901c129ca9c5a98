/*
 * Teleports the local player to a stored or given Transform through the LocalPlayerManager
 * singleton. SetTeleportPoint only stores the point and fires onTeleportPointAssigned, and the
 * inspector button moves the player to the stored point.
 */
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;

public class LessonPlayerMover : MonoBehaviour
{
    public UnityEvent onTeleportPointAssigned;

    public LocalPlayerManager localPlayerManager;

    [SerializeField] private Transform teleportPoint;


    private void Start()
    {
        // Replaces any value assigned in the inspector once Start runs.
        localPlayerManager = LocalPlayerManager.GetInstance;
    }

    [Button]
    public void ManualTeleportPoint()
    {
        MovePlayerTo(teleportPoint);
    }

    public void MovePlayerTo(Transform point)
    {
        Debug.Log("Teleported Player to: " + point);
        localPlayerManager.ManualTeleportPlayer(point);
    }

    public void SetTeleportPoint(Transform transform)
    {
        teleportPoint = transform;
        onTeleportPointAssigned.Invoke();

    }

}
