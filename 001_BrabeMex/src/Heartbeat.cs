/*
 * Plays a haptic heartbeat on the hands held by the required HandCounter. Each Update turns bpm
 * into downBeat and upBeat intervals, and starts the rhythm when bpm is positive or stops it
 * otherwise. PlayBeat is attached to both beat events, so every cycle pulses each hand twice.
 */
using Autohand;
using Rhythm;
using UnityEngine;

[RequireComponent(typeof(HandCounter))]
public class Heartbeat : AbstractRhythmSystem
{
    public float bpm = 72;

    [SerializeField] private float beatDuration = 0.1f;

    private HandCounter _hCounter;

    private const float beatCycleDuration = 0.2f;

    void Start()
    {
        _hCounter = GetComponent<HandCounter>();
    }

    /// <summary>
    /// Pairing these with the removals in OnDisable keeps PlayBeat from being attached twice after
    /// Reset disables the component and it is enabled again.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        OnDownbeat += PlayBeat;
        OnUpbeat += PlayBeat;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        OnDownbeat -= PlayBeat;
        OnUpbeat -= PlayBeat;
    }


    private void PlayBeat()
    {
        foreach (var hand in _hCounter.Hands)
        {
            hand.PlayHapticVibration(beatDuration);
        }
    }

    public void Reset()
    {
        StopRhythm();
        this.enabled = false;
    }

    protected override void Update()
    {
        base.Update();

        if (bpm > 0)
        {
            if (!IsBeating())
            {
                StartRhythm();
            }


            // For example, bpm 72 gives a 0.833 s cycle, split into downBeat 0.633 and upBeat 0.2.
            var duration = 60 / bpm;

            downBeat = duration - beatCycleDuration;
            upBeat = beatCycleDuration;
        }

        else
        {
            if (IsBeating())
            {
                StopRhythm();
            }
        }
    }
}
