using System;
using System.Collections.Generic;
using Photon.Voice.Unity;
using UnityEngine;

namespace BrabeMex.NewAI
{
    /// <summary>
    /// Records one utterance at a time from the microphone capture. Only the listener
    /// that currently holds the claim hears the local user. Muting, deafening, a busy
    /// conversation or a running transcription drop what was being recorded.
    /// </summary>
    public class AiListener : MonoBehaviour
    {
        /// <summary>
        /// Base line used when the Photon recorder's level meter supplies the level.
        /// </summary>
        public const float TalkThreshold = 0.001f;

        /// <summary>
        /// The single listener holding the claim; every other listener's Update returns
        /// immediately.
        /// </summary>
        private static AiListener current;
        /// <summary>
        /// Length of quiet needed before a new onset may start a recording. It is also reused as
        /// the fast downward lerp factor in TrackFloor.
        /// </summary>
        private const float QuietGapSeconds = 0.35f;
        /// <summary>
        /// Loud level must be held this long before a recording starts. At 24000 Hz the preroll
        /// keeps the same third of a second, 8000 samples.
        /// </summary>
        private const float OnsetSeconds = 1f / 3f;

        [SerializeField] private AiMicrophoneCapture capture;
        [SerializeField] private float endTimeThreshold = 0.8f;
        [SerializeField] private float maxUtteranceSeconds = 15f;

        private readonly List<float> recorded = new List<float>();
        private readonly List<float> preroll = new List<float>();
        private float quietTime;
        private float quietHold;
        private float loudHold;
        private float noiseFloor;
        private bool floorKnown;
        private int busyVersion = -1;
        private bool recording;
        private bool needsQuiet = true;

        public bool Contending { get; set; } = true;
        public static bool HeldByConversation { get; private set; }
        public bool ClearedToSpeak { get; private set; }
        public bool UserDeafened { get; private set; }
        public bool SystemDeafened { get; private set; }
        public bool Busy { get; private set; }
        public bool Transcribing { get; private set; }
        /// <summary>
        /// True when any condition blocks hearing; Update then submits or drops what is in
        /// progress.
        /// </summary>
        private bool NotHearing => !ClearedToSpeak || UserDeafened || SystemDeafened || Busy || Transcribing || PlayerMicClosed;
        /// <summary>
        /// Reads zero unless this listener holds the claim and the mic is open, so meters drop to
        /// zero on release.
        /// </summary>
        public float Level => current == this && !UserDeafened && !SystemDeafened && !PlayerMicClosed ? MeterAmp() : 0f;
        public bool HearsLocalUser => current == this && ClearedToSpeak && !UserDeafened && !SystemDeafened && !Busy && !Transcribing && !PlayerMicClosed;
        public bool PlayerMicClosed => MicClosed();

        public event Action<AudioClip> UtteranceReady;
        public event Action ForcedClosed;
        public event Action SpeechStarted;
        public event Action RecordingDropped;
        public static event Action Released;

        /// <summary>
        /// Whoever holds the claim hears the local user. A later claim takes it from the earlier one.
        /// </summary>
        public static void Claim(AiListener listener, bool conversation)
        {
            if (listener == null)
            {
                return;
            }

            // Closing the previous holder submits or drops its recording and raises its
            // ForcedClosed.
            if (current != null && current != listener)
            {
                current.Close();
            }

            current = listener;
            HeldByConversation = conversation;
            listener.Open();
        }

        public static void Release(AiListener listener)
        {
            if (listener == null || current != listener)
            {
                return;
            }

            // Captured before the reset so Released fires only when a conversation held the claim.
            bool wasHeld = HeldByConversation;
            listener.Close();
            current = null;
            HeldByConversation = false;

            if (wasHeld)
            {
                Released?.Invoke();
            }
        }

        public void SetUserDeafened(bool deafened)
        {
            UserDeafened = deafened;

            if (deafened)
            {
                DiscardRecording();
            }
        }

        public void SetSystemDeafened(bool deafened)
        {
            SystemDeafened = deafened;

            if (deafened)
            {
                DiscardRecording();
            }
        }

        public void SetTranscribing(bool transcribing)
        {
            Transcribing = transcribing;

            if (transcribing)
            {
                DiscardRecording();
            }
        }

        /// <summary>
        /// Older versions are dropped, so updates arriving out of order cannot overwrite a newer state.
        /// </summary>
        public void ApplyBusy(bool busy, int version)
        {
            // Equal versions are applied, so a repeated version can still flip the state.
            if (version < busyVersion)
            {
                return;
            }

            busyVersion = version;
            Busy = busy;

            if (busy)
            {
                DiscardRecording();
            }
        }

