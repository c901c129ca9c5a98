/*
 * Snaps an object between two reference transforms and copies their world position, rotation and
 * local scale. It fires one flow for the secondary target and another for the primary. Start
 * places the object at the primary. The current side is streamed as a single bool.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Pelvotia
{
    public class TransformToggleNode : AbstractNode
    {
        public FlowInputSocket goTo1;
        public FlowInputSocket goTo2;
        public FlowInputSocket toggle;
        public FlowOutputSocket activeFlow;
        public FlowOutputSocket inactiveFlow;
        public Transform objectToTransform;
        public Transform primaryTransform;
        public Transform secondaryTransform;

        /// <summary>
        /// True means the object is currently at secondaryTransform, and false means
        /// primaryTransform.
        /// </summary>
        private bool atCopyTransform;

        protected override void Start()
        {
            base.Start();
            // Starting at the primary transform also fires inactiveFlow once during Start.
            Toggle(false);
            goTo1.onFlow.AddListener(() => Toggle(false));
            goTo2.onFlow.AddListener(() => Toggle(true));
            toggle.onFlow.AddListener(() => Toggle(!atCopyTransform));
        }

        private void Toggle(bool active)
        {
            var target = active ? secondaryTransform : primaryTransform;
            // If the target or the object is missing, nothing moves, no flow fires, and the stored
            // side stays unchanged.
            if (target == null)
            {
                return;
            }

            if (objectToTransform == null)
            {
                return;
            }

            objectToTransform.SetPositionAndRotation(target.position, target.rotation);
            // Copies localScale rather than world scale, so the result depends on the object's
            // parent.
            objectToTransform.localScale = target.localScale;
            atCopyTransform = active;
            if (active)
            {
                activeFlow.Flow();
            } else
            {
                inactiveFlow.Flow();
            }
        }

        #region Streaming

        public override object[] StreamWrite()
        {
            return new object[] { atCopyTransform };
        }

        public override void StreamRead(object[] data)
        {
            if (data == null || data.Length == 0)
            { return; }

            var setting = (bool)data[0];
            // Toggle is called only when the side differs, so matching data fires no flow.
            if (atCopyTransform != setting)
            {
                Toggle(setting);
            }
        }

        #endregion
    }
}
