namespace Pelvotia
{
    /// <summary>
    /// A node that routes flow based on a boolean condition.
    /// </summary>
    public class IfElseNode : AbstractNode
    {
        public LogicInputSocket condition;
        public FlowInputSocket input;
        public FlowOutputSocket onTrue;
        public FlowOutputSocket onFalse;

        protected override void Start()
        {
            base.Start();
            input.onFlow.AddListener(Activate);
        }

        /// <summary>
        /// Exactly one of the two outputs flows for each incoming flow.
        /// </summary>
        private void Activate()
        {
            if (condition.GetSocketValue())
                onTrue.Flow();
            else
                onFalse.Flow();
        }
    }
}
