/*
 * Mirrors this conversation's priority target to other clients in a spawnable bubble. Once the
 * parent bubble is ready, the component registers itself as a peer. Each change of target is then
 * sent to the others as a "sync_attention" message that carries a target type and an id, with -1
 * meaning no target. No stream state is exchanged.
 */
using System;
using System.Linq;
using CreatorSpace;
using static CreatorSpace.SelectionBubble;
using BRATAREL;

namespace BrabeMex.AI
{
    public class LabsAIConversationAttentionHookSpawnable : LabsAIConversationAttentionHookBase, IPeerNoLayout
    {
        private IPeerNoLayout peer;
        void Start()
        {
            // peer stays null until this callback runs, so sending and message registration depend
            // on the parent bubble having become ready.
            _ = gameObject.GetComponentInParent<SpawnableData>().gameObject.OnBubbleReady(bubble =>
            {
                this.peer = this;
                this.peer.RegisterPeer();
            });
        }
        
        protected override void OnPriorityTargetChanged(AIConversationParticipant participant)
        {
            if (participant == null)
            {
                peer.Send(BubbleTarget.OTHERS, "sync_attention", TargetType.Null, -1);
                return;
            }
            
            if (participant.agent)
                peer.Send(BubbleTarget.OTHERS, "sync_attention", TargetType.Agent, AgentDaemon.Instance.agents.FirstOrDefault(x => x.Value == participant.agent).Key);
            else
            {
                // FirstOrDefault on a dictionary returns a default pair when nothing matches, so a
                // user missing from PlayerUsers is sent as actor number 0.
                int participantActorNumber = PlayerUsersManager.Instance.PlayerUsers.FirstOrDefault(x => x.Value == participant.user).Key;
                peer.Send(BubbleTarget.OTHERS, "sync_attention", TargetType.User, participantActorNumber);
            }
        }

        public void RegisterMessages()
        {
            peer.RegisterMessage("sync_attention", new Action<int, int>(OnSyncAttention));
        }

        public object[] StreamWrite()
        {
            return Array.Empty<object>();
        }

        public void StreamRead(object[] data)
        {
        }
    }
}
