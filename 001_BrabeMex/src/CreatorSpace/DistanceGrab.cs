using UnityEngine;
using UnityEngine.Events;

namespace CreatorSpace
{
    /// <summary>
    /// A hand's distance grab of selection bubbles in the creator space. Each hand's grab registers
    /// itself as RightHandGrab or LeftHandGrab, so systems can listen to either hand's grab and release.
    /// </summary>
    public class DistanceGrab : MonoBehaviour
    {
        public enum Grabbers { LEFT, RIGHT }

        public static DistanceGrab RightHandGrab { get; private set; }
        public static DistanceGrab LeftHandGrab { get; private set; }

        public Grabbers hand;
        public UnityEvent successfulGrab = new UnityEvent();
        public UnityEvent grabRelease = new UnityEvent();

        void Awake()
        {
            if (hand == Grabbers.RIGHT) RightHandGrab = this;
            else LeftHandGrab = this;
        }

        /// <summary>
        /// Whether a distance grab holds this bubble.
        /// </summary>
        public static bool IsBubbleInUse(SelectionBubble bubble) => bubble && bubble.IsDistanceGrabbed();
    }
}
