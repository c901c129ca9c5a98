/*
 * Exercises VoiceMemo's record, stop and play buttons in order. The memo is wired while inactive,
 * then activated and run for one frame. Recording shows recognizer results line by line in
 * testText. The test then hands the speech source a recorded clip, stops, and checks the WAV file
 * in persistentDataPath. Play loads that file back into the AudioSource, and the clip is cleared
 * once it has played unless a newer play has replaced it.
 */
using System.IO;
using Recognissimo.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.B_ai
{
    // A voice memo: recording writes down what the recognizer heard, stopping saves the recording as a WAV file, and
    // playing loads that file back and plays it.
    public class VoiceMemoTests : EngineRun
    {
        /// <summary>
        /// Posts the action to the engine loop and runs one tick, so a button click has completed
        /// before the next assert.
        /// </summary>
        static void OnLoop(System.Action action)
        {
            EngineLoop.Post(action);
            EngineLoop.Tick();
        }

        [Fact]
        public void MemoIsWrittenDownSavedAndPlayedBack()
        {
            var go = new GameObject("Voice Memo");
            go.SetActive(false);
            var memo = go.AddComponent<VoiceMemo>();
            memo.recordButton = new GameObject("Record").AddComponent<Button>();
            memo.stopButton = new GameObject("Stop").AddComponent<Button>();
            memo.playButton = new GameObject("Play").AddComponent<Button>();
            memo.audioSource = go.AddComponent<AudioSource>();
            memo.speechRecognizer = go.AddComponent<SpeechRecognizer>();
            memo.speechSource = go.AddComponent<MicrophoneSpeechSource>();
            memo.testText = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            go.SetActive(true);
            EngineLoop.Run(1);
            // After start, the speech source's default maximum recording time is 15, and play is
            // disabled while no memo has been saved.
            Assert.Equal(15, memo.speechSource.DefaultMaxRecordingTime);
            Assert.False(memo.playButton.interactable);

            OnLoop(memo.recordButton.onClick.Invoke);
            // While recording, record is off and stop is on.
            Assert.False(memo.recordButton.interactable);
            Assert.True(memo.stopButton.interactable);
            memo.speechRecognizer.ResultReady.Invoke(new Result { text = "buy milk" });
            memo.speechRecognizer.ResultReady.Invoke(new Result { text = "call the lab" });
            // Each result's text is appended with a trailing newline, in the order the results
            // arrive.
            Assert.Equal("buy milk\ncall the lab\n", memo.testText.text);

            // What the speech source recorded: half a second of a tone at 11025 Hz.
            var recorded = AudioClip.Create("Recording", 5512, 1, 11025, false);
            var samples = new float[5512];
            // The sine has amplitude 0.5, so every sample stays inside the 16-bit range when
            // written to the file.
            for (int i = 0; i < samples.Length; i++) samples[i] = Mathf.Sin(i * 0.25f) * 0.5f;
            recorded.SetData(samples, 0);
            // The clip is put in the speech source's _clip so that stopping has this recording to
            // save.
            memo.speechSource._clip = recorded;

            OnLoop(memo.stopButton.onClick.Invoke);
            string file = Path.Combine(Application.persistentDataPath, "voiceMemo.wav");
            Assert.True(File.Exists(file));
            // The size is 44 + 5512 × 2 = 11068 bytes: a 44-byte WAV header followed by 2 bytes
            // for each mono 16-bit sample.
            Assert.Equal(44 + 5512 * 2, new FileInfo(file).Length);
            Assert.True(memo.playButton.interactable);
            Assert.True(memo.recordButton.interactable);

            OnLoop(memo.playButton.onClick.Invoke);
            Assert.True(EngineLoop.RunUntil(() => memo.audioSource.isPlaying, 600));
            AudioClip played = memo.audioSource.clip;
            // The loaded clip keeps the sample count and the rate, and sample 100 comes back equal
            // to three decimal places, within 16-bit rounding.
            Assert.Equal(5512, played.samples);
            Assert.Equal(11025, played.frequency);
            var back = new float[5512];
            played.GetData(back, 0);
            Assert.Equal(samples[100], back[100], 3);

            // The clip is let go once it has played.
            Assert.True(EngineLoop.RunUntil(() => memo.audioSource.clip == null, 120));

            // Playing again before the first playback has ended keeps the new clip until it has played.
            OnLoop(memo.playButton.onClick.Invoke);
            // The first playback runs for 20 frames, then a second play replaces the clip; 15
            // frames later the newer clip must still be set, so the end of the first playback does
            // not clear it.
            Assert.True(EngineLoop.RunUntil(() => memo.audioSource.clip != null, 600));
            AudioClip first = memo.audioSource.clip;
            EngineLoop.Run(20);
            OnLoop(memo.playButton.onClick.Invoke);
            Assert.True(EngineLoop.RunUntil(() => memo.audioSource.clip != first, 600));
            EngineLoop.Run(15);
            Assert.NotNull(memo.audioSource.clip);
        }
    }
}
