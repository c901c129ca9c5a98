/*
 * Measures chest compression rate from hand contacts. HandCounter raises OnFirstHandAdded when a
 * hand arrives with none present. OnCompression then turns the time since the previous compression
 * into beats per minute, averaged over the last three intervals. Update times the intervals, the
 * span with no hands, and CompressionTime while the rate is strictly in range. GetState classifies
 * the rate, and Reset clears everything and disables the component.
 */
using System.Collections.Generic;
using System.Linq;
using Autohand;
using UnityEngine;

[RequireComponent(typeof(HandCounter))]
public class CompressionListener : MonoBehaviour
{
    [SerializeField] private float minBpm;
    [SerializeField] private float maxBpm;
    [SerializeField] private float handTimeout;

    private HandCounter _hCounter;

    private float _intervalAverage;
    private float _currentInterval;
    private readonly Queue<float> _intervalRoll = new Queue<float>();

    private float _bpm;
    public float CompressionTime { get; private set; }
    private float _timeSinceLeft;

    public enum CompState
    {
        TOO_FAR,
        TOO_FAST,
        TOO_SLOW,
        STAYING_ALIVE,
        NOT_STARTED
    }

    public void Reset()
    {
        enabled = false;
        _timeSinceLeft = 0;
        _intervalAverage = 0;
        _bpm = 0;
        _currentInterval = 0;
        _intervalRoll.Clear();
        CompressionTime = 0;
    }

    private void Awake()
    {
        _hCounter = GetComponent<HandCounter>();
    }

    private void Start()
    {
        _hCounter.OnFirstHandAdded += OnCompression;
    }

    private void Update()
    {
        _currentInterval += Time.deltaTime;
        // The rate holds its last value between compressions, so this keeps growing through a
        // pause if that value was in range.
        if (_bpm < maxBpm && _bpm > minBpm) CompressionTime += Time.deltaTime;

        if (_hCounter.Hands.Count > 0)
        {
            _timeSinceLeft = 0;
        }
        else
        {
            _timeSinceLeft += Time.deltaTime;
        }
    }

    private void OnCompression()
    {
        if (!enabled) return;

        _intervalRoll.Enqueue(_currentInterval);
        _currentInterval = 0;
        if (_intervalRoll.Count > 3) _intervalRoll.Dequeue();
        _intervalAverage = _intervalRoll.Average();
        // Example: intervals of 0.5, 0.6 and 0.55 seconds average 0.55, giving about 109 bpm.
        _bpm = 60 / _intervalAverage;

        foreach (var hand in _hCounter.Hands)
        {
            hand.PlayHapticVibration(0.1f);
        }
    }

    public CompState GetState()
    {
        var bpm = _bpm;
        // Checked in order, so hands away past the timeout wins over the rate; with positive
        // limits, a rate of zero or exactly minBpm or maxBpm gives NOT_STARTED.
        if (_timeSinceLeft > handTimeout && bpm > 0) return CompState.TOO_FAR;
        if (bpm > maxBpm) return CompState.TOO_FAST;
        if (bpm < minBpm && bpm > 0) return CompState.TOO_SLOW;
        if (bpm < maxBpm && bpm > minBpm) return CompState.STAYING_ALIVE;
        return CompState.NOT_STARTED;
    }
}
