/*
 * Supplies a scripted microphone for the voice tests and a helper that wires it into a new
 * recorder. The test sets Volume to control the loudness the recorder reads. The sample data is a
 * fixed sine tone, so recording decisions depend only on Volume and the clip contents depend only
 * on the requested length.
 */
using System;
using System.Linq;
using BRATAREL;
using UnityEngine;

namespace Program.Tests.P002
{
    // A microphone whose loudness the test sets; its ring buffer holds a steady tone at that loudness.
    public class TestMicrophone : MicrophoneHandlerBase
    {
        /// <summary>
        /// GetCurrentVolume returns this unchanged. Tests change it between engine steps to stand
        /// for speech and silence.
        /// </summary>
        public float Volume;
        bool monitoring;
        protected override void Initialize() { }
        protected override void StartMonitoring() { monitoring = true; }
        protected override void StopMonitoring() { monitoring = false; }
        protected override float[] GetMonitoringData() { return new float[0]; }
        public override float[] GetMonitoringDataFinal(int startPos, int endPos)
        {
            // Returns endPos - startPos samples of a sine at amplitude 0.5, stepping 0.3 radians
            // per sample. A reversed range gives an empty array instead of a negative count. For
            // example, (10, 14) gives four samples: 0, then sin 0.3, sin 0.6 and sin 0.9, each
            // halved.
            return Enumerable.Range(0, Math.Max(0, endPos - startPos)).Select(i => (float)Math.Sin(i * 0.3) * 0.5f).ToArray();
        }
        public override void ClearWrapCache() { }
        /// <summary>
        /// Derives the read head from engine time, wrapped by the buffer length so that it stays
        /// below GetMonitoringSamples().
        /// </summary>
        protected override int GetMonitoringPosition() { return (int)(Time.time * SAMPLE_RATE) % GetMonitoringSamples(); }
        protected override int GetMonitoringSamples() { return bufferSeconds * SAMPLE_RATE; }
        public override bool IsMonitoring() { return monitoring; }
        public override int GetMicrophoneWrapCount() { return 0; }
        public override float GetCurrentVolume() { return Volume; }
        public override string GetDeviceName() { return "test"; }
    }

    public abstract partial class AgentRun
    {
        protected static VoiceRecordingManager MakeRecorder(out TestMicrophone microphone)
        {
            var go = new GameObject("Voice");
            microphone = go.AddComponent<TestMicrophone>();
            var recorder = go.AddComponent<VoiceRecordingManager>();
            // The handler is assigned explicitly so that the recorder reads from this test
            // microphone.
            recorder.SetMicrophoneHandler(microphone);
            return recorder;
        }
    }
}
