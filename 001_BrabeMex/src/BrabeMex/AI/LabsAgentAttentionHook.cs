/*
 * Agent-attention counterpart of the conversation hook. On the master, it reports each new
 * priority target to the other clients as a "sync_attention" telegram carrying a TargetType and an
 * id, and LazyRegister hooks receivers up to OnSyncAttention.
 */
using System.Linq;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using BRATAREL;

namespace BrabeMex.AI
{
    public class LabsAgentAttentionHook : LabsAgentAttentionHookBase, ILazyTelegram
    {
        protected override void OnPriorityTargetChanged(AIConversationParticipant participant)
        {
            // A null participant clears the leader on receivers; the -1 id is not read for this
            // type.
            if (participant == null)
            {
                photonView.SendTelegram("sync_attention", RpcTarget.Others, TargetType.Null, -1);
                return;
            }

            if (participant.agent)
            {
                photonView.SendTelegram("sync_attention", RpcTarget.Others, TargetType.Agent, AgentDaemon.Instance.agents.FirstOrDefault(x => x.Value == participant.agent).Key);
            }
            else
            {
                int actorNumber = PlayerUsersManager.Instance.PlayerUsers.FirstOrDefault(x => x.Value == participant.user).Key;
                photonView.SendTelegram("sync_attention", RpcTarget.Others, TargetType.User, actorNumber);
            }
        }

        public void LazyRegister()
        {
            Telegram.Register("sync_attention", photonView, new System.Action<int, int>(OnSyncAttention));
        }
    }
}
