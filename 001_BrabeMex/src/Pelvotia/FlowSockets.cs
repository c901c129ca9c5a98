/*
 * Flow sockets carry a trigger rather than data. Calling Flow on an output hands it to
 * WiringManager.Give, and an input reacts to Consume by invoking onFlow, ignoring the payload.
 */
using System;
using UnityEngine;

namespace Pelvotia
{
    public class FlowInputSocket : AbstractBubbleSocket, IReceiver
    {
        public UnityEngine.Events.UnityEvent onFlow;

        public void Consume(object toConsume)
        {
            onFlow.Invoke();
        }

        public override (string, string) GetKeyAndFallbackName()
        {
            return ("pelvotia_flow_input", "Flow Input");
        }

        public override Type GetSocketType()
        {
            return typeof(IFlow);
        }
    }
    
    public class FlowOutputSocket : AbstractBubbleSocket, ISender
    {
        public void Flow()
        {
            WiringManager.Give(this);
        }
        
        public object Produce()
        {
            // Flow carries no value, so the produced payload is always null.
            return null;
        }

        public override (string, string) GetKeyAndFallbackName()
        {
            return ("pelvotia_flow_output", "Flow Output");
        }

        public override Type GetSocketType()
        {
            return typeof(IFlow);
        }
    }
}
