/*
 * Step event pairing a step number with enter and exit Unity events, plus a slide-load mode enum.
 */
using UnityEngine;

namespace Autohand {
    [System.Serializable]
    public struct StepEvent {
        public int step;
        public UnityEngine.Events.UnityEvent OnStepEnter;
        public UnityEngine.Events.UnityEvent OnStepExit;
    }

    public enum SlideLoadType {
        HandLoaded, ShotLoaded
    }
}
