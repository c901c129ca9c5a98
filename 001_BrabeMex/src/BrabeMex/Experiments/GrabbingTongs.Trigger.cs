/*
 * Runs the tongs' grab as a coroutine in three stages: a sphere query picks a body, a takeover
 * moves it under attachTransform, and a per-frame wait ends by restoring it. _objectHeld and
 * _grabbedObject carry that state across frames and are cleared at the end, so a new grab can
 * start only after the last one has finished.
 */
using System.Collections;
using System.Linq;
using BrabeMex.Misc;
using UnityEngine;

namespace BrabeMex.Experiments
{
    public partial class GrabbingTongs
    {
        // While the trigger is held, picks up the first tagged networked object within radius of the
        // raycast point and carries it at the attach point; letting go hands it back to its parent.
        private IEnumerator OnTrigger()
        {
            // _objectHeld stops a second coroutine from grabbing while one already holds an
            // object.
            if (!_triggerHeld || _objectHeld)
                yield break;

            // The hit count never exceeds the length of _results, so colliders beyond the buffer
            // are not seen.
            var count = Physics.OverlapSphereNonAlloc(raycastTransform.position, radius, _results);
            for (var i = 0; i < count && !_grabbedObject; i++)
            {
                var body = _results[i].attachedRigidbody;
                if (!body || body == _rb)
                    continue;
                // A null or empty checkTags accepts any body; otherwise one matching tag is
                // enough.
                if (checkTags != null && checkTags.Length > 0 && !checkTags.Any(t => body.gameObject.IsTaggedAs(t)))
                    continue;
                _grabbedObject = body.GetComponent<GrabbableNetworkController>();
            }

            if (!_grabbedObject)
                yield break;

            _objectHeld = true;
            _grabbedObject.ControlObjectXRTool(_grabbedObject.GetGrabbable);
            var held = _grabbedObject.transform;
            _grabbedObjectOriginalParent = held.parent;
            // Parenting keeps the world pose, then the zeroed local position snaps the object onto
            // the attach point.
            held.SetParent(attachTransform, true);
            held.localPosition = Vector3.zero;
            if (copyRotation)
                held.localRotation = Quaternion.identity;

            // A destroyed object also ends the wait, since Unity treats it as false.
            while (_triggerHeld && _grabbedObject)
                yield return null;

            if (_grabbedObject)
            {
                _grabbedObject.transform.SetParent(_grabbedObjectOriginalParent, true);
                _grabbedObject.ReleaseObjectXRTool(_grabbedObject.GetGrabbable);
            }
            _grabbedObject = null;
            _objectHeld = false;
        }
    }
}