        private void Open()
        {
            ClearedToSpeak = true;
            quietTime = 0f;
            quietHold = 0f;
            loudHold = 0f;
            noiseFloor = 0f;
            floorKnown = false;
            // A fresh claim may start on the first onset without waiting for quiet first.
            needsQuiet = false;
            capture.Begin();
        }

        private void Close()
        {
            ClearedToSpeak = false;

            // A recording in progress is submitted on close, not dropped.
            if (recording)
            {
                FinishRecording();
            }
            else
            {
                DiscardRecording();
            }

            if (capture != null)
            {
                capture.End();
            }

            ForcedClosed?.Invoke();
        }

        private void Update()
        {
            if (current != this || capture == null || !capture.IsMonitoring)
            {
                return;
            }

            if (NotHearing)
            {
                // Closing the mic in mid-sentence submits what was said; any other
                // reason to stop hearing drops it.
                if (recording && KeepSentence())
                {
                    FinishRecording();
                }
                else if (recording || preroll.Count > 0)
                {
                    DiscardRecording();
                }

                return;
            }

            float amp = VoiceAmp();

            if (!recording)
            {
                // Samples keep flowing into the preroll while idle, so the first syllables before
                // the onset is confirmed are kept.
                capture.AppendNewSamples(preroll);
                TrimPreroll();

                // The floor is only tracked while no onset is building, so rising speech does not
                // lift the noise estimate.
                if (loudHold <= 0f)
                {
                    TrackFloor(amp);
                }

                if (amp <= QuietLine())
                {
                    loudHold = 0f;
                    quietHold += Time.deltaTime;

                    // The speech has ended, so the next word may start a recording again.
                    if (quietHold >= QuietGapSeconds)
                    {
                        needsQuiet = false;
                    }
                    return;
                }

                quietHold = 0f;

                // Loud audio that may not start a recording resets the onset timer, so it has to
                // build up again from zero.
                if (needsQuiet || !Contending || !AboveTalkLine(amp))
                {
                    loudHold = 0f;
                    return;
                }

                loudHold += Time.deltaTime;

                if (loudHold < OnsetSeconds)
                {
                    return;
                }

                recording = true;
                quietTime = 0f;
                loudHold = 0f;
                recorded.Clear();
                // The recording starts with the preroll, so speech heard before the onset test
                // passed is included.
                recorded.AddRange(preroll);
                preroll.Clear();
                SpeechStarted?.Invoke();
                return;
            }

            capture.AppendNewSamples(recorded);

            // Quiet is measured against the higher speech line, so a level between the two lines
            // still counts toward ending the utterance.
            if (!AboveTalkLine(amp))
            {
                quietTime += Time.deltaTime;
            }
            else
            {
                quietTime = 0f;
            }

            // Elapsed length comes from the sample count, for example 360000 samples at 24000 Hz
            // is 15 s, the default cap.
            float seconds = capture.Frequency > 0 ? (float)recorded.Count / capture.Frequency : 0f;

            if (quietTime >= endTimeThreshold || seconds >= maxUtteranceSeconds)
            {
                FinishRecording();
            }
        }

        /// <summary>
        /// Finishes the recording now, keeping what was said.
        /// </summary>
        public void SubmitRecording()
        {
            if (current != this || !recording)
            {
                return;
            }

            FinishRecording();
        }

        /// <summary>
        /// Drops a recording that is under way without submitting it.
        /// </summary>
        public void AbandonRecording()
        {
            if (recording || preroll.Count > 0)
            {
                DiscardRecording();
            }
        }

        /// <summary>
        /// Applies a mic lock state. Only a hearing state for this player lets it
        /// contend for recording; otherwise the recording is dropped.
        /// </summary>
        public void NoteLock(AiListeningMode mode, string state, int actorNumber, AiPhotonSession session)
        {
            if (mode != AiListeningMode.OpenMic)
            {
                return;
            }

            bool hearing = state == "hearing"
                && (actorNumber == 0 || AiLocalPlayer.IsSpeaker(actorNumber));

            Contending = hearing;

            if (hearing)
            {
                return;
            }

            AbandonRecording();

            // The lock is not held by this player, so its claim is let go.
            if (session != null && session.LockedActor != AiLocalPlayer.SpeakerId)
            {
                session.ReleaseClaim();
            }
        }

