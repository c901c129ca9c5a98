/*
 * Watches every fluid container in the scene and reacts when one holds both fluids of any
 * configured pair and has a BreakableItem. On such a match it spawns a warning at the container
 * and, on the master client, breaks it. A single instance is kept. Reset, or finding a destroyed
 * container, makes the next frame search the scene again. A container is handled at most once
 * while it exists.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Breakables;
using BrabeMex.Fluids;

namespace BrabeMex.Experiments
{
    public class CabbageDontMix : MonoBehaviour
    {
        /// <summary>
        /// Names one pair of fluid keys that must not share a container; both keys are checked, so
        /// their order does not matter.
        /// </summary>
        [Serializable]
        public struct DontMixCombination
        {
            public string a;
            public string b;
        }

        [SerializeField] private GameObject warning;
        [SerializeField] private DontMixCombination[] combinations;

        private FluidContainer[] _containers = Array.Empty<FluidContainer>();
        private bool _getContainersAgain = false;
        /// <summary>
        /// Containers already warned about; HashSet.Add returns false for a repeat, which blocks a
        /// second warning.
        /// </summary>
        private readonly HashSet<FluidContainer> _handled = new HashSet<FluidContainer>();
        
        
        public static CabbageDontMix Instance;
        
        /// <summary>
        /// A second copy destroys its whole game object, so only the first keeps running.
        /// </summary>
        private void Awake() {
            if (!Instance) {
                Instance = this;
            } else {
                Destroy(gameObject);
            }
        }
        
        public void Reset() {
            _getContainersAgain = true;
        }
        
        private void Update() {
            
            if (_getContainersAgain || _containers.Length == 0) {
                // The search also runs whenever the list is empty, so with no containers in the
                // scene it repeats every frame.
                _containers = FindObjectsByType<FluidContainer>(FindObjectsSortMode.None);
                // Drops destroyed containers, which Unity's null check reports as false.
                _handled.RemoveWhere(h => !h);
                _getContainersAgain = false;
            }
            
            foreach (var fc in _containers) {
                
                if (_getContainersAgain) {
                    return;
                }
                
                // A destroyed container stops this pass and asks for a fresh search next frame.
                if (!fc) {
                    _getContainersAgain = true;
                    return;
                }
                
                foreach (var c in combinations) {
                    if (_getContainersAgain) {
                        return;
                    }
                    
                    // At most one container is handled per frame, because the return below ends
                    // the pass after the first match.
                    if (fc.Fluids.ContainsKey(c.a) && fc.Fluids.ContainsKey(c.b) && fc.TryGetComponent<BreakableItem>(out var item) && _handled.Add(fc)) {
                        Instantiate(warning, fc.gameObject.transform.position, Quaternion.identity);
                        if (PhotonNetwork.IsMasterClient) {
                            // Only the master client breaks the item, using a large force value;
                            // other clients just show the warning.
                            item.InvokeOnBreak(999f);
                        }
                        return;
                    }
                }
            }
        }
    }
}
