/*
 * Abstract look logic for agents: Initialize builds a default look point in front of this object
 * and a damped follower object that chases whichever transform is being looked at. The attention
 * priority manager's target-change event calls SetLookTarget, which falls back to the default
 * point when there is no target. Derived classes redirect the follower in OnSetLookTarget and
 * scale the look effect in UpdateLookWeight, which Update calls every frame once a conversation
 * target exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BRATAREL
{
    public abstract class AgentLookBehavior : AgentBehavior
    {
        /// <summary>
        /// Whatever is assigned in the inspector is replaced by a new object in Initialize.
        /// </summary>
        [Header("Look Target")]
        [SerializeField] protected Transform defaultLookTransform;
        /// <summary>
        /// Must be assigned in the inspector; Initialize subscribes to its priority manager without
        /// a null check.
        /// </summary>
        [SerializeField] protected AgentAttention agentAttention;
        public float lookDamping = 5f;
        protected AIConversationParticipant conversationParticipant;
        protected CW.Common.CwFollow lookTarget;

        public override void Initialize(Agent agent)
        {
            base.Initialize(agent);

            // Create default look target
            defaultLookTransform = new GameObject("Default Look Target").transform;
            defaultLookTransform.SetParent(transform);
            // 1.6 units up and 2 units ahead of this object, in its local space.
            defaultLookTransform.localPosition = new Vector3(0, 1.6f, 2f);
            defaultLookTransform.localRotation = Quaternion.identity;

            // Set up look target follow component
            lookTarget = new GameObject("LookTarget").AddComponent<CW.Common.CwFollow>();
            lookTarget.Damping = lookDamping;
            lookTarget.transform.SetParent(transform);
            // Starting the follower on the default point keeps it from sweeping in from another
            // position during its first damped frames.
            lookTarget.transform.localPosition = defaultLookTransform.localPosition;
            lookTarget.Target = defaultLookTransform;

            conversationParticipant = target.GetConversationParticipant;
            agentAttention.priorityManager.OnPriorityTargetChanged.AddListener(SetLookTarget);
        }

        protected virtual void Update()
        {
            // Update can run before Initialize and before a conversation partner exists, so these
            // guards skip such frames.
            if (!isInitialized) return;
            if (target == null) return;
            if (target.GetConversationParticipant == null) return;
            if (target.GetConversationParticipant.targetTransform == null) return;

            UpdateLookWeight(
                transform.position, target.GetConversationParticipant.targetTransform.position, transform.forward);
        }

        public void SetLookTarget(AIConversationParticipant target)
        {
            if (target != null && target.GetTarget() != null)
            {
                SetLookTarget(target.GetTarget());
            }
            else
            {
                SetLookTarget(defaultLookTransform);
            }
        }

        protected void SetLookTarget(Transform target)
        {
            // A request to look at the participant's own targetTransform falls back to the default
            // point instead.
            if (target == conversationParticipant.targetTransform)
            {
                ResetLookTarget();
                return;
            }
            OnSetLookTarget(target);
        }

        public void ResetLookTarget()
        {
            OnSetLookTarget(defaultLookTransform);
        }

        protected abstract void OnSetLookTarget(Transform target);

        protected abstract void UpdateLookWeight(Vector3 agentPosition, Vector3 targetPosition, Vector3 agentForward);
        public abstract void UpdateConstraintWeights(List<float> weights);
    }
}