        private void FinishRecording()
        {
            recording = false;
            quietTime = 0f;
            loudHold = 0f;

            // Sending it does not quiet the room, so what comes next needs the speaker
            // to stop first. Without this the recorder listens the instant it ends and
            // whatever is left of the speaker's voice reads as the next send.
            needsQuiet = true;

            preroll.Clear();

            int frequency = capture.Frequency;

            // Anything under a fifth of a second is dropped, for example fewer than 4800 samples
            // at 24000 Hz.
            if (recorded.Count < frequency / 5)
            {
                recorded.Clear();
                needsQuiet = true;
                RecordingDropped?.Invoke();
                return;
            }

            AudioClip clip = AiWav.ToClip(recorded.ToArray(), frequency);
            recorded.Clear();

            if (clip != null)
            {
                UtteranceReady?.Invoke(clip);
            }
        }

        private void DiscardRecording()
        {
            bool wasRecording = recording;
            recording = false;
            quietTime = 0f;
            loudHold = 0f;

            // Being cut off is not a pause; the room is still noisy from the voice that
            // was just heard, so the next listen has to wait for it to die down.
            if (wasRecording)
            {
                needsQuiet = true;
            }

            recorded.Clear();
            preroll.Clear();
        }

        private void TrimPreroll()
        {
            // Keeps about a third of a second, and at least one sample.
            int maxSamples = Mathf.Max(1, capture.Frequency / 3);
            int excess = preroll.Count - maxSamples;

            if (excess > 0)
            {
                preroll.RemoveRange(0, excess);
            }
        }

        private static bool MicClosed()
        {
            if (PhotonPlayerDataHolder.GetLocalIsMuted())
            {
                return true;
            }

            Recorder recorder = Photon.Voice.PUN.PunVoiceClient.Instance != null ? Photon.Voice.PUN.PunVoiceClient.Instance.PrimaryRecorder : null;

            return recorder != null && !recorder.TransmitEnabled;
        }

        private float VoiceAmp()
        {
            float amp = MeterAmp();

            // When a meter exists its reading is used even if it is zero; the Unity capture is
            // only used when there is no meter.
            if (PrimaryMeter() != null)
            {
                return amp;
            }

            return capture != null ? capture.GetVolume() : 0f;
        }

        /// <summary>
        /// The recorder's own reading of its input.
        /// Zero when there is no meter, which falls through to the Unity capture.
        /// </summary>
        private float MeterAmp()
        {
            var meter = PrimaryMeter();
            return meter != null ? meter.CurrentAvgAmp : 0f;
        }

        private static Photon.Voice.AudioUtil.ILevelMeter PrimaryMeter()
        {
            Recorder recorder = Photon.Voice.PUN.PunVoiceClient.Instance != null ? Photon.Voice.PUN.PunVoiceClient.Instance.PrimaryRecorder : null;

            return recorder != null ? recorder.LevelMeter : null;
        }

        private bool KeepSentence()
        {
            // Only a closed mic, with everything else still allowing hearing, keeps the sentence.
            return ClearedToSpeak && PlayerMicClosed && !UserDeafened && !SystemDeafened && !Busy && !Transcribing;
        }

        /// <summary>
        /// The lowest line used, depending on whether the recorder's meter or the
        /// Unity capture supplies the level.
        /// </summary>
        private float BaseLine()
        {
            return PrimaryMeter() != null ? TalkThreshold : 0.02f;
        }

        /// <summary>
        /// Where the sentence ends, sitting just above the measured noise floor.
        /// </summary>
        private float QuietLine()
        {
            // For example, a floor of 0.01 gives a quiet line of 0.0115 and a speech line of
            // 0.025; both are floored at BaseLine.
            return floorKnown ? Mathf.Max(BaseLine(), noiseFloor * 1.15f) : BaseLine();
        }

        /// <summary>
        /// Where a voice is heard above the quiet under it.
        /// </summary>
        private float SpeechLine()
        {
            return floorKnown ? Mathf.Max(BaseLine(), noiseFloor * 2.5f) : BaseLine();
        }

        /// <summary>
        /// The room noise while nobody here is talking. It is first taken from a level at
        /// or below the base line, then follows quickly downward and slowly upward.
        /// </summary>
        private void TrackFloor(float amp)
        {
            if (!floorKnown)
            {
                // The first estimate needs a level at or below the base line, so loud startup
                // audio is never taken as the floor.
                if (amp > BaseLine())
                {
                    return;
                }

                noiseFloor = amp;
                floorKnown = true;
                return;
            }

            if (amp < noiseFloor)
            {
                noiseFloor = Mathf.Lerp(noiseFloor, amp, QuietGapSeconds);
            }
            else if (amp <= noiseFloor * 1.5f)
            {
                noiseFloor = Mathf.Lerp(noiseFloor, amp, 0.01f);
            }
        }

        private bool AboveTalkLine(float amp)
        {
            return amp > SpeechLine();
        }

        private void OnDisable()
        {
            if (current == this)
            {
                Release(this);
            }
        }
    }
}
