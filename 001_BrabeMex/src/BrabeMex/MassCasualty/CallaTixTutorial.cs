/*
 * Builds a tutorial checklist by linking actions to flags and flags to toggles. Talking to,
 * tagging or sending either of two practice victims, or hitting one with the vitals tool, sets the
 * matching flag. When a flag turns true, the matching checklist toggle is set. All wiring happens
 * once in Awake, so the referenced objects must exist by then.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.MassCasualty
{
    public class CallaTixTutorial : MonoBehaviour
    {

        [SerializeField] private MonoFlag talkToFlag;
        [SerializeField] private MonoFlag instantVitalsFlag;
        [SerializeField] private MonoFlag wristbandFlag;
        [SerializeField] private MonoFlag sendFlag;

        [SerializeField] private Toggle talkToToggle;
        [SerializeField] private Toggle instantVitalsToggle;
        [SerializeField] private Toggle wristbandToggle;
        [SerializeField] private Toggle sendToggle;

        [SerializeField] private Victim dummy1;
        [SerializeField] private Victim dummy2;
        [SerializeField] private InstantVitals instantVitalsTool;
        
        void Awake()
        {
            InitDummy(dummy1);
            InitDummy(dummy2);

            // The vitals step is driven by the tool rather than the dummies, so any hit counts,
            // not just a hit on a dummy.
            instantVitalsTool.onHit.AddListener(()=>instantVitalsFlag.Set(true));
            
            talkToFlag.onSetTrue.AddListener(()=>talkToToggle.Set(true));
            instantVitalsFlag.onSetTrue.AddListener(()=>instantVitalsToggle.Set(true));
            wristbandFlag.onSetTrue.AddListener(()=>wristbandToggle.Set(true));
            sendFlag.onSetTrue.AddListener(()=>sendToggle.Set(true));
        }

        /// <summary>
        /// Makes sure the Talk, Tag and Send events exist in the handler's map before adding
        /// listeners, so indexing never misses a key. Events that already exist are reused and keep
        /// their other listeners. If this is called twice for the same dummy, its listeners are
        /// added twice.
        /// </summary>
        private void InitDummy(Victim dummy)
        {
            if(!dummy.GetInteractionHandler.simActionMap.ContainsKey(SimulationEvent.Type.Talk))
                dummy.GetInteractionHandler.simActionMap.Add(SimulationEvent.Type.Talk, new UnityEngine.Events.UnityEvent());
            if(!dummy.GetInteractionHandler.simActionMap.ContainsKey(SimulationEvent.Type.Tag))
                dummy.GetInteractionHandler.simActionMap.Add(SimulationEvent.Type.Tag, new UnityEngine.Events.UnityEvent());
            if(!dummy.GetInteractionHandler.simActionMap.ContainsKey(SimulationEvent.Type.Send))
                dummy.GetInteractionHandler.simActionMap.Add(SimulationEvent.Type.Send, new UnityEngine.Events.UnityEvent());

            // Both dummies feed the same flags, so doing a step on either one completes it.
            dummy.GetInteractionHandler.simActionMap[SimulationEvent.Type.Talk].AddListener(() => talkToFlag.Set(true));
            dummy.GetInteractionHandler.simActionMap[SimulationEvent.Type.Tag].AddListener(() => wristbandFlag.Set(true));
            dummy.GetInteractionHandler.simActionMap[SimulationEvent.Type.Send].AddListener(() => sendFlag.Set(true));
        }
    }
}
