/*
 * Fires its output for any node error when no bubble is wired to check, and otherwise only for
 * errors from the wired bubble.
 */
using System;
using CreatorSpace;

namespace Pelvotia
{
    public class ErrorNode : AbstractNode
    {
        public SpawnableInputSocket toCheck;
        public FlowOutputSocket onError;

        protected override void Start()
        {
            base.Start();
            // This handler is separate from the base error handler and is removed in
            // OnBubbleDeregister.
            WiringManager.OnNodeError += HandleError;
        }

        protected override void OnBubbleDeregister(SelectionBubble bubble)
        {
            base.OnBubbleDeregister(bubble);
            WiringManager.OnNodeError -= HandleError;
        }
        

        private void HandleError(SelectionBubble bubble, Exception exception)
        {
            var check = toCheck.GetSocketValue();
            if(!check || check == bubble) onError.Flow();
        }
    }
}
