/*
 * Bundles the per-concern save points for one GameObject: animator state, local transform,
 * rigidbody motion and active flag. The constructor creates a part only when the object has the
 * matching component and leaves the others null. Each public call forwards to the parts that
 * exist, in the fixed order animator, transform, rigidbody, active. Callers take a snapshot with
 * SetSavePoint and later roll back with ResetToSavePoint.
 */
using UnityEngine;

namespace ObjectReset
{
    /// <summary>
    /// A save point for objects that need to be reset
    /// </summary>
    public class SavePoint : BaseSavePoint
    {
        /// <summary>
        /// Null when the object had no such component at construction. Components added later are
        /// not picked up.
        /// </summary>
        AnimatorSavePoint AnimatorSP;
        TransformSavePoint TransformSP;
        RigidbodySavePoint RigidBodySP;
        ActiveSavePoint ActiveSP;

        GameObject TargetObject;

        /// <summary>
        /// Calls each part, skipping the Animator and Rigidbody parts when the object lacks those
        /// components.
        /// </summary>
        public override void Clear() {
            if (AnimatorSP != null)
                AnimatorSP.Clear();
            TransformSP.Clear();
            if (RigidBodySP != null)
                RigidBodySP.Clear();
            ActiveSP.Clear();
        }
        /// <summary>
        /// The animator part captures nothing until this runs, so call it before the first
        /// ResetToSavePoint.
        /// </summary>
        public override void SetSavePoint() {
            if(AnimatorSP != null)
                AnimatorSP.SetSavePoint();
            if (TransformSP != null)
                TransformSP.SetSavePoint();
            if (RigidBodySP != null)
                RigidBodySP.SetSavePoint();
            if (ActiveSP != null)
                ActiveSP.SetSavePoint();
        }
        /// <summary>
        /// The active flag is restored last, after the component-level parts.
        /// </summary>
        public override void ResetToSavePoint() {
            if (AnimatorSP != null)
                AnimatorSP.ResetToSavePoint();
            if (TransformSP != null)
                TransformSP.ResetToSavePoint();
            if (RigidBodySP != null)
                RigidBodySP.ResetToSavePoint();
            if(ActiveSP != null)
                ActiveSP.ResetToSavePoint();
        }

        public SavePoint(GameObject gameObject)
        {
            // Example: a prop with a Rigidbody but no Animator gets transform, rigidbody and
            // active parts only.
            AnimatorSP = (gameObject.GetComponent<Animator>() != null) ? new AnimatorSavePoint(gameObject.GetComponent<Animator>()) : null;
            // Every GameObject has a Transform, so this part is created for any object.
            TransformSP = (gameObject.GetComponent<Transform>() != null) ? new TransformSavePoint(gameObject.transform) : null;
            RigidBodySP = (gameObject.GetComponent<Rigidbody>() != null) ? new RigidbodySavePoint(gameObject.GetComponent<Rigidbody>()) : null;
            ActiveSP = (gameObject != null) ? new ActiveSavePoint(gameObject) : null;
        }
    }
}
