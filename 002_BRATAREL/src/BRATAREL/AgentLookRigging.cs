/*
 * Drives head, neck and upper-chest aiming through Animation Rigging. Once the avatar exists, a
 * coroutine resolves each configured humanoid bone, adds a RigBuilder to the Animator's object,
 * and creates one MultiAimConstraint per bone under a new Rig, all aiming at the damped follower
 * created by the base class. Retargeting only moves that follower, and each frame the whole rig's
 * weight is scaled by how far the follower is from the conversation target and whether that target
 * is in front. Disabling or destroying the component tears the rig down and clears both state
 * flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace BRATAREL
{
    /// <summary>
    /// Per-bone aim settings; limits, offset and active axes go into that bone's
    /// MultiAimConstraint, and weight becomes its constraint weight.
    /// </summary>
    [System.Serializable]
    public class LookBone
    {
        public HumanBodyBones bone;
        [Range(0f, 1f)] public float weight = 1f;
        public Vector2 limits = new Vector2(-15, 15);
        public Vector3 offset = Vector3.zero;
        public AxisConstraints activeAxes = new AxisConstraints { x = true, y = true, z = true };
    }

    public partial class AgentLookRigging : AgentLookBehavior
    {
        /// <summary>
        /// List order matters: index i matches boneTransforms[i], constraints[i] and entry i passed
        /// to UpdateConstraintWeights. The defaults give the head the most weight and the upper
        /// chest the least.
        /// </summary>
        [Header("Bone Configuration")]
        [SerializeField] private List<LookBone> lookBones = new List<LookBone>
        {
            new LookBone
            {
                bone = HumanBodyBones.Head,
                weight = 1f,
                limits = new Vector2(-15, 15),
            },
            new LookBone
            {
                bone = HumanBodyBones.Neck,
                weight = 0.7f,
                limits = new Vector2(-30, 30),
            },
            new LookBone
            {
                bone = HumanBodyBones.UpperChest,
                weight = 0.4f,
                limits = new Vector2(-15, 15),
            }
        };

        private Rig lookRig;
        private RigBuilder rigBuilder;
        private List<MultiAimConstraint> constraints = new List<MultiAimConstraint>();
        private List<Transform> boneTransforms = new List<Transform>();
        /// <summary>
        /// isInitializing keeps a second coroutine from starting while one is still waiting.
        /// </summary>
        private bool isInitializing = false;
        /// <summary>
        /// Hides the inherited isInitialized: here it tracks rig construction, while the base
        /// Update reads the inherited flag set by base.Initialize.
        /// </summary>
        private bool isInitialized = false;

        public override void Initialize(Agent agent)
        {
            base.Initialize(agent);
            // A repeat call still rebinds the target and creates new look objects in
            // base.Initialize, but it builds no second rig.
            if (!isInitializing && !isInitialized)
            {
                isInitializing = true;
                StartCoroutine(InitializeLookRigging());
            }
        }

        private void OnDestroy()
        {
            CleanupRigging();
        }

        private void OnDisable()
        {
            CleanupRigging();
        }

        private void CleanupRigging()
        {
            if (lookRig != null)
            {
                // Destroy is deferred and meant for play mode; edit-mode teardown needs
                // DestroyImmediate.
                if (Application.isPlaying)
                {
                    Destroy(lookRig.gameObject);
                }
                else
                {
                    DestroyImmediate(lookRig.gameObject);
                }
                lookRig = null;
            }

            if (rigBuilder != null)
            {
                if (Application.isPlaying)
                {
                    Destroy(rigBuilder);
                }
                else
                {
                    DestroyImmediate(rigBuilder);
                }
                rigBuilder = null;
            }

            constraints.Clear();
            boneTransforms.Clear();
            isInitializing = false;
            isInitialized = false;
        }

        private IEnumerator InitializeLookRigging()
        {
            // Wait until target is set and ready
            yield return new WaitUntil(() => Application.isPlaying &&
                                             target != null &&
                                             target.avatarRoot != null &&
                                             target.avatarRoot.childCount > 0);

            if (target == null || target.GetAnimator == null)
            {
                Debug.LogWarning("Animator not found during look rigging initialization");
                isInitializing = false;
                yield break;
            }

            // Get bone transforms
            boneTransforms.Clear();
            // A missing bone aborts the whole setup with both flags false, so a later Initialize
            // can try again.
            foreach (var lookBone in lookBones)
            {
                var boneTransform = target.GetAnimator.GetBoneTransform(lookBone.bone);
                if (boneTransform == null)
                {
                    Debug.LogWarning($"Could not find bone {lookBone.bone} in avatar");
                    isInitializing = false;
                    yield break;
                }
                boneTransforms.Add(boneTransform);
            }

            // Create rig builder
            if (target.GetAnimator.gameObject != null)
            {
                // RigBuilder needs an Animator on the same object.
                rigBuilder = target.GetAnimator.gameObject.AddComponent<RigBuilder>();
            }
            else
            {
                Debug.LogWarning("Animator GameObject was destroyed during look rigging initialization");
                isInitializing = false;
                yield break;
            }

            // Create rig layer
            lookRig = new GameObject("LookRig").AddComponent<Rig>();
            // Parenting under the Animator places the rig inside the hierarchy the RigBuilder
            // evaluates, and the zeroed local pose keeps it aligned with that object.
            lookRig.transform.SetParent(target.GetAnimator.transform);
            lookRig.transform.localPosition = Vector3.zero;
            lookRig.transform.localRotation = Quaternion.identity;

            // Create constraints for each bone
            constraints.Clear();
            for (int i = 0; i < lookBones.Count; i++)
            {
                var constraint = CreateConstraint(
                    lookRig.transform,
                    $"{lookBones[i].bone}Constraint",
                    boneTransforms[i],
                    lookBones[i].weight,
                    lookBones[i].limits,
                    lookBones[i].offset,
                    lookBones[i].activeAxes
                );
                constraints.Add(constraint);
            }

            // Add rig to builder
            if (rigBuilder != null)
            {
                rigBuilder.layers.Add(new RigLayer(lookRig));

                // Force a rebuild of the RigBuilder
                rigBuilder.enabled = false;
                rigBuilder.enabled = true;
                rigBuilder.Build();
            }

            isInitializing = false;
            isInitialized = true;
        }

        /// <summary>
        /// Every constraint uses the same follower as its only source, so moving the follower turns
        /// all bones together; maintainOffset keeps each bone's rest rotation relative to the aim.
        /// </summary>
        private MultiAimConstraint CreateConstraint(Transform parent, string name, Transform bone, float weight, Vector2 limits, Vector3 offset, AxisConstraints activeAxes)
        {
            var constraintObj = new GameObject(name);
            constraintObj.transform.SetParent(parent);

            var constraint = constraintObj.AddComponent<MultiAimConstraint>();
            constraint.data = new MultiAimConstraintData
            {
                constrainedObject = bone,
                sourceObjects = new WeightedTransformArray
                {
                    new WeightedTransform(lookTarget.transform, 1f)
                },
                aimAxis = MultiAimConstraintData.Axis.Z,     // Aim +Z
                upAxis = MultiAimConstraintData.Axis.Y,      // Up faces +Y
                constrainedXAxis = activeAxes.x,
                constrainedYAxis = activeAxes.y,
                constrainedZAxis = activeAxes.z,
                worldUpAxis = MultiAimConstraintData.Axis.Y,
                worldUpType = MultiAimConstraintData.WorldUpType.None,
                maintainOffset = true,
                offset = offset,
                limits = limits
            };
            constraint.weight = weight;

            return constraint;
        }

        protected override void UpdateLookWeight(Vector3 agentPosition, Vector3 targetPosition, Vector3 agentForward)
        {
            // The rig is built a few frames after Initialize, and Update runs during that time.
            if (lookRig == null) return;

            Vector3 dirToTarget = (targetPosition - agentPosition).normalized;
            float dot = Vector3.Dot(agentForward, dirToTarget);
            float distance = Vector3.Distance(lookTarget.transform.position, targetPosition);

            // Falls off linearly once the follower is within 1 unit of the target position, e.g.
            // 0.4 units gives 0.4, while 1 unit or more gives 1.
            float dotWeight = Mathf.Clamp(distance, 0f, 1f);
            // Maps the facing dot from -1..1 onto 0.1..1: a target straight ahead gives 1, one to
            // the side 0.55, one directly behind 0.1.
            float yawWeight = Mathf.Lerp(0.1f, 1f, (dot + 1f) * 0.5f);

            // E.g. with the follower 0.5 units off and the target to the side, the whole rig
            // weighs 0.5 times 0.55, which is 0.275.
            lookRig.weight = dotWeight * yawWeight;
        }

        /// <summary>
        /// Sets each bone constraint's weight from the list, by index, and keeps it for a later
        /// rebuild; entries past the last bone are ignored.
        /// </summary>
        public override void UpdateConstraintWeights(List<float> weights)
        {
            if (weights == null) return;
            for (int i = 0; i < weights.Count && i < lookBones.Count; i++)
            {
                // E.g. weights of 0.5 and 2 set the head to 0.5 and the neck to 1 after clamping,
                // and leave the upper chest unchanged.
                lookBones[i].weight = Mathf.Clamp01(weights[i]);
                if (i < constraints.Count && constraints[i] != null)
                {
                    constraints[i].weight = lookBones[i].weight;
                }
            }
        }

        /// <summary>
        /// Constraints keep aiming at the follower, so the bones ease toward the new target at the
        /// follower's Damping rate.
        /// </summary>
        protected override void OnSetLookTarget(Transform target)
        {
            if (lookTarget != null)
            {
                lookTarget.Target = target ?? defaultLookTransform;
            }
        }
    }

}
