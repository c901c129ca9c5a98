/*
 * Drives a Final IK LookAtIK rig for an agent. It maps the humanoid spine, head and eye bones from
 * the agent's Animator into the solver. The solver then aims at a damped CwFollow object rather
 * than straight at the chosen target. Initialize runs bone setup, then attention hookup, then
 * target assignment, in that order. The follower's Target is switched by the attention priority
 * manager's change event, by manual calls, or back to a default transform placed ahead of the
 * character. Helper objects created here are children of this transform and are destroyed in
 * OnDestroy.
 */
using UnityEngine;
using RootMotion.FinalIK;
using CW.Common;

namespace BRATAREL
{
    /// <summary>
    /// GetComponent&lt;LookAtIK&gt; in SetupIKBones and in the manual setters relies on this
    /// attribute keeping a LookAtIK on the same object.
    /// </summary>
    [RequireComponent(typeof(LookAtIK))]
    public class SetLookAtIKBones : AgentBehavior
    {
        /// <summary>
        /// Copied into the follower's Damping only when CreateLookTarget first builds it, so later
        /// edits do not reach a follower that already exists.
        /// </summary>
        [SerializeField] private float lookDamping = 5;
        [Header("Agent Attention Integration")]
        [SerializeField] private AgentAttention agentAttention;
        /// <summary>
        /// Fallback aim point, used by ResetLookTarget and whenever the chosen target is null. If
        /// left empty and attention is connected, it is built at local (0, 1.6, 2).
        /// </summary>
        [SerializeField] private Transform defaultLookTransform;
        
        [Header("Spine Bones")]
        [SerializeField] private bool useSpine = true;
        /// <summary>
        /// Humanoid bones are resolved into solver.spine in this order; missing ones are skipped,
        /// so the solver array can be shorter than this list.
        /// </summary>
        [SerializeField] private HumanBodyBones[] spineBones = {
            HumanBodyBones.Spine,
            HumanBodyBones.Chest,
            HumanBodyBones.UpperChest
        };
        
        [Header("Head Bone")]
        [SerializeField] private bool useHead = true;
        [SerializeField] private HumanBodyBones headBone = HumanBodyBones.Head;
        
        [Header("Eye Bones")]
        [SerializeField] private bool useEyes = true;
        [SerializeField] private HumanBodyBones[] eyeBones = {
            HumanBodyBones.LeftEye,
            HumanBodyBones.RightEye
        };
        
        [Header("Bone References")]
        [SerializeField] private Animator animator;
       
        [Header("Auto Setup")]
        [SerializeField] private bool logSetupInfo = true;
        
        private LookAtIK ik;
        /// <summary>
        /// The object the solver actually aims at; it chases its Target using Damping, so a target
        /// switch moves this follower rather than swapping the solver's target directly.
        /// </summary>
        private CwFollow lookTarget;
        /// <summary>
        /// Cached from the agent so SetLookTarget(Transform) can tell when the chosen target equals
        /// this participant's own targetTransform.
        /// </summary>
        private AIConversationParticipant conversationParticipant;
        
        // Public property to access the look target
        public CwFollow LookTarget => lookTarget;
        
        public override void Initialize(Agent agent)
        {
            base.Initialize(agent);
            animator = agent.GetAnimator;
            // Bone setup runs before the follower exists, so the solver is first aimed at
            // defaultLookTransform, if there is one; UpdateIKTarget then re-aims it at the
            // follower that SetupAttentionIntegration creates.
            SetupIKBones();
            SetupAttentionIntegration();
            UpdateIKTarget();
        }
        
        /// <summary>
        /// Called when the component is destroyed.
        /// Cleans up the lookTarget and default look target GameObjects.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (lookTarget != null && lookTarget.gameObject != null)
            {
                // Deferred destruction while playing, immediate destruction in edit mode
                if (Application.isPlaying)
                {
                    Destroy(lookTarget.gameObject);
                }
                else
                {
                    DestroyImmediate(lookTarget.gameObject);
                }
            }

            // Runs whether defaultLookTransform was created in SetupAttentionIntegration or
            // assigned in the Inspector, so an assigned object is destroyed too.
            if (defaultLookTransform != null && defaultLookTransform.gameObject != null)
            {
                if (Application.isPlaying)
                {
                    Destroy(defaultLookTransform.gameObject);
                }
                else
                {
                    DestroyImmediate(defaultLookTransform.gameObject);
                }
            }
        }
        
