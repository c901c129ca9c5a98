/*
 * Heats a crucible holding magnesium strips over the Bunsen burner taken from the base class,
 * using timers that advance by frame time scaled by the burner value. While the burner is on, the
 * emission timer makes the crucible glow toward white. The strip timer runs a first heating stage
 * and, after water is dropped, a second one, and each stage triggers a crafting recipe once. The
 * light timer drives the magnesium light's range and starts the steam. With the burner off, the
 * emission timer decays, the light timer is pulled back and the light shrinks. The timers and
 * stage flags go through Photon, and receivers repaint materials only when a value has changed.
 */
using System;
using Autohand;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using BrabeMex.Crafting;
using BrabeMex.Mass;

namespace BrabeMex.Experiments
{
    public class Crucible : BunsenBurnable, IPunObservable
    {
        [SerializeField] private Renderer cruRenderer;
        [SerializeField] private Renderer[] magStrips;
        [SerializeField] private Light magLight;
        [SerializeField] private ParticleSystem steamParticle;
        [SerializeField] private AnimationCurve magStripGraph;
        [SerializeField] private AnimationCurve magLightGraph;
        private Material _magMat;
        private Material _cruMat;
        /// <summary>
        /// The property ID is looked up once and shared by every instance, so color calls avoid
        /// string lookups.
        /// </summary>
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor"); 
        
        private Color _magColorStart;
        private Color _emitStartColor;

        /// <summary>
        /// The three timers hold burner-weighted seconds rather than plain time; at a burner value
        /// of 0.5, one real second adds 0.5.
        /// </summary>
        private float _magStripVal;
        private float _magLightVal;
        
        private float _emissionVal;

        /// <summary>
        /// Stage flags only ever become true in the shown code; the second heating stage needs both
        /// _magHeated1 and _waterDropped.
        /// </summary>
        private bool _magHeated1;
        private bool _magHeated2;
        private bool _waterDropped;

        private CraftingStation _station;

        private bool _tooHot;

        private const float SecondsHeat1 = 90;
        private const float SecondsHeat2 = 45;
        private const float SecondsLightMax = 90;
        private const float SecondsLightMin = 40;
        /// <summary>
        /// SecondsLightRevert is 90 - 25 = 65, the value the light timer is cut down to as soon as
        /// the burner goes off.
        /// </summary>
        private const float SecondsLightRevert = SecondsLightMax - 25;
        private const float SecondsSteam = 70;
        private const float SecondsEmission = 25;
        /// <summary>
        /// The same 5-second threshold both raises and clears _tooHot: it is raised while burning
        /// and cleared while cooling.
        /// </summary>
        private const float SecondsTooHot = 5;

        public UnityEvent onTooHot;
        public UnityEvent onCooledOff;
        
        private void EnsureCrucibleMaterial()
        {
            // If the renderer now holds a different material than the cached one, the cache is
            // replaced and the start emission color is read again, so later lerps begin from that
            // material's own color.
            if (cruRenderer && cruRenderer.material != _cruMat)
            {
                _cruMat = cruRenderer.material;
                _cruMat.EnableKeyword("_Emission");
                _emitStartColor = _cruMat.GetColor(EmissionColor);
            }
        }

        private void EnsureMagStripsMaterial()
        {
            if (magStrips.Length > 0 && magStrips[0] && magStrips[0].material != _magMat)
            {
                _magMat = magStrips[0].material;
                _magColorStart = _magMat.color;
            }
        }
        
        private void Start()
        {
            _station = GetComponent<CraftingStation>();
                
            // The crucible gets its own copy of the material so emission changes do not touch
            // other renderers. All strips share a single copy, so one color change recolors every
            // strip.
            _cruMat = new Material(cruRenderer.material);
            _cruMat.EnableKeyword("_Emission");
            _emitStartColor = _cruMat.GetColor(EmissionColor);
            cruRenderer.material = _cruMat;

            // With no strips there is no magnesium material, and Update also stops before the
            // magnesium and light stages.
            if (magStrips.Length == 0) return;
            _magMat = new Material(magStrips[0].material);
            _magColorStart = _magMat.color;
            foreach (Renderer magStrip in magStrips)
            {
                magStrip.material = _magMat;
            }
        }

