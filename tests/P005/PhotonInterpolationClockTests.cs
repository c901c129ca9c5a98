/*
 * Tests drive the shared interpolation clock through the engine loop and compare it with
 * PhotonNetwork.Time. Booting leaves the clock without a time until a room is entered, and leaving
 * the room resets it again. Server offsets under thirty seconds are eased in at a playback speed
 * of 0.95 or 1.05 without a generation change. Larger offsets snap the clock and raise the
 * generation by one. A refetch every five minutes runs the clock on local time until samples
 * confirm the new server time.
 */
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Reason = PhotonInterpolationClock.ClockResetReason;

namespace Program.Tests.P005
{
    public class PhotonInterpolationClockTests : EngineRun
    {
        // Reads the clock once a frame, as the views do, for the given number of frames.
        static void RunReading(int frames)
        {
            // Diagnostics are captured before each tick, so a test that needs the newest values
            // calls CaptureDiagnostics again after the loop.
            for (int i = 0; i < frames; i++) { PhotonInterpolationClock.CaptureDiagnostics(); EngineLoop.Tick(); }
        }

        [Fact]
        public void SharedRoomClockFollowsServerTimeWhileInARoom()
        {
            // Booting with the project assembly runs its runtime-initialize methods, which reset
            // the clock with reason RuntimeInitialization.
            EngineLoop.Boot(null, Assembly.Load("Program"));
            Assert.Equal(Reason.RuntimeInitialization, PhotonInterpolationClock.LastResetReason);
            Assert.False(PhotonInterpolationClock.TryGetTime(out _));

            PhotonRoom.EnterOffline();
            // The generation is read after entering the room, and the reading frames are expected
            // to advance it exactly once.
            int generation = PhotonInterpolationClock.Generation;
            RunReading(30);

            Assert.True(PhotonInterpolationClock.TryGetTime(out double now));
            Assert.True(PhotonInterpolationClock.IsReady);
            Assert.Equal(now, PhotonInterpolationClock.Time);
            // The clock must match server time to within 2 ms.
            Assert.InRange(now - PhotonNetwork.Time, -0.002, 0.002);
            var diagnostics = PhotonInterpolationClock.CaptureDiagnostics();
            Assert.Equal(now, diagnostics.StableTime);
            Assert.Equal(generation + 1, diagnostics.Generation);

            PhotonNetwork.LeaveRoom();
            // Two frames are run so the clock can observe leaving the room before the reset is
            // checked.
            EngineLoop.Run(2);
            Assert.False(PhotonInterpolationClock.TryGetTime(out _));
            Assert.Equal(Reason.LeftRoom, PhotonInterpolationClock.LastResetReason);
        }

        [Fact]
        public void ServerClockSteppingBackSlowsTheClockButNeverRunsItBackward()
        {
            PhotonRoom.EnterOnline();
            RunReading(120);
            // The server time steps back one second; the clock stays monotonic and slows to 0.95
            // instead.
            PhotonNetwork.ServerClockOffset = -1d;

            double previous = PhotonInterpolationClock.Time;
            for (int i = 0; i < 120; i++)
            {
                EngineLoop.Tick();
                double now = PhotonInterpolationClock.Time;
                Assert.True(now >= previous);
                Assert.Equal(0.95, PhotonInterpolationClock.PlaybackSpeed, 6);
                previous = now;
            }
        }

        [Fact]
        public void SmallErrorIsEasedInAtNoMoreThanFivePercentSpeed()
        {
            PhotonRoom.EnterOnline();
            RunReading(10);
            int generation = PhotonInterpolationClock.Generation;
            // A one-second forward error is under the snap threshold, so it is eased in at 1.05
            // rather than snapped.
            PhotonNetwork.ServerClockOffset = 1d;

            RunReading(1);
            Assert.Equal(1.05, PhotonInterpolationClock.PlaybackSpeed, 6);
            // One second at 5% takes twenty seconds of frames to close.
            Assert.True(EngineLoop.RunUntil(() => PhotonInterpolationClock.CaptureDiagnostics().CorrectionErrorMs <= 2d, 1300));
            // The 1300-frame bound allows just over 21 seconds at the 1/60 s frame used in these
            // runs.
            Assert.InRange(UnityEngine.Time.realtimeSinceStartupAsDouble, 19.5, 21.5);
            Assert.Equal(generation, PhotonInterpolationClock.Generation);
        }

        [Fact]
        public void ErrorOfThirtySecondsOrMoreSnapsToServerTime()
        {
            PhotonRoom.EnterOnline();
            RunReading(10);
            int generation = PhotonInterpolationClock.Generation;
            // An error of 31 seconds is past the thirty-second limit, so a single tick snaps the
            // clock.
            PhotonNetwork.ServerClockOffset = 31d;

            EngineLoop.Tick();

            Assert.InRange(PhotonInterpolationClock.Time - PhotonNetwork.Time, -0.002, 0.002);
            Assert.Equal(generation + 1, PhotonInterpolationClock.Generation);
            Assert.Equal(Reason.RawDiscontinuity, PhotonInterpolationClock.LastResetReason);
        }

        [Fact]
        public void RefetchEveryFiveMinutesRunsOnLocalTimeUntilThreeSamplesConfirm()
        {
            PhotonRoom.EnterOnline();
            // The wait covers 300 seconds at 60 frames a second, plus 120 frames of slack.
            Assert.True(EngineLoop.RunUntil(() => PhotonInterpolationClock.CaptureDiagnostics().RefreshPending, 300 * 60 + 120));
            var started = PhotonInterpolationClock.LastDiagnostics;
            Assert.True(started.UsingLocalFallback);
            Assert.Equal(1, started.RefreshCount);
            // The next refetch is scheduled 300 seconds after the current realtime.
            Assert.InRange(started.NextRefreshRealtime - started.Realtime, 299.9, 300.1);

            // The fetched time differs by half a second: the clock keeps to local time for two frames.
            PhotonNetwork.ServerClockOffset = 0.5d;
            double previous = PhotonInterpolationClock.Time;
            for (int i = 0; i < 2; i++)
            {
                EngineLoop.Tick();
                double now = PhotonInterpolationClock.Time;
                // While on the local fallback, the clock advances by exactly the unscaled frame
                // time.
                Assert.Equal(UnityEngine.Time.unscaledDeltaTime, now - previous, 6);
                Assert.True(PhotonInterpolationClock.IsUsingLocalFallback);
                previous = now;
            }

            // The third frame confirms the new samples, so the fallback ends and the half-second
            // error is eased in at 1.05.
            EngineLoop.Tick();
            var recovered = PhotonInterpolationClock.CaptureDiagnostics();
            Assert.False(recovered.UsingLocalFallback);
            Assert.False(recovered.RefreshPending);
            Assert.Equal(1.05, recovered.PlaybackSpeed, 6);
        }
    }
}
