/*
 * Forwards each manual teleport request to the matching static XR_Manual_Teleport method, passing
 * the target Transform unchanged, so a scene reference to this component can trigger it.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

public class TeleportPlayer : MonoBehaviour
{
    /// <summary>
    /// Reference to Autohand Teleporter script
    /// </summary>
    [SerializeField]
    Teleporter teleporter;

    public void ManualTeleportVRBooster(Transform Point)
    {
        XR_Manual_Teleport.ManualTeleportPlayer(Point);
    }

    /// <summary>
    /// Same forwarding as ManualTeleportVRBooster, but it calls the WithRotation variant.
    /// </summary>
    public void ManualTeleportWithRotationVRBooster(Transform Point)
    {
        XR_Manual_Teleport.ManualTeleportPlayerWithRotation(Point);
    }
}
