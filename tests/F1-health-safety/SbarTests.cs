/*
 * Builds an SBAR recorder whose four parts each get a row with playback, clear, record and stop
 * buttons plus fill and background images, then drives one recording through the engine loop. Each
 * row is activated only after all its fields are set, and the recorder is activated after every
 * row. The second test disables and re-enables the microphone object partway through listening. It
 * counts onBeginRecording calls to show that listening can begin again afterwards.
 */
using BrabeMex.MassCasualty;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The SBAR handoff recorder: each part's record button starts the microphone, and the
    // recording ends on three seconds of silence (or the stop button), handing the part back to
    // playback.
    public class SbarTests : HealthSafetyRun
    {
        [Fact]
        public void ARecordingEndsOnSilenceAndThePartTurnsToPlayback()
        {
            var mic = Microphone();

            var go = Inactive("SBAR");
            var sbar = go.AddComponent<SBAR>();
            Set(sbar, "audioSource", go.AddComponent<AudioSource>());
            Set(sbar, "recordPlayerMicrophone", mic);
            var parts = new[] { sbar.situation, sbar.background, sbar.assessment, sbar.recommendation };
            foreach (var part in parts)
            {
                // Rows are named by the part's hash code only so that the four names differ.
                var row = Inactive(part.GetHashCode().ToString(), go.transform);
                part.button = row.AddComponent<CallaTixRecordButton>();
                foreach (var b in new[] { "playbackButton", "clearButton", "recordButton", "stopButton" })
                    Set(part.button, b, Child<Button>(row, b));
                part.button.fillImage = Child<Image>(row, "Fill");
                part.button.backgroundImage = Child<Image>(row, "Background");
                row.SetActive(true);
            }
            go.SetActive(true);
            // One frame lets the recorder label its parts. The situation part must then carry the
            // label "situation".
            EngineLoop.Run(1);
            Assert.Equal("situation", sbar.situation.label);

            var situation = sbar.situation.button;
            // After 60 frames, one second, of recording, the stop button shows and the fill must
            // be between 5% and 10% full.
            situation.recordButton.onClick.Invoke();
            EngineLoop.Run(60);
            Assert.True(situation.stopButton.gameObject.activeSelf);
            Assert.InRange(situation.fillImage.fillAmount, 0.05f, 0.1f);

            // 150 more frames bring the recording to 3.5 seconds, past the three-second silence
            // limit. Only the recorded part turns to playback, because the background part's
            // playback button stays hidden. The part is asserted to hold no clip.
            EngineLoop.Run(150);
            Assert.True(situation.playbackButton.gameObject.activeSelf);
            Assert.False(situation.stopButton.gameObject.activeSelf);
            Assert.Null(sbar.situation.clip);
            Assert.False(sbar.background.button.playbackButton.gameObject.activeSelf);
        }

        [Fact]
        public void AMicrophoneTurnedOffMidRecordingCanRecordAgain()
        {
            var mic = Microphone();
            int begun = 0;
            // A fresh event is assigned before any listening so that the counter sees every begin.
            mic.onBeginRecording = new UnityEngine.Events.UnityEvent();
            mic.onBeginRecording.AddListener(() => begun++);

            mic.BeginListen();
            EngineLoop.Run(10);
            // Disabling and re-enabling the object interrupts the listening that started ten
            // frames earlier.
            mic.gameObject.SetActive(false);
            mic.gameObject.SetActive(true);
            mic.BeginListen();
            // A count of two shows that the second BeginListen was not blocked by the interrupted
            // first one.
            Assert.Equal(2, begun);
        }

        // The player's microphone with its status text and sliders, made active.
        RecordPlayerMicrophone Microphone()
        {
            var micGo = Inactive("Player Microphone");
            var mic = micGo.AddComponent<RecordPlayerMicrophone>();
            Set(mic, "micStatusText", Child<TextMeshProUGUI>(micGo, "Status"));
            Set(mic, "silenceTimeSlider", Child<Slider>(micGo, "Silence"));
            Set(mic, "totalTimeLeftSlider", Child<Slider>(micGo, "Time Left"));
            // The microphone is activated only after its status text and both sliders are set.
            micGo.SetActive(true);
            return mic;
        }
    }
}
