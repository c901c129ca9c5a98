/*
 * Drives a TimelineSlider through the engine loop, where 60 frames make one second, so a 10 s
 * timeline gains 0.1 of slider value every 60 frames. The Timeline helper wires a slider, a time
 * label and a list that records each position the timeline reports, then sets the length. The
 * tests check running, stopping and resuming, seeks and drags reported through that list, and a
 * drag that is ignored while interaction is off.
 */
using System.Collections.Generic;
using AIPlayer;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.B_ai
{
    // The lesson's timeline: it runs toward the end over the lesson's length, stops and resumes where it was, and jumps
    // to a position the learner drags to or the lesson seeks.
    public class TimelineTests : EngineRun
    {
        static TimelineSlider Timeline(float seconds, out Slider slider, out TMP_Text label, List<float> moves)
        {
            var go = new GameObject("Timeline");
            slider = go.AddComponent<Slider>();
            var timeline = go.AddComponent<TimelineSlider>();
            timeline.totalTimeTracker = new GameObject("Time").AddComponent<TextMeshProUGUI>();
            label = timeline.totalTimeTracker;
            timeline.OnTimelinePositionChanged += moves.Add;
            // One frame runs between adding the components and setting the length.
            EngineLoop.Run(1);
            timeline.SetTotalDuration(seconds);
            return timeline;
        }

        [Fact]
        public void TimelineRunsStopsAndResumesWhereItWas()
        {
            var timeline = Timeline(10f, out var slider, out var label, new List<float>());
            Assert.Equal("0:00 / 0:10", label.text);

            timeline.StartTimeline();
            EngineLoop.Run(120);
            // 120 frames are 2 s of the 10 s length, so the slider reads 0.2 and the label shows
            // 0:02.
            Assert.Equal(0.2f, slider.value, 2);
            Assert.Equal("0:02 / 0:10", label.text);

            timeline.StopTimeline();
            float stoppedAt = slider.value;
            EngineLoop.Run(120);
            Assert.Equal(stoppedAt, slider.value);

            timeline.ResumeTimeline();
            EngineLoop.Run(60);
            // Resumed from 0.2, 60 more frames add 0.1, and the 120 frames spent stopped add
            // nothing.
            Assert.Equal(0.3f, slider.value, 2);

            // Starting again does not rewind a timeline that has already been started.
            timeline.StartTimeline();
            Assert.True(slider.value > 0.29f);
        }

        [Fact]
        public void SeekingJumpsThereAndTellsTheLesson()
        {
            var moves = new List<float>();
            var timeline = Timeline(10f, out var slider, out _, moves);
            timeline.StartTimeline();
            EngineLoop.Run(30);

            // From 0.05 after 30 frames, the seek lands on 0.5 and is reported once, and 60 frames
            // later the slider reads 0.6.
            timeline.SetTimelineValue(0.5f);
            Assert.Equal(new[] { 0.5f }, moves);
            EngineLoop.Run(60);
            Assert.Equal(0.6f, slider.value, 2);

            // A drag holds the timeline until the pointer is let go, then it plays on from there.
            var pointer = new PointerEventData(null);
            timeline.OnPointerDown(pointer);
            Assert.True(timeline.IsDragging);
            slider.value = 0.8f;
            EngineLoop.Run(30);
            // While dragging, the timeline leaves the dragged value alone, and only pointer up
            // reports it.
            Assert.Equal(0.8f, slider.value);
            timeline.OnPointerUp(pointer);
            Assert.Equal(0.8f, moves[1]);
            EngineLoop.Run(60);
            Assert.Equal(0.9f, slider.value, 2);

            // Seeking to the end stops there.
            timeline.SetTimelineValue(1f);
            EngineLoop.Run(30);
            // At the end the slider holds at 1 instead of running past it.
            Assert.Equal(1f, slider.value);
            Assert.Equal(1f, moves[2]);
        }

        [Fact]
        public void InteractionOffIgnoresTheLearnersDrag()
        {
            var moves = new List<float>();
            var timeline = Timeline(10f, out var slider, out _, moves);
            timeline.StartTimeline();
            timeline.SetTimelineInteractable(false);
            timeline.OnPointerDown(new PointerEventData(null));
            timeline.OnPointerUp(new PointerEventData(null));
            Assert.False(timeline.IsDragging);
            // Neither pointer call counts as a drag, so nothing is reported, yet the timeline
            // keeps running: 60 frames give 0.1.
            Assert.Empty(moves);
            EngineLoop.Run(60);
            Assert.Equal(0.1f, slider.value, 2);
        }
    }
}
