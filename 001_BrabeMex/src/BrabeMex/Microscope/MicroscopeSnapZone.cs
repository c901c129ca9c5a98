/*
 * Holds slides still in a trigger zone by freezing their rigidbodies. Trigger events keep a list
 * of SnappableToMicroscope bodies inside. When nothing is snapped, each frame freezes the first
 * unheld networked one, or failing that the first unheld plain one. A snapped object is released
 * when it is picked up, or, once an exit has started the cooldown, when it is no longer in the
 * list. The snapped and unsnapped events fire on each change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Misc;

namespace BrabeMex.Microscope
{
    public class MicroscopeSnapZone : MonoBehaviour
    {
        public SnappableToMicroscope currSnapped;
        public UnityEvent snapped, unsnapped;

        /// <summary>
        /// This is a list rather than a set, so a body with several colliders is added once per
        /// collider. It counts as inside until all of them have exited.
        /// </summary>
        private readonly List<SnappableToMicroscope> _snappableStack = new List<SnappableToMicroscope>();

        /// <summary>
        /// It starts at -10, outside the unsnap window, so no timed unsnap occurs before the first
        /// exit. An exit sets it to 0.5, and it stops counting down once it reaches zero or below,
        /// where it then stays.
        /// </summary>
        private float _cooldown = -10;
        
        private void Update()
        {
            if (_cooldown > 0) _cooldown -= Time.deltaTime;

            // if there is something snapped, and it's being held, unsnap it.
            if (currSnapped)
            {
                if (currSnapped.grabbableNetworked)
                {
                    if (currSnapped.grabbableNetworked.IsHeldNetworked ||
                        (_cooldown.IsWithin(-5, 0) && !_snappableStack.Contains(currSnapped)))
                    {
                        UnSnap();
                    }
                }
                else if (currSnapped.grabbable.IsHeld() || (_cooldown.IsWithin(-5, 0) && !_snappableStack.Contains(currSnapped)))
                {
                    UnSnap();
                }
            }

            // if there is stuff in the on microscope collider but there's nothing snapped to the microscope, snap the first unheld one
            else if (_snappableStack.Count > 0)
            {
                // get the first unheld networked thing
                foreach (var snappable in _snappableStack.Where(snappable =>
                             snappable.grabbableNetworked && !snappable.grabbableNetworked.IsHeldNetworked))
                {
                    currSnapped = snappable;
                    currSnapped.grabbableNetworked.GetGrabbable.body.constraints = RigidbodyConstraints.FreezeAll;
                    snapped.Invoke();
                    break;
                }

                // there were no networked grabbables to snap, try any unheld one
                if (currSnapped) return;
                foreach (var snappable in _snappableStack
                             .Where(snappable => !snappable.grabbableNetworked && !snappable.grabbable.IsHeld()))
                {
                    currSnapped = snappable;
                    currSnapped.grabbable.body.constraints = RigidbodyConstraints.FreezeAll;
                    snapped.Invoke();
                    break;
                }
            }
        }

        private void UnSnap()
        {
            // Constraints are cleared to None, not restored, so any constraints the body had
            // before freezing are lost.
            currSnapped.grabbable.body.constraints = RigidbodyConstraints.None;
            currSnapped = null;
            unsnapped.Invoke();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.attachedRigidbody) return;

            var snappable = other.attachedRigidbody.GetComponent<SnappableToMicroscope>();
            if (!snappable) return;

            _snappableStack.Add(snappable);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.attachedRigidbody) return;

            var snappable = other.attachedRigidbody.GetComponent<SnappableToMicroscope>();
            if (!snappable) return;

            _snappableStack.Remove(snappable);
            // Any exit restarts the cooldown, which re-checks whether the snapped slide is still
            // inside.
            _cooldown = .5f;
        }
    }
}
