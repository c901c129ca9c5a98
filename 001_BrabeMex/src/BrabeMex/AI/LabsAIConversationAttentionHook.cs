/*
 * Sends attention changes from the master to the other clients. When the priority target changes,
 * it emits a "sync_attention" telegram with a TargetType and an id, and LazyRegister binds that
 * message to OnSyncAttention on receiving clients.
 */
using System.Linq;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using BRATAREL;

namespace BrabeMex.AI
{
    public class LabsAIConversationAttentionHook : LabsAIConversationAttentionHookBase, ILazyTelegram
    {
        protected override void OnPriorityTargetChanged(AIConversationParticipant participant)
        {
            if (participant == null)
            {
                photonView.SendTelegram("sync_attention", RpcTarget.Others, TargetType.Null, -1);
                return;
            }

            // Agents travel as their AgentDaemon key and users as their PlayerUsers actor number;
            // an unmatched lookup yields key 0.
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
