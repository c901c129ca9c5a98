/*
 * Models a salt/sand mixture whose reported mass and color follow its wetness and the number of
 * completed stir-and-dry cycles. Fluid in the parent container wets it and a hot enough thermal
 * modulator dries it. Swirl starts a cycle, which counts toward removing the salt only after the
 * water drops to 15 or less. Every change recomputes childMass and calls UpdateMass, and on
 * joining a non-master client asks the master for its state through telegrams named by numShakes.
 */
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Fluids;
using BrabeMex.Mass;
using BrabeMex.Misc;
using BrabeMex.Temperature;

namespace BrabeMex.Experiments
{
    public class SaltSandDissolve : ChildMassProvider, ILazyTelegram
    {
        [SerializeField]    private Color       drySand;
        [SerializeField]    private Color       wetSand;
        [SerializeField]    private int         numShakes;
        [SerializeField]    private PhotonView  photonView;
        
        public              UnityEvent          onDry;
        
        /// <summary>
        /// Wetness runs from 0 (dry) to MaxWet. SandDry and SandWet are the per-shake sand masses
        /// at those two ends.
        /// </summary>
        private const       float   MaxWet      =   10f;
        private const       float   SandDry     =   1.53f;
        private const       float   SandWet     =   2.04f;
        /// <summary>
        /// Equal to 0.72 × 3, the per-shake salt that CalculateMass removes in thirds, one per
        /// counted swirl.
        /// </summary>
        private const       float   Salt        =   2.16f;

        private int     _swirls;
        private float   _amountWet;
        private bool    _hotEnough;
        private bool    _swirled;
        /// <summary>
        /// Set by a swirl and cleared only when drying brings wetness to zero; it blocks another
        /// swirl until then.
        /// </summary>
        private bool    _needsDry;
        
        private FluidContainer      _container;
        private NetworkedTempHandler _tempHandler;
        private Renderer            _renderer;
        private Material            _material;

        protected override void OnEnable()
        {
            if (!_container)
                _container = GetComponentInParent<FluidContainer>();
            if (!_tempHandler)
                _tempHandler = GetComponentInParent<NetworkedTempHandler>();
            if (!_renderer)
                _renderer = GetComponent<Renderer>();
            // The renderer's material is copied once, so color changes stay on this object's own
            // material.
            if (!_material)
                _material = new Material(_renderer.material);
            _renderer.material = _material;
            
            childMass = CalculateMass();
            base.OnEnable();
            
            LabReport.Instance.AddWithTimeStamp($"{numShakes} shake(s) of salt/sand mixture");
            StartCoroutine(RequestWhenReady());
        }

        private float CalculateMass()
        {
            if (_renderer && _renderer.material != _material)
            {
                _material = _renderer.material;
                Debug.Log("had to set the material again because it got messed up somehow");
            }

            // Color fraction: a wetness of 5 out of 10 gives the midpoint between the dry and wet
            // colors.
            var col = Color.Lerp(drySand, wetSand, _amountWet.Remap(0f, MaxWet, 0f, 1f));
            if (_material && _material.color != col)
            {
                _material.color = col;
                if(_renderer)
                    _renderer.material = _material;
            }

            var countedSwirls = _swirled ? _swirls - 1 : _swirls;
            // A swirl is not counted while _swirled is still set. With 2 shakes, dry and no
            // counted swirls, the mass is (1.53 + 2.16) × 2 = 7.38. Fully wet with one counted
            // swirl, it is (2.04 + 1.44) × 2 = 6.96.
            return (_amountWet.Remap(0f, MaxWet, SandDry, SandWet) + 0.72f * (3 - countedSwirls)) * numShakes;
        }

        public void Swirl()
        {
            if (!gameObject.activeSelf)
                return;
            // Allows one swirl per wet/dry cycle and three in total.
            if (_needsDry || _swirled)
                return;
            if (_swirls >= 3)
                return;
            _swirls++;
            _swirled = true;
            _needsDry = true;
            LabReport.Instance.AddWithTimeStamp("Stirred salt/sand mixture in water");
            childMass = CalculateMass();
            UpdateMass();
        }
        
        private void Update()
        {
            if (_tempHandler)
            {
                // Drying needs a thermal modulator at 110 or more. Wetness then falls by 1 per
                // second, so a fully wet mixture dries in 10 s.
                _hotEnough = _tempHandler.ThermalModulator && _tempHandler.ThermalModulator.GetMachineTemperature() >= 110f;
                if (_hotEnough && _amountWet > 0f)
                {
                    _amountWet -= Time.deltaTime;
                    // Only the drying that follows a swirl ends a cycle; after the third cycle,
                    // objective 0 is completed.
                    if (_amountWet <= 0f && _needsDry)
                    {
                        _needsDry = false;
                        onDry?.Invoke();
                        LabReport.Instance.AddWithTimeStamp("Dried salt/sand mixture");
                        if (_swirls >= 3)
                        {
                            VXRLModuleCompletion.CompleteObjective(0);
                            LabReport.Instance.AddWithTimeStamp("Successfully dissolved all salt out of sand");
                        }
                    }
                    childMass = CalculateMass();
                    UpdateMass();
                }
            }

            if (!_container)
                return;
            
            var ml = _container.FluidMl();
            // Fluid from 0 to 15 maps onto wetness 0 to MaxWet, and more than 15 means fully wet.
            // Fluid only ever raises wetness here; only heat lowers it.
            if (ml <= 15f)
            {
                // Dropping to 15 or less clears _swirled, which lets CalculateMass count the
                // latest swirl.
                if (_swirled)
                {
                    _swirled = false;
                    childMass = CalculateMass();
                    UpdateMass();
                }
                if (ml.Remap(0f, 15f, 0f, MaxWet) <= _amountWet) 
                    return;
                _amountWet = ml.Remap(0f, 15f, 0f, MaxWet);
                childMass = CalculateMass();
                UpdateMass();
            }
            else
            {
                if (MaxWet <= _amountWet)
                    return;
                _amountWet = MaxWet;
                childMass = CalculateMass();
                UpdateMass();
            }
        }
        
        public void LazyRegister()
        {
            // The names include numShakes, so mixtures with different shake counts use separate
            // telegrams.
            Telegram.Register($"request_sync_sand{numShakes}_properties", photonView, ProcessSyncRequest);
            Telegram.Register($"sync_sand{numShakes}_properties", photonView, new System.Action<int, float, bool, bool>(SyncSandProperties));
        }

        private void SyncSandProperties(int swirls, float amtW, bool swirled, bool needsDry)
        {
            _swirls     =   swirls;
            _amountWet  =   amtW;
            _swirled    =   swirled;
            _needsDry   =   needsDry;
            childMass = CalculateMass();
            
            UpdateMass();
        }
        
        private System.Collections.IEnumerator RequestWhenReady()
        {
            #region Wait Till Connected
            yield return new WaitUntil(() => PhotonNetwork.InRoom);
            #endregion

            if (!PhotonNetwork.IsMasterClient && photonView)
            {
                photonView.SendTelegram($"request_sync_sand{numShakes}_properties", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer);
            }
        }

        private void ProcessSyncRequest(Player player)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                Debug.LogError($"Tried to process request from {player} while not on  master! Aborting...");
                return;
            }
            // Only state that differs from a fresh mixture is sent, and only to the player who
            // asked.
            if (_swirls > 0 || _swirled || _amountWet > 0f)
                photonView.SendTelegram($"sync_sand{numShakes}_properties", player, _swirls, _amountWet, _swirled, _needsDry);
        }
    }
}
