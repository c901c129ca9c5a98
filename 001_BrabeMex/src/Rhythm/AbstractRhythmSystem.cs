/*
 * Runs an alternating up/down beat timer in Update. After StartRhythm, time accumulates until the
 * current phase's duration (upBeat or downBeat seconds) has passed; then the matching event fires,
 * the phase flips and the timer resets. Each C# event is mirrored to a serialized UnityEvent, so
 * code and inspector listeners both hear it. ScheduleStop defers stopping until the next beat
 * fires.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Rhythm
{
    public abstract class AbstractRhythmSystem : MonoBehaviour
    {
        [SerializeField] protected float upBeat;
        [SerializeField] protected float downBeat;
        [SerializeField] protected bool startOnUp;

        [SerializeField] protected UnityEvent onStart;
        [SerializeField] protected UnityEvent onStop;
        [SerializeField] protected UnityEvent onUpbeat;
        [SerializeField] protected UnityEvent onDownbeat;
        
        private bool _beat;
        private bool _isBeating;
        private bool _shouldStopOnNextBeat;
        private float _tick;

        public bool IsBeating() => _isBeating;
        
        public event Action OnStart;
        public event Action OnStop;
        public event Action OnUpbeat;
        public event Action OnDownbeat;

        protected virtual void OnEnable()
        {
            // Subscribing onStart.Invoke as a method group makes a delegate that compares equal by
            // target and method. That is why the matching removal in OnDisable works.
            OnStart += onStart.Invoke;
            OnStop += onStop.Invoke;
            OnUpbeat += onUpbeat.Invoke;
            OnDownbeat += onDownbeat.Invoke;
        }
        
        protected virtual void OnDisable()
        {
            OnStart -= onStart.Invoke;
            OnStop -= onStop.Invoke;
            OnUpbeat -= onUpbeat.Invoke;
            OnDownbeat -= onDownbeat.Invoke;
        }
        
        public virtual void StartRhythm()
        {
            _isBeating = true;
            // With startOnUp true, the first beat is an upbeat that fires after upBeat seconds.
            // With it false, the first beat is a downbeat that fires after downBeat seconds.
            _beat = startOnUp;
            
            OnStart?.Invoke();
        }

        public virtual void ScheduleStop()
        {
            _shouldStopOnNextBeat = true;
        }

        public virtual void StopRhythm()
        {
            _isBeating = false;
            // Clearing all timing state lets a later StartRhythm begin with zero time and no
            // pending stop.
            _tick = 0;
            _beat = false;
            _shouldStopOnNextBeat = false;
            
            OnStop?.Invoke();
        }
        protected virtual void Update()
        {
            if(!(_isBeating && enabled))
                return;
            
            // Time past the threshold is dropped when the timer resets. For example, with upBeat
            // 0.5 and 0.3-second frames, the upbeat fires at 0.6 and the next phase counts from 0.
            _tick += Time.deltaTime;

            if (_beat)
            {
                if (_tick >= upBeat)
                {
                    OnUpbeat?.Invoke();
                    _beat = false;
                    _tick = 0;
                    
                    // The beat that was due still fires, so OnStop follows that beat's event in
                    // the same frame.
                    if (_shouldStopOnNextBeat)
                        StopRhythm();
                }
            }
            else
            {
                if (_tick >= downBeat)
                {
                    OnDownbeat?.Invoke();
                    _beat = true;
                    _tick = 0;
                    
                    if(_shouldStopOnNextBeat)
                        StopRhythm();
                }
            }
        }
    }
}