        private void SetupAttentionIntegration()
        {
            // Without attention the follower is still created so the solver has an aim object; if
            // defaultLookTransform is also empty, the follower gets no Target and stays where it
            // was spawned.
            if (agentAttention == null && agentAttention == null)
            {
                Debug.LogWarning($"SetLookAtIKBones: No AgentAttention component found. Look target will not change automatically.", this);
                CreateLookTarget();
                return;
            }
            
            // Create default look target if not provided
            if (defaultLookTransform == null)
            {
                defaultLookTransform = new GameObject("Default Look Target").transform;
                defaultLookTransform.SetParent(transform);
                // The offset is 1.6 units up and 2 units forward in this transform's local space,
                // and the object moves with the character because it is parented here.
                defaultLookTransform.localPosition = new Vector3(0, 1.6f, 2f); // Look forward at head level
                defaultLookTransform.localRotation = Quaternion.identity;
                
            }
            // Runs after the default exists, so the follower starts at the default's local
            // position and follows it.
            CreateLookTarget();

            conversationParticipant = base.target.GetConversationParticipant;
            if (agentAttention != null && agentAttention.priorityManager != null)
            {
                // From here on, the priority manager's change event drives the follower's Target
                // through SetLookTarget.
                agentAttention.priorityManager.OnPriorityTargetChanged.AddListener(SetLookTarget);
            }
        }

        private void CreateLookTarget()
        {
            // Idempotent: once created, the follower is reused, so later calls do not replace its
            // Damping or Target.
            if (lookTarget == null)
            {
                lookTarget = new GameObject("LookTarget").AddComponent<CwFollow>();
                lookTarget.Damping = lookDamping;
                // SetParent keeps the world position by default, so without a default transform
                // the follower remains at the world origin where new GameObjects spawn.
                lookTarget.transform.SetParent(transform);
                if (defaultLookTransform != null)
                {
                    // Placed at the default's local position first, so the follower begins at its
                    // Target instead of moving there from the spawn point.
                    lookTarget.transform.localPosition = defaultLookTransform.localPosition;
                    lookTarget.Target = defaultLookTransform;
                }
            }
        }
        
        private void UpdateIKTarget()
        {
            // Needed because SetupIKBones may have run before the follower existed.
            if (ik != null && lookTarget != null)
            {
                ik.solver.target = lookTarget.transform;
            }
        }
        
        public void SetLookTarget(AIConversationParticipant target)
        {
            // Example: a participant whose GetTarget() returns null makes the character look back
            // at defaultLookTransform.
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
            // Looking at the participant's own targetTransform is turned into a reset to the
            // default. With no cached participant, a null target also matches here and resets.
            if (target == conversationParticipant?.targetTransform)
            {
                ResetLookTarget();
                return;
            }

            if (lookTarget != null)
            {
                lookTarget.Target = target;
            }
        }
        
        public void SetLookTargetManual(Transform target)
        {
            // Null targets are ignored here; call ResetLookTarget to return to the default.
            if (lookTarget != null && target != null)
            {
                lookTarget.Target = target;
            }
        }
        
        public void ResetLookTarget()
        {
            if (lookTarget != null)
            {
                // Sets a null Target when no default transform exists.
                lookTarget.Target = defaultLookTransform;
            }
        }

        /// <summary>
        /// Listed in the component's context menu so the rig can be rebuilt from the editor; it may
        /// run any number of times.
        /// </summary>
        [ContextMenu("Setup IK Bones")]
        public void SetupIKBones()
        {
            if (ik == null)
                ik = GetComponent<LookAtIK>();
            if (target != null)
                animator = target.GetAnimator;
            // Both checks return before the solver is touched, leaving any previous bone setup in
            // place.
            if (animator == null)
            {
                Debug.LogError("SetLookAtIKBones: No Animator component found!", this);
                return;
            }
            
            if (ik == null)
            {
                Debug.LogError("SetLookAtIKBones: No LookAtIK component found!", this);
                return;
            }
            
            // Setup spine bones
            if (useSpine)
            {
                SetupSpineBones();
            }
            
            // Setup head bone
            if (useHead)
            {
                SetupHeadBone();
            }
            
            // Setup eye bones
            if (useEyes)
            {
                SetupEyeBones();
            }
            
            // Set the look target
            if (lookTarget != null)
            {
                ik.solver.target = lookTarget.transform;
            }
            else if (defaultLookTransform != null)
            {
                ik.solver.target = defaultLookTransform;
            }
            
            // Initialize the solver
            ik.solver.Initiate(transform);
            
            if (logSetupInfo)
            {
                LogSetupInfo();
            }
        }
        
        private void SetupSpineBones()
        {
            var spineTransforms = new System.Collections.Generic.List<Transform>();
            
            foreach (var bone in spineBones)
            {
                Transform boneTransform = animator.GetBoneTransform(bone);
                if (boneTransform != null)
                {
                    spineTransforms.Add(boneTransform);
                }
                else if (logSetupInfo)
                {
                    Debug.LogWarning($"SetLookAtIKBones: Could not find spine bone {bone}", this);
                }
            }
            
            // Example: a rig without UpperChest yields a two-entry spine array, Spine then Chest;
            // when no bones are found, the old array is kept.
            if (spineTransforms.Count > 0)
            {
                ik.solver.spine = new IKSolverLookAt.LookAtBone[spineTransforms.Count];
                for (int i = 0; i < spineTransforms.Count; i++)
                {
                    ik.solver.spine[i] = new IKSolverLookAt.LookAtBone(spineTransforms[i]);
                }
            }
        }
        
