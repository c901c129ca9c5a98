/*
 * Holds the networking logic for an AI conversation, independent of transport. The master client
 * relays each agent's thinking and speaking events, and every transcript message, to the other
 * clients. It also answers each new player with the current manager state and is the only client
 * that feeds prompts into the conversation. Other clients forward their prompts to the master and
 * replay the received events on their own agents. The RPC methods are empty here and get their
 * transport from a subclass.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using BRATAREL;

namespace BrabeMex.AI
{
    [RequireComponent(typeof(AIConversationInterface))]
    public class LabsAIConversationInterfaceBase : VXRLCallbacksPun
    {
        /// <summary>
        /// This field is public, but Awake reassigns it from the required component on the same
        /// object.
        /// </summary>
        public AIConversationInterface conversationInterface;
        public PlayerConversationParticipantManagerBase playerConversationParticipantManager;
        
        [SerializeField] protected AIConversationManager conversationManager;
        public AIConversationManager ConversationManager => conversationManager;
        bool hasSaidOpeningStatement;
        protected bool hasRegisteredAgents;

        void Awake()
        {
            conversationInterface = GetComponent<AIConversationInterface>();
        }
        
        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            Debug.Log("OnPlayerEnteredRoom");
            // Only the master answers. The state travels as an int that ReceiveSyncManagerState
            // casts back, so the enum values must agree on every client.
            if (!PhotonNetwork.IsMasterClient) return;
            
            if (newPlayer == PhotonNetwork.MasterClient) return;
            
            AIConversationManager.ConversationState state = conversationManager.CurrentState;
            RPCToPlayer(newPlayer, "sync_manager_state", (int)state);
        }

        public override void OnModuleExited()
        {
        }

        public override void OnDevRoomLoaded()
        {
            OnModuleJoinedAndEntered(null);
        }

        public override void OnEnable()
        {
            // Registration runs once per instance; the flag is set only when the coroutine
            // finishes.
            if (!hasRegisteredAgents)
            {
                StartCoroutine(RegisterAgents());
            }
        }

        private IEnumerator RegisterAgents()
        {
            // Waits in order for manager initialization, a ready connection and a known master, so
            // the master check below runs against a settled master.
            yield return new WaitUntil(() => conversationManager.IsInitialized);
            yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady);
            yield return new WaitUntil(() => PhotonNetwork.MasterClient != null);
            
            // Update any existing "User" names to use Photon nicknames
            UpdateUserNamesToPhotonNicknames();
            
            if (PhotonNetwork.IsMasterClient)
            {
                for(int i = 0; i < conversationManager.Agents.Count; i++)
                {
                    Agent agent = conversationManager.Agents[i];
                    // The loop variable is shared across iterations, so each closure needs its own
                    // copy. A captured i would hold Agents.Count by the time any event fires.
                    int local_agent_index = i;
                    
                    // Agents are identified by list index, so every client must hold the same
                    // agents in the same order for an index to reach the right one.
                    agent.OnStartThinking.AddListener(delegate
                    {
                        RPCToOthers("agent_started_thinking", local_agent_index);
                    });
                    agent.OnStopThinking.AddListener(delegate
                    {
                        RPCToOthers("agent_stopped_thinking", local_agent_index);
                    });
                    
                    agent.OnStartSpeaking.AddListener(delegate
                    {
                        RPCToOthers("agent_started_talking", local_agent_index);
                    });
                    agent.OnStopSpeaking.AddListener(delegate
                    {
                        RPCToOthers("agent_stopped_talking", local_agent_index);
                    });
                }
                
                conversationInterface.OnTranscriptNewMessage.AddListener((string mes) =>
                {
                    // Sent buffered so that players who join later also receive the earlier
                    // transcript lines.
                    RPCToOthersBuffered("send_transcript", mes);
                });
            }

            hasRegisteredAgents = true;
        }
        
        /// <summary>
        /// Updates any existing "User" Name properties to use the Photon nickname instead.
        /// This ensures the conversation leader detection works correctly.
        /// </summary>
        private void UpdateUserNamesToPhotonNicknames()
        {
            if (conversationManager == null) return;
            
            foreach (var user in conversationManager.Users)
            {
                // Only names exactly equal to "User" are replaced, and only when a Photon nickname
                // has been set.
                if (user != null && !string.IsNullOrEmpty(PhotonNetwork.NickName) && user.Name == "User")
                {
                    user.Name = PhotonNetwork.NickName;
                    Debug.Log($"Updated User name from 'User' to '{PhotonNetwork.NickName}' for Labs AI conversation");
                }
            }
        }

        public void ForceReset()
        {
            // Sent to all clients including this one, so every copy of the conversation is
            // interrupted.
            RPCToAll("interrupt");
        }

        void HandleRecognizedText(string text)
        {
            SendPromptRequestNetworked(PhotonNetwork.LocalPlayer, text);
        }

        protected void ReceiveSyncManagerState(int stateId)
        {
            AIConversationManager.ConversationState state = (AIConversationManager.ConversationState)stateId;
            conversationManager.SetState(state);
        }

        public void SendInterruptTelegram()
        {
            // When offline, the interrupt is applied directly instead of going through the RPC
            // path.
            if (PhotonNetwork.IsConnected)
                RPCToAll("interrupt");
            else
                Interrupt();
        }

        protected void Interrupt()
        {
            conversationInterface.Interrupt();
        }

        private bool IsAgentIndexInRange(int agent_index)
        {
            // Indices arrive from the network. With two agents only 0 and 1 pass, and any other
            // index is dropped without a log.
            return agent_index >= 0 && agent_index < conversationManager.Agents.Count;
        }

        protected void AgentStartTalking(int agent_index)
        {
            if (!IsAgentIndexInRange(agent_index)) return;
            Debug.Log($"[From Network] Agent {conversationManager.Agents[agent_index].name} started talking");
            conversationManager.Agents[agent_index].OnStartSpeaking?.Invoke();
        }

        protected void AgentStopTalking(int agent_index)
        {
            if (!IsAgentIndexInRange(agent_index)) return;
            Debug.Log($"[From Network] Agent {conversationManager.Agents[agent_index].name} stopped talking");
            conversationManager.Agents[agent_index].OnStopSpeaking?.Invoke();
        }

        protected void AgentStartThinking(int agent_index)
        {
            if (!IsAgentIndexInRange(agent_index)) return;
            Debug.Log($"[From Network] Agent {conversationManager.Agents[agent_index].name} started thinking");
            conversationManager.Agents[agent_index].OnStartThinking?.Invoke();
        }
        protected void AgentStopThinking(int agent_index)
        {
            if (!IsAgentIndexInRange(agent_index)) return;
            Debug.Log($"[From Network] Agent {conversationManager.Agents[agent_index].name} stopped thinking");
            conversationManager.Agents[agent_index].OnStopThinking?.Invoke();
        }

        public void ReceiveTranscript(string message)
        {
            // Adds a line received from the network to the local transcript.
            conversationInterface.AddToTranscript(message);
            Debug.Log("Transcript Received: " + message);
        }
        
        public virtual void SendPromptRequestNetworked(Player playerWhoSentPrompt, string message, bool overrideMute = false)
        {
            if (!enabled) return; //For debugging purposes

            // When offline, the prompt goes straight to ReceivePromptRequest, skipping the busy
            // check below. The participant is resolved from the sender's actor number.
            if (!PhotonNetwork.IsConnected)
            {
                ReceivePromptRequest(message, PlayerConversationParticipantManagerBase.GetPlayerParticipant(playerWhoSentPrompt.ActorNumber));
                return;
            }
            
            string sender = PhotonNetwork.IsMasterClient ? "Master" : "Client";
            Debug.Log($"[Photon] [Client Type]: [{sender}] Sending prompt request...");
            
            // A busy manager drops the prompt with an error rather than queuing it.
            if (conversationManager.IsBusy)
            {
                Debug.LogError("ConversationManager is already busy. Return in send prompt request");
                return;
            }

            // A non-master client sends the text and its actor number to the master, whose
            // "send_prompt" handler runs the same wrapper.
            if (!PhotonNetwork.IsMasterClient)
            {
                RPCToMaster("send_prompt", message, playerWhoSentPrompt.ActorNumber);
                return;
            }

            ReceivePromptRequestWrapper(message, playerWhoSentPrompt.ActorNumber);
        }
        protected virtual void ReceivePromptRequestWrapper(string prompt, int actorNumber)
        {
            if (!enabled) return; //For debugging purposes
            
            ReceivePromptRequest(prompt, PlayerConversationParticipantManagerBase.GetPlayerParticipant(actorNumber));
        }
        
        public virtual void ReceivePromptRequest(string prompt, AIConversationParticipant conversationParticipant)
        {
            if (!enabled) return; //For debugging purposes
            if (string.IsNullOrEmpty(prompt)) return;
            // While online, only the master feeds prompts into the conversation, so a request that
            // reaches another client is ignored. Offline, this check is skipped. The next check
            // rejects prompts that are only whitespace.
            if (PhotonNetwork.IsConnected && !PhotonNetwork.IsMasterClient) return;
            if (prompt.Trim().Length == 0) return;
            
            conversationInterface.ParticipantSendText(conversationParticipant, prompt);
        }
        
        /// <summary>
        /// These transport hooks are empty here. Subclasses override them, and a call without an
        /// override sends nothing.
        /// </summary>
        protected virtual void RPCToOthers(string key, params object[] param)
        {}
        
        protected virtual void RPCToOthersBuffered(string key, params object[] param)
        {}
        
        protected virtual void RPCToMaster(string key, params object[] param)
        {}

        protected virtual void RPCToAll(string key, params object[] param)
        {}
        
        protected virtual void RPCToPlayer(Player player, string key, params object[] param)
        {}
    }
}
