/*
 * Sends agent attention changes through the SelectionBubble peer channel of a spawned object
 * rather than through telegrams. Start waits until the bubble of the parent SpawnableData object
 * is ready, then sets this as the peer and registers it. RegisterMessages binds "sync_attention"
 * to OnSyncAttention, and the stream methods carry no state.
 */
using System;
using CreatorSpace;
using System.Linq;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using BRATAREL;

namespace BrabeMex.AI
{
    public class LabsAgentAttentionHookSpawnable : LabsAgentAttentionHookBase, SelectionBubble.IPeerNoLayout
    {
        private SelectionBubble.IPeerNoLayout peer;

        private void Start()
        {
            // Requires a SpawnableData on this object or one of its ancestors.
            SelectionBubble.OnBubbleReady(transform.GetComponentInParent<SpawnableData>().gameObject, bubble =>
            {
                // peer is null until this callback runs, so OnPriorityTargetChanged can only send
                // once the bubble is ready.
                peer = this;
                peer.RegisterPeer();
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
            {
                peer.Send(BubbleTarget.OTHERS, "sync_attention", TargetType.Agent, AgentDaemon.Instance.agents.FirstOrDefault(x => x.Value == participant.agent).Key);
            }
            else
            {
                int actorNumber = PlayerUsersManager.Instance.PlayerUsers.FirstOrDefault(x => x.Value == participant.user).Key;
                peer.Send(BubbleTarget.OTHERS, "sync_attention", TargetType.User, actorNumber);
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
