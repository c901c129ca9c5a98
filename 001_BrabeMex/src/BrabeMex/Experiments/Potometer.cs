/*
 * Simulates a potometer, where a plant cutting draws water from 100 mL as one condition (heat,
 * wind or light) is set on a dial. AcceptData on the master client checks the crafting data and
 * sends it as a buffered telegram, and each client's AcceptPotometerData picks the graph for the
 * chosen mode and starts the experiment. Each frame, Update maps the dial across the graph's time
 * range, reads the consumption rate off the curve, updates the labels and drives the fan, coil or
 * lamp. OnTick from the NetworkedTickHandler then uses that rate to lower the remaining-water
 * fraction.
 */
using System.Collections.Generic;
using Photon.Pun;
using BrabeMex.Tickable;
using BrabeMex.Crafting;
using BrabeMex.Data_Providers;
using BrabeMex.Misc;
using TelegramSystem;
using Tickable;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BrabeMex.Experiments
{
    [RequireComponent(typeof(NetworkedTickHandler))]
    public sealed class Potometer : MonoBehaviourPun, ITickReceiver, ICraftingDataReceiver, IPunObservable,ILazyTelegram
    {
        public Transform water;
        public NewGrabbableDial dial;
        public GrabbableNetworkController grabNet;
        public GrabbableNetworkController dialGrabNet;
        
        public Transform fan;
        [SerializeField] private ParticleSystem fanParticles;
        /// <summary>
        /// Cached in Start so UpdateFanParticles can set simulationSpeed through the particle
        /// system's main module.
        /// </summary>
        private ParticleSystem.MainModule _fanParticlesMainModule;
        
        public MeshRenderer coil;
        public Material hotMaterial;
        public Material coldMaterial;
        
        public Light lamp;
        
        public GameObject waterTextGO;
        public TextMeshProUGUI waterRemainText;
        public TextMeshProUGUI waterConsumeText;
        public TextMeshPro dialText;
        
        
        /// <summary>
        /// Maps a plant name from the inspector to its GameObject; Start fills it, and names must
        /// be unique because Dictionary.Add throws on a duplicate.
        /// </summary>
        private readonly Dictionary<string,GameObject> _plants = new();
        [SerializeField] private Plant[] plants;
        
        private NetworkedTickHandler _tickHandler; 
        /// <summary>
        /// Remaining water as a 0 to 1 fraction of 100 mL; OnTick lowers it and it scales the water
        /// mesh vertically.
        /// </summary>
        private float _scalar = 1f;
        
        private GraphAsset _graph;
        /// <summary>
        /// One of "heat", "wind" or "light"; any other value, including the null that AcceptData
        /// fills in, leaves _graph null.
        /// </summary>
        private string _mode;

        private float _xVal;
        private float _rate;
        private float _multiplier;
        /// <summary>
        /// The rate from the crafting data; it is used as the rate until a graph value replaces it,
        /// and it stays in use when there is no graph.
        /// </summary>
        private float _control;
        /// <summary>
        /// Small random shift of the curve sample, drawn once per client in AcceptPotometerData, so
        /// each client's rate can differ slightly.
        /// </summary>
        private float _offset;

        private bool _started;

        private void Awake() => _tickHandler = GetComponent<NetworkedTickHandler>();

        private void Start()
        {
            _fanParticlesMainModule = fanParticles.main;
            foreach (var plant in plants)
                _plants.Add(plant.name,plant.plant);
        }

        private void Update()
        {
            if (!_started)
                return;
            
            // For example, _scalar 0.75 shows 75 mL remaining and 25 mL consumed.
            float water = _scalar * 100;
            float consumed = 100 - water;
            VXRLTranslationHandler.Translate(waterRemainText, "exp_label_potometer_remaining", 
                $"{water.GetTruncatedDecimalString()} mL");
            VXRLTranslationHandler.Translate(waterConsumeText, "exp_label_potometer_consumed", 
                $"{consumed.GetTruncatedDecimalString()} mL");
            
            // Without a temporal accelerator the fan and particles run at normal speed.
            _multiplier = _tickHandler.temporalAccelerator ? _tickHandler.temporalAccelerator.GetMultiplier() : 1f;

            if (_graph == null)
                return;
            string units = "ERROR";
            // Dial 0 to 1 is mapped onto the graph's first and last key times, so the dial covers
            // the whole curve.
            _xVal = RemapDial(_graph.GetFirst().time, _graph.GetLast().time); 
            _rate = _graph.curve.Evaluate(_xVal + _offset);
            switch (_mode)
            {
                case "wind":
                    units = " kph";
                    // Degrees to turn this frame, up to 5000 per second at a full dial, scaled by
                    // the accelerator and negated to set the spin direction.
                    float currentSpeed = Time.deltaTime * _multiplier * RemapDial(0,5000) * -1;
                
                    fan.transform.Rotate(Vector3.forward, currentSpeed, Space.Self);
                    UpdateFanParticles();
                    break;
                case "heat":
                    units = "<sup>o</sup>C";
                    // Readings below 20 show the cold coil, and 20 or more show the hot one.
                    coil.material = _xVal < 20f ? coldMaterial : hotMaterial;
                    break;
                case "light":
                    units = "%"; 
                    // A reading of 100 gives intensity 0.02, and 50 gives 0.01.
                    lamp.intensity = 0.02f * _xVal / 100;
                    break;
            }
            dialText.text = _xVal.GetTruncatedDecimalString() + units;
        }

        private void UpdateFanParticles()
        {
            // Particle speed runs from 1 to 10 times with the dial, scaled by the accelerator.
            _fanParticlesMainModule.simulationSpeed = (_multiplier * RemapDial(1, 10));
            if (dial.GetCurrentValue() == 0 && fanParticles.isPlaying)
            {
                fanParticles.Stop();
            }
            else if (dial.GetCurrentValue() > 0 && fanParticles.isStopped)
            {
                fanParticles.Play();
            }
        }

        /// <summary>
        /// Maps the dial's 0 to 1 value onto min to max and clamps it there; for example, dial 0.5
        /// with 0 and 5000 gives 2500.
        /// </summary>
        private float RemapDial(float min = 0f, float max = 1f)
        {
            float res = dial.GetCurrentValue().Remap(0, 1, min, max);
            return Mathf.Clamp(res, min, max);
        }

        #region Tickable
        public void OnTick(float time, float progress, float multiplier)
        {
            // The large divisor keeps drain slow: at rate 10, multiplier 1 and a 0.02 s frame,
            // _scalar drops by about 5.6e-7 per tick.
            _scalar -= Time.deltaTime / 360000 * _rate * multiplier;
            _scalar = Mathf.Clamp(_scalar, 0, 1);
            water.localScale = new Vector3(1, _scalar, 1);
        }
        
        public void OnStart(float multiplier){}
        public void OnFinished(float time, float multiplier){}
        #endregion

        #region Craftable
        public void AcceptData(GameObject interaction, Dictionary<string, object> data)
        {
            // Proceeds only on the master client, for an interaction tagged "cutting", with all
            // five of plant, control, heat, wind and light present.
            bool noMaster = PhotonNetwork.IsMasterClient == false;
            bool noLabel = interaction.IsTaggedAs("cutting") == false;
            bool missingData = data.ContainsKey("plant") == false || data.ContainsKey("control") == false || 
                               data.ContainsKey("heat") == false || data.ContainsKey("wind") == false || data.ContainsKey("light") == false;
            
            if (noMaster || noLabel || missingData)
                return;
            
            // "mode" is optional; when it is absent, null is sent, so there is no graph and the
            // rate stays at the control value.
            data.TryAdd("mode", null);

            // AllBuffered lets players who join later run the same setup; the casts require plant
            // to be a string, control a float and each graph a GraphAsset.
            photonView.SendTelegram("AcceptPotometerData",RpcTarget.AllBuffered,
                (string) data["plant"],
                (string) data["mode"],
                (float) data["control"],
                (GraphAsset) data["heat"],
                (GraphAsset) data["wind"],
                (GraphAsset) data["light"]);
        }

        public void LazyRegister() => Telegram.Register("AcceptPotometerData",photonView,new System.Action<string,string,float,GraphAsset,GraphAsset,GraphAsset>(AcceptPotometerData));

        private void AcceptPotometerData(string plant, string mode, float control, GraphAsset heatGraph, GraphAsset windGraph, GraphAsset lightGraph)
        {
            _mode = mode;
            _control = control;
            // Drawn separately on each client, since this runs from the buffered telegram rather
            // than being synced.
            _offset = Random.Range(-.01f, .01f);
            switch (_mode)
            {
                case "heat":
                    _graph = heatGraph;
                    break;
                case "wind":
                    _graph = windGraph;
                    UpdateFanParticles();
                    break;
                case "light":
                    _graph = lightGraph;
                    lamp.enabled = true;
                    break;
                default:
                    _graph = null;
                    break;
            }

            // The plant name must match an entry in plants, or the dictionary lookup throws
            // KeyNotFoundException.
            _plants[plant].SetActive(true);
            _tickHandler.enabled = true;
            dialGrabNet.GetGrabbable.enabled = true;
            dialText.enabled = true;
            waterTextGO.SetActive(true);
            _rate = _control;

            // Update does nothing until this flag is set, so the labels and dial stay idle before
            // setup.
            _started = true;
        }
        #endregion
        

        /// <summary>
        /// Write and read order must match: tick handler enabled, water fraction, rate, dial text,
        /// water text, started flag.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(_tickHandler.enabled);
                stream.SendNext(_scalar);
                stream.SendNext(_rate);
                stream.SendNext(dialText.enabled);
                stream.SendNext(waterTextGO.activeSelf);
                stream.SendNext(_started);
            }
            else if (stream.IsReading)
            {
                _tickHandler.enabled = (bool)stream.ReceiveNext();
                _scalar = (float)stream.ReceiveNext();
                _rate = (float)stream.ReceiveNext();
                dialText.enabled = (bool) stream.ReceiveNext();
                waterTextGO.SetActive((bool)stream.ReceiveNext() );
                _started = (bool) stream.ReceiveNext();
            }
        }

        [System.Serializable]
        internal class Plant
        {
            public string name;
            public GameObject plant;
        }
    }
}
