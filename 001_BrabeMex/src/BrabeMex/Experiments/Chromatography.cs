/*
 * Grows a line's local Y scale from 0 to the tick handler's progress, so it rises as the
 * chromatography run advances.
 */
using Photon.Pun;
using Tickable;
using UnityEngine;
using BrabeMex.Tickable;
using Random = UnityEngine.Random;

namespace BrabeMex.Experiments
{
    [RequireComponent(typeof(NetworkedTickHandler))]
    public class Chromatography : MonoBehaviourPun, ITickReceiver
    {
        public Transform line;
        
        private void Start()
        {
            line.localScale = new Vector3(1f,0f,1f);
        }
        
        public void OnTick(float time, float progress, float m)
        {
            // Progress above 1 is ignored, so the line stays at its last height rather than
            // growing past full scale.
            if (progress > 1)
                return;
            line.localScale = new Vector3(1f, progress, 1f);
        }
        public void OnStart(float m) { }
        public void OnFinished(float time, float m) { }
    }
}
