/*
 * Lets a node graph set the mass of the bubble's grabbable rigidbody and shows the last mass on
 * massOut. Flow on setMass reads massIn, applies it while keeping the current damping, then flows
 * on through massSet. cachedMass holds the last applied value so it can be sent to a late-joining
 * player through Peer. The receiving side applies it the same way.
 */
using UnityEngine;

namespace Pelvotia
{
    public class MassAlterNode : AbstractNode
    {
        public FlowInputSocket setMass;
        public FlowOutputSocket massSet;
        public NumberOutputSocket massOut;
        public NumberInputSocket massIn;

        // cache the last set mass because grabbable.body.mass might not be updated when a new player joins
        private float cachedMass;
        private bool hasCached;

        protected override void Start()
        {
            base.Start();
            setMass.onFlow.AddListener(SetMass);
            
            // If MassChangeLateJoinRPC ran before Start, hasCached is already set. The received
            // mass is then kept instead of being overwritten by the body's value.
            if (!hasCached)
            {
                cachedMass = Bubble.grabbable.body.mass;
                massOut.SetSocketValue(cachedMass);
                hasCached = true;
            }
        }

        private void SetMass()
        {
            var mass = (float)massIn.GetSocketValue();
            // The current damping is read back and passed unchanged, so only the mass changes.
            float linDamp = Bubble.grabbable.body.linearDamping;
            float angDamp = Bubble.grabbable.body.angularDamping;

            cachedMass = mass;
            Bubble.grabbable.UpdateGrabbableRigidbodySettings(linDamp, angDamp, mass);

            massOut.SetSocketValue(mass);
            hasCached = true;
            massSet.Flow();
        }

        public override void RegisterMessages()
        {
            base.RegisterMessages();
            Peer.RegisterMessage("mass_change_late_join", new System.Action<float>(MassChangeLateJoinRPC));
        }

        protected override void HandleLateJoin(int newPlayer)
        {
            base.HandleLateJoin(newPlayer);
            
            // Before any mass has been cached, the body's current mass is sent instead.
            if (hasCached)
            {
                Peer.Send(newPlayer, "mass_change_late_join", cachedMass);
            }
            else
            {
                Peer.Send(newPlayer, "mass_change_late_join", Bubble.grabbable.body.mass);
            }
        }

        private void MassChangeLateJoinRPC(float mass)
        {
            // Any exception is discarded, and assignments made before it stay in effect.
            try
            {
                cachedMass = mass;
                float linDamp = Bubble.grabbable.body.linearDamping;
                float angDamp = Bubble.grabbable.body.angularDamping;
                Bubble.grabbable.UpdateGrabbableRigidbodySettings(linDamp, angDamp, cachedMass);
                
                massOut.SetSocketValue(cachedMass);
                hasCached = true;
            }
            catch (System.Exception) { }
        }
    }
}
