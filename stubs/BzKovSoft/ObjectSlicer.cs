// Stands in for BzKovSoft Object Slicer's knife and slicer interface (BzKovSoft.ObjectSlicer): the knife reports its
// origin, blade direction and last movement direction; no mesh is sliced here.
using UnityEngine;

namespace BzKovSoft.ObjectSlicer
{
    public interface IBzMeshSlicer
    {
        void SliceAsync(Plane plane);
    }

    public class BzKnife : MonoBehaviour
    {
        public Vector3 bladeDirection = Vector3.forward;
        Vector3 lastPosition;

        public Vector3 Origin => transform.position;
        public Vector3 BladeDirection => transform.rotation * bladeDirection.normalized;
        public Vector3 MoveDirection { get; private set; }

        void Start() => lastPosition = transform.position;

        void Update()
        {
            var delta = transform.position - lastPosition;
            if (delta != Vector3.zero) MoveDirection = delta.normalized;
            lastPosition = transform.position;
        }
    }
}
