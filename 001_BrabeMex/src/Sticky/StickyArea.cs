/*
 * Records which StickyGrabbable currently sits in this area; StickyGrabbable calls DroppedInArea
 * when entering the area's trigger and RemovedFromArea when leaving.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Sticky
{
    public class StickyArea : MonoBehaviour
    {
        [SerializeField] private bool adjustTransformOnStick;
        [SerializeField, EnableIf("adjustTransformOnStick")] private Transform newTransform;

        [SerializeField] private StickyGrabbable stickyInArea;

        public void DroppedInArea(StickyGrabbable sticky)
        {
            stickyInArea = sticky;
        }

        public void RemovedFromArea(StickyGrabbable sticky)
        {
            // Ignores any sticky other than the recorded one, so a second sticky leaving does not
            // clear the first.
            if (stickyInArea == sticky)
            {
                stickyInArea = null;
            }
        }
    }
}
