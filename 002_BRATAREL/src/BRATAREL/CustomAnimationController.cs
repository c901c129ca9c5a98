/*
 * Replaces the agent's Animator controller with an AnimatorOverrideController built from an
 * assigned base controller and a list of clip-name-to-clip replacements. Initialize builds and
 * applies it, remembering the controller the Animator had so it can be put back on disable, when
 * restoreOriginalOnDisable is set, or on destroy. After initialization, each public change to the
 * base or the override list builds a fresh override controller from the whole list and reapplies
 * it, so the list is what defines the result.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace BRATAREL
{
    public class CustomAnimationController : AgentBehavior
    {
        [Header("Animation Override Controller")]
        [SerializeField, Required]
        [Tooltip("The base animator controller to override")]
            private RuntimeAnimatorController baseController;

        [SerializeField]
        [Tooltip("Animation clips to override. Key is the original clip name, Value is the new clip")]
        private List<AnimationOverride> animationOverrides = new List<AnimationOverride>();

        [Header("Settings")]
        [SerializeField]
        [Tooltip("Whether to restore the original controller when this behavior is disabled")]
        private bool restoreOriginalOnDisable = true;

        [Header("Debug")]
        [SerializeField, ReadOnly] private RuntimeAnimatorController originalController;
        /// <summary>
        /// True between a successful apply and a restore; OnDisable and OnDestroy restore only
        /// while it is set.
        /// </summary>
        [SerializeField, ReadOnly] private bool hasAppliedCustomController = false;
        [SerializeField, ReadOnly] private AnimatorOverrideController overrideController;

        [System.Serializable]
        public class AnimationOverride
        {
            [SerializeField] public string originalClipName;
            [SerializeField] public AnimationClip overrideClip;
        }

        public override void Initialize(Agent agent)
        {
            base.Initialize(agent);

            if (baseController == null)
            {
                // Nothing is built or applied, yet base.Initialize has already marked the behavior
                // initialized, so a later SetBaseController still builds and applies.
                Debug.LogError($"[CustomAnimationController] Base animator controller is not assigned for agent {agent.Name}");
                return;
            }

            CreateOverrideController();
            ApplyCustomAnimationController();
        }

        private void CreateOverrideController()
        {
            if (baseController == null)
            {
                Debug.LogError($"[CustomAnimationController] Cannot create override controller - base controller is null");
                return;
            }

            // Create override controller
            overrideController = new AnimatorOverrideController(baseController);

            // Apply animation overrides
            foreach (var animOverride in animationOverrides)
            {
                // Entries with an empty name or no clip are skipped, though the log below still
                // counts them.
                if (!string.IsNullOrEmpty(animOverride.originalClipName) && animOverride.overrideClip != null)
                {
                    overrideController[animOverride.originalClipName] = animOverride.overrideClip;
                }
            }

            Debug.Log($"[CustomAnimationController] Created override controller with {animationOverrides.Count} overrides");
        }

        public void ApplyCustomAnimationController()
        {
            if (target == null || overrideController == null)
            {
                Debug.LogWarning($"[CustomAnimationController] Cannot apply custom controller - target or override controller is null");
                return;
            }

            var animator = target.GetAnimator;
            if (animator == null)
            {
                Debug.LogError($"[CustomAnimationController] No animator found on agent {target.Name}");
                return;
            }

            // Store original controller
            if (originalController == null)
            {
                originalController = animator.runtimeAnimatorController;
            }

            // Apply custom controller
            animator.runtimeAnimatorController = overrideController;
            hasAppliedCustomController = true;
            

            Debug.Log($"[CustomAnimationController] Applied override animation controller to agent {target.Name}");
        }

        public void RestoreOriginalController()
        {
            if (target == null || originalController == null)
            {
                Debug.LogWarning($"[CustomAnimationController] Cannot restore original controller - target or original controller is null");
                return;
            }

            var animator = target.GetAnimator;
            if (animator == null)
            {
                Debug.LogError($"[CustomAnimationController] No animator found on agent {target.Name}");
                return;
            }

            // Restore original controller
            animator.runtimeAnimatorController = originalController;
            hasAppliedCustomController = false;

            Debug.Log($"[CustomAnimationController] Restored original animation controller to agent {target.Name}");
        }

        /// <summary>
        /// Change the base animator controller and reapply overrides
        /// </summary>
        public void SetBaseController(RuntimeAnimatorController newBaseController)
        {
            if (newBaseController == null)
            {
                Debug.LogError($"[CustomAnimationController] Cannot set null base controller");
                return;
            }

            baseController = newBaseController;

            // Before initialization only the field changes, and Initialize uses it later.
            if (isInitialized && target != null)
            {
                CreateOverrideController();
                ApplyCustomAnimationController();
            }
        }

        /// <summary>
        /// Set a specific animation override
        /// </summary>
        public void SetAnimationOverride(string originalClipName, AnimationClip overrideClip)
        {
            if (string.IsNullOrEmpty(originalClipName))
            {
                Debug.LogError($"[CustomAnimationController] Original clip name cannot be null or empty");
                return;
            }

            // Update existing override or add new one
            var existingOverride = animationOverrides.Find(o => o.originalClipName == originalClipName);
            if (existingOverride != null)
            {
                existingOverride.overrideClip = overrideClip;
            }
            else
            {
                animationOverrides.Add(new AnimationOverride
                {
                    originalClipName = originalClipName,
                    overrideClip = overrideClip
                });
            }

            if (isInitialized && target != null)
            {
                CreateOverrideController();
                ApplyCustomAnimationController();
            }
        }

        /// <summary>
        /// Remove a specific animation override
        /// </summary>
        public void RemoveAnimationOverride(string originalClipName)
        {
            // Removes every entry with this name; a name that is absent still triggers the rebuild
            // below.
            animationOverrides.RemoveAll(o => o.originalClipName == originalClipName);

            if (isInitialized && target != null)
            {
                CreateOverrideController();
                ApplyCustomAnimationController();
            }
        }

        /// <summary>
        /// Clear all animation overrides
        /// </summary>
        public void ClearAllOverrides()
        {
            animationOverrides.Clear();

            if (isInitialized && target != null)
            {
                CreateOverrideController();
                ApplyCustomAnimationController();
            }
        }

        /// <summary>
        /// Get the current override controller
        /// </summary>
        public AnimatorOverrideController GetOverrideController()
        {
            return overrideController;
        }

        /// <summary>
        /// Get the current base controller
        /// </summary>
        public RuntimeAnimatorController GetBaseController()
        {
            return baseController;
        }

        /// <summary>
        /// Check if custom controller is currently applied
        /// </summary>
        public bool IsCustomControllerApplied()
        {
            return hasAppliedCustomController;
        }

        /// <summary>
        /// Get current animation overrides
        /// </summary>
        public List<AnimationOverride> GetAnimationOverrides()
        {
            // The list is new but its entries are shared, so editing an entry's fields changes
            // this component's data without a rebuild.
            return new List<AnimationOverride>(animationOverrides);
        }

        private void OnDisable()
        {
            // OnDisable respects restoreOriginalOnDisable, while OnDestroy restores whenever an
            // override is applied.
            if (restoreOriginalOnDisable && hasAppliedCustomController)
            {
                RestoreOriginalController();
            }
        }

        private void OnDestroy()
        {
            if (hasAppliedCustomController)
            {
                RestoreOriginalController();
            }
        }
    }
}
