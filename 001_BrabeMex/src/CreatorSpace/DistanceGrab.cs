using UnityEngine;

namespace CreatorSpace
{
    /// <summary>
    /// A hand's creator-space distance grab. One sits under each hand (VXRLHand finds it there);
    /// the pen switches off the one on the hand that holds it and back on when the pen goes.
    /// </summary>
    public class DistanceGrab : MonoBehaviour
    {
        public enum Grabbers
        {
            LEFT,
            RIGHT
        }

        /// <summary>The hand this grab belongs to.</summary>
        public Grabbers hand;
    }
}
