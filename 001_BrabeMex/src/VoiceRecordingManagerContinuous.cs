/*
 * Records microphone audio when asked and turns each recording into a mono AudioClip. It exposes
 * itself as a singleton through the shared instance slot, which is set in Awake. It works through
 * the state it shares with its base class: the microphone handler, the recording flag and the
 * start and end sample positions. StartRecording marks the handler's current position, and
 * StopRecording computes an end position that counts buffer wraps. ProcessRecordedAudioAsync then
 * reads the samples between those two positions, builds the clip and raises the recording-ended
 * event. The handler cannot be changed during recording, and a replaced handler is disposed when
 * it implements IDisposable.
 */
using UnityEngine;
using BRATAREL;
using System;
using System.Collections;

public class VoiceRecordingManagerContinuous : VoiceRecordingManagerBase
{
    /// <summary>
    /// Null until Awake has stored this object.
    /// </summary>
    public static VoiceRecordingManagerContinuous Instance => (VoiceRecordingManagerContinuous)_instance;
    
    protected override void Awake()
    {
        base.Awake();
        _instance = this;
    }

    public override float GetCurrentVolume()
    {
        // Returns 0 when no handler is assigned.
        return microphoneHandler?.GetCurrentVolume() ?? 0f;
    }

    public override void SetMicrophoneHandler(MicrophoneHandlerBase handler)
    {
        if (handler == null)
        {
            Debug.LogError("Cannot set null microphone handler");
            return;
        }
        
        // The start position belongs to the current handler's buffer, so swapping handlers
        // mid-recording is refused.
        if (isRecording)
        {
            Debug.LogWarning("Cannot change microphone handler while recording");
            return;
        }

        // The old handler is disposed before replacement; a handler that does not implement
        // IDisposable is simply dropped.
        CleanupPreviousHandler();

        microphoneHandler = handler;
        // The buffer length is in whole seconds, so a fractional window is truncated; for example,
        // 9.8 becomes 9.
        microphoneHandler.SetBufferSeconds((int)bufferWindowSeconds);
    }

