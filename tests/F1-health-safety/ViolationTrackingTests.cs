/*
 * Two small tracker tests for the home visit. ViolationTrackingManager holds a found count and a
 * minutes-and-seconds clock that moves only between StartTimer and StopTimer. ReportableEntry
 * toggles its ReportableEntrySO's isReported on clicks and raises OnAddReportEntry only when
 * marking. It also ignores a click that comes straight after another.
 */
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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
            // A second of frames before any start leaves the clock at zero.
            Assert.Equal("00:00", clock.text);

            tracker.StartTimer();
            // Sixty-five seconds of frames plus one show as 01:05, minutes then seconds.
            EngineLoop.Run(60 * 65 + 1);
            Assert.Equal("01:05", clock.text);
            tracker.StopTimer();
            EngineLoop.Run(60 * 5);
            Assert.Equal("01:05", clock.text);

            tracker.FoundViolation();
            tracker.FoundViolation();
            // The count is written as a bare number.
            Assert.Equal("2", found.text);
        }
    }

    // A reportable finding on the home visit tablet: a click marks it reported (the button waits
    // for the check mark's spin), the next click unmarks it.
    public class ReportableEntryTests : HealthSafetyRun
    {
        [Fact]
        public void AClickMarksTheFindingReportedAndTheNextUnmarksIt()
        {
            var go = Inactive("Entry");
            var entry = go.AddComponent<ReportableEntry>();
            var button = Child<Button>(go, "Button");
            button.targetGraphic = Child<Image>(go, "Frame");
            Set(entry, "button", button);
            Set(entry, "addStatusIcon", Child<Image>(go, "Status"));
            Set(entry, "selectedColor", Color.green);
            entry.entrySO = ScriptableObject.CreateInstance<ReportableEntrySO>();
            int added = 0;
            entry.OnAddReportEntry += e => added++;
            go.SetActive(true);
            EngineLoop.Run(1);
            // Each click is sent as a pointer click inside OnLoop, with no event system behind the
            // PointerEventData.
            System.Action click = () => OnLoop(() => button.OnPointerClick(new PointerEventData(null)));

            click();
            Assert.True(entry.entrySO.isReported);
            Assert.Equal(1, added);
            Assert.Equal(Color.green, button.targetGraphic.color);
            click();
            // The click straight after is ignored, and the entry is still reported.
            Assert.True(entry.entrySO.isReported);
            EngineLoop.Run(30);
            // Half a second later a click is taken and unmarks the entry; unmarking raises no
            // OnAddReportEntry, so the count stays at 1.
            click();
            Assert.False(entry.entrySO.isReported);
            Assert.Equal(1, added);
        }
    }
}
