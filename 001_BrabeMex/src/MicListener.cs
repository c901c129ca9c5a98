/*
 * Captures the default microphone into a looping clip and does two jobs with it. Update measures
 * the level each frame, compares it with a baseline, and publishes the static IsTalking flag.
 * SetBaseLine refreshes that baseline every 0.1 s, but only while no speech is being received.
 * EncodeAudio wakes every 0.5 s, copies the samples written since its last pass, converts them to
 * bytes, and adds them to Chunks. It then raises OnNewChunk so that consumers can drain the chunks
 * through PopChunk.
 */
using System;
using System.Threading.Tasks;
using LazyData;
using Photon.Voice.PUN;
using UnityEngine;

public sealed class MicListener : MonoBehaviour
{
    [Tooltip("The difference between the mic level and the base line that must be reached " +
             "before the user is considered to be talking.")]
    [Range(0, 0.1f)] public float filter = 0.02f;
    [DebugGUIGraph(0, 1, 0, 0, 0.01f)] private float _micLevel;
    [DebugGUIGraph(1, 1, 0, 0, 0.01f)] private float _baseLine;
    [DebugGUIGraph(1, 0, 1, 0, 0.01f)] private float _difference;
    [DebugGUIPrint] private bool _isTalking;

    private bool _isReceiving;

    /// <summary>
    /// Whether the user is talking or not.
    /// </summary>
    public static bool IsTalking { get; private set; }

    /// <summary>
    /// The amount of seconds of audio that can be stored at any given time.
    /// When the buffer of audio is full it will be overwritten starting from the beginning.
    /// </summary>
    [Tooltip("The length of the buffer in seconds. " +
             "This is the maximum amount of audio that can be stored at any given time.")]
    [Min(1)]
    public int bufferLengthSeconds = 5;

    /// <summary> A queue of opus encoded chunks of audio. </summary>
    private static readonly LazyBuffer<byte[]> Chunks = new(5);

    public static event Action<int> OnNewChunk; // (count)


    private AudioClip _buffer;
    private int _micPos;
    private int _bufferSize;

    private float _talkTime;

    /// <summary>
    /// Returns null rather than throwing when the buffer is empty; otherwise it removes and returns
    /// the oldest stored chunk.
    /// </summary>
    public static byte[] PopChunk()
    {
        if (Chunks.Count == 0)
            return null;

        return Chunks.PopOldest();
    }


    private void Awake()
    {
        // A null device selects the default microphone, and loop=true makes recording wrap around
        // the clip. _bufferSize is in samples: 5 s at 44100 Hz gives 220500.
        _buffer = Microphone.Start(null, true, bufferLengthSeconds, 44100);
        _bufferSize = _buffer.samples;
    }

    private void OnEnable()
    {
        // Both loops run only while the component stays enabled and alive, so each enable starts a
        // fresh pair.
        SetBaseLine();
        EncodeAudio();
    }

    private void Update()
    {
        if (!_buffer)
            return;

        // The level is read starting 8192 samples behind the current write position.
        _micLevel = AudioUtils.GetClipLevel(_buffer, Microphone.GetPosition(null) - 8192);

        // With transmission off, the level is forced to zero so the baseline tracks silence and no
        // speech is detected.
        if (!PunVoiceClient.Instance.PrimaryRecorder.TransmitEnabled)
            _micLevel = 0;

        // The baseline stays zero until the first SetBaseLine tick, so until then _isReceiving
        // keeps its previous value.
        if (_baseLine > 0)
        {
            // We need something above the base line
            if (_micLevel > _baseLine * 1.5f)
            {
                _talkTime += Time.deltaTime;

                // At 60 fps a single frame adds about 0.0167 s, so one frame above the ratio is
                // enough to start receiving.
                if (_talkTime > 0.01f)
                    _isReceiving = true;
            }
            // Nope
            // Reset talk timer
            // Stop receiving audio if needed
            else
            {
                _talkTime = 0;
                if (_isReceiving)
                    _isReceiving = false;
            }
        }

        _difference = _micLevel - _baseLine;
        // Both tests must pass. For example, with baseline 0.04 and level 0.07, the level exceeds
        // 0.06 (1.5x the baseline) and the difference 0.03 exceeds the default filter of 0.02.
        _isTalking = _isReceiving && _difference > filter;

        if (_isTalking && !PunVoiceClient.Instance.PrimaryRecorder.TransmitEnabled)
            _isTalking = false;

        IsTalking = _isTalking;
    }

    private void OnApplicationQuit()
    {
        Microphone.End(null);
    }

    private void OnDestroy()
    {
        Microphone.End(null);
    }

    private async void SetBaseLine()
    {
        while (this && enabled)
        {
            await Awaitable.WaitForSecondsAsync(0.1f);
            // The baseline is frozen while speech is received so the speech itself does not raise
            // it.
            if (!_isReceiving)
                _baseLine = _micLevel;
        }
    }

    private async void EncodeAudio()
    {
        while (this && enabled)
        {
            await Awaitable.WaitForSecondsAsync(0.5f);
            // start is where the previous chunk ended, so consecutive chunks cover adjacent sample
            // ranges.
            var start = _micPos;

            if (!_buffer)
                break;

            _micPos = Microphone.GetPosition(null);

            // Handles wraparound. With _bufferSize 220500, start 200000 and _micPos 10000, the
            // count is 10000 + 220500 - 200000 = 30500. If the position hasn't moved, the count
            // equals the whole buffer.
            var count = _micPos > start ? _micPos - start : _micPos + _bufferSize - start;

            float[] samplesNew = new float[count];
            _buffer.GetData(samplesNew, start);

            // The sample-to-byte conversion runs on a thread-pool task; samplesNew is not touched
            // again here.
            var chunk = await Task.Run(() => AudioUtils.ConvertSamplesToBytes(samplesNew));

            Chunks.Add(chunk);
            // Subscribers receive the number of stored chunks after this one was added.
            OnNewChunk?.Invoke(Chunks.Count);
        }
    }
}