        private void Update()
        {
            // This is the cooling path; it runs when no burner is assigned or when its value is
            // exactly zero.
            if (BunsenBurner == null || BunsenBurner.BurnerValue == 0f)
            {
                // For example, a light timer at 90 drops straight to 65 on the first frame the
                // burner is off.
                if (_magLightVal > SecondsLightRevert) _magLightVal = SecondsLightRevert;

                if (_emissionVal > 0f)
                {
                    _emissionVal -= Time.deltaTime;
                    EnsureCrucibleMaterial();
                    // Lerp clamps its factor, so the glow ranges from the start color at 0 seconds
                    // to white at 25 seconds; 12.5 gives the halfway color.
                    _cruMat.SetColor(EmissionColor, Color.Lerp(_emitStartColor, Color.white, _emissionVal / SecondsEmission));
                    if (cruRenderer) cruRenderer.material = _cruMat;
                    
                    // The light timer decays only while the crucible is still glowing, and never
                    // by this path below 40.
                    if (_magLightVal > SecondsLightMin) _magLightVal -= Time.deltaTime;

                    if(steamParticle.isPlaying) steamParticle.Stop();
                }

                if (_tooHot && _emissionVal < SecondsTooHot)
                {
                    _tooHot = false;
                    onCooledOff.Invoke();
                }
                
                // The range loses 0.03 per second and is clamped to 0–0.06, so a full 0.06 range
                // goes out in 2 seconds.
                if (magLight.range > 0f) magLight.range = Mathf.Clamp(magLight.range - Time.deltaTime * 0.03f, 0f, 0.06f);

                return;
            }

            // Once the emission timer passes 5, _tooHot is set and onTooHot fires once; at burner
            // value 0.5 that takes 10 real seconds of heating.
            if (!_tooHot && _emissionVal > SecondsTooHot)
            {
                _tooHot = true;
                onTooHot.Invoke();
            }


            if (_emissionVal < SecondsEmission)
            {
                // The timer can pass 25 by up to one frame's increment, because the check happens
                // before the addition.
                _emissionVal += Time.deltaTime * BunsenBurner.BurnerValue;
                EnsureCrucibleMaterial();
                _cruMat.SetColor(EmissionColor, Color.Lerp(_emitStartColor, Color.white, _emissionVal / SecondsEmission));
                if (cruRenderer) cruRenderer.material = _cruMat;
            }

            // this if statement detects if the mag strip is V bent out of the crucible, if it is then don't heat it
            bool stripActive = magStrips.Length > 0 && magStrips[0].transform.parent.gameObject.activeInHierarchy;

            // Once the first heating stage is complete, the later stages keep running even if the
            // strip has been bent out.
            if (magStrips.Length == 0 || (!stripActive && !_magHeated1)) return;


            if (!_magHeated1)
            {
                if (_magStripVal < SecondsHeat1)
                {
                    _magStripVal += Time.deltaTime * BunsenBurner.BurnerValue;
                    EnsureMagStripsMaterial();
                    // The curve is sampled at the raw timer value from 0 to 90, so magStripGraph's
                    // time axis is in burner-weighted seconds.
                    _magMat.color = Color.Lerp(_magColorStart, Color.white, magStripGraph.Evaluate(_magStripVal));
                    foreach (Renderer magStrip in magStrips)
                    {
                        if (magStrip) magStrip.material = _magMat;
                    }
                }
                else
                {
                    _magHeated1 = true;
                    // The recipe fires only once, because _magHeated1 latches and this branch is
                    // never taken again.
                    if (_station) _station.TryRecipeViaCode("mag_heated_1");
                    LabReport.Instance.AddWithTimeStamp("Heated crucible of magnesium");
                }
            }
            else
            {
                if (!_magHeated2 && _waterDropped)
                {
                    // The second stage continues the same timer from 90 to 135; only the timer
                    // advances here and the strip color is not repainted.
                    if (_magStripVal < SecondsHeat1 + SecondsHeat2)
                    {
                        _magStripVal += Time.deltaTime * BunsenBurner.BurnerValue;
                    }
                    else
                    {
                        _magHeated2 = true;
                        if (_station) _station.TryRecipeViaCode("mag_heated_2");
                        LabReport.Instance.AddWithTimeStamp("Heated crucible of magnesium again");
                    }
                }
            }

            // The light stage runs alongside the heating stages until its timer reaches 90; steam
            // starts after 70 if it is stopped.
            if (!(_magLightVal < SecondsLightMax)) return;
            _magLightVal += Time.deltaTime * BunsenBurner.BurnerValue;
            magLight.range = magLightGraph.Evaluate(_magLightVal);

            if (_magLightVal > SecondsSteam && steamParticle.isStopped) steamParticle.Play();
        }
        
        
        public void SetWaterDropped() => _waterDropped = true;

        
        /// <summary>
        /// Toggles the MassProvider on the placed grabbable when it has one; it does nothing
        /// otherwise.
        /// </summary>
        public void ToggleLidMass(PlacePoint p, Grabbable g)
        {
            if (g.TryGetComponent<MassProvider>(out var mass))
            {
                mass.Toggle();
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(_magStripVal);
                stream.SendNext(_magLightVal);
                stream.SendNext(_emissionVal);
                stream.SendNext(_magHeated1);
                stream.SendNext(_magHeated2);
                stream.SendNext(_waterDropped);
                stream.SendNext(_tooHot);
            }
            else
            {
                // The strip and emission values are read into locals so they can be compared
                // before overwriting, which limits material work to real changes. The light timer
                // is stored directly, and the light's range follows in Update.
                float magStripVal = (float)stream.ReceiveNext();
                _magLightVal = (float)stream.ReceiveNext();
                float emissionVal = (float)stream.ReceiveNext();
                _magHeated1 = (bool)stream.ReceiveNext();
                _magHeated2 = (bool)stream.ReceiveNext();
                _waterDropped = (bool)stream.ReceiveNext();
                bool newTooHot = (bool)stream.ReceiveNext();

                if (Math.Abs(magStripVal - _magStripVal) > Mathf.Epsilon)
                {
                    _magStripVal = magStripVal;
                    EnsureMagStripsMaterial();
                    _magMat.color = Color.Lerp(_magColorStart, Color.white, magStripGraph.Evaluate(_magStripVal));
                    foreach (Renderer magStrip in magStrips)
                    {
                        if (magStrip) magStrip.material = _magMat;
                    }
                }

                if (Math.Abs(emissionVal - _emissionVal) > Mathf.Epsilon)
                {
                    _emissionVal = emissionVal;
                    EnsureCrucibleMaterial();
                    _cruMat.SetColor(EmissionColor, Color.Lerp(_emitStartColor, Color.white, _emissionVal / SecondsEmission));
                    if (cruRenderer) cruRenderer.material = _cruMat;
                }

                // The receiver fires onTooHot or onCooledOff on each transition, mirroring the
                // owner's events.
                if (newTooHot != _tooHot)
                {
                    _tooHot = newTooHot;
                    if (_tooHot)
                    {
                        onTooHot.Invoke();
                    }
                    else
                    {
                        onCooledOff.Invoke();
                    }
                }
            }
        }
    }
}
