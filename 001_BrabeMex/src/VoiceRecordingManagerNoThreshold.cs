using System.Collections;
using UnityEngine;
using BRATAREL;
using BrabeMex.AI;

public class VoiceRecordingManagerNoThreshold : VoiceRecordingManagerBase
{
    /// <summary>
    /// Cached in Awake; HandleRecording reads its ConversationParticipant every frame while
    /// recording, so Awake must run first.
    /// </summary>
    private User user;

    protected override void Awake()
    {
        // Assigned before base.Awake so anything the base runs during Awake already sees the local
        // user.
        user = User.LocalUser;
        base.Awake();
        
        // Set the singleton instance
        _instance = this;
    }

    // Expose a static Instance that's more convenient for this class
    public static VoiceRecordingManagerNoThreshold Instance => (VoiceRecordingManagerNoThreshold)_instance;

    public override float GetCurrentVolume()
    {
        // Returns zero when no handler is assigned, so callers can poll volume before setup.
        return microphoneHandler?.GetCurrentVolume() ?? 0f;
    }

    public override void SetMicrophoneHandler(MicrophoneHandlerBase handler)
    {
        if (handler == null)
        {
            Debug.LogError("Cannot set null microphone handler");
            return;
        }

        // Swapping handlers mid-recording would lose the stored start position, which belongs to
        // the old handler's buffer.
        if (isRecording)
        {
            Debug.LogWarning("Cannot change microphone handler while recording");
            return;
        }

        // Clean up previous handler if it exists
        CleanupPreviousHandler();

        microphoneHandler = handler;
        // The buffer length is truncated to whole seconds; StopRecording uses the same truncated
        // value to unwrap positions, so both must agree.
        microphoneHandler.SetBufferSeconds((int)bufferWindowSeconds);
    }

    protected override void CleanupPreviousHandler()
    {
        // Dispose of the handler if it implements IDisposable
        if (microphoneHandler is System.IDisposable disposableHandler)
        {
            disposableHandler.Dispose();
        }
    }

    void Update()
    {
        // Handle audio data collection from handler
        if (microphoneHandler == null || !microphoneHandler.IsMonitoring())
        {
            return;
        }

        // Track time passed
        float deltaTime = Time.deltaTime;
        float currentTime = Time.time;

        // Get current volume from the handler
        if (!isRecording && !LabsAIMicrophoneManager.Instance.IsMuted && user.ConversationParticipant.CurrentConversation != null)
        {
            // First handle timing for volume checking
            lastVolumeCheckTime = currentTime;
            // Volume is read only to satisfy the shared signature; this subclass ignores it.
            float currentVolume = microphoneHandler.GetCurrentVolume();
            HandleStartRecording(currentVolume, deltaTime);
        }
        else
        {
            // First handle timing for volume checking
            lastVolumeCheckTime = currentTime;
            float currentVolume = microphoneHandler.GetCurrentVolume();
            HandleRecording(currentVolume, deltaTime);
        }
    }

    protected override void HandleStartRecording(float currentVolume, float deltaTime)
    {
        StartRecording();
    }

    protected override void HandleRecording(float currentVolume, float deltaTime)
    {
        // Manual stop for no threshold mode
        if (LabsAIMicrophoneManager.Instance.IsMuted || user.ConversationParticipant.CurrentConversation == null)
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

        // Capture current position
        startPositionOfCurrentRecording = microphoneHandler.GetCurrentPosition();

        isRecording = true;
        timeSinceVolumeChange = 0f; // Reset timer
        isBelowEndThreshold = false;

        recordingStartTime = Time.time;

        // Start recording via handler
        microphoneHandler.StartRecording(startPaddingSeconds);

        RaiseOnRecordingStarted();
    }

