/*
 * Bubble-peer transport for the conversation interface on spawnable objects. Once the parent
 * bubble is ready, the component registers as a peer and binds the same message keys as the Photon
 * variant. Every send then goes through peer.Send. Bubble sends are not buffered, so transcript
 * messages sent to others are also kept in a local list. That list is replayed to each new player
 * as one joined message.
 */
using System;
using System.Collections.Generic;
using CreatorSpace;
using static CreatorSpace.SelectionBubble;
using Photon.Pun;
using Photon.Realtime;

namespace BrabeMex.AI
{
    public class LabsAIConversationInterfaceSpawnable : LabsAIConversationInterfaceBase, IPeerNoLayout
    {
        private IPeerNoLayout peer;
        void Start()
        {
            // Every send needs peer, which is set only once the parent bubble is ready.
            _ = gameObject.GetComponentInParent<SpawnableData>().gameObject.OnBubbleReady(bubble =>
            {
                this.peer = this;
                this.peer.RegisterPeer();
            });
        }

        public object[] StreamWrite()
        {
            return Array.Empty<object>();
        }

        public void StreamRead(object[] data)
        {
        }

        public void RegisterMessages()
        {
            peer.RegisterMessage("send_prompt", new Action<string, int>(ReceivePromptRequestWrapper));
            peer.RegisterMessage("sync_manager_state", new Action<int>(ReceiveSyncManagerState));
            peer.RegisterMessage("send_transcript", new Action<string>(ReceiveTranscript));
            
            peer.RegisterMessage("agent_started_talking", new Action<int>(AgentStartTalking));
            peer.RegisterMessage("agent_stopped_talking", new Action<int>(AgentStopTalking));
            
            peer.RegisterMessage("agent_started_thinking", new Action<int>(AgentStartThinking));
            peer.RegisterMessage("agent_stopped_thinking", new Action<int>(AgentStopThinking));
            
            peer.RegisterMessage("interrupt", new Action(Interrupt));
        }
        
        protected override void RPCToOthers(string key, params object[] param)
        {
            peer.Send(BubbleTarget.OTHERS, key, param);
        }
        protected override void RPCToMaster(string key, params object[] param)
        {
            peer.Send(BubbleTarget.MASTER, key, param);
        }
        protected override void RPCToAll(string key, params object[] param)
        {
            peer.Send(BubbleTarget.ALL, key, param);
        }
        protected override void RPCToPlayer(Player player, string key, params object[] param)
        {
            // A direct send addresses the player by actor number.
            peer.Send(player.ActorNumber, key, param);
        }
        protected override void RPCToOthersBuffered(string key, params object[] param)
        {
            peer.Send(BubbleTarget.OTHERS, key, param);
            
            // In the base class only the master sends "send_transcript", so only the master's
            // buffer fills.
            if (key == "send_transcript")
                transcriptBuffer.Add((string)param[0]);
        }

        readonly List<string> transcriptBuffer = new List<string>();
        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            base.OnPlayerEnteredRoom(newPlayer);
            // Spawnable only
            RPCToPlayer(newPlayer, "send_transcript", string.Join("\n\n", transcriptBuffer));
        }
    }
}
