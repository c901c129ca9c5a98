using UnityEngine;

namespace Autohand
{
    /// <summary>
    /// Watches the finger tips of the hand that <see cref="handTracking"/> drives and raises
    /// <see cref="OnFingerTouchStart"/> when two tips come within <see cref="touchDistance"/> of each
    /// other (a pinch is index and thumb), and <see cref="OnFingerTouchStop"/> when they part beyond
    /// <see cref="releaseDistance"/>. Turning the tracker off ends every touch it reported.
    /// </summary>
    public class HandFingerGestureTracker : MonoBehaviour
    {
        public OpenXRAutoHandTracking handTracking;
        public float touchDistance = 0.015f;
        public float releaseDistance = 0.025f;

        public event FingerTouchStartEvent OnFingerTouchStart;
        public event FingerTouchStopEvent OnFingerTouchStop;

        private readonly bool[,] touching = new bool[5, 5];

        private void Update()
        {
            Hand hand = handTracking != null ? handTracking.hand : null;
            if (hand == null || hand.fingers == null)
                return;

            var tips = new Transform[5];
            foreach (Finger finger in hand.fingers)
                if (finger != null && finger.fingerType != FingerEnum.none)
                    tips[(int)finger.fingerType] = finger.tip;

            for (int a = 0; a < 5; a++)
            for (int b = a + 1; b < 5; b++)
            {
                if (tips[a] == null || tips[b] == null)
                    continue;
                float distance = Vector3.Distance(tips[a].position, tips[b].position);
                if (!touching[a, b] && distance <= touchDistance)
                    SetTouching(a, b, true);
                else if (touching[a, b] && distance > releaseDistance)
                    SetTouching(a, b, false);
            }
        }

        private void OnDisable()
        {
            for (int a = 0; a < 5; a++)
            for (int b = a + 1; b < 5; b++)
                if (touching[a, b])
                    SetTouching(a, b, false);
        }

        private void SetTouching(int a, int b, bool value)
        {
            touching[a, b] = touching[b, a] = value;
            var e = new FingerTouchEventArgs { finger1 = (FingerEnum)a, finger2 = (FingerEnum)b };
            if (value)
                OnFingerTouchStart?.Invoke(handTracking, this, e);
            else
                OnFingerTouchStop?.Invoke(handTracking, this, e);
        }
    }
}