    public override void StopRecording()
    {
        // Guard makes repeated calls from Cleanup, OnDisable and OnDestroy harmless.
        if (!isRecording) return; // Not recording

        isRecording = false;
        timeSinceVolumeChange = 0f; // Reset timer
        
        // Unwraps the ring-buffer position into a running sample index. Example: at 16000 Hz with
        // a 10 s buffer, position 4000 after 2 wraps gives 4000 + 2 * 160000 = 324000.
        endPositionOfCurrentRecording =
            microphoneHandler.GetCurrentPosition() +
            microphoneHandler.GetMicrophoneWrapCount() * (microphoneHandler.GetSampleRate() * (int)bufferWindowSeconds);

        // Stop recording via handler with no padding
        microphoneHandler.StopRecording(0);

        // Processing runs as a coroutine, so it stops if this object is disabled or destroyed
        // before it finishes.
        StartCoroutine(ProcessRecordedAudioAsync());
    }

    // New method to process audio data asynchronously - OPTIMIZED VERSION
    protected override IEnumerator ProcessRecordedAudioAsync()
    {
        // A stop arriving while an earlier clip is still processing is dropped, not queued.
        if (isProcessingAudio)
            yield break;

        isProcessingAudio = true;

        var startTime = Time.realtimeSinceStartup;

        // Get the complete recording with padding already applied by the handler
        float[] allSamples = microphoneHandler.GetMonitoringDataFinal(startPositionOfCurrentRecording, endPositionOfCurrentRecording);

        // Validate we have data
        if (allSamples == null || allSamples.Length == 0)
        {
            // Just give up
            Debug.LogError("Failed to get audio data from microphone handler");
            // The flag must be cleared on every exit path, or later recordings are never
            // processed.
            isProcessingAudio = false;
            yield break;
        }

        // Yield again only if we've used significant time
        if (Time.realtimeSinceStartup - startTime > 0.001f)
            yield return null;

        // Create the audio clip
        AudioClip recordingClip = AudioClip.Create("Recording", allSamples.Length, 1, microphoneHandler.GetSampleRate(), false);
        // Mono clip at the handler's sample rate; the sample count equals the returned array
        // length.
        recordingClip.SetData(allSamples, 0);

        // Clear the cache to ensure it is not being reused
        microphoneHandler.ClearWrapCache();

        if (recordingClip != null)
        {
            RaiseOnRecordingEnded(recordingClip);
        }
        else
        {
            Debug.LogError("Failed to process recorded audio");
        }

        isProcessingAudio = false;
    }

    protected override IEnumerator SaveAudioFileAsync(AudioClip clip)
    {
        // Now we only do file operations asynchronously
        // This makes mobile performance better
        yield return null; // Give a bit of breathing room to the main thread

        try
        {
            // A failed save is logged and the clip is still passed on, so listeners receive it
            // either way.
            AudioFileHandler.SaveAudioClipToWav(clip);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to save audio file: " + e.Message);
        }

        // Continue with processing
        RaiseOnRecordingEnded(clip);
    }

    void OnDestroy()
    {
        Cleanup();
    }

    private void OnDisable()
    {
        // Both OnDisable and OnDestroy call Cleanup; the guard in StopRecording and the handler's
        // Dispose are hit twice on destroy.
        Cleanup();
    }

    protected override void Cleanup()
    {
        if (isRecording)
            StopRecording();

        CleanupPreviousHandler();
    }

    #region Inspector Helpers

    private void OnValidate()
    {
        ValidateSettings();
        // Runs in the editor on every inspector change, pushing the clamped buffer length to the
        // handler.
        UpdateMicrophoneHandler();
    }

    protected override void ValidateSettings()
    {
        // Ensure buffer window is smaller than max recording duration
        if (bufferWindowSeconds > maxRecordingDuration)
        {
            // Clamped so one buffer window never exceeds a recording's maximum length.
            bufferWindowSeconds = maxRecordingDuration;
            Debug.LogWarning("Buffer window cannot be larger than max recording duration. Adjusted to match max recording duration.");
        }
    }

    protected override void UpdateMicrophoneHandler()
    {
        if (microphoneHandler == null)
        {
            Debug.LogWarning("No MicrophoneHandlerBase component assigned to " + gameObject.name +
                             ". Please assign a microphone handler component.");
            return;
        }

        // Update buffer size
        microphoneHandler.SetBufferSeconds((int)bufferWindowSeconds);
    }

    #endregion
}
