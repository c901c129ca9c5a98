/*
 * Records and restores a Transform's local position and rotation, so the values are relative to
 * the parent. The constructor captures the current pose, so a reset works even before the first
 * SetSavePoint.
 */
using UnityEngine;
using ObjectReset;
namespace ObjectReset
{
    public class TransformSavePoint : BaseSavePoint
    {
        public Vector3 position;

        public Quaternion rotation;

        public Transform targetTransform;

        /// <summary>
        /// A reset right after Clear moves the object to its parent's origin with no local
        /// rotation.
        /// </summary>
        public override void Clear() {
            position = Vector3.zero;
            rotation = Quaternion.identity;
        }

        public override void SetSavePoint() {
            position = targetTransform.localPosition;
            rotation = targetTransform.localRotation;
        }

        public override void ResetToSavePoint() {
            targetTransform.localPosition = position;
            targetTransform.localRotation = rotation;
        }

        public TransformSavePoint(Transform t)
        {
            targetTransform = t;
            position = targetTransform.localPosition;
            rotation = targetTransform.localRotation;
        }
    }
}
