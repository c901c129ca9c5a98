/*
 * Drives an avatar's Animator from an agent's events. Once initialized, it waits across frames for
 * the agent, its avatar root and an Animator somewhere beneath that root. It then subscribes
 * handlers that set the Thinking and Speaking bools and fire triggers named by agent actions.
 * Update retries that wait whenever no Animator is cached and no wait is running. OnDestroy
 * unsubscribes the same handler instances that were added.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace BRATAREL {
    public class DefaultAgentAnimations : AgentBehavior
    {
        /// <summary>
        /// Cached Animator that stays null until the initialization routine finds one; every
        /// handler and SetTrigger use it without a null check.
        /// </summary>
        Animator anim;
        /// <summary>
        /// True while an initialization routine is waiting, so Update does not start a second one
        /// at the same time.
        /// </summary>
        bool inRoutine;
        /// <summary>
        /// Handlers are kept in fields so OnDestroy can pass RemoveListener the exact delegate
        /// instances that were added.
        /// </summary>
        private UnityAction startThinkingHandler;
        private UnityAction stopThinkingHandler;
        private UnityAction startSpeakingHandler;
        private UnityAction stopSpeakingHandler;
        private UnityAction<string> actionHandler;

        public override void Initialize(Agent agent)
        {
            StartCoroutine(InitializationRoutine(agent));
        }

        IEnumerator InitializationRoutine(Agent agent)
        {
            inRoutine = true;
            // Each WaitUntil is checked once per frame, so initialization can finish several
            // frames after Initialize returns.
            yield return new WaitUntil(() => agent != null);
            yield return new WaitUntil(() => agent.avatarRoot != null);
            // Waiting for an Animator under the avatar avoids caching a null one before the avatar
            // model is attached; inactive children count too.
            yield return new WaitUntil(() => agent.avatarRoot.childCount > 0
                && agent.avatarRoot.GetComponentInChildren<Animator>(true) != null);
            anim = agent.avatarRoot.GetComponentInChildren<Animator>(true);

            // Create handler functions
            startThinkingHandler = () => anim.SetBool("Thinking", true);
            stopThinkingHandler = () => anim.SetBool("Thinking", false);
            startSpeakingHandler = () => anim.SetBool("Speaking", true);
            stopSpeakingHandler = () => anim.SetBool("Speaking", false);
            // Agent actions are forwarded by name, so each action string must match a trigger
            // parameter on the Animator.
            actionHandler = action => SetTrigger(action);

            // add listeners to agent events for thinking and speaking state changes
            agent.OnStartThinking.AddListener(startThinkingHandler);
            agent.OnStopThinking.AddListener(stopThinkingHandler);

            agent.OnStartSpeaking.AddListener(startSpeakingHandler);
            agent.OnStopSpeaking.AddListener(stopSpeakingHandler);

            // listen to actions from the agent
            agent.onAction.AddListener(actionHandler);

            // reset animation to default on initialization
            anim.SetBool("sitting", false);

            inRoutine = false;
            // base.Initialize runs only after the Animator is cached and all listeners are in
            // place.
            base.Initialize(agent);
        }

        /// <summary>
        /// Resetting first clears any still-pending trigger of that name before setting it again;
        /// this must only be called after initialization has cached anim.
        /// </summary>
        public void SetTrigger(string trigger)
        {
            anim.ResetTrigger(trigger);
            anim.SetTrigger(trigger);
        }

        void Update()
        {
            if (anim == null && inRoutine == false)
            {
                // Checked every frame, so a missing Animator is searched for again using the base
                // class's target without another Initialize call.
                StartCoroutine(InitializationRoutine(target));
            }
        }

        void OnDestroy()
        {
            // When there is no target, no listeners are removed; each handler is set to null after
            // its removal.
            if (target != null)
            {
                // Remove listeners using the stored handler references
                if (startThinkingHandler != null)
                {
                    target.OnStartThinking.RemoveListener(startThinkingHandler);
                    startThinkingHandler = null;
                }

                if (stopThinkingHandler != null)
                {
                    target.OnStopThinking.RemoveListener(stopThinkingHandler);
                    stopThinkingHandler = null;
                }

                if (startSpeakingHandler != null)
                {
                    target.OnStartSpeaking.RemoveListener(startSpeakingHandler);
                    startSpeakingHandler = null;
                }

                if (stopSpeakingHandler != null)
                {
                    target.OnStopSpeaking.RemoveListener(stopSpeakingHandler);
                    stopSpeakingHandler = null;
                }

                if (actionHandler != null)
                {
                    target.onAction.RemoveListener(actionHandler);
                    actionHandler = null;
                }
            }

            Debug.Log("DefaultAgentAnimations destroyed and cleaned up - Event handlers removed");
        }
    }
}
