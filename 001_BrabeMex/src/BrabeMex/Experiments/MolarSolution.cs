/*
 * Holds a salt solution whose molarity and graph are chosen by a salt index. The master client
 * takes the index from crafting data and sends it by buffered telegram to all clients. Each client
 * stores it, shows the molarity label and raises OnSaltGraphAvailable. As a data provider it hands
 * out the index under the key salt, calling AddFluid with -10 of water each time. On the master
 * client, once the container's empty check passes, the next frame spawns toRevert in its place and
 * destroys this object.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Crafting;
using BrabeMex.Data_Providers;
using BrabeMex.Fluids;
using TMPro;
using TelegramSystem;

namespace BrabeMex.Experiments
{
    public class MolarSolution : MonoBehaviourPun, ICraftingDataReceiver, IDataProvider, ILazyTelegram
    {
        [SerializeField] private Molarity[] molarityValues;
        [SerializeField] private TextMeshProUGUI molarityValueDisplay;
        [SerializeField] private FluidContainer fluids;
        
        // Spawned in place for the reverting effect!
        [SerializeField] private GameObject toRevert;
        
        /// <summary>
        /// Raised after each accepted salt index; Osmolarity subscribes to it to fetch the new
        /// graph.
        /// </summary>
        public Action OnSaltGraphAvailable;
        
        public UnityEvent<int> OnSaltIndex;
        
        private bool _reverting;
        private int _saltIndex;
        private string _prefabPath;
        
        [Serializable]
        internal class Molarity
        {
            [SerializeField] internal GraphAsset graph;
            [SerializeField] internal float value;
        }

        private void Awake()
        {
            if (!toRevert) {
                return;
            }
            
            // Registers the prefab under this path so PhotonNetwork.Instantiate in Update can
            // spawn it by that name.
            _prefabPath = "ExperimentPrefabs/" + toRevert.name;
            PhotonNetwork.PrefabPool.RegisterPrefab(_prefabPath, toRevert);
        }

        public void LazyRegister() {
            // Binds the accept_salt telegram to AcceptSaltRPC for this view; AcceptData sends
            // through it.
            Telegram.Register("accept_salt", photonView, new System.Action<int>(AcceptSaltRPC));
        }

        public void AcceptData(GameObject interaction, Dictionary<string,object> data)
        {
            // Only the master client forwards data, so the index is broadcast once; AllBuffered
            // also delivers it to clients who join later.
            if (!PhotonNetwork.IsMasterClient) {
                return;
            }
            
            var idx = 0;
            // A missing salt entry sends index 0.
            if (data.TryGetValue("salt", out var obj)) {
                idx = (int)obj;
            }
            
            photonView.SendTelegram("accept_salt", RpcTarget.AllBuffered, idx);
        }
        
        public void RunSaltIndexEvent() => OnSaltIndex?.Invoke(_saltIndex);

        private void AcceptSaltRPC(int saltIndex) {
            _saltIndex = saltIndex;
            molarityValueDisplay.enabled = true;
            // The index must be inside molarityValues; an out-of-range index throws here and in
            // GetMolarity and GetGraph.
            VXRLTranslationHandler.Translate(molarityValueDisplay, "exp_label_molarity", $"{molarityValues[_saltIndex].value}M");
            OnSaltGraphAvailable?.Invoke();
        }
        public string GetKey()
        {
            return "salt";
        }

        public object GetData()
        {
            if (fluids)
            {
                fluids.AddFluid("water1ml", -10f, false);
            }
            
            return _saltIndex;
        }

        public float GetMolarity() => molarityValues[_saltIndex].value;
        
        public GraphAsset GetGraph() => molarityValues[_saltIndex].graph;
        
        private void Update() {
            if (!PhotonNetwork.IsMasterClient || !fluids || !toRevert) {
                return;
            }
            
            // Reverting is set on one frame and acted on the next: the spawned copy is marked as
            // created, then this object is destroyed over the network.
            if (_reverting)
            {
                var newToRevert = PhotonNetwork.Instantiate(_prefabPath, transform.position, Quaternion.identity);
                if (newToRevert.TryGetComponent<RespawnableExpObj>(out var respawnableExpObj)) {
                    respawnableExpObj.WasCreated = true;
                }
                
                PhotonNetwork.Destroy(gameObject);
                return;
            }

            if (!fluids.CheckForKey("*EMPTY*", out _))
            {
                return;
            }

            _reverting = true;
        }
    }
}
