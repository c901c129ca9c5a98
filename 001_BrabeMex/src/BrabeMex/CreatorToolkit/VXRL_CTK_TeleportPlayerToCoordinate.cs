/*
 * Moves the local player to a stored world position, changing position only; setters let each axis
 * be changed one at a time.
 */
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    [DisallowMultipleComponent]
    public class VXRL_CTK_TeleportPlayerToCoordinate : CreatorToolkitBehaviour
    {
        [SerializeField] private Vector3 destination;

        public override int InitializationOrder => CreatorToolkitInitialization.Order.Actions;

        protected override void OnInitializeToolkit()
        {
        }

        public void VXRL_SetDestinationX(float x) { destination.x = x; }
        public void VXRL_SetDestinationY(float y) { destination.y = y; }
        public void VXRL_SetDestinationZ(float z) { destination.z = z; }

        public void VXRL_TeleportPlayer(PlayerRef player)
        {
            // Returns only for a valid, non-local player; a local player or one that reports
            // invalid teleports the local player.
            if (!player.IsLocal && player.IsValid)
            {
                return;
            }

            VXRL_TeleportLocalPlayer();
        }

        public void VXRL_TeleportLocalPlayer()
        {
            // Outside play mode nothing happens, and a missing manager or teleporter also returns
            // quietly.
            if (!Application.isPlaying)
            {
                return;
            }

            LocalPlayerManager manager = LocalPlayerManager.GetInstance;
            if (manager == null || manager.Teleporter == null)
            {
                return;
            }

            manager.Teleporter.TeleportPlayerPositionOnly(destination);
        }

        /// <summary>
        /// Unity calls this when the component is added or reset, so the destination starts at the
        /// object's own position.
        /// </summary>
        private void Reset()
        {
            destination = transform.position;
        }
    }
}
