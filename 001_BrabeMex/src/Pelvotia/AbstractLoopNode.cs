/*
 * Produces a periodic beat from Unity's per-frame Update. Elapsed time builds up until it reaches
 * one period, which is the reciprocal of the rate socket's value. At that point the rate is read
 * again, the timer resets and the subclass's HandleBeat runs. At most one beat can fire per frame,
 * however high the rate.
 */
using UnityEngine;

namespace Pelvotia
{
    public abstract class AbstractLoopNode : AbstractNode
    {
        private const float MaxRate = 90;

        public FlowInputSocket start;
        public NumberInputSocket rate;
        private float _currentRate;
        private float _currentPeriod;

        protected override void Start()
        {
            base.Start();
            UpdateRate();
            // Resetting the timer whenever a wire is attached or removed makes a new rate take
            // effect from a fresh period.
            rate.SocketConnected += () => _currentPeriod = 0;
            rate.SocketDisconnected += () => _currentPeriod = 0;
        }

        private void Update()
        {
            if (_currentRate <= 0)
            {
                UpdateRate();
                return;
            }
            _currentPeriod += Time.deltaTime;
            // A rate of 4 gives a period of 0.25 s; any time past the period is dropped when the
            // timer resets.
            if (_currentPeriod < 1 / _currentRate) return;
            UpdateRate();
            _currentPeriod = 0;
            HandleBeat();
        }

        protected virtual void UpdateRate()
        {
            _currentRate = (float)rate.GetSocketValue();
            if (_currentRate > MaxRate) _currentRate = MaxRate;
            // Input above 90 is capped at 90 beats per second, and zero or negative input falls
            // back to one beat per second.
            if (_currentRate <= 0) _currentRate = 1;
        }
        
        protected abstract void HandleBeat();
    }
}
