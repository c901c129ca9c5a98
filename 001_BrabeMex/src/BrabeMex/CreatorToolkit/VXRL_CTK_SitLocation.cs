/*
 * Spawns the VXRLSitTrigger prefab from CreatorToolkitLinks as a child of this object and
 * configures it with the chosen exit sides and a box size built from the inspector width and
 * depth. The prefab is instantiated inside the InitializeUnderSafetyParent callback. An instance
 * that lacks VXRLSitTrigger is destroyed again.
 */
using System;
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// Seat trigger. Makes sitting possible at this object.
    /// Spawns the sit trigger at startup, sized by Size X and Size Z. Allows you to adjust the exit side (front, back, left, right) of the seat.
    /// </summary>
    public class VXRL_CTK_SitLocation : CreatorToolkitBehaviour
    {
        /// <summary>
        /// Flags, so sides combine bitwise: the default Front | Left | Right is 1 + 4 + 8 = 13, and
        /// None (0) selects no exit side.
        /// </summary>
        [Flags]
        public enum SeatExit
        {
            None = 0,
            Front = 1 << 0,
            Back = 1 << 1,
            Left = 1 << 2,
            Right = 1 << 3
        }

        [SerializeField]
        private float sizeX = 0.44f;

        [SerializeField]
        private float sizeZ = 0.4f;

        [SerializeField]
        private SeatExit exitSides = SeatExit.Front | SeatExit.Left | SeatExit.Right;

        public override int InitializationOrder => 200;

        protected override void OnInitializeToolkit()
        {
            CreatorToolkitLinks links = CreatorToolkitLinks.Load();
            GameObject sitTriggerPrefab = links != null ? links.SitTriggerPrefab : null;

            if (sitTriggerPrefab == null)
            {
                Debug.LogError("Creator Toolkit could not find the VXRLSitTrigger prefab.", this);
                return;
            }

            CreatorToolkitInitialization.InitializeUnderSafetyParent(transform, safetyParent =>
            {
                GameObject trigger = Instantiate(sitTriggerPrefab, transform.position + transform.up * 0.001f, transform.rotation, transform);

                if (!trigger.TryGetComponent(out VXRLSitTrigger sitTrigger))
                {
                    Debug.LogError("VXRLSitTrigger prefab is missing its VXRLSitTrigger component.", this);
                    Destroy(trigger);
                    return;
                }

                // sizeX and sizeZ pass straight through, and the Y size is fixed at 0.2; the
                // defaults give (0.44, 0.2, 0.4).
                sitTrigger.SetUpForCreatorToolkit(new Vector3(sizeX, 0.2f, sizeZ), exitSides);
            });
        }
    }
}
