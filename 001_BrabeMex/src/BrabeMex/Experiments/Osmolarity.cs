/*
 * Turns a salt graph into a changing mass for an osmolarity experiment. When MolarSolution on the
 * same object raises its salt event, the graph is fetched. Each tick then samples it at a point
 * mapped from progress 0..1 onto the graph's first to last key time. On crafting data with both
 * salt and mass, the master client hooks the station's steps and broadcasts the mass by telegram.
 * Each step hands the current mass back to the station. Mass also goes over Photon, and on recipe
 * completion the master client spawns toSpawn at this transform.
 */
using System.Collections.Generic;
using Photon.Pun;
using Tickable;
using UnityEngine;
using BrabeMex.Crafting;
using BrabeMex.Data_Providers;
using BrabeMex.Misc;
using BrabeMex.Tickable;
using TelegramSystem;
using UnityEngine.Events;

namespace BrabeMex.Experiments {

    /// <summary>
    /// Both components are added along with this one, so GetComponent&lt;MolarSolution&gt; in
    /// OnEnable finds it.
    /// </summary>
    [RequireComponent(typeof(NetworkedTickHandler))]
    [RequireComponent(typeof(MolarSolution))]
    public class Osmolarity : MonoBehaviourPun, ITickReceiver, IPunObservable, ICraftingDataReceiver, ILazyTelegram
    {
        
        [SerializeField] private GameObject toSpawn;
        
        /// <summary>
        /// Null until MolarSolution announces a salt; ticks before then leave _mass unchanged.
        /// </summary>
        private GraphAsset _graph;
        private float _mass;
        
        private CraftingStation _takeApart;
        private MolarSolution _molarSolution;

        // Registered to PhotonPrefabPool in awake
        private string _prefabPath;

        public void OnTick(float time, float progress, float m)
        {
            if (_graph == null)
            {
                return;
            }

            // Progress 0 samples the graph at its first key time and 1 at its last.
            _mass = _graph.curve.Evaluate(progress.Remap(0f, 1f, _graph.GetFirst().time, _graph.GetLast().time));
        }
        public void OnStart(float multiplier) { }
        public void OnFinished(float time, float m) { }
        
        private void Awake()
        {
            // toSpawn must be assigned; its name forms the path OnRecipeCompleted spawns by.
            _prefabPath = "ExperimentPrefabs/" + toSpawn.name;
            PhotonNetwork.PrefabPool.RegisterPrefab(_prefabPath, toSpawn);
        }

        private void OnEnable()
        {
            if (!_molarSolution) {
                _molarSolution = GetComponent<MolarSolution>();
            }
            
            // Subscribed on enable and removed on disable, so a disabled component stops tracking
            // salt changes.
            _molarSolution.OnSaltGraphAvailable += GetGraph;
        }

        private void OnDisable()
        {
            _molarSolution.OnSaltGraphAvailable -= GetGraph;
        }
        private void GetGraph() => _graph = _molarSolution.GetGraph();

        public void LazyRegister() {
            Telegram.Register("accept_data", photonView, new System.Action<float>(AcceptOsmolarityDataRPC));
        }

        public void AcceptData(GameObject interaction, Dictionary<string,object> data) {
            // We're waiting for the salt in the machine
            if (!enabled || !PhotonNetwork.IsMasterClient || !data.ContainsKey("salt") || !data.ContainsKey("mass")) {
                return;
            }
            
            // The station on this object will pass each step to OnCraftingStep, which pushes the
            // mass back.
            _takeApart = GetComponent<CraftingStation>();
            _takeApart.onStep.AddListener(OnCraftingStep);

            var d = (float)data["mass"];
            Debug.Log("got mass: " + d);
            
            // Sent buffered to all clients, including later joiners; the cast requires mass to be
            // stored as a float.
            photonView.SendTelegram("accept_data", RpcTarget.AllBuffered, (float)data["mass"]);
        }

        private void AcceptOsmolarityDataRPC(float mass) {
            // Stores the received mass; OnTick at progress 0 then replaces it with the graph's
            // first value if a graph is set.
            _mass = mass;
            OnTick(0, 0,0);
        }

        private void OnCraftingStep() {
            if (_takeApart) {
                // Hands the current mass to the station under the key mass.
                _takeApart.AcceptExternalData("mass", _mass);
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting) {
                // Only the mass is sent, and it is read back the same way.
                stream.SendNext(_mass);
            }
            else if (stream.IsReading) {
                _mass = (float)stream.ReceiveNext();
            }
        }
        
        public void OnRecipeCompleted()
        {
            // Only the master client spawns, so one copy appears per completion.
            if (!PhotonNetwork.IsMasterClient) {
                return;
            }
            
            var t = transform;
            var newToRevert = PhotonNetwork.Instantiate(_prefabPath, t.position, t.rotation);
            if (newToRevert.TryGetComponent<RespawnableExpObj>(out var respawnableExpObj)) {
                respawnableExpObj.WasCreated = true;
            }
        }
    }
}
