using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The home visit's violation tracker: each violation found adds to the count, and the clock
    // runs only between start and stop.
    public class ViolationTrackingTests : HealthSafetyRun
    {
        [Fact]
        public void FindingsAreCountedAndTheClockRunsOnlyWhileStarted()
        {
            var go = Inactive("Violation Tracking");
            var tracker = go.AddComponent<ViolationTrackingManager>();
            var found = Child<TextMeshProUGUI>(go, "Found");
            var clock = Child<TextMeshProUGUI>(go, "Timer");
            Set(tracker, "currentFoundTxt", found);
            Set(tracker, "timerTxt", clock);
            go.SetActive(true);
            EngineLoop.Run(60);
            Assert.Equal("00:00", clock.text);

            tracker.StartTimer();
            EngineLoop.Run(60 * 65 + 1);
            Assert.Equal("01:05", clock.text);
            tracker.StopTimer();
            EngineLoop.Run(60 * 5);
            Assert.Equal("01:05", clock.text);

            tracker.FoundViolation();
            tracker.FoundViolation();
            Assert.Equal("2", found.text);
        }
    }
}
