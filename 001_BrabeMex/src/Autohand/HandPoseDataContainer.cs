/*
 * Stores a recorded hand pose for each side, either in local serialized fields or through an
 * optional scriptable asset. SaveHandPose captures a hand's pose relative to this transform, and
 * SetHandPose applies the stored local pose back to a hand. GetHandPoseData hands out a reference
 * to the scriptable's data when one is assigned, and to the local fields otherwise. The per-side
 * Set flags gate applying, upgrading and drawing a pose.
 */
using UnityEngine;

namespace Autohand
{
    public class HandPoseDataContainer : MonoBehaviour
    {
        [AutoHeader("Auto Hand Pose")]
        public bool ignoreMe;
        [HideInInspector, SerializeField] public HandPoseData rightPose;
        [HideInInspector] public bool rightPoseSet;
        [HideInInspector, SerializeField] public HandPoseData leftPose;
        [HideInInspector] public bool leftPoseSet;
        public int poseIndex = 0;
        [Tooltip("Purely for organizational purposes in the editor")]
        public string poseName = "";
        [HideInInspector, Tooltip("Scriptable options NOT REQUIRED (will be saved locally instead if empty) -> Create scriptable throught [Auto Hand/Custom Pose]")]
        public HandPoseScriptable poseScriptable;


        /// <summary>
        /// True when either side has its flag set, has position data, and reports its own data as
        /// deprecated.
        /// </summary>
        public bool isDataDepricated
        {
            get
            {
                var leftPoseSetAndHasData = rightPoseSet && rightPose.posePositions.Length > 0;
                var rightPoseSetAndHasData = leftPoseSet && leftPose.posePositions.Length > 0;
                var rightPoseNewData = !rightPose.isDataDeprecated;
                var leftPoseNewData = !leftPose.isDataDeprecated;
                return (leftPoseSetAndHasData && !rightPoseNewData) || (rightPoseSetAndHasData && !leftPoseNewData);
            }
        }

        /// <summary>
        /// Upgrades only the pose for the hand's side, and only if that side's flag is set;
        /// otherwise it does nothing.
        /// </summary>
        public void UpdateDepricatedData(Hand hand)
        {
            if (hand.left && leftPoseSet)
                leftPose.UpdateDepricatedData(hand, transform);
            else if (!hand.left && rightPoseSet)
                rightPose.UpdateDepricatedData(hand, transform);
        }

        public virtual void SaveHandPose(Hand hand)
        {
            if (hand.left)
                leftPose = new HandPoseData(hand, transform);
            else if (!hand.left)
                rightPose = new HandPoseData(hand, transform);
        }

        /// <summary>
        /// Returns by ref, so callers can edit the stored pose in place; an assigned scriptable
        /// takes priority over the local fields.
        /// </summary>
        public virtual ref HandPoseData GetHandPoseData(bool left)
        {
            if (poseScriptable != null)
                return ref left ? ref poseScriptable.leftPose : ref poseScriptable.rightPose;

            return ref left ? ref leftPose : ref rightPose;
        }

        /// <summary>
        /// Reads only the local fields, never the scriptable, and returns without change when the
        /// hand's side has no pose set.
        /// </summary>
        public void SetHandPose(Hand hand)
        {
            HandPoseData data;
            //Data to use
            if (hand.left && leftPoseSet)
                data = leftPose;
            else if (!hand.left && rightPoseSet)
                data = rightPose;
            else
                return;

            data.SetPose(hand, transform);
        }

        /// <summary>
        /// A saved scriptable side answers true; otherwise this falls back to the local flag, so an
        /// unsaved scriptable side does not hide a local pose.
        /// </summary>
        public bool HasPose(bool left)
        {
            if (poseScriptable)
            {
                bool poseSaved = left ? poseScriptable.leftSaved : poseScriptable.rightSaved;
                if (poseSaved)
                    return left ? poseScriptable.leftSaved : poseScriptable.rightSaved;
            }

            return left ? leftPoseSet : rightPoseSet;
        }


        protected virtual void OnDrawGizmosSelected()
        {
            Transform grab = null;
            // Only a GrabbablePose passes its own transform to the gizmo; any other container
            // passes null.
            if (this is GrabbablePose) grab = transform;

            // The right pose is drawn only at pose index 0, while the left pose is drawn at any
            // index.
            if (rightPoseSet && poseIndex == 0)
                GrabbablePoseGizmo.DrawHandGizmo(rightPose, grab, Color.blue / 2);
            if (leftPoseSet)
                GrabbablePoseGizmo.DrawHandGizmo(leftPose, grab, Color.red / 2);

        }
    }
}
