/*
 * Records speech by voice activity. Each frame, Update reads the microphone handler's volume;
 * while idle, HandleStartRecording waits for sustained sound, then StartRecording marks the buffer
 * position and starts the handler. While recording, HandleRecording stops on a time cap or on
 * sustained quiet. StopRecording then fixes the end position and starts a coroutine that copies
 * the samples between the two positions into a mono AudioClip and hands it to OnRecordingReady
 * listeners. timeSinceVolumeChange is shared by both phases and reset at each switch, and nothing
 * happens unless a handler is assigned and monitoring.
 */
using UnityEngine;
using System.Collections;
using System;

namespace BRATAREL
{
    public class VoiceRecordingManager : VoiceRecordingManagerBase
    {
        /// <summary>
        /// Starting needs volume above 0.005 and ending needs volume below 0.001, so a level
        /// between the two keeps a running recording going without starting a new one.
        /// </summary>
        [Header("Threshold")]
        [SerializeField] protected float startVolumeThreshold = 0.005f;
        [SerializeField] protected float endVolumeThreshold = 0.001f;
        [SerializeField] protected float startTimeThreshold = 0.5f;
        [SerializeField] protected float endTimeThreshold = 1f;

        // Public accessor for singleton instance
        public static VoiceRecordingManager Instance => (VoiceRecordingManager)_instance;

        public float StartVolumeThreshold => startVolumeThreshold;
        public float EndVolumeThreshold => endVolumeThreshold;
        public float StartTimeThreshold => startTimeThreshold;
        public float EndTimeThreshold => endTimeThreshold;

        protected override void Awake()
        {
            base.Awake();

            // Assigned unconditionally after base.Awake, so the last VoiceRecordingManager to wake
            // becomes the shared instance, unlike the base rule that keeps the first.
            _instance = this;
        }

        public override float GetCurrentVolume()
        {
            return microphoneHandler?.GetCurrentVolume() ?? 0f;
        }

        public override void SetMicrophoneHandler(MicrophoneHandlerBase handler)
        {
            if (handler == null)
            {
                Debug.LogError("Cannot set null microphone handler");
                return;
            }

            if (isRecording)
            {
                Debug.LogWarning("Cannot change microphone handler while recording");
                return;
            }

            // The old handler is disposed only if it implements IDisposable; the new one gets the
            // buffer length truncated to whole seconds, so 15.7 becomes 15.
            CleanupPreviousHandler();
            microphoneHandler = handler;
            microphoneHandler.SetBufferSeconds((int)bufferWindowSeconds);
        }

