using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace BrabeMex.NewAI
{
    public partial class AiAppearance
    {
        // One aim constraint of the look rig: turns a bone toward the look point with the given
        // weight, up to limitDegrees either way. The bone's aim and up axes are the ones closest to
        // the stage's forward and up in its rest pose (or its current pose when the rest pose does
        // not name it).
        private void AddAim(Transform rig, string name, Transform bone, Dictionary<string, Quaternion> rest, float weight, float limitDegrees)
        {
            if (bone == null)
            {
                return;
            }
            Quaternion posed = bone.localRotation;
            if (rest.TryGetValue(bone.name, out Quaternion restRotation))
            {
                bone.localRotation = restRotation;
            }
            Transform stage = Facing;
            MultiAimConstraintData.Axis aim = ClosestAxis(bone.InverseTransformDirection(stage.forward), -1);
            MultiAimConstraintData.Axis up = ClosestAxis(bone.InverseTransformDirection(stage.up), (int)aim / 2);
            bone.localRotation = posed;

            var constraintObject = new GameObject(name);
            constraintObject.transform.SetParent(rig, false);
            var constraint = constraintObject.AddComponent<MultiAimConstraint>();
            var sources = new WeightedTransformArray();
            sources.Add(new WeightedTransform(lookPoint, 1f));
            constraint.data = new MultiAimConstraintData
            {
                constrainedObject = bone,
                sourceObjects = sources,
                aimAxis = aim,
                upAxis = up,
                constrainedXAxis = true,
                constrainedYAxis = true,
                constrainedZAxis = true,
                limits = new Vector2(-limitDegrees, limitDegrees)
            };
            constraint.weight = weight;
        }
    }
}
