/*
 * Counts rescue breaths. Time accumulates while the breathing button is held and the mouth point
 * is within minDistToMouth of the player's head, and a breath ends when either condition stops. A
 * finished breath is counted only if its length lies strictly between minBreathDuration and
 * maxBreathDuration.
 */
using Photon.Voice.Unity;
using UnityEngine;

public class BreathingListener : MonoBehaviour
{
    [SerializeField] private Recorder voice;
    [SerializeField] private float minDistToMouth = 0.1f;
    [SerializeField] private float minBreathDuration;
    [SerializeField] private float maxBreathDuration;
    [SerializeField] private Transform playerHead;
    [SerializeField] private Transform mouth;
    [SerializeField] private GameObject breathingButton;

    private float _breathTime;
    private bool _isButtonHeld;
    public int Count { get; private set; }

    private void Start()
    {
        breathingButton.SetActive(true);
    }

    /// <summary>
    /// Records whether the breathing button is held.
    /// </summary>
    public void SetPressed(bool held)
    {
        _isButtonHeld = held;
    }

    public bool IsBreathing()
    {
        return _isButtonHeld;
    }

    /// <summary>
    /// Can only be true while a breath is still running, because the timer is cleared on the frame
    /// the breath ends.
    /// </summary>
    public bool TooLong()
    {
        return _breathTime > maxBreathDuration;
    }

    public bool IsClose()
    {
        return Vector3.Distance(mouth.position, playerHead.position) <= minDistToMouth;
    }

    public void Reset()
    {
        Count = 0;
        _breathTime = 0;
    }

    private void Update()
    {
        if (IsBreathing() && IsClose())
        {
            _breathTime += Time.deltaTime;
        }
        else
        {
            // Example: with limits of 1 and 3 seconds, a 2 second breath is counted, while breaths
            // of 0.5 or 3.5 seconds are not.
            if (_breathTime > minBreathDuration && _breathTime < maxBreathDuration)
            {
                Count++;
            }
            _breathTime = 0;
        }
    }
}
