/*
 * Watches the default microphone to decide when the user is talking and, alongside that, slices
 * the recording into encoded byte chunks for other code to pull. Awake starts a looping recording.
 * Update compares the current mic level against a baseline that SetBaseLine refreshes every 0.1 s
 * while no speech is being received. EncodeAudio runs every 0.5 s, copies the samples recorded
 * since its last pass, converts them off the main thread and queues them in a shared static buffer
 * that is read through PopChunk.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

public sealed class SpeechListener : MonoBehaviour
{
    [Tooltip("The difference between the mic level and the base line that must be reached before the user is considered to be talking.")]
    [Range(0f, 0.1f)]
    public float filter = 0.02f;
    
    [Tooltip("The length of the buffer in seconds. This is the maximum amount of audio that can be stored at any given time.")]
    [Min(1)]
    public int bufferLengthSeconds = 5;
    
    public Action OnStartTalking;
    public Action OnStopTalking;
    
    [DebugGUIGraph(0f, 1f, 0f, 0f, 0.01f, 0, false)]
    private float _micLevel;

    [DebugGUIGraph(1f, 1f, 0f, 0f, 0.01f, 0, false)]
    private float _baseLine;

    [DebugGUIGraph(1f, 0f, 1f, 0f, 0.01f, 0, false)]
    private float _difference;

    [DebugGUIPrint]
    private bool  _isTalking;
    
    private bool _isReceiving;
    
    private AudioClip _buffer;
    
    private int _micPos;
    private int _bufferSize;

    
    public static event Action<int> OnNewChunk;
    
    private static readonly LazyData.LazyBuffer<byte[]> Chunks = new(5);
    
    public static byte[] PopChunk()
    {
        return Chunks.Count != 0? Chunks.PopOldest() : null;
    }

    public static bool IsTalking { get; private set; }
    private float _talkTime;

    private void Awake()
    {
        // Starts a looping recording at 44100 Hz into a clip bufferLengthSeconds long; null
        // selects the default device.
        _buffer = Microphone.Start(null, true, bufferLengthSeconds, 44100);
        _bufferSize = _buffer.samples ;
    }

    private void OnEnable()
    {
        SetBaseLine();
        EncodeAudio();
    }

    private void Update()
    {
        if (!_buffer) return;
        
        // The level is read at a point 8192 samples behind the current recording position.
        _micLevel = AudioUtils.GetClipLevel(_buffer, Microphone.GetPosition(null) - 8192);

        // Until a baseline has been sampled, _isReceiving never turns on.
        if (_baseLine > 0)
        {
            // Receiving needs the level to stay above 1.5 times the baseline for more than 0.01 s
            // in a row; one quieter frame resets the timer.
            if(_micLevel > _baseLine * 1.5f)
            {
                _talkTime += Time.deltaTime;
                if (_talkTime > 0.01f) _isReceiving = true;
            }
            else
            {
                _talkTime = 0;
                if (_isReceiving) _isReceiving = false;
            }
        }

        _difference =  _micLevel - _baseLine;
        
        _isTalking = _isReceiving && _difference > filter;

        IsTalking = _isTalking;
        // One of the two callbacks fires every frame, not only when the state changes.
        if (IsTalking)
        {
           OnStartTalking?.Invoke();
        }
        else
        {
            OnStopTalking?.Invoke();
        }
    }

    private void OnApplicationQuit() => Microphone.End(null);
    private void OnDestroy() => Microphone.End(null);

    private async void SetBaseLine()
    {
        // Loops until the component is destroyed or disabled; OnEnable starts a new loop on the
        // next enable.
        while (this && enabled)
        {
            await Awaitable.WaitForSecondsAsync(0.1f);
            
            if (!_isReceiving)
            {
                _baseLine = _micLevel;
            }
        }
    }
    
    private async void EncodeAudio()
    {
        while (this && enabled)
        {
            await Awaitable.WaitForSecondsAsync(0.5f);

            var lastMicPos = _micPos;
            if (!_buffer) break;
            _micPos = Microphone.GetPosition(null);
            // Handles wrap-around of the looping clip. Example: with a 220500-sample clip, a last
            // position of 220000 and a new position of 1000 give 1000 + 220500 - 220000 = 1500
            // samples; equal positions give a whole buffer length.
            var micTrueMinusLast = _micPos > lastMicPos
                ? _micPos - lastMicPos
                : _micPos + _bufferSize - lastMicPos;
            
            float[] samplesNew = new float[micTrueMinusLast];
            _buffer.GetData(samplesNew, lastMicPos);
            
            // Conversion runs on a thread-pool task, so encoding does not block the frame.
            byte[] encodedChunk = await Task.Run(() => AudioUtils.ConvertSamplesToBytes(samplesNew));
            
            Chunks.Add(encodedChunk);
            // Listeners receive the number of queued chunks and can drain them with PopChunk,
            // which returns null when none are queued.
            OnNewChunk?.Invoke(Chunks.Count);
        }
    }
}
