/*
 * Photon Voice audio reader that reads float samples from the shared looping microphone clip
 * without owning the microphone. It tracks an absolute write position by counting wraps of the
 * clip and copies one buffer-sized block only when enough new samples exist past its own read
 * position. Once Error is set, SamplingRate and Channels report 0 and Read returns false.
 */
using Photon.Voice;
using UnityEngine;

public class SharedMicAudioReader : IAudioReader<float>
{
    readonly SharedUnityMicrophoneCapture capture;
    readonly Photon.Voice.ILogger logger;
    int micPrevPos;
    int micLoopCnt;
    /// <summary>
    /// Absolute read position in samples per channel, counted across clip wraps.
    /// </summary>
    int readAbsPos;

    public string Error { get; private set; }

    public SharedMicAudioReader(SharedUnityMicrophoneCapture capture, Photon.Voice.ILogger logger)
    {
        this.capture = capture;
        this.logger = logger;

        if (capture == null || !capture.IsActive)
        {
            Error = "[SharedMicAudioReader] SharedUnityMicrophoneCapture is not active.";
            logger?.Log(LogLevel.Error, Error);
            return;
        }

        if (capture.Clip.channels == 0)
        {
            Error = "[SharedMicAudioReader] Capture clip has zero channels.";
            logger?.Log(LogLevel.Error, Error);
            return;
        }

        // Reading starts at the current mic position, so only audio recorded after creation is
        // delivered.
        micPrevPos = capture.GetPosition();
        readAbsPos = micPrevPos;

        logger?.Log(LogLevel.Info,
            "[SharedMicAudioReader] Using shared mic '{0}' at {1} Hz, {2} channel(s).",
            capture.DeviceName,
            capture.Frequency,
            capture.Clip.channels);
    }

    public int SamplingRate => Error != null ? 0 : capture.Frequency;

    public int Channels => Error != null ? 0 : capture.Clip.channels;

    /// <summary>
    /// Empty because the microphone belongs to the shared capture, which ends it.
    /// </summary>
    public void Dispose()
    {
    }

    public bool Read(float[] buffer)
    {
        if (Error != null)
            return false;

        if (!capture.IsMicrophoneRecording())
        {
            Error = "[SharedMicAudioReader] Shared microphone is not recording.";
            logger?.Log(LogLevel.Error, Error);
            return false;
        }

        var clip = capture.Clip;
        var micPos = capture.GetPosition();

        // A smaller position than last time means the clip wrapped; at most one wrap per call is
        // counted.
        if (micPos < micPrevPos)
            micLoopCnt++;

        micPrevPos = micPos;

        // With a 720000-sample clip, one wrap and micPos 100, the absolute position is 720100.
        var micAbsPos = micLoopCnt * clip.samples + micPos;
        // Samples per channel to copy; 960 floats over 2 channels is 480.
        var sampleCount = buffer.Length / clip.channels;
        var endReadAbsPos = readAbsPos + sampleCount;

        // Copies only when the whole block lies strictly before the write position; otherwise
        // returns false and the caller tries again later.
        if (endReadAbsPos < micAbsPos)
        {
            // The read offset wraps modulo the clip length, matching the looping recording.
            clip.GetData(buffer, readAbsPos % clip.samples);
            readAbsPos = endReadAbsPos;
            return true;
        }

        return false;
    }
}
