/*
 * Runs the same conversation-participant logic for spawnable objects, carrying messages over a
 * SelectionBubble peer instead of Telegram. Start registers a callback for the bubble of the
 * parent SpawnableData object and then runs the base Start immediately. The callback sets the
 * peer, so messages can only be sent after the bubble is ready.
 */
using CreatorSpace;
using TelegramSystem;

namespace BrabeMex.AI
{
    public class PlayerConversationParticipantManagerSpawnable : PlayerConversationParticipantManagerBase, SelectionBubble.IPeerNoLayout
    {
        /// <summary>
        /// Interface-typed reference to this object, through which the peer methods are called.
        /// </summary>
        private SelectionBubble.IPeerNoLayout peer;
        protected override void Start()
        {
            // Requires a SpawnableData component on this object or a parent.
            SelectionBubble.OnBubbleReady(transform.GetComponentInParent<SpawnableData>().gameObject,
                bubble =>
                {
                    peer = this;
                    peer.RegisterPeer();
                });
            base.Start();
        }
        
        /// <summary>
        /// No state is streamed: writes are empty and reads are ignored.
        /// </summary>
        public object[] StreamWrite()
        {
            return System.Array.Empty<object>();
        }

        public void StreamRead(object[] data)
        {
            
        }

        public void RegisterMessages()
        {
            // Same three keys, with the same actor-number argument, that the base class sends.
            peer.RegisterMessage("RequestBecomeSpeaker", new System.Action<int>(RequestBecomeSpeaker));
            peer.RegisterMessage("on_other_user_enter", new System.Action<int>(OnOtherUserEnter));
            peer.RegisterMessage("on_other_user_exit", new System.Action<int>(OnOtherUserExit));
        }
        
        protected override void RPCToOthers(string key, int param)
        {
            // OTHERS and MASTER correspond to the base class's others and master-client targets.
            peer.Send(BubbleTarget.OTHERS, key, param);
        }
        
        protected override void RPCToMaster(string key, int param)
        {
            peer.Send(BubbleTarget.MASTER, key, param);
        }
    }
}
