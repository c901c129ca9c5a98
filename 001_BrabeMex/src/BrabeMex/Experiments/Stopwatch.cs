/*
 * A networked stopwatch. A short press toggles the NetworkedTickHandler on or off, and holding the
 * button for resetTime resets it. The handler drives OnTick, which turns the hand 360° per second
 * scaled by the multiplier, prints the elapsed time and matches the ticking sound's pitch to the
 * speed. After a sped-up run, it resynchronises the tick sound and the hand at the next whole
 * second.
 */
using Tickable;
using TMPro;
using UnityEngine;
using BrabeMex.Misc;
using BrabeMex.Tickable;

namespace BrabeMex.Experiments
{
    [RequireComponent(typeof(NetworkedTickHandler))]
    public class Stopwatch : MonoBehaviour, ITickReceiver
    {
        [Header("Objects")]
        [SerializeField]
        private TextMeshPro textOutput;
        [SerializeField]
        private Transform hand;
        [SerializeField]
        private StopwatchDisplayType stopwatchDisplayType;
        [SerializeField]
        private bool useMilliseconds;
        
        [Header("Sounds")]
        [SerializeField]
        private AudioSource ticker;
        [SerializeField]
        private AudioClip buttonSound;
        [SerializeField]
        private AudioClip buttonBeep;
        
        [Header("Settings")]
        [SerializeField]
        private float resetTime = 1f;
        
        private NetworkedTickHandler _tickHandler;
        private bool _pressed;
        private float _pTime;
        private Vector3 _rot;
        private bool _hasReset;
        private bool _needsReconnect;
        private int _lastSec;
        
        private void Start()
        {
            _tickHandler = GetComponent<NetworkedTickHandler>();
            textOutput.text = ClockUtil.GetClock(0, stopwatchDisplayType == StopwatchDisplayType.COLON_DELIMITER, useMilliseconds);
        }
        
        private void Update()
        {
            // The ticking sound plays while the tick handler runs and is paused, keeping its
            // position, when the handler stops.
            if (_tickHandler.enabled)
            {
                if (!ticker.isPlaying)
                    ticker.Play();
            }
            else if (ticker.isPlaying)
                ticker.Pause();
        
            if (!_pressed || _hasReset)
                return;

            // With resetTime 1, a 0.4 s press only toggles on release, while a 1.2 s hold resets
            // at the 1 s mark.
            if (_pTime < resetTime)
            {
                _pTime += Time.deltaTime;
                return;
            }

            // _hasReset makes the reset fire once per hold, and it tells OnDeactivate to skip the
            // toggle.
            _hasReset = true;
            Reset();
        }

        public void OnActivate()
        {
            _pTime = 0;
            _pressed = true;
            
            LazySoundSystem.PlaySound(buttonSound, "default", transform.position);
        }
        
        public void OnDeactivate()
        {
            _pressed = false;
            _pTime = 0;
            
            if (_hasReset)
            {
                _hasReset = false;
                return;
            }

            _tickHandler.enabled = !_tickHandler.enabled;
        }

        public void Reset()
        {
            ticker.Stop();
            LazySoundSystem.PlaySound(buttonBeep, "default", transform.position);
            _rot = Vector3.zero;
            _tickHandler.Reset();
            _tickHandler.enabled = false;
            hand.localEulerAngles = Vector3.zero;
            textOutput.text = ClockUtil.GetClock(0, stopwatchDisplayType == StopwatchDisplayType.COLON_DELIMITER, useMilliseconds);
        }

        public void OnTick(float time, float progress, float multiplier)
        {
            // The pitch follows the multiplier but stays between normal and double.
            ticker.pitch = Mathf.Clamp(multiplier, 1, 2);
            _rot.y += Time.deltaTime * 360 * multiplier;
            hand.localEulerAngles = _rot;
            textOutput.text = ClockUtil.GetClock(time, stopwatchDisplayType == StopwatchDisplayType.COLON_DELIMITER, useMilliseconds);
            
            // Any speed above 1x arms the resync. Setting _lastSec to int.MaxValue makes the first
            // comparison after the return to normal speed fail, so the resync waits for a full
            // second boundary.
            if (!_needsReconnect && multiplier > 1)
            {
                _lastSec = int.MaxValue;
                _needsReconnect = true;
            }

            if (!_needsReconnect || multiplier > 1 || multiplier <= 0)
                return;

            int current = (int)time;

            // This fires when the whole-second value goes up, for example from 4.98 to 5.01. It
            // restarts the tick sound and zeroes the hand in step with the clock.
            if (_lastSec < current)
            {
                _needsReconnect = false;
                ticker.Stop();
                ticker.Play();
                _rot.y = 0;
                hand.localEulerAngles = _rot;
            }

            _lastSec = current;
        }

        public void OnStart(float multiplier)
        {
        }

        public void OnFinished(float time, float multiplier)
        {
        }
    }
}
