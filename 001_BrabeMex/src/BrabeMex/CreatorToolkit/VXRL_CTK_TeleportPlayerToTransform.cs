/*
 * Moves the local player to a Transform's position and rotation as read at call time, so a target
 * that has moved sends the player to its current place; the target can be swapped at runtime.
 */
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    [DisallowMultipleComponent]
    public class VXRL_CTK_TeleportPlayerToTransform : CreatorToolkitBehaviour
    {
        [SerializeField] private Transform destination;

        public override int InitializationOrder => CreatorToolkitInitialization.Order.Actions;

        protected override void OnInitializeToolkit()
        {
        }

        public void VXRL_SetDestination(Transform target)
        {
            destination = target;
        }

        /// <summary>
        /// Same rule as the coordinate version: a valid non-local player is ignored, and anything
        /// else teleports the local player.
        /// </summary>
        public void VXRL_TeleportPlayer(PlayerRef player)
        {
            if (!player.IsLocal && player.IsValid)
            {
                return;
            }

            VXRL_TeleportLocalPlayer();
        }

        public void VXRL_TeleportLocalPlayer()
        {
            // With no destination set, or outside play mode, the call does nothing.
            if (!Application.isPlaying || destination == null)
            {
                return;
            }

            LocalPlayerManager manager = LocalPlayerManager.GetInstance;
            if (manager == null)
            {
                return;
            }

            manager.ManualTeleportPlayer(destination.position, destination.rotation);
        }
    }
}