        protected override void CleanupPreviousHandler()
        {
            if (microphoneHandler is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        private void Update()
        {
            if (microphoneHandler == null || !microphoneHandler.IsMonitoring())
            {
                return;
            }

            float deltaTime = Time.deltaTime;
            float currentTime = Time.time;

            // Both branches stamp lastVolumeCheckTime and read the volume; only the phase handler
            // they call differs.
            if (!isRecording)
            {
                lastVolumeCheckTime = currentTime;
                float volume = microphoneHandler.GetCurrentVolume();
                HandleStartRecording(volume, deltaTime);
            }
            else
            {
                lastVolumeCheckTime = currentTime;
                float volume = microphoneHandler.GetCurrentVolume();
                HandleRecording(volume, deltaTime);
            }
        }

        protected override void HandleStartRecording(float currentVolume, float deltaTime)
        {
            // Any frame at or below the threshold resets the counter, so the sound must be
            // continuous: at 60 fps with the 0.5 s default, that is about 30 loud frames in a row.
            if (currentVolume <= startVolumeThreshold)
            {
                timeSinceVolumeChange = 0f;
                return;
            }

            timeSinceVolumeChange += deltaTime;
            if (timeSinceVolumeChange >= startTimeThreshold)
            {
                StartRecording();
            }
        }

        protected override void HandleRecording(float currentVolume, float deltaTime)
        {
            // The cap is checked before the volume, so a recording stops at maxRecordingDuration
            // even while the speaker is still loud.
            if (Time.time - recordingStartTime >= maxRecordingDuration)
            {
                StopRecording();
                return;
            }

            if (currentVolume >= endVolumeThreshold)
            {
                isBelowEndThreshold = false;
                timeSinceVolumeChange = 0f;
                return;
            }
            else if (!isBelowEndThreshold)
            {
                isBelowEndThreshold = true;
                timeSinceVolumeChange = 0f;
            }

            timeSinceVolumeChange += deltaTime;
            if (timeSinceVolumeChange >= endTimeThreshold)
            {
                StopRecording();
            }
        }

        public override void StartRecording()
        {
            if (microphoneHandler == null)
            {
                Debug.LogError("Cannot start recording: Invalid microphone handler or buffer size");
                return;
            }

            // The start position is read before the handler's own StartRecording, which receives
            // startPaddingSeconds.
            startPositionOfCurrentRecording = microphoneHandler.GetCurrentPosition();

            isRecording = true;
            timeSinceVolumeChange = 0f;
            isBelowEndThreshold = false;
            recordingStartTime = Time.time;
            microphoneHandler.StartRecording(startPaddingSeconds);
            RaiseOnRecordingStarted();
        }

        public override void StopRecording()
        {
            if (!isRecording) return;

            isRecording = false;
            timeSinceVolumeChange = 0f;

            // Adds one buffer length of samples per wrap so the end index keeps growing past the
            // buffer's end: at 16000 Hz with a 15 s buffer, position 1000 after two wraps gives
            // 1000 + 2 × 240000 = 481000.
            endPositionOfCurrentRecording = microphoneHandler.GetCurrentPosition()
                                    + microphoneHandler.GetMicrophoneWrapCount() * (microphoneHandler.GetSampleRate() * (int)bufferWindowSeconds);

            microphoneHandler.StopRecording();
            StartCoroutine(ProcessRecordedAudioAsync());
        }

        protected override IEnumerator ProcessRecordedAudioAsync()
        {
            // A call that arrives while another is still processing returns at once, so that
            // recording's audio is not turned into a clip.
            if (isProcessingAudio)
            {
                yield break;
            }

            // Set flag to prevent multiple processing at once
            isProcessingAudio = true;

            float startTime = Time.realtimeSinceStartup;

            // Process in main thread with Unity API calls
            float[] allSamples = microphoneHandler.GetMonitoringDataFinal(startPositionOfCurrentRecording, endPositionOfCurrentRecording);

            // Validate data
            if (allSamples == null || allSamples.Length == 0)
            {
                Debug.LogError("Failed to get audio data from microphone handler");
                isProcessingAudio = false;
                yield break;
            }

            // Give Unity a chance to process other tasks
            float currentTime = Time.realtimeSinceStartup;
            // Yields for one frame when fetching the samples took more than 1 ms, before the clip
            // is built.
            if (currentTime - startTime > MAX_PROCESSING_TIME_PER_FRAME)
            {
                yield return null;
            }

            // Create and populate audio clip with minimal Unity calls
            AudioClip newAudioClip = AudioClip.Create("Recording",
                                                     allSamples.Length,
                                                     1, // mono
                                                     microphoneHandler.GetSampleRate(),
                                                     false);

            newAudioClip.SetData(allSamples, 0);
            // The wrap cache is cleared only after the samples have been copied into the clip.
            microphoneHandler.ClearWrapCache();

            // Invoke the recording ready event
            if (newAudioClip != null)
            {
                // Then notify listeners
                RaiseOnRecordingEnded(newAudioClip);
            }
            else
            {
                Debug.LogError("Failed to process recorded audio");
            }

            // Reset processing flag
            isProcessingAudio = false;
        }

        protected override IEnumerator SaveAudioFileAsync(AudioClip clip)
        {
            // Waits a frame, then writes the WAV; a save error is logged and listeners still
            // receive the clip.
            yield return null;

            try
            {
                AudioFileHandler.SaveAudioClipToWav(clip);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to save audio file: {e.Message}");
            }

            RaiseOnRecordingEnded(clip);
        }

        private void OnDestroy()
        {
            Cleanup();
        }

        private void OnDisable()
        {
            // Runs Cleanup first, so an active recording is stopped before ClearBuffersAndState
            // zeroes the positions and flags.
            Cleanup();
            ClearBuffersAndState();
        }

        protected override void Cleanup()
        {
            if (isRecording)
            {
                StopRecording();
            }
            CleanupPreviousHandler();
        }

        private void OnValidate()
        {
            // Runs when inspector values change; the buffer is clamped first so that the handler
            // receives the clamped length.
            ValidateSettings();
            UpdateMicrophoneHandler();
        }

        protected override void ValidateSettings()
        {
            if (bufferWindowSeconds > maxRecordingDuration)
            {
                // For example, a 20 s buffer with a 15 s maximum becomes 15 s.
                bufferWindowSeconds = maxRecordingDuration;
                Debug.LogWarning("Buffer window cannot be larger than max recording duration. Adjusted to match max recording duration.");
            }
        }

        protected override void UpdateMicrophoneHandler()
        {
            if (microphoneHandler == null)
            {
                Debug.LogWarning($"No MicrophoneHandlerBase component assigned to {gameObject.name}. Please assign a microphone handler component.");
                return;
            }

            microphoneHandler.SetBufferSeconds((int)bufferWindowSeconds);
        }

        /// <summary>
        /// Resets the same fields as the base version; only the log text differs.
        /// </summary>
        protected override void ClearBuffersAndState()
		{
			// Clear state
			timeSinceVolumeChange = 0f;
			recordingStartTime = 0f;
			lastVolumeCheckTime = 0f;
			isBelowEndThreshold = false;
			isRecording = false;
			isProcessingAudio = false;

			startPositionOfCurrentRecording = 0;
			endPositionOfCurrentRecording = 0;

			Debug.Log("VoiceRecordingManager: Buffers and state cleared");
		}
    }
}
