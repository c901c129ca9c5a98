/*
 * Tracks whom the whole conversation is looking at. One priority manager holds a participant for
 * each agent and user of target, and its logic object returns the conversation's active speaker.
 * Speaker changes from target are passed straight in as the priority leader. User join and leave
 * events edit the participant list. Initialize must run first, because it creates the logic object
 * and hooks every event.
 */
using UnityEngine;


namespace BRATAREL
{
    public class AIConversationAttention : AIConversationBehavior
    {
        /// <summary>
        /// AgentAttention components in group conversations copy this manager's participants and
        /// listen to its leader and participant events.
        /// </summary>
        public PriorityManager<AIConversationParticipant> priorityManager = new PriorityManager<AIConversationParticipant>();

        // Initialize
        public override void Initialize(AIConversationManager agentManager)
        {
            base.Initialize(agentManager);

            priorityManager.priorityLogic = new AgentGroupAttentionLogic(target);
            priorityManager.OnPriorityTargetChanged.AddListener(TargetChanged);

            // Add participants
            foreach (Agent agent in target.Agents)
            {
                AIConversationParticipant participant = agent.GetConversationParticipant;
                if (!participant)
                {
                    // An agent without a participant component gets one added here, so every agent
                    // ends up in the list.
                    participant = agent.gameObject.AddComponent<AIConversationParticipant>();
                }
                priorityManager.AddParticipant(participant);
            }

            // Add users
            foreach (var user in target.Users)
            {
                priorityManager.AddParticipant(user.ConversationParticipant);
            }

            // Listen to speaker changes
            target.OnSpeakerChanged += priorityManager.SetPriorityLeader;
            target.OnUserAdded += AddPlayer;
            target.OnUserRemoved += RemovePlayer;
        }

        /// <summary>
        /// Adds the user, then re-adds any agent participant missing from the list, such as the
        /// ones RemovePlayer took out.
        /// </summary>
        public void AddPlayer(User player)
        {
            priorityManager.AddParticipant(player.ConversationParticipant);
            foreach (var agent in target.Agents)
            {
                if (!priorityManager.participants.Contains(agent.GetConversationParticipant))
                {
                    priorityManager.AddParticipant(agent.GetConversationParticipant);
                }
            }
        }

        /// <summary>
        /// Takes out the user and also every agent participant currently listed; the next AddPlayer
        /// puts the agents back.
        /// </summary>
        public void RemovePlayer(User player)
        {
            priorityManager.RemoveParticipant(player.ConversationParticipant);
            foreach (var agent in target.Agents)
            {
                if (priorityManager.participants.Contains(agent.GetConversationParticipant))
                {
                    priorityManager.RemoveParticipant(agent.GetConversationParticipant);
                }
            }
        }

        void TargetChanged(AIConversationParticipant target)
        {
        }
    }

    public class AgentGroupAttentionLogic : IPriorityLogic<AIConversationParticipant>
    {
        AIConversationManager agentManager;

        public AIConversationParticipant activeSpeaker;

        public AgentGroupAttentionLogic(AIConversationManager agentManager)
        {
            this.agentManager = agentManager;
        }

        public AIConversationParticipant CalculatePriority()
        {
            // Stores the speaker in activeSpeaker as well as returning it, so the last computed
            // speaker can be read from the logic object.
            activeSpeaker = agentManager.GetActiveSpeaker;
            return agentManager.GetActiveSpeaker;
        }
    }
}
