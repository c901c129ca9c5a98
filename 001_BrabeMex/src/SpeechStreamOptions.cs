/*
 * Holds audio streaming settings: sample rate, channel count, output format name, buffer and fade
 * lengths in milliseconds, buffer sizes in seconds and a log switch. Clone makes a field-by-field
 * copy, and ClampToSafeMinimums forces the values into workable ranges.
 */
using System;
using UnityEngine;

/// <summary>
/// Tuning options for gapless low-latency streaming playback.
/// </summary>
[Serializable]
public class SpeechStreamOptions
{
    public int SampleRate = 24000;

    public int Channels = 1;

    public string OutputFormat = "pcm_24000";

    public int InitialBufferMilliseconds = 250;

    public int UnderflowRecoveryBufferMilliseconds = 140;

    public int DeClickFadeMilliseconds = 8;

    public int EndOfStreamTailMilliseconds = 180;

    public int RingBufferSeconds = 12;

    public int MaxBufferedSeconds = 120;

    public bool EnableDebugLogs = true;

    /// <summary>
    /// Every field is a value type or a string, so the copy shares no mutable state with the
    /// original.
    /// </summary>
    public SpeechStreamOptions Clone()
    {
        return new SpeechStreamOptions
        {
            SampleRate = SampleRate,
            Channels = Channels,
            OutputFormat = OutputFormat,
            InitialBufferMilliseconds = InitialBufferMilliseconds,
            UnderflowRecoveryBufferMilliseconds = UnderflowRecoveryBufferMilliseconds,
            DeClickFadeMilliseconds = DeClickFadeMilliseconds,
            EndOfStreamTailMilliseconds = EndOfStreamTailMilliseconds,
            RingBufferSeconds = RingBufferSeconds,
            MaxBufferedSeconds = MaxBufferedSeconds,
            EnableDebugLogs = EnableDebugLogs
        };
    }

    public void ClampToSafeMinimums()
    {
        SampleRate = Mathf.Max(8000, SampleRate);
        Channels = Mathf.Max(1, Channels);
        InitialBufferMilliseconds = Mathf.Max(100, InitialBufferMilliseconds);
        UnderflowRecoveryBufferMilliseconds = Mathf.Clamp(UnderflowRecoveryBufferMilliseconds, 0, 2000);
        DeClickFadeMilliseconds = Mathf.Clamp(DeClickFadeMilliseconds, 0, 100);
        EndOfStreamTailMilliseconds = Mathf.Clamp(EndOfStreamTailMilliseconds, 0, 2000);
        RingBufferSeconds = Mathf.Max(4, RingBufferSeconds);
        // Runs after RingBufferSeconds is raised, so the cap never falls below it:
        // RingBufferSeconds 2 and MaxBufferedSeconds 3 end as 4 and 4.
        MaxBufferedSeconds = Mathf.Max(RingBufferSeconds, MaxBufferedSeconds);

        // Built from the already clamped rate, so SampleRate 0 with a blank format yields
        // pcm_8000.
        if (string.IsNullOrWhiteSpace(OutputFormat))
            OutputFormat = $"pcm_{SampleRate}";
    }
}
