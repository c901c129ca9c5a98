/*
 * Base for conversation behaviors that supply context: after Initialize, each
 * TimeToUpdateConversationContext request on the target appends the requester's GetHistory result
 * to the active conversation context.
 */
using UnityEngine;

namespace BRATAREL {
    public abstract class AbstractAIConversationContext : AIConversationBehavior {
        protected abstract string GetHistory(AIConversationParticipant requester);

        public override void Initialize(AIConversationManager agentManager) {
            base.Initialize(agentManager);
            
            // Listen for context requests
            target.TimeToUpdateConversationContext += participant => {
                target.AddToActiveConversationContext(GetHistory(participant).ToString());
            };
        }
    }
}