    protected override void CleanupPreviousHandler()
    {
        if (microphoneHandler is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }

    protected override void HandleStartRecording(float currentVolume, float deltaTime)
    {
        // Both arguments are ignored, so recording starts as soon as this is called.
        StartRecording();
    }

    public override void StartRecording()
    {
        if (microphoneHandler == null)
        {
            Debug.LogError("Cannot start recording: Invalid microphone handler or buffer size");
            return;
        }
        Debug.LogError("Start record");
        startPositionOfCurrentRecording = microphoneHandler.GetCurrentPosition();
        Debug.LogError("TRUE START POS " + startPositionOfCurrentRecording);
        // Resetting the volume timer and the end-threshold flag gives each recording a fresh
        // silence count.
        isRecording = true;
        timeSinceVolumeChange = 0;
        isBelowEndThreshold = false;
        recordingStartTime = Time.time;
        
        // Start recording with padding
        microphoneHandler.StartRecording(startPaddingSeconds);

        RaiseOnRecordingStarted();
        Debug.Log($"Recording started with {startPaddingSeconds}s padding. Start position: {startPositionOfCurrentRecording}");
    }
        
    public override void StopRecording()
    {
        // Repeated stops return here without starting a second processing run.
        if (!isRecording)
        {
            return;
        }
        Debug.LogError("STOP record");

        isRecording = false;
        timeSinceVolumeChange = 0;

            // Unwraps the position into a running sample count: the current position plus wraps
            // times buffer length, where buffer length is the sample rate times whole buffer
            // seconds. For example, position 4000 with 2 wraps at 16000 Hz and a 10 s window gives
            // 4000 + 2 * 160000 = 324000.
            endPositionOfCurrentRecording = microphoneHandler.GetCurrentPosition() + (microphoneHandler.GetMicrophoneWrapCount() * (microphoneHandler.GetSampleRate() * (int)bufferWindowSeconds));
        
        // Stop recording with no end padding - the padding is already handled
        microphoneHandler.StopRecording(0);

        StartCoroutine(ProcessRecordedAudioAsync());
    }

    protected override IEnumerator ProcessRecordedAudioAsync()
    {
        // Guards against overlapping runs; a stop that arrives while one is in progress produces
        // no clip.
        if (isProcessingAudio)
            yield break;

        isProcessingAudio = true;
        float startTime = Time.realtimeSinceStartup;

        // Get audio data directly from microphone handler
        float[] allSamples = microphoneHandler.GetMonitoringDataFinal(startPositionOfCurrentRecording, endPositionOfCurrentRecording);
        
        if (allSamples == null || allSamples.Length == 0)
        {
            Debug.LogError("Failed to get audio data from microphone handler");
            isProcessingAudio = false;
            yield break;
        }

        // Check if we've spent too long
        if (Time.realtimeSinceStartup - startTime > 0.001f)
        {
            // Yields one frame when fetching the samples took over a millisecond, which pushes
            // clip creation into the next frame.
            yield return null;
        }

        // Create AudioClip from the samples
        AudioClip clip = AudioClip.Create("Recording", allSamples.Length, 1, 
            microphoneHandler.GetSampleRate(), false);
        // The clip is sized as one channel of allSamples.Length frames at the handler's rate, so
        // 48000 samples at 16000 Hz give 3 s; SetData fills it from offset 0.
        clip.SetData(allSamples, 0);

        if (clip != null)
        {
            // Do the lightweight work immediately
            RaiseOnRecordingEnded(clip);
        }
        else
        {
            Debug.LogError("Failed to process recorded audio");
        }

        // Cleared on both the failure exit and the normal exit, so the next stop can be processed.
        isProcessingAudio = false;
    }

    protected override IEnumerator SaveAudioFileAsync(AudioClip clip)
    {
        // Waits one frame before writing; write errors are logged, not rethrown.
        yield return null;
        try
        {
            // Perform the actual file write
            AudioFileHandler.SaveAudioClipToWav(clip);
            
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to save audio file: {e.Message}");
        }
    }

    private int GetUnwrappedMicPosition(int currentPos, int wrapCount, int bufferLength)
    {
        if (bufferLength <= 0)
        {
            Debug.LogWarning("Buffer length is invalid. Falling back to default guess.");
            bufferLength = 10 * 60 * 1100; // 10 minutes * 60 sec * 1100hz.
        }

        // logic: Absolute Position = Current Position + (Wrap Count * Total Buffer Size)
        return currentPos + (wrapCount * bufferLength);
    }

    private void OnDestroy()
    {
        Cleanup();
    }

    private void OnDisable()
    {
        Cleanup();
    }

    /// <summary>
    /// Stops any active recording before disposing the handler.
    /// </summary>
    protected override void Cleanup()
    {
        if (isRecording)
        {
            StopRecording();
        }
        
        CleanupPreviousHandler();
    }

    /// <summary>
    /// Runs in the editor whenever inspector values change. It clamps the window first, then passes
    /// the clamped value to the handler.
    /// </summary>
    private void OnValidate()
    {
        ValidateSettings();
        UpdateMicrophoneHandler();
    }

    protected override void ValidateSettings()
    {
        // Validate buffer window doesn't exceed max recording duration
        if (bufferWindowSeconds > maxRecordingDuration)
        {
            // For example, a 120 s window with a 60 s maximum becomes 60.
            bufferWindowSeconds = maxRecordingDuration;
            Debug.LogWarning("Buffer window cannot be larger than max recording duration. Adjusted to match max recording duration.");
        }
    }

    protected override void UpdateMicrophoneHandler()
    {
        if (microphoneHandler == null)
        {
            Debug.LogWarning("No MicrophoneHandlerBase component assigned to " + gameObject.name + ". Please assign a microphone handler component.");
            return;
        }

        microphoneHandler.SetBufferSeconds((int)bufferWindowSeconds);
    }
}
