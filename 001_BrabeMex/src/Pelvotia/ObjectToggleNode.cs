/*
 * Turns toToggle on, off or to its opposite state when flow arrives, then flows on. It syncs the
 * active state through StreamWrite and StreamRead.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Pelvotia
{
    public class ObjectToggleNode : AbstractNode
    {
        public FlowInputSocket enable;
        public FlowInputSocket disable;
        public FlowInputSocket toggle;
        public FlowOutputSocket flow;

        public GameObject toToggle;

        protected override void Start()
        {
            base.Start();

            enable.onFlow.AddListener(() => { Toggle(true); });
            disable.onFlow.AddListener(() => { Toggle(false); });
            // The current activeSelf is read when flow arrives, not at Start.
            toggle.onFlow.AddListener(() => { Toggle(!toToggle.activeSelf); });
        }

        private void Toggle(bool active)
        {
            toToggle.SetActive(active);
            flow.Flow();
        }

        public override object[] StreamWrite()
        {
            return new object[] { toToggle.activeSelf };
        }

        public override void StreamRead(object[] data)
        {
            // Null or empty data leaves the object unchanged. A state that is read is applied
            // without triggering flow.
            if (data == null || data.Length == 0) return;
            bool active = (bool)data[0];
            if (toToggle.activeSelf != active)
                toToggle.SetActive(active);
        }
    }
}
