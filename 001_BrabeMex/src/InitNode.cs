/*
 * Pulses onInit once per instance, in the first LateUpdate where the bubble has a nonzero
 * layout-init wire session that WiringManager knows and reports as fully materialized. Downstream
 * nodes therefore fire only once their wires exist. TriggerImmediate broadcasts a message whose
 * handler pulses onInit without checking or setting _hasInit.
 */
using Pelvotia;
using UnityEngine;

public class InitNode : AbstractNode
{
    public FlowOutputSocket onInit;

    private bool _hasInit;

    private void LateUpdate()
    {
        if (_hasInit)
            return;
        if (!Bubble)
            return;
        int sessionId = Bubble.LayoutInitWireSessionId;
        if (sessionId == 0)
            return;
        if (!WiringManager.HasLayoutInitWireSession(sessionId))
            return;
        if (!WiringManager.AreLayoutInitWireSessionEdgesFullyMaterialized(sessionId))
            return;

        onInit.Flow();
        _hasInit = true;
    }
    
    public void TriggerImmediate()
    {
        Peer.Send(BubbleTarget.ALL, "trigger");
    }

    public override void RegisterMessages()
    {
        base.RegisterMessages();

        Peer.RegisterMessage("trigger", new System.Action(TriggerRPC));
    }

    private void TriggerRPC()
    {
        onInit.Flow();
    }
}
