/*
 * Touch event data naming two fingers, with start and stop delegates that also pass the tracked
 * hand and gesture tracker.
 */
namespace Autohand
{
    public struct FingerTouchEventArgs
    {
        public FingerEnum finger1;
        public FingerEnum finger2;
    }

    public delegate void FingerTouchStartEvent(OpenXRAutoHandTracking hand, HandFingerGestureTracker gestureTracker, FingerTouchEventArgs e);
    public delegate void FingerTouchStopEvent(OpenXRAutoHandTracking hand, HandFingerGestureTracker gestureTracker, FingerTouchEventArgs e);
}
