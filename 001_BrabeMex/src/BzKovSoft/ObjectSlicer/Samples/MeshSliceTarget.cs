using BzKovSoft.ObjectSlicer;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BzKovSoft.ObjectSlicer.Samples
{
    [DisallowMultipleComponent]
    public class MeshSliceTarget : MonoBehaviour
    {
        private IBzMeshSlicer _sliceableAsync;

        // Here we have assigned the unity event
        public UnityEvent onSlice;

        private void Start()
        {
            _sliceableAsync = GetComponentInParent<IBzMeshSlicer>();
        }
        private void OnTriggerEnter(Collider other)
        {
            // Only knife colliders slice, and each knife entry starts its own slice.
            var knife = other.gameObject.GetComponent<BzKnife>();
            if (knife == null)
                return;

            StartCoroutine(Slice(knife));
        }

        private IEnumerator Slice(BzKnife knife)
        {
            // Deferred one frame, the latest GetCollisionPoint may be called after OnTriggerEnter.
            yield return null;
            var slicablePlane = GetCollisionPoint(knife);
            // The cross vector of knife move vector and the blade vector will be perpendicular to the cutting direction
            var cutDirection = Vector3.Cross(knife.MoveDirection, knife.BladeDirection);
            var plane = new Plane(cutDirection, slicablePlane);
            // Without a slicer in the parents nothing is cut, yet onSlice still fires.
            if (_sliceableAsync != null)
                _sliceableAsync.SliceAsync(plane);

            // Here we invoke the unity event after it has been registered
            onSlice?.Invoke();
        }
        /// <summary>
        /// Must call this function no later than 1 frame after OnTriggerEnter was called.
        /// </summary>
        private Vector3 GetCollisionPoint(BzKnife knife)
        {
            // Gives the nearest point on the blade line to this object. For example, origin
            // (0,0,0), blade along x and object at (2,1,0) gives (2,0,0).
            var direction = Vector3.Project(transform.position - knife.Origin, knife.BladeDirection);
            return knife.Origin + direction;
        }
    }
}
