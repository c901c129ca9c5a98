/*
 * Chooses where one agent looks during a conversation. On Initialize, and again each time the
 * agent joins a conversation, it rebuilds its own participant list. In a solo conversation with
 * SingleUser set, the list holds only the local user. In a group conversation, it copies the group
 * attention's list and mirrors that manager's add, remove and leader events. Update then reruns
 * AgentAttentionLogic at randomized times, and the agent's start and stop thinking events rerun it
 * at once. Changes of target fire the matching Inspector events. Every handler is kept in a field,
 * so a rejoin or OnDestroy can remove exactly the instance that was added.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using BRATAREL;

namespace BRATAREL
{
    public class AgentAttention : AgentBehavior
    {
        /// <summary>
        /// This agent's own list and leader; the logic object is replaced on every conversation
        /// join.
        /// </summary>
        public PriorityManager<AIConversationParticipant> priorityManager = new PriorityManager<AIConversationParticipant>();

        /// <summary>
        /// Each entry's onBecameTarget fires from TargetChanged when its participant becomes this
        /// agent's target.
        /// </summary>
        [SerializeField]
        private List<ParticipantTargetEvent> participantTargetEvents = new List<ParticipantTargetEvent>();

        /// <summary>
        /// When true, AgentAttentionLogic adds null as a candidate while nobody speaks, and gives
        /// it a flat 50% chance of being picked.
        /// </summary>
        [Tooltip("Whether null targets are allowed when calculating the next attention target")]
        public bool allowNullTarget = true;

        /// <summary>
        /// Share of the choice given to participants with a User component, against AI
        /// participants; AgentAttentionLogic scales it by group size when both groups are present.
        /// </summary>
        [Range(0, 1)]
        public float userBias = 0.5f;

        /// <summary>
        /// Null in solo conversations; in group ones it is the AIConversationAttention found under
        /// agentManager.
        /// </summary>
        [ReadOnly, Foldout("Debug")]
        public AIConversationAttention agentGroupAttention;

        [ReadOnly, Foldout("Debug")]
        public AIConversationManager agentManager;
        /// <summary>
        /// Time.time value that Update waits for before it recalculates the target.
        /// </summary>
        private float nextAttentionTime;

        /// <summary>
        /// Lower bound for the random delay in SetNextAttentionTime; the short delay for a speaking
        /// agent uses one eighth of it.
        /// </summary>
        [SerializeField]
        private float minInterval = 1.0f;

        /// <summary>
        /// Doubled for the long delay and divided by eight for the short one, so the defaults give
        /// 1–10 s or 0.125–0.625 s.
        /// </summary>
        [SerializeField]
        private float maxInterval = 5.0f;

        // Store delegate references for proper cleanup
        private UnityEngine.Events.UnityAction<AIConversationManager> joinedConversationHandler;
        /// <summary>
        /// The same delegate instance must be given to RemoveListener, so these lambdas are kept
        /// rather than rebuilt at cleanup.
        /// </summary>
        private UnityEngine.Events.UnityAction<AIConversationParticipant> participantAddedHandler;
        private UnityEngine.Events.UnityAction<AIConversationParticipant> participantRemovedHandler;
        private UnityEngine.Events.UnityAction startThinkingHandler;
        private UnityEngine.Events.UnityAction stopThinkingHandler;

        /// <summary>
        /// Registers the join listener before the first call, so later conversation joins rerun the
        /// same setup. The target is set first, because that setup reads it.
        /// </summary>
        public override void Initialize(Agent agent)
        {
            base.Initialize(agent);

            // Create delegate and store reference
            joinedConversationHandler = (manager) => OnJoinedNewConversation(agent);
            // The handler ignores the manager it receives and re-reads agent.CurrentConversation
            // inside OnJoinedNewConversation.
            agent.OnJoinedConversation.AddListener(joinedConversationHandler);

            //initialize
            OnJoinedNewConversation(agent);
        }

        void OnJoinedNewConversation(Agent agent)
        {
            // Must run before agentGroupAttention is overwritten below; otherwise the handlers
            // would stay on the previous conversation's manager.
            RemoveGroupAttentionListeners();
            agentManager = agent.CurrentConversation;

            // In the solo branch the list is only rebuilt when SingleUser is set and a local user
            // exists; otherwise it keeps what it held before.
            if (agent.InSoloConversation)
            {
                agentGroupAttention = null;

                // Check if 'SingleUser' is true, indicating a single-user conversation
                if (agentManager.SingleUser && User.LocalUser != null)
                {
                    priorityManager.participants = new List<AIConversationParticipant>();
                    priorityManager.AddParticipant(User.LocalUser.ConversationParticipant);
                }
            }
            else
            {
                // The true argument also searches inactive children. If nothing is found, the
                // component is disabled and returns before any logic or thinking listener is
                // attached.
                agentGroupAttention = agentManager.GetComponentInChildren<AIConversationAttention>(true);
                if (!agentGroupAttention)
                {
                    Debug.LogError("AgentAttention: AgentGroupAttention not found in agentManager");
                    enabled = false;
                    return;
                }

                // Group chat
                agentGroupAttention.priorityManager.OnPriorityTargetChanged.AddListener(GroupTargetChanged);

                // Create and store delegate references for participant events
                participantAddedHandler = (participant) => AddParticipant(participant);
                participantRemovedHandler = (participant) => RemoveParticipant(participant);

                agentGroupAttention.priorityManager.OnParticipantAdded.AddListener(participantAddedHandler);
                agentGroupAttention.priorityManager.OnParticipantRemoved.AddListener(participantRemovedHandler);

                // A copy, so removing this agent's own entry below leaves the group's list
                // unchanged; the add and remove handlers keep the two lists in step afterwards.
                priorityManager.participants = new List<AIConversationParticipant>(agentGroupAttention.priorityManager.participants);
            }

            // A new logic object and new thinking listeners are attached on every join; the earlier
            // listeners are removed first, so repeated joins do not stack them.
            priorityManager.priorityLogic = new AgentAttentionLogic(this);
            priorityManager.OnPriorityTargetChanged.RemoveListener(TargetChanged);
            priorityManager.OnPriorityTargetChanged.AddListener(TargetChanged);

            // Create and store delegate references for thinking events
            RemoveThinkingListeners(agent);
            // Both events force an immediate recalculation. While this agent is the speaker and
            // thinking, the logic returns null.
            startThinkingHandler = () => priorityManager.CalculatePriority();
            stopThinkingHandler = () => priorityManager.CalculatePriority();

            agent.OnStartThinking.AddListener(startThinkingHandler);
            agent.OnStopThinking.AddListener(stopThinkingHandler);

            // Remove self from participants list
            if (priorityManager.participants.Contains(agent.GetConversationParticipant))
            {
                priorityManager.participants.Remove(agent.GetConversationParticipant);
            }

            // Schedules the first periodic check relative to the speaker and leader seen at join
            // time.
            SetNextAttentionTime();
        }

        /// <summary>
        /// Called by the group manager's add event; the self check matters because the group list
        /// includes this agent.
        /// </summary>
        public void AddParticipant(AIConversationParticipant participant)
        {
            // make sure it's not self
            if (participant == target.GetConversationParticipant)
                return;

            priorityManager.AddParticipant(participant);
        }

        public void RemoveParticipant(AIConversationParticipant participant)
        {
            if (participant == target.GetConversationParticipant)
                return;

            priorityManager.RemoveParticipant(participant);
        }

        /// <summary>
        /// Example with defaults min 1, max 5. Suppose this agent is speaking and its leader has a
        /// User component: the next check comes 1–10 s later. Suppose it is speaking with a
        /// non-user or null leader: the next check comes in 0.125–0.625 s. Suppose it is not
        /// speaking: the next check comes in 1–10 s, whatever the leader is.
        /// </summary>
        void SetNextAttentionTime()
        {
            if (agentManager.GetActiveSpeaker == target.GetConversationParticipant)
            {
                User priorityUserTarget = null;
                if (priorityManager.priorityLeader != null)
                {
                    priorityUserTarget = priorityManager.priorityLeader.GetComponent<User>();
                }
                if (priorityUserTarget)
                {
                    nextAttentionTime = Time.time + UnityEngine.Random.Range(minInterval, maxInterval * 2);
                }
                else
                {
                    nextAttentionTime = Time.time + UnityEngine.Random.Range(minInterval * 0.125f, maxInterval * 0.125f);
                }
            }
            else
            {
                if (priorityManager.priorityLeader == null)
                {
                    nextAttentionTime = Time.time + UnityEngine.Random.Range(minInterval, maxInterval * 2);
                }
                else
                {
                    nextAttentionTime = Time.time + UnityEngine.Random.Range(minInterval, maxInterval * 2);
                }
            }
        }

        /// <summary>
        /// Scans every entry, so several entries for the same participant all fire, while null
        /// entries and null events are skipped.
        /// </summary>
        void TargetChanged(AIConversationParticipant target)
        {
            // Trigger specific events based on if target is participant, ex: being in the participantTargetEvents
            if (participantTargetEvents != null && participantTargetEvents.Count > 0)
            {
                for (int i = 0; i < participantTargetEvents.Count; i++)
                {
                    var ev = participantTargetEvents[i];
                    if (ev == null) continue;
                    if (ev.participant == target && ev.onBecameTarget != null)
                    {
                        ev.onBecameTarget.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Adopts the group's leader directly, then pushes the timer forward so Update does not
        /// replace that choice at once.
        /// </summary>
        void GroupTargetChanged(AIConversationParticipant target)
        {
            priorityManager.SetPriorityLeader(target);
            SetNextAttentionTime();
        }

        /// <summary>
        /// Recalculates on a timer only while this agent speaks or the conversation is idle. A busy
        /// conversation with another speaker is driven by GroupTargetChanged instead.
        /// </summary>
        void Update()
        {
            if (!isInitialized)
            {
                return;
            }

            if (agentManager.GetActiveSpeaker == target.GetConversationParticipant || !agentManager.IsBusy)
            {
                if (Time.time >= nextAttentionTime)
                {
                    priorityManager.CalculatePriority();
                    SetNextAttentionTime();
                }
            }
        }

        /// <summary>
        /// target is the agent the join and thinking handlers were added to, so the same object is
        /// used to remove them.
        /// </summary>
        void OnDestroy()
        {
            // Clean up event listeners to prevent memory leaks and MissingReferenceExceptions
            if (target != null)
            {
                if (joinedConversationHandler != null)
                {
                    target.OnJoinedConversation.RemoveListener(joinedConversationHandler);
                    joinedConversationHandler = null;
                }

                RemoveThinkingListeners(target);
            }

            // Clean up group attention events if they exist
            RemoveGroupAttentionListeners();

            // Clean up priority manager events
            if (priorityManager != null)
            {
                priorityManager.OnPriorityTargetChanged.RemoveListener(TargetChanged);
            }

            // Logs on every destroy, including scene unloads.
            Debug.Log("AgentAttention destroyed and cleaned up - Event handlers removed");
        }

        /// <summary>
        /// Removes the stored thinking handlers from the agent they were added to and clears them.
        /// </summary>
        private void RemoveThinkingListeners(Agent agent)
        {
            if (startThinkingHandler != null)
            {
                agent.OnStartThinking.RemoveListener(startThinkingHandler);
                startThinkingHandler = null;
            }

            if (stopThinkingHandler != null)
            {
                agent.OnStopThinking.RemoveListener(stopThinkingHandler);
                stopThinkingHandler = null;
            }
        }

        /// <summary>
        /// Removes this agent's listeners from the group attention, if group mode set one, and
        /// clears the stored participant handlers.
        /// </summary>
        private void RemoveGroupAttentionListeners()
        {
            if (agentGroupAttention != null && agentGroupAttention.priorityManager != null)
            {
                agentGroupAttention.priorityManager.OnPriorityTargetChanged.RemoveListener(GroupTargetChanged);

                if (participantAddedHandler != null)
                {
                    agentGroupAttention.priorityManager.OnParticipantAdded.RemoveListener(participantAddedHandler);
                    participantAddedHandler = null;
                }

                if (participantRemovedHandler != null)
                {
                    agentGroupAttention.priorityManager.OnParticipantRemoved.RemoveListener(participantRemovedHandler);
                    participantRemovedHandler = null;
                }
            }
        }

        /// <summary>
        /// Serializable so the list can be filled in the Inspector.
        /// </summary>
        [System.Serializable]
        public class ParticipantTargetEvent
        {
            public AIConversationParticipant participant;
            public UnityEngine.Events.UnityEvent onBecameTarget;
        }
    }
}
