/*
 * Photon transport for the conversation interface. LazyRegister binds each message key to its
 * base-class handler on this object's PhotonView. The send overrides route each key through
 * SendTelegram with the matching Photon target. The keys registered here must match the strings
 * the base class sends.
 */
using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;
using TelegramSystem;
using BRATAREL;

namespace BrabeMex.AI {
    public class LabsAIConversationInterface : LabsAIConversationInterfaceBase, TelegramSystem.ILazyTelegram {
        public void LazyRegister() {
            // A prompt request carries the text and the sender's actor number, which the receiving
            // master turns back into a participant.
            TelegramSystem.Telegram.Register("send_prompt", photonView,
                new Action<string, int>(ReceivePromptRequestWrapper));
            TelegramSystem.Telegram.Register("sync_manager_state", photonView,
                new Action<int>(ReceiveSyncManagerState));
            TelegramSystem.Telegram.Register("send_transcript", photonView, new Action<string>(ReceiveTranscript));

            TelegramSystem.Telegram.Register("agent_started_talking", photonView,
                new Action<int>(AgentStartTalking));
            TelegramSystem.Telegram.Register("agent_stopped_talking", photonView,
                new Action<int>(AgentStopTalking));

            TelegramSystem.Telegram.Register("agent_started_thinking", photonView,
                new Action<int>(AgentStartThinking));
            TelegramSystem.Telegram.Register("agent_stopped_thinking", photonView,
                new Action<int>(AgentStopThinking));

            TelegramSystem.Telegram.Register("interrupt", photonView, new Action(Interrupt));
        }
        
        protected override void RPCToOthers(string key, params object[] param) {
            photonView.SendTelegram(key, RpcTarget.Others, param);
        }

        protected override void RPCToOthersBuffered(string key, params object[] param) {
            // OthersBuffered makes Photon keep the message for players who join later. On this
            // transport, that is how the transcript history reaches late joiners.
            photonView.SendTelegram(key, RpcTarget.OthersBuffered, param);
        }

        protected override void RPCToMaster(string key, params object[] param) {
            photonView.SendTelegram(key, RpcTarget.MasterClient, param);
        }

        protected override void RPCToAll(string key, params object[] param) {
            // All includes the sender, so an interrupt sent this way also runs locally.
            photonView.SendTelegram(key, RpcTarget.All, param);
        }

        protected override void RPCToPlayer(Player player, string key, params object[] param) {
            photonView.SendTelegram(key, player, param);
        }
    }
}
