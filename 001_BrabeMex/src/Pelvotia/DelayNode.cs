/*
 * Delays a flow pulse. Each pulse on the flow input reads the number input and starts its own
 * coroutine, which fires the output after that many seconds or frames, depending on the selected
 * mode. Both modes have no delegate and share the same sockets, so switching modes only changes
 * how Activate reads the number. Overlapping pulses each give their own delayed output.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Pelvotia
{
    /// <summary>
    /// A delay node that sends a flow event after the specified delay.
    /// </summary>
    public class DelayNode : AbstractMultiOpNode
    {
        public NumberInputSocket numIn;
        public FlowInputSocket input;
        public FlowOutputSocket output;

        protected override void RegisterOperations()
        {
            AddOperation("pelvotia_op_delay_second", "second", null, -1, 
                new IReceiver[] { input, numIn }, output);

            AddOperation("pelvotia_op_delay_frame", "frame", null, -1, 
                new IReceiver[] { input, numIn }, output);
        }

        protected override void Start()
        {
            base.Start();
            input.onFlow.AddListener(Activate);
        }

        private void Activate()
        {
            var waitValue = numIn.GetSocketValue();

            switch (ModeKey)
            {
                case "frame":
                    // Frames are rounded half away from zero and clamped at 0, so 2.5 waits 3
                    // frames and -1 fires at once, inside StartCoroutine.
                    var frames = Math.Max(0, (int)Math.Round(waitValue, MidpointRounding.AwayFromZero));
                    StartCoroutine(WaitFramesThenFlow(frames));
                    break;
                case "second":
                // Unknown modes fall back to seconds; a negative delay becomes 0 and fires without
                // waiting.
                default:
                    var seconds = Mathf.Max(0f, (float)waitValue);
                    StartCoroutine(WaitSecondsThenFlow(seconds));
                    break;
            }
        }

        private IEnumerator WaitSecondsThenFlow(float seconds)
        {
            if (seconds > 0f)
            {
                yield return new WaitForSeconds(seconds);
            }

            // The node may have been destroyed during the wait, so this checks that it still
            // exists before firing.
            if (this && output != null) output.Flow();
        }

        private IEnumerator WaitFramesThenFlow(int frames)
        {
            for (var i = 0; i < frames; i++)
            {
                yield return null;
            }

            if (this && output != null) output.Flow();
        }
    }
}
