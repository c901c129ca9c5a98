/*
 * Covers voice capture and transcription. MakeRecorder provides a recorder together with a
 * microphone whose Volume the test sets frame by frame. Recording starts only after sustained
 * loudness and stops after sustained quiet. A SpeechToText component sends the finished clip for
 * transcription. Further tests check that interleaved stereo samples keep their channel count when
 * transcribed, and that clips are written as 16-bit PCM WAV.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BRATAREL;
using UnityEngine;
using Xunit;

namespace Program.Tests.P002
{
    public class VoiceTests : AgentRun
    {
        [Fact]
        public void SustainedSpeechIsRecordedAndTranscribed()
        {
            var recorder = MakeRecorder(out var microphone);
            var speech = recorder.gameObject.AddComponent<SpeechToText>();
            AudioClip ready = null;
            string heard = null;
            recorder.OnRecordingReady += clip => ready = clip;
            speech.OnTranscriptionComplete += text => heard = text;
            // A few frames let the recorder and speech component start before the volume changes.
            EngineLoop.Run(5);

            microphone.Volume = 0.05f;
            EngineLoop.Run(120);
            microphone.Volume = 0f;
            // Once the volume drops, the recorder needs further frames of quiet before it hands
            // over the clip.
            Assert.True(EngineLoop.RunUntil(() => ready != null, 200));
            OnLoop(() => speech.ProcessClip(ready));
            Assert.True(Until(() => heard != null));

            // The clip is expected to be between 2.4 and 2.7 seconds long, and the transcription
            // reply reports that duration.
            Assert.InRange(ready.length, 2.4f, 2.7f);
            Assert.StartsWith("I heard 2.", heard);
            // The transcription went out as a request to the audio transcriptions endpoint.
            Assert.Contains(Requests, r => r.EndsWith("/audio/transcriptions"));
        }

        [Fact]
        public void RecordingStartsOnlyAfterHalfASecondOfLoudnessAndStopsAfterASecondOfQuiet()
        {
            var recorder = MakeRecorder(out var microphone);
            int started = 0, ready = 0;
            recorder.OnRecordingStarted += () => started++;
            recorder.OnRecordingReady += clip => ready++;
            EngineLoop.Run(5);

            microphone.Volume = 0.05f;
            EngineLoop.Run(25);
            microphone.Volume = 0f;
            // Two quiet frames break the run of loudness, so the next 25 loud frames count from
            // the start again. Only the ten frames after them reach the half second named in the
            // test.
            EngineLoop.Run(2);
            microphone.Volume = 0.05f;
            EngineLoop.Run(25);
            Assert.Equal(0, started);
            EngineLoop.Run(10);
            Assert.Equal(1, started);

            microphone.Volume = 0.0005f;
            EngineLoop.Run(50);
            // A level of 0.002 counts as sound and resets the quiet timer, while 0.0005 counts as
            // quiet.
            microphone.Volume = 0.002f;
            EngineLoop.Run(2);
            microphone.Volume = 0.0005f;
            EngineLoop.Run(50);
            Assert.True(recorder.IsRecording);
            // Only after the quiet run, restarted by the spike, lasts long enough does recording
            // stop and the clip get delivered.
            EngineLoop.Run(15);
            Assert.False(recorder.IsRecording);
            Assert.True(EngineLoop.RunUntil(() => ready == 1, 10));
        }

        [Fact]
        public void StereoSamplesKeepTheirChannelsWhenResampledForTranscription()
        {
            // A second of 8 kHz stereo, loud on the left and silent on the right.
            var samples = new List<float>();
            for (int i = 0; i < 8000; i++) { samples.Add(0.5f); samples.Add(0f); }
            Task<string> heard = null;
            // The samples are passed as 8000 Hz with 2 channels. The expected 1.0 seconds shows
            // that the 16000 interleaved values are read as 8000 stereo frames, not as 2 seconds
            // of mono.
            OnLoop(() => heard = OpenAIAPI.SpeechToText(samples, 8000, 2));
            Assert.True(Until(() => heard.IsCompleted));

            Assert.Equal("I heard 1.0 seconds of speech.", heard.Result);
        }

        [Fact]
        public void ClipsAreSavedAsSixteenBitWav()
        {
            // 800 mono samples at 8000 Hz make a 0.1-second clip alternating between +0.5 and
            // -0.5.
            var clip = AudioClip.Create("tone", 800, 1, 8000, false);
            clip.SetData(Enumerable.Range(0, 800).Select(i => i % 2 == 0 ? 0.5f : -0.5f).ToArray(), 0);

            AudioFileHandler.SaveAudioClipToWav(clip);
            byte[] fromUtility = WavUtility.FromAudioClip(clip);

            // Single requires that exactly one recording file was written to the persistent data
            // path.
            byte[] saved = File.ReadAllBytes(Directory.GetFiles(Application.persistentDataPath, "recording_*.wav").Single());
            foreach (byte[] wav in new[] { saved, fromUtility })
            {
                // The size is a 44-byte header plus 800 samples of 2 bytes each. The sample rate
                // sits at byte offset 24 and the bit depth at offset 34.
                Assert.Equal(44 + 1600, wav.Length);
                Assert.Equal(8000, BitConverter.ToInt32(wav, 24));
                Assert.Equal(16, BitConverter.ToInt16(wav, 34));
                // 0.5 scaled by 32767 gives 16383.5, which is stored as 16383; the second sample
                // mirrors it as -16383.
                Assert.Equal(16383, BitConverter.ToInt16(wav, 44));
                Assert.Equal(-16383, BitConverter.ToInt16(wav, 46));
            }
        }
    }
}
