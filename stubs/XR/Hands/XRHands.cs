// Stands in for XR Hands (UnityEngine.XR.Hands: XRHandJointID, XRHandTrackingEvents, XRHandSkeletonDriver): no hand is tracked unless a host says so (SetTracked).
using UnityEngine.Events;

namespace UnityEngine.XR.Hands
{
    public enum XRHandJointID
    {
        Invalid, BeginMarker, Wrist, Palm,
        ThumbMetacarpal, ThumbProximal, ThumbDistal, ThumbTip,
        IndexMetacarpal, IndexProximal, IndexIntermediate, IndexDistal, IndexTip,
        MiddleMetacarpal, MiddleProximal, MiddleIntermediate, MiddleDistal, MiddleTip,
        RingMetacarpal, RingProximal, RingIntermediate, RingDistal, RingTip,
        LittleMetacarpal, LittleProximal, LittleIntermediate, LittleDistal, LittleTip,
        EndMarker
    }

    public class XRHandTrackingEvents : MonoBehaviour
    {
        [SerializeField] UnityEvent<bool> m_TrackingChanged = new UnityEvent<bool>();
        public UnityEvent<bool> trackingChanged { get { return m_TrackingChanged; } }
        public bool handIsTracked { get; private set; }

        // Stand-in: the platform starts or stops tracking this hand.
        public void SetTracked(bool tracked)
        {
            if (handIsTracked == tracked) return;
            handIsTracked = tracked;
            m_TrackingChanged.Invoke(tracked);
        }
    }

    public class XRHandSkeletonDriver : MonoBehaviour
    {
    }
}
