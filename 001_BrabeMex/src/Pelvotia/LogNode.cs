/*
 * Writes a message when flow arrives on log, then passes flow on through done. The text comes from
 * the customMessage socket when it has a wire, otherwise from the serialized toLog default.
 */
using UnityEngine;

namespace Pelvotia
{
    public class LogNode : AbstractNode
    {
        [SerializeField] private string toLog = "Hello world!";
        public TextInputSocket customMessage;
        public FlowInputSocket log;
        public FlowOutputSocket done;

        protected override void Start()
        {
            base.Start();
            log.onFlow.AddListener(Log);
        }

        private void Log()
        {
            // Logging is skipped while Bubble is false, but done still flows.
            if (Bubble)
            {
                var message = ((ISocket)customMessage).GetWireCount() > 0 ? customMessage.GetSocketValue() : toLog;
                WiringManager.OnNodeMessage?.Invoke(message);
                Debug.Log($"Log Node: {message}");
            }

            done.Flow();
        }
    }
}
