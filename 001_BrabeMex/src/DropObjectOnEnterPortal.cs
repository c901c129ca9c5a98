/*
 * When the AutohandTeleporter on this object starts a teleport, forces both hands of the
 * AutoHandPlayer instance cached in Start to release whatever they hold.
 */
using Autohand;
using UnityEngine;

[RequireComponent(typeof(AutohandTeleporter))]
public class DropObjectOnEnterPortal : MonoBehaviour
{
    private AutohandTeleporter teleporter;
    private AutoHandPlayer player;

    private void Awake()
    {
        teleporter = GetComponent<AutohandTeleporter>();
    }
    private void Start()
    {
        teleporter.onStartTeleport += DropObjects;
        teleporter.onFinishTeleport += ReturnAbilityToGrab;
        
        player = AutoHandPlayer.Instance;
    }
    
    void DropObjects()
    {
        player.handLeft.ForceReleaseGrab();
        player.handRight.ForceReleaseGrab();
    }

    void ReturnAbilityToGrab()
    {
        
    }
}
