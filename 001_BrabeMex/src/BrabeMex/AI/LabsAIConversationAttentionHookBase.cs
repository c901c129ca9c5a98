/*
 * Makes every client in a Photon room follow the master's choice of priority participant for an
 * AIConversationAttention component. Once the connection is ready and a master is known, the
 * master listens for priority-target changes and hands them to the virtual
 * OnPriorityTargetChanged, which subclasses send over the network; other clients disable their
 * attention component. Incoming messages go to OnSyncAttention, which maps the type and id back to
 * a participant and sets it as priority leader.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using BRATAREL;
using BrabeMex.Misc;

namespace BrabeMex.AI
{
    [RequireComponent(typeof(AIConversationAttention))]
    public class LabsAIConversationAttentionHookBase : VXRLCallbacksPun
    {
        private AIConversationAttention attention;

        // ReSharper disable once InconsistentNaming
        public enum TargetType
        {
            /// <summary>
            /// The receiver casts the incoming int back to this enum, so these values must stay as
            /// they are on every client.
            /// </summary>
            Null = 0,
            Agent = 1,
            User = 2
        }

        private void Awake()
        {
            attention = GetComponent<AIConversationAttention>();

            StartCoroutine(InitRoutine());
        }

        public override void OnPlayerEnteredRoom(Photon.Realtime.Player player)
        {
            // do nothing, not custom callback anymore
        }

        private IEnumerator InitRoutine()
        {
            // The master role is decided once, after both waits; a later change of master client
            // does not rerun this check.
            yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady);
            yield return new WaitUntil(() => PhotonNetwork.MasterClient != null);
            if (PhotonNetwork.IsMasterClient)
            {
                attention.priorityManager.OnPriorityTargetChanged.AddListener(OnPriorityTargetChanged);
            }
            else
            {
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
                // Unknown type numbers change nothing.
                default:
                    break;
                case TargetType.Null:
                    attention.priorityManager.SetPriorityLeader(null);
                    break;
                case TargetType.Agent:
                    // An unknown id logs an error and keeps the current leader.
                    if (!AgentDaemon.Instance.agents.ContainsKey(actorNumber))
                    {
                        Debug.LogError("Invalid agent number: " + actorNumber);
                        return;
                    }

                    Agent targetAgent = AgentDaemon.Instance.agents[actorNumber];
                    attention.priorityManager.SetPriorityLeader(targetAgent.GetConversationParticipant);
                    break;
                case TargetType.User:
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
