/*
 * A state object that runs its onEnter and onExit events when told, and on entry can move the
 * local player to its own transform.
 */
using UnityEngine;
using UnityEngine.Events;

public class RpgState : MonoBehaviour
{
    [SerializeField] 
    private bool teleportPlayer;
    
    [SerializeField]
    private UnityEvent onEnter;
    [SerializeField]
    private UnityEvent onExit;

    public void OnEnter()
    {
        onEnter.Invoke();
        // Entries within the first second after the level loads never teleport the player.
        if (teleportPlayer && Time.timeSinceLevelLoad > 1)
        {
            LocalPlayerManager.GetInstance.ManualTeleportPlayer(transform);
        }
    }
    
    public void OnExit()
    {
        onExit.Invoke();
    }
}
