/*
 * Emits a flow pulse on each loop beat while beating is on. The start, stop and toggle inputs set
 * that flag, which begins as true and is streamed so peers agree on it. The loop timer keeps
 * running while stopped, so after a restart the first pulse comes at the next period boundary.
 */
using UnityEngine;

namespace Pelvotia
{
    public class HeartbeatNode : AbstractLoopNode
    {
        public FlowInputSocket stop;
        public FlowInputSocket toggle;
        public FlowOutputSocket output;
        private bool _beating = true;

        protected override void Start()
        {
            base.Start();
            start.onFlow.AddListener(() => _beating = true);
            stop.onFlow.AddListener(() => _beating = false);
            toggle.onFlow.AddListener(() => _beating = !_beating);
        }

        public override object[] StreamWrite()
        {
            return new object[] {_beating};
        }

        public override void StreamRead(object[] data)
        {
            if (data == null || data.Length == 0) return;
            _beating = (bool)data[0];
        }


        protected override void HandleBeat()
        {
            if (!_beating) return;
            output.Flow();
        }
    }
}
