/*
 * A Visual Scripting node that sends a completion statement with a completed flag, a success flag
 * and a score. It waits for the send as a coroutine, then continues through OnSent with the send
 * result on its Success output.
 */
using System.Collections;
using GarbeNix.Reporting;
using Unity.VisualScripting;

namespace GarbeNix.VisualScripting
{
    [UnitTitle("Send Completion (with score)")]
    [UnitShortTitle("Send Completion")]
    [UnitSubtitle("GarbeNix")]
    [UnitCategory("GarbeNix/Reporting")]
    [TypeIcon(typeof(PorticoHelper))]
    internal sealed class SendCompletionWithScoreNode : Unit
    {
        [DoNotSerialize]
        [PortLabelHidden]
        public ControlInput Send;

        [DoNotSerialize]
        public ValueInput Completed;

        [DoNotSerialize]
        public ValueInput Success;

        [DoNotSerialize]
        public ValueInput Score;

        [DoNotSerialize]
        [PortLabelHidden]
        public ControlOutput OnSent;

        [DoNotSerialize]
        [PortLabel("Success")]
        public ValueOutput SendSuccess;

        private bool _sendSuccess;

        protected override void Definition()
        {
            Send = ControlInputCoroutine("Send", SendStatement);

            // Unconnected inputs default to completed, successful and a score of 1.
            Completed = ValueInput("Completed", true);
            Success = ValueInput("Success", true);
            Score = ValueInput("Score", 1f);

            OnSent = ControlOutput("OnSent");
            // Reads the field when asked, so it gives this node's last send result, and false
            // before any send.
            SendSuccess = ValueOutput("SendSuccess", _ => _sendSuccess);

            // Declares that Send leads to OnSent, so the graph knows the control path.
            Succession(Send, OnSent);
        }

        private IEnumerator SendStatement(Flow flow)
        {
            var isCompleted = flow.GetValue<bool>(Completed);
            var isSuccessful = flow.GetValue<bool>(Success);
            var score = flow.GetValue<float>(Score);

            var task = PorticoReporting.SendCompletionAsync(isCompleted, isSuccessful, score);
            // Checks once per frame until the task finishes.
            while (!task.IsCompleted)
            {
                yield return null;
            }

            _sendSuccess = task.Result;
            yield return OnSent;
        }
    }
}
