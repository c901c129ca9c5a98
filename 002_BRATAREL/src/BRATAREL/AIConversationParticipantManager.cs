/*
 * Routes participant joins and leaves to the conversation manager held in target, ignoring
 * participants already present or already absent.
 */
using CW.Common;
using UnityEngine;

namespace BRATAREL
{
    public class AIConversationParticipantManager : CustomBehaviour<AIConversationManager>
    {
        public void AddParticipant(AIConversationParticipant participant)
        {
            if (target.AllParticipants.Contains(participant))
                return;

            // Users go through AddUser; any participant without a user is added as an agent.
            if (participant.user)
            {
                target.AddUser(participant.user);
                return;
            }

            target.AddAgent(participant.agent);
        }

        public void RemoveParticipant(AIConversationParticipant participant)
        {
            if (!target.AllParticipants.Contains(participant))
                return;

            // Mirrors AddParticipant: users are removed as users, everything else as an agent.
            if (participant.user)
            {
                target.RemoveUser(participant.user);
                return;
            }

            target.RemoveAgent(participant.agent);
        }
    }
}
