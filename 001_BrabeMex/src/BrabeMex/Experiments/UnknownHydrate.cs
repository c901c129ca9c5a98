/*
 * Models an unknown hydrate losing mass while heated. Whenever the parent NetworkedTempHandler's
 * thermal modulator reports at least 100 degrees, Update advances a heating timer up to seconds.
 * CalculateMass turns that timer into a mass falling from the starting mass to pureMass, drives
 * the condensation particles and announces purification. The result reaches the ChildMassProvider
 * base through childMass and UpdateMass. On enable, a non-master client asks the master for its
 * timer by telegram and applies the reply, so it resumes at the master's point.
 */
using System.Collections;
using Photon.Pun;
using TelegramSystem;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Mass;
using BrabeMex.Misc;
using BrabeMex.Temperature;

namespace BrabeMex.Experiments
{
    public class UnknownHydrate : ChildMassProvider, TelegramSystem.ILazyTelegram
    {
        [SerializeField] private float seconds;
        [SerializeField] private float pureMass;
        [SerializeField] private GameObject condensation;
        public UnityEvent onPurified;
        private float _startingMass;
        
        private PhotonView _photonView;
        private NetworkedTempHandler _tempHandler;

        private float _time = 0;

        private ParticleSystem.MainModule _mainModule;
        private ParticleSystem.VelocityOverLifetimeModule _velModule;
        private ParticleSystem.EmissionModule _emissionModule;
        
        void Start()
        {
            if (!_tempHandler)
            {
                _tempHandler = GetComponentInParent<NetworkedTempHandler>();
            }

            _startingMass = childMass;
            _time = 0;
        }

        protected override void OnEnable()
        {
            // The start mass is captured only before heating begins. childMass is overwritten with
            // the reduced mass below, so re-capturing it mid-heating would lower the starting
            // point.
            if (_time == 0)
            {
                _startingMass = childMass;
            }
            if (!_tempHandler)
            {
                _tempHandler = GetComponentInParent<NetworkedTempHandler>();
            }
            if (!_photonView)
            {
                _photonView = GetComponentInParent<PhotonView>();
            }
            childMass = CalculateMass();
            base.OnEnable();
            
            if (condensation.TryGetComponent(out ParticleSystem ps))
            {
                _mainModule = ps.main;
                _velModule = ps.velocityOverLifetime;
                _emissionModule = ps.emission;
            }

            StartCoroutine(RequestWhenReady());
        }

        void Update()
        {
            // Heating stops for good once _time reaches seconds, so the mass stays at pureMass.
            if (!_tempHandler || !_tempHandler.ThermalModulator || !(_tempHandler.ThermalModulator.GetMachineTemperature() >= 100.0f) || !(_time < seconds)) return;
            _time += Time.deltaTime;
            childMass = CalculateMass();
            UpdateMass();
        }

        private float CalculateMass()
        {
            if (_time > 5f && !condensation.activeSelf)
            {
                condensation.SetActive(true);
            }

            // Particle settings grow with heating time from the 5 second mark up to seconds. The
            // module structs write through to the particle system, but startSize is a struct copy
            // and must be assigned back.
            if (condensation.activeSelf)
            {
                var startSize = _mainModule.startSize; 
                startSize.constantMin = _time.Remap(5f, seconds, 0.005f, 0.01f);
                startSize.constantMax = _time.Remap(5f, seconds, 0.01f, 0.03f);
                _mainModule.startSize = startSize;

                _velModule.speedModifier = _time.Remap(5f, seconds, 0.005f, 0.008f);

                _emissionModule.rateOverTime = _time.Remap(5f, seconds, 50f, 100.0f);
            }

            // Until seconds is reached, the mass is remapped from _startingMass at 0 to pureMass
            // at seconds and clamped between them. Any call at or past seconds, including calls
            // from OnEnable or a sync, also adds the report line and invokes onPurified.
            if (!(_time >= seconds)) return Mathf.Clamp(_time.Remap(0, seconds, _startingMass, pureMass), pureMass, _startingMass);
            LabReport.Instance.AddWithTimeStamp("Purified unknown hydrate with heat");
            onPurified.Invoke();

            return Mathf.Clamp(_time.Remap(0, seconds, _startingMass, pureMass), pureMass, _startingMass);
        }

        public void LazyRegister()
        {
            // The telegram names include the object name, so differently named hydrates use
            // separate channels.
            TelegramSystem.Telegram.Register("request_sync_hydrate_" + gameObject.name, _photonView, new System.Action<Player>(ProcessSyncRequest));
            TelegramSystem.Telegram.Register("sync_hydrate_" + gameObject.name, _photonView, new System.Action<float>(SyncHydrateProperties));
        }

        private void SyncHydrateProperties(float t)
        {
            _time = t;
            
            childMass = CalculateMass();
            UpdateMass();
        }

        private IEnumerator RequestWhenReady()
        {
            yield return new WaitUntil(() => PhotonNetwork.InRoom);
            if (!PhotonNetwork.IsMasterClient && _photonView)
            {
                _photonView.SendTelegram("request_sync_hydrate_" + gameObject.name, RpcTarget.MasterClient, PhotonNetwork.LocalPlayer);
            }
        }

        private void ProcessSyncRequest(Player player)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                Debug.LogError($"Tried to process request from {player} while not on  master! Aborting...");
                return;
            }

            // A master that has not started heating sends nothing, and the requester keeps its own
            // starting state.
            if (_time > 0)
            {
                _photonView.SendTelegram("sync_hydrate_" + gameObject.name, player, _time);
            }
        }
    }
}
