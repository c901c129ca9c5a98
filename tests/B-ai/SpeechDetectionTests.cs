using System.Collections.Generic;
using System.Reflection;
using Photon.Voice.PUN;
using Photon.Voice.Unity;
using UnityEngine;
using Xunit;

namespace Program.Tests.B_ai
{
    // Speech detection on the microphone: speech starts with the first loud chunk, and ends after a second of quiet plus
    // half a second kept for trailing sounds, handing on what was heard from the start of speech.
    public class SpeechDetectionTests : EngineRun
    {
        // Writes a loud tone into the microphone's clip over [from, to) seconds, ahead of where the device writes.
        static void Speak(MicrophoneAndroid microphone, float from, float to)
        {
            var clip = (AudioClip)typeof(MicrophoneAndroid).GetField("_micClip", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(microphone);
            int start = (int)(from * clip.frequency), count = (int)((to - from) * clip.frequency);
            var tone = new float[count];
            for (int i = 0; i < count; i++) tone[i] = Mathf.Sin(i * 0.2f) * 0.3f;
            clip.SetData(tone, start);
        }

        [Fact]
        public void SpeechIsDetectedAndHandedOnAfterTheQuiet()
        {
            var go = new GameObject("Microphone");
            var microphone = go.AddComponent<MicrophoneAndroid>();
            var vad = go.AddComponent<VoiceActivityDetection>();
            float startedAt = -1f, endedAt = -1f;
            List<float> heard = null;
            vad.OnSpeechStart.AddListener(() => startedAt = Time.time);
            vad.OnSpeechEnd.AddListener(samples => { endedAt = Time.time; heard = samples; });

            vad.StartVAD();
            Assert.True(microphone.isRecording);
            Assert.Equal(16000, vad.GetSampleRate());
            Speak(microphone, 0.5f, 1.5f);

            EngineLoop.Run(60);
            Assert.True(startedAt >= 0.5f && startedAt < 0.6f);
            Assert.True(vad.IsSpeaking());

            Assert.True(EngineLoop.RunUntil(() => heard != null, 300));
            // A second of quiet after the speech, then half a second more.
            Assert.Equal(3.0f, endedAt, 1);
            Assert.Equal(2.5f, heard.Count / 16000f, 1);
            Assert.True(Mathf.Abs(heard[10]) > 0.01f || Mathf.Abs(heard[11]) > 0.01f);
            Assert.False(vad.IsSpeaking());
            Assert.False(microphone.isRecording);
        }

        static void OnLoop(System.Action action)
        {
            EngineLoop.Post(action);
            EngineLoop.Tick();
        }

        // Fills the whole looping clip of a listener's microphone with a steady level.
        static void Level<T>(T listener, float level)
        {
            var clip = (AudioClip)typeof(T).GetField("_buffer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(listener);
            var samples = new float[clip.samples];
            for (int i = 0; i < samples.Length; i++) samples[i] = i % 2 == 0 ? level : -level;
            clip.SetData(samples, 0);
        }

        // The room is loud, the listener is switched off, the room gets quiet, the listener is switched on again: its baseline
        // follows the quiet room, so a voice that is loud only against the quiet room is heard as talking.
        static bool TalkingHeardAfterARestart<T>(T listener, System.Func<bool> isTalking) where T : MonoBehaviour
        {
            Level(listener, 0.05f);
            EngineLoop.Run(60);
            OnLoop(() => listener.enabled = false);
            EngineLoop.Run(30);
            Level(listener, 0.01f);
            OnLoop(() => listener.enabled = true);
            EngineLoop.Run(60);
            Assert.False(isTalking());
            Level(listener, 0.04f);
            EngineLoop.Run(3);
            bool heard = isTalking();
            // Quiet again, so the static talking flag is not left set for later tests.
            Level(listener, 0.01f);
            EngineLoop.Run(3);
            Assert.False(isTalking());
            return heard;
        }

        [Fact]
        public void TheSpeechListenersBaselineFollowsTheRoomAgainAfterARestart()
        {
            SpeechListener listener = null;
            OnLoop(() => listener = new GameObject("Speech Listener").AddComponent<SpeechListener>());
            Assert.True(TalkingHeardAfterARestart(listener, () => SpeechListener.IsTalking));
        }

        [Fact]
        public void TheMicListenersBaselineFollowsTheRoomAgainAfterARestart()
        {
            var voice = new GameObject("Voice").AddComponent<PunVoiceClient>();
            voice.AddRecorder(voice.gameObject.AddComponent<Recorder>());
            voice.PrimaryRecorder.TransmitEnabled = true;
            MicListener listener = null;
            OnLoop(() => listener = new GameObject("Mic Listener").AddComponent<MicListener>());
            Assert.True(TalkingHeardAfterARestart(listener, () => MicListener.IsTalking));
        }

        [Fact]
        public void QuietIsNotSpeech()
        {
            var go = new GameObject("Microphone");
            var microphone = go.AddComponent<MicrophoneAndroid>();
            var vad = go.AddComponent<VoiceActivityDetection>();
            bool started = false;
            vad.OnSpeechStart.AddListener(() => started = true);

            vad.StartVAD();
            EngineLoop.Run(180);
            Assert.False(started);
            Assert.Null(vad.GetBufferedAudioSnapshot());

            vad.StopVAD();
            Assert.False(microphone.isRecording);
        }
    }
}
