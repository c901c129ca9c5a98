/*
 * Drives a 120-second reaction of a copper coil in silver nitrate. It starts on enable, or on the
 * first frame the container's silver nitrate check at 25 passes, and the coil then gets a copper
 * tint and a full blend shape. Each frame it calls fluid.Replace for the two nitrates and moves
 * the shape and colour toward zero and white as time runs down. At the end it rounds off both
 * fluids, turns white, fires onComplete and logs to the lab report. On disable, stored coils copy
 * the final look. Time and state go over Photon, and readers redraw from the received time.
 */
using System;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Crafting;
using BrabeMex.Fluids;
using BrabeMex.Misc;
using UnityEngine.Events;

namespace BrabeMex.Experiments
{
    public class CopperCoilInSilver : MonoBehaviour, IPunObservable
    {
        [SerializeField] private FluidContainer fluid;
        [SerializeField] private CraftingStation station;
        [SerializeField] private SkinnedMeshRenderer blendShape;
        [SerializeField] private Renderer mainRenderer;
        
        public UnityEvent onComplete;
        
        /// <summary>
        /// The only gate for Update; set from the silver nitrate check on enable and cleared when
        /// the reaction ends or the component is disabled.
        /// </summary>
        private bool _active = false;
        private float _time;
        private Material _mat;

        /// <summary>
        /// Re-reads the renderer's material when it no longer matches the cached one, so colour
        /// changes land on the material actually in use.
        /// </summary>
        private void EnsureMaterial()
        {
            if (mainRenderer && mainRenderer.material != _mat)
            {
                _mat = mainRenderer.material;
            }
        }
        
        private void OnEnable()
        {
            // A fresh copy with the copper tint, so each enable starts from copper again.
            _mat = new Material(mainRenderer.material)
            {
                color = new Color(241 / 255f, 0.5f, 71 / 255f)
            };
            mainRenderer.material = _mat;
            
            blendShape.SetBlendShapeWeight(0, 100f);
            // Without silver nitrate the timer is left as is, and Update keeps checking each
            // frame.
            _active = fluid.CheckForKey("silver_nitrate", 25f, out _);

            if (!_active)
            {
                return;
            }

            _time = 120;
        }
        
        private void OnDisable()
        {
            // Copies the final look onto each object stored under coil: the same blend weight,
            // plus the shared _mat and a lab report entry for any child named CopperCoil.
            foreach (var o in station.GetStorage("coil")) {
                var shape = o.transform.GetComponentInChildren<SkinnedMeshRenderer>();
                if (shape) {
                    shape.SetBlendShapeWeight(0, blendShape.GetBlendShapeWeight(0));
                }

                var coil = o.transform.Find("CopperCoil");
                if (coil) {
                    LabReport.Instance.AddWithTimeStamp("Removed copper wire coil from beaker");
                    if (coil.GetComponent<MeshRenderer>() is var coilRenderer && coilRenderer) {
                        coilRenderer.material = _mat;
                    }
                }
            }
        
            _active = false;
            _time = 120;
        }

        private void Update()
        {
            if (!_active)
            {
                if (fluid.CheckForKey("silver_nitrate", 25f, out _)) {
                    // Calls OnEnable directly to restart, which also resets the tint and sets the
                    // time back to 120.
                    OnEnable();
                }
                else {
                    return;
                }
            }

            _time -= Time.deltaTime;

            if (_time > 0)
            {
                fluid.Replace("copper_ii_nitrate", "silver_nitrate", 25f, 120f);
                // Weight follows the time left: full at 120 seconds, zero at the end, clamped to
                // 0..100.
                blendShape.SetBlendShapeWeight(0, Mathf.Clamp(_time.Remap(0f, 120f, 0f, 100f), 0f, 100f));
                EnsureMaterial();
                // A factor of 1 gives the copper tint and 0 gives white, so the colour moves from
                // copper to white as time runs down.
                _mat.color = Color.Lerp(Color.white, new Color(241 / 255f, 0.5f, 71 / 255f),
                    Mathf.Clamp(_time.Remap(0f, 120f, 0f, 1f), 0f, 1f));
                if (mainRenderer)
                {
                    mainRenderer.material = _mat;
                }
                return; 
            }
            
            // _active is cleared below in the same pass, so completion runs once per reaction.
            fluid.RoundOff("silver_nitrate", 0f);
            fluid.RoundOff("copper_ii_nitrate", 0f);
            blendShape.SetBlendShapeWeight(0, 0);
            EnsureMaterial();
            _mat.color = Color.white;
            if (mainRenderer)
            {
                mainRenderer.material = _mat;
            }
            _active = false;
            onComplete.Invoke();
            LabReport.Instance.AddWithTimeStamp("Copper wire coil chemical reaction complete");
        }
        
        
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            if (stream.IsWriting)
            {
                stream.SendNext(_time);
                stream.SendNext(_active);
            }
            else
            {
                var nextTime = (float) stream.ReceiveNext();
                _active = (bool)stream.ReceiveNext();

                // A received time equal to the local one is ignored. The exception is a finished
                // time while the local material is missing or not yet white, so a reader still
                // gets the white end look.
                if (Mathf.Abs(_time - nextTime) < Mathf.Epsilon
                    && !(nextTime <= 0f && (!_mat || _mat.color != Color.white))) {
                    return;
                }
                
                _time = nextTime;

                // Readers that never ran OnEnable get the tinted copy here first.
                if (!_mat)
                {
                    _mat = new Material(mainRenderer.material)
                    {
                        color = new Color(241 / 255f, 0.5f, 71 / 255f)
                    };
                    mainRenderer.material = _mat;
                }
                
                if (_time > 0)
                {
                    blendShape.SetBlendShapeWeight(0, Mathf.Clamp(_time.Remap(0f, 120f, 0f, 100f), 0f, 100f));
                    EnsureMaterial();
                    _mat.color = Color.Lerp(Color.white, new Color(241 / 255f, 0.5f, 71 / 255f),
                        Mathf.Clamp(_time.Remap(0f, 120f, 0f, 1f), 0f, 1f));
                
                    if (mainRenderer)
                    {
                        mainRenderer.material = _mat;
                    }
                    return; 
                }
            
                blendShape.SetBlendShapeWeight(0, 0);
                EnsureMaterial();
                _mat.color = Color.white;
                if (mainRenderer)
                {
                    mainRenderer.material = _mat;
                }
            }
        }
    }
}
