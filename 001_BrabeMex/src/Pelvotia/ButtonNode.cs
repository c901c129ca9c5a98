/*
 * Turns presses and releases into flow pulses. Each is sent as a "push" message carrying true or
 * false, and the registered handler fires the matching output, skipping an output that is
 * unassigned.
 */
using CreatorSpace;
using Photon.Pun;
using UnityEngine;

namespace Pelvotia
{
    public class ButtonNode : AbstractNode
    {
        public FlowOutputSocket onPress;
        public FlowOutputSocket onUnPress;

        public void OnPress()
        {
            Peer.Send("push", true);
        }

        public void OnUnPress()
        {
            Peer.Send("push", false);
        }

        public override void RegisterMessages()
        {
            Peer.RegisterMessage("push", new System.Action<bool>(HandleButtonMessage));
        }

        private void HandleButtonMessage(bool pressed)
        {
            if (pressed)
            {
                onPress?.Flow();
            }
            else
            {
                onUnPress?.Flow();
            }
        }
    }
}
