/*
 * Resets the tractor exercise to its starting state. A reset puts every listed ResettableObject
 * back at its stored pose and moves the gear lever's local position. It then waits frame by frame
 * until the tractor reports Park, stops the engine if it is running, dismounts the player to a
 * reset point and raises OnReset. A reset can be started by a click, or from CheckIfShouldReset
 * when a seat is used while the tractor flag is set; that path re-seats the player once the reset
 * finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Pool;
using NaughtyAttributes;
using System.Threading.Tasks;

namespace ElleNix.PelraTec
{
    public class ResetButton : MonoBehaviour
    {
        [SerializeField] private List<ResettableObject> resettables;
        [SerializeField] private UnityEvent OnReset;

        /// <summary>
        /// Set from outside through SetIsOnTractor; only CheckIfShouldReset reads it.
        /// </summary>
        private bool isOnTractor = false;

        public void SetIsOnTractor(bool b)
        {
            isOnTractor = b;
        }

        public void HandleClick()
        {
            BeginResetting();
        }

        /// <summary>
        /// The seat's StartSitting runs only after the whole reset has finished, so the player is
        /// seated after the dismount teleport inside BeginResetting, not before it.
        /// </summary>
        public async void CheckIfShouldReset(VXRLSitTrigger seat)
        {
            if (isOnTractor)
            {
                await BeginResetting();
                seat.StartSitting();
            }
        }

        [SerializeField] TractorControl tractor;
        [SerializeField] Transform gearShift;
        [SerializeField] Transform resetTarget;
        private async Task BeginResetting()
        {
            foreach (ResettableObject o in resettables)
            {
                o.ResetPosition();
            }

            // The lever is placed 0.07 units along its local forward axis; this method never
            // assigns the gear state itself.
            gearShift.localPosition = Vector3.forward * 0.07f;

            // The engine stop below goes through TractorControl.StopEngine, which only switches
            // the engine off while the gear reads Park. Waiting here first keeps that stop from
            // being ignored.
            while (tractor.GetGearState != VehicleController.GearState.Park)
            {
                await Awaitable.NextFrameAsync();
            }

            if (tractor.IsEngineOn)
            {
                tractor.StopEngine();
            }

            // Passing true logs the dismount as a correct one, so a reset adds no dismount penalty
            // to the score.
            tractor.MountDown(resetTarget, true);

            OnReset?.Invoke();
        }

        [Button]
        private void AutoFindResettables()
        {
            // Replaces the inspector list with every active ResettableObject found in the loaded
            // scenes, in no fixed order.
            resettables = new List<ResettableObject>(FindObjectsByType<ResettableObject>(FindObjectsSortMode.None));
        }
    }
}
