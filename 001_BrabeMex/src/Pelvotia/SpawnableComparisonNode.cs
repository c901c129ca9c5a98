/*
 * Answers a logic output, when it is asked, by comparing two spawnable inputs under the selected
 * operation: either by template (similar) or by network identity (exact).
 */
using CreatorSpace;

namespace Pelvotia
{
    public class SpawnableComparisonNode : AbstractMultiOpNode
    {
        public SpawnableInputSocket obInA;
        public SpawnableInputSocket obInB;
        public LogicOutputSocket output;

        protected override void Start()
        {
            base.Start();
            output.onAsked.AddListener(DoOperation);
        }


        protected override void RegisterOperations()
        {
            // Similar treats two empty inputs as equal and one empty input as unequal, then
            // compares template IDs; if both lack Info, the two nulls compare equal.
            AddOperation("pelvotia_op_spawnable_compare_similar", "similar", new System.Func<SelectionBubble, SelectionBubble, bool>((SelectionBubble a, SelectionBubble b) =>
            {
                if (!a && !b) return true;
                if (!a || !b) return false;
                return a.Info?.CombinedID == b.Info?.CombinedID;
            }), outs: output, inputs: new IReceiver[]
            {
                obInA,
                obInB,
            });

            // Exact needs both bubbles and their network views; two instances of the same template
            // differ here because their view IDs differ.
            AddOperation("pelvotia_op_spawnable_compare_exact", "exact", new System.Func<SelectionBubble, SelectionBubble, bool>((SelectionBubble a, SelectionBubble b) =>
            {
                if (!a || !b) return false;
                if (!a.photonView || !b.photonView) return false;
                return a.photonView.ViewID == b.photonView.ViewID;
            }), outs: output, inputs: new IReceiver[]
            {
                obInA,
                obInB,
            });
        }
    }
}
