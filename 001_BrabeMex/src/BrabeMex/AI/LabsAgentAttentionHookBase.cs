/*
 * Syncs an AgentAttention component's priority leader from the master client to everyone else in
 * the room. Awake caches the component and starts a coroutine that waits for Photon to be
 * connected and a master client to exist. It then either subscribes the master's priority manager
 * to the overridable OnPriorityTargetChanged or disables attention on non-master clients. Received
 * messages pass through OnSyncAttention, which resolves an agent key or an actor number to a
 * conversation participant.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using BRATAREL;
using BrabeMex.Misc;

namespace BrabeMex.AI
{
    public class LabsAgentAttentionHookBase : VXRLCallbacksPun
    {
        private AgentAttention attention;

        // ReSharper disable once InconsistentNaming
        public enum TargetType
        {
            Null = 0,
            Agent = 1,
            User = 2
        }

        private void Awake()
        {
            // The component is looked up once here, so AgentAttention must already be on this
            // object when Awake runs.
            attention = GetComponent<AgentAttention>();

            StartCoroutine(InitRoutine());
        }

        public override void OnPlayerEnteredRoom(Photon.Realtime.Player player)
        {
            // do nothing, not custom callback anymore
        }

        private IEnumerator InitRoutine()
        {
            yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady);
            yield return new WaitUntil(() => PhotonNetwork.MasterClient != null);
            if (PhotonNetwork.IsMasterClient)
            {
                attention.priorityManager.OnPriorityTargetChanged.AddListener(OnPriorityTargetChanged);
            }
            else
            {
                // Non-master clients stop running their own attention and take the leader only
                // from synced messages.
                attention.enabled = false;
            }
        }

        protected virtual void OnPriorityTargetChanged(AIConversationParticipant participant)
        {
        }

        protected void OnSyncAttention(int type, int actorNumber)
        {
            switch ((TargetType)type)
            {
                default:
                    break;
                case TargetType.Null:
                    attention.priorityManager.SetPriorityLeader(null);
                    break;
                case TargetType.Agent:
                    if (!AgentDaemon.Instance.agents.ContainsKey(actorNumber))
                    {
                        Debug.LogError("Invalid agent number: " + actorNumber);
                        return;
                    }

                    Agent targetAgent = AgentDaemon.Instance.agents[actorNumber];
                    attention.priorityManager.SetPriorityLeader(targetAgent.GetConversationParticipant);
                    break;
                case TargetType.User:
                    // User ids are Photon actor numbers checked against PlayerUsersManager before
                    // lookup; a missing one logs and leaves the leader unchanged.
                    if (!PlayerUsersManager.Instance.ContainsPlayer(actorNumber))
                    {
                        Debug.LogError("Invalid user number: " + actorNumber);
                        return;
                    }

                    User targetUser = PlayerUsersManager.Instance.PlayerUsers[actorNumber];
                    attention.priorityManager.SetPriorityLeader(targetUser.ConversationParticipant);
                    break;
            }
        }
    }
}