        private void SetupHeadBone()
        {            
            Transform headTransform = animator.GetBoneTransform(headBone);
            if (headTransform != null)
            {
                // The head is left unchanged when the Animator has no such bone.
                ik.solver.head = new IKSolverLookAt.LookAtBone(headTransform);
            }
            else if (logSetupInfo)
            {
                Debug.LogWarning($"SetLookAtIKBones: Could not find head bone {headBone}", this);
            }
        }
        
        private void SetupEyeBones()
        {
            var eyeTransforms = new System.Collections.Generic.List<Transform>();
            
            foreach (var bone in eyeBones)
            {
                Transform eyeTransform = animator.GetBoneTransform(bone);
                if (eyeTransform != null)
                {
                    eyeTransforms.Add(eyeTransform);
                }
                else if (logSetupInfo)
                {
                    Debug.LogWarning($"SetLookAtIKBones: Could not find eye bone {bone}", this);
                }
            }
            
            // Same rule as the spine: only eyes that are found are written, for example one entry
            // if a rig maps just LeftEye.
            if (eyeTransforms.Count > 0)
            {
                ik.solver.eyes = new IKSolverLookAt.LookAtBone[eyeTransforms.Count];
                for (int i = 0; i < eyeTransforms.Count; i++)
                {
                    ik.solver.eyes[i] = new IKSolverLookAt.LookAtBone(eyeTransforms[i]);
                }
            }
        }
        
        private void LogSetupInfo()
        {
            // Builds one multi-line message so the whole setup appears as a single console entry.
            string info = "SetLookAtIKBones Setup Complete:\n";
            
            if (useSpine && ik.solver.spine != null)
            {
                info += $"Spine Bones: {ik.solver.spine.Length}\n";
                for (int i = 0; i < ik.solver.spine.Length; i++)
                {
                    // Entries without a transform are skipped in the listing but still counted in
                    // the length line above.
                    if (ik.solver.spine[i]?.transform != null)
                        info += $"  - {ik.solver.spine[i].transform.name}\n";
                }
            }
            
            if (useHead && ik.solver.head?.transform != null)
            {
                info += $"Head Bone: {ik.solver.head.transform.name}\n";
            }
            
            if (useEyes && ik.solver.eyes != null)
            {
                info += $"Eye Bones: {ik.solver.eyes.Length}\n";
                for (int i = 0; i < ik.solver.eyes.Length; i++)
                {
                    if (ik.solver.eyes[i]?.transform != null)
                        info += $"  - {ik.solver.eyes[i].transform.name}\n";
                }
            }

            Debug.Log(info, this);
        }
        
        /// <summary>
        /// Manually set the spine bones for look control
        /// </summary>
        public void SetSpineBones(Transform[] spineTransforms)
        {
            if (ik == null)
                ik = GetComponent<LookAtIK>();
                
            // Null or empty input leaves the current spine untouched. Elements are wrapped as
            // given without null checks, and the solver is not re-initiated here as it is in
            // SetupIKBones.
            if (spineTransforms != null && spineTransforms.Length > 0)
            {
                ik.solver.spine = new IKSolverLookAt.LookAtBone[spineTransforms.Length];
                for (int i = 0; i < spineTransforms.Length; i++)
                {
                    ik.solver.spine[i] = new IKSolverLookAt.LookAtBone(spineTransforms[i]);
                }
            }
        }
        
        /// <summary>
        /// Manually set the head bone for look control
        /// </summary>
        public void SetHeadBone(Transform headTransform)
        {
            if (ik == null)
                ik = GetComponent<LookAtIK>();
                
            // A null head leaves the current head bone untouched.
            if (headTransform != null)
            {
                ik.solver.head = new IKSolverLookAt.LookAtBone(headTransform);
            }
        }
        
        /// <summary>
        /// Manually set the eye bones for look control
        /// </summary>
        public void SetEyeBones(Transform[] eyeTransforms)
        {
            if (ik == null)
                ik = GetComponent<LookAtIK>();
                
            // Null or empty input leaves the current eyes untouched; elements are wrapped as
            // given.
            if (eyeTransforms != null && eyeTransforms.Length > 0)
            {
                ik.solver.eyes = new IKSolverLookAt.LookAtBone[eyeTransforms.Length];
                for (int i = 0; i < eyeTransforms.Length; i++)
                {
                    ik.solver.eyes[i] = new IKSolverLookAt.LookAtBone(eyeTransforms[i]);
                }
            }
        }
        
        /// <summary>
        /// Manually connect to an AgentAttention component
        /// </summary>
        public void ConnectToAgentAttention(AgentAttention attention)
        {
            // Does nothing for null or for the component already connected, so this call never
            // subscribes the same manager twice.
            if (attention != null && agentAttention != attention)
            {
                agentAttention = attention;

                conversationParticipant = base.target.GetConversationParticipant;
                if (agentAttention.priorityManager != null)
                {
                    agentAttention.priorityManager.OnPriorityTargetChanged.AddListener(SetLookTarget);
                }
            }
        }

        
    }
}
