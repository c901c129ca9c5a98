/*
 * Simulates acid dissolving a penny's zinc on the master client. AcceptData records the parent
 * CraftingStation, shows bubbles and broadcasts the incoming mass. Update then lowers that mass
 * toward a floor of 0.0625 and logs completion once. When the fluid empties, OnEmpty spawns the
 * registered prefab at the station, hands it the remaining mass as "penny_mass" and releases the
 * station.
 */
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Crafting;
using BrabeMex.Fluids;
using BrabeMex.Misc;

namespace BrabeMex.Experiments
{
    public class PennyAcid : MonoBehaviourPun, ICraftingDataReceiver, IFluidEventReceiver, IPunObservable, ILazyTelegram
    {
        [SerializeField]    private GameObject toSpawn;
        [SerializeField]    private GameObject bubbles;

        private CraftingStation _takeApart;
        private float           _mass = 2.5f;
        private void Awake()
        {
            // Registers the prefab under the same path string that OnEmpty later passes to
            // PhotonNetwork.Instantiate.
            PhotonNetwork.PrefabPool.RegisterPrefab($"ExperimentPrefabs/{toSpawn.name}", toSpawn);
        }

        #region Public Methods
        public void AcceptData(GameObject interaction, Dictionary<string, object> data)
        {
            if (!enabled || !PhotonNetwork.IsMasterClient)
                return;
            if (!data.ContainsKey("mass"))
                return;
            // This is only set on the master, so Update and OnEmpty only do their work there.
            _takeApart = GetComponentInParent<CraftingStation>();
            bubbles.SetActive(true);
            photonView.SendTelegram("AcceptPennyTelegram", RpcTarget.AllBuffered, (float) data["mass"]);
        }

        private void AcceptDataTelegram(float mass)
        {
            _mass = mass;
        }
        
        private void Update()
        {
            if (!_takeApart)
                return;
            var a = _mass;
            // Mass drops by 0.1 per second, so from the default 2.5 it reaches the floor after
            // about 24.4 s. The test uses the value from before the subtraction, so one frame can
            // end slightly below 0.0625, and the next frame clamps it back.
            if (a > 0.0625f)
                _mass -= Time.deltaTime / 10;
            else if (a < 0.0625f)
                _mass = 0.0625f;
            
            // Active bubbles act as a once-only flag: the report is written on the first frame at
            // or below the floor, and then the bubbles are hidden.
            if (!bubbles.activeSelf || !(_mass <= 0.0625f))
                return;
            LabReport.Instance.AddWithTimeStamp("Hydrochloric acid dissolved all zinc from penny");
            bubbles.SetActive(false);
        }

        public void OnEmpty()
        {
            if (PhotonNetwork.IsMasterClient == false && gameObject.activeSelf == true)
                return;
            
            // There is nothing to spawn unless AcceptData bound a station first.
            if (!_takeApart)
                return;
            //Spawn correct stuff
            var go = PhotonNetwork.Instantiate(
                    $"ExperimentPrefabs/{toSpawn.name}",
                    _takeApart.spawnPos.position,
                    _takeApart.spawnPos.rotation
                );
            if (go.TryGetComponent<RespawnableExpObj>(out var respawnable))
                respawnable.WasCreated = true;
            // Passes on the dissolved mass under "penny_mass", the key that Penny.AcceptData
            // reads.
            if (go.TryGetComponent<ICraftingDataReceiver>(out var cdr))
                cdr.AcceptData(gameObject, new Dictionary<string, object>() { { "penny_mass", _mass } });
            
            //Make sure this thing can be reused
            _takeApart.Reset();
            // Clearing the station stops Update and lets a later AcceptData bind again.
            _takeApart = null;
        }
        #endregion
        #region IPunObservable
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (!stream.IsWriting)
                _mass = (float) stream.ReceiveNext();
            else
                stream.SendNext(_mass);
        }
        #endregion
        #region ILazyTelegram
        public void LazyRegister()
        {
            Telegram.Register("AcceptPennyTelegram", photonView, new System.Action<float>(AcceptDataTelegram));
        }
        #endregion
        #region IFluidEventReceiver
        public void OnStartBeingPouredIn(FluidContainer source)
        {
        }

        public void OnEndBeingPouredIn(FluidContainer source)
        {
        }

        public void OnStartPourInto(FluidContainer target)
        {
        }

        public void OnEndPourInto(FluidContainer target)
        {
        }
        #endregion
    }
}
