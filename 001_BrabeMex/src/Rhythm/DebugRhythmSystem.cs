/*
 * Debug subclass that logs each rhythm event to the console. It also exposes NaughtyAttributes
 * inspector buttons to start the rhythm, stop it at once, or schedule a stop.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Rhythm
{
    public class DebugRhythmSystem : AbstractRhythmSystem
    {
        protected override void OnEnable()
        {
            // The base wiring runs first, so the serialized UnityEvents are subscribed ahead of
            // the log handlers and are invoked before them.
            base.OnEnable();
            
            OnUpbeat += () =>
            {
                Debug.Log("up");
            };
            
            OnDownbeat += () =>
            {
                Debug.Log("down");
            };
            
            OnStart += () =>
            {
                Debug.Log("starting the beat");
            };
            
            OnStop += () =>
            {
                Debug.Log("stopping the beat");
            };
        }
        
        [Button]
        private void StartBeat()
        {
            Debug.Log("starting");
            StartRhythm();
        }

        [Button]
        private void StopBeat()
        {
            Debug.Log("stopping");
            StopRhythm();
        }
        
        [Button]
        private void StopBeatLate()
        {
            Debug.Log("will stop soon");
            // Unlike StopBeat, the rhythm keeps running until the next up or down beat fires.
            ScheduleStop();
        }
    }
}
