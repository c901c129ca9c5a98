/*
 * Runs an ice tray whose look follows temperature. The first temperature change while the
 * container holds fluid and auto-ticking is off activates the tray. Activation locks filling,
 * restarts the ticker, picks the fluid and shows cubes according to the fluid amount. Later
 * temperature changes place the reading between the fluid's freezing and boiling points and use
 * that to drive bubbles, steam and colors. They also log phase changes, complete objectives, and
 * swap the container's emptying effects to ice while the fluid is solid. Each tick evaporates the
 * contents by shrinking a transform's Y scale, and an empty tray resets itself.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Temperature;
using BrabeMex.Tickable;
using Random = UnityEngine.Random;
using BrabeMex.Fluids;
using BrabeMex.Misc;

namespace BrabeMex.Experiments
{
    public class IceTray : MonoBehaviourPun, ITempReceiver, global::Tickable.ITickReceiver, IPunObservable
    {
        [SerializeField] private IceTrayCube[] cubes;
        [SerializeField] private Transform scalar;
        [SerializeField] private SkinnedMeshRenderer overlay;
        [SerializeField] private AnimationCurve bubbling;
        [SerializeField] private AnimationCurve steaming;
        [SerializeField] private AnimationCurve evaporation;
        [SerializeField] private Gradient color;
        [SerializeField] private ParticleSystem iceCubeParticles;
        [SerializeField] private AudioClip iceCubeSound;

        [SerializeField] private float bubbleMultiplier = 10f;
        [SerializeField] private float steamMultiplier = 10f;
        [SerializeField] private float evaporationMultiplier = 0.001f;
        

        private float _temp;
        private Vector3 _scale = Vector3.one;
        private float _t;
        private NetworkedTempHandler _tempHandler;
        private NetworkedTickHandler _tickHandler;
        private FluidContainer _fluidContainer;
        private ParticleSystemRenderer _iceCubeSystemRenderer;

        private Fluid _fluid;
        
        private bool _activated;
        private Fluid.MaterialPhase _lastPhase;

        private void Start()
        {
            // Starting from liquid means the first reading in a different phase is logged and can
            // complete an objective.
            _lastPhase = Fluid.MaterialPhase.LIQUID;
            _tempHandler = GetComponent<NetworkedTempHandler>();
            _tickHandler = GetComponent<NetworkedTickHandler>();
            _fluidContainer = GetComponent<FluidContainer>();
            _iceCubeSystemRenderer = iceCubeParticles.GetComponent<ParticleSystemRenderer>();
        }

        public void OnTempChanged(float temperature)
        {
            // Start is rerun when references are missing, because a temperature change can arrive
            // before Start has run.
            if (!_tickHandler || !_tempHandler || !_fluidContainer)
            {
                Start();
            }

            // Activation happens only while auto-ticking is off and the container holds more than
            // zero fluid.
            if (_tickHandler && !_tickHandler.autoTick)
            {
                if (_fluidContainer && _fluidContainer.FluidMl() > 0f)
                {
                    ActivateIceTray();
                }
            }

            // Without a chosen fluid there are no phase points, so nothing visual changes.
            if(_fluid == null) return;

            _temp = temperature;

            // Fluids without a freezing point fall back to 0, and those without a boiling point
            // fall back to 100.
            float tOffset = _fluid.TryGetFreezingPoint(out float tOf) ? tOf : 0f;
            float tMax = _fluid.TryGetBoilingPoint(out float tMa) ? tMa : 100f;
            
            // The result is clamped to 0–1, and the curves and gradient below all read this same
            // _t.
            _t = Mathf.Clamp(_temp.Remap(tOffset, tMax, 0, 1), 0f, 1f);
            
            float bubbleVal = bubbling.Evaluate(_t) * bubbleMultiplier;
            float steamVal = steaming.Evaluate(_t) * steamMultiplier;
            overlay.material.color = color.Evaluate(_t);
            _iceCubeSystemRenderer.material.color = color.Evaluate(_t);
            
            foreach (IceTrayCube cube in cubes)
            {
                // Only cubes turned on by ActivateIceTray get emission values.
                if (cube.gameObject.activeSelf)
                {
                    cube.SetBubbleEmission(bubbleVal);
                    cube.SetSteamEmission(steamVal);
                }
            }

            var phase = _fluid.GetPhase(temperature);
            
            // The objectives fire on every transition into solid or gas, so cycling phases can
            // call them again.
            if (_lastPhase != phase)
            {
                LabReport.Instance.AddWithTimeStamp($"Ice tray went from {_lastPhase} to {phase}");
                _lastPhase = phase;
                if (phase == Fluid.MaterialPhase.SOLID)
                {
                    VXRLModuleCompletion.CompleteObjective(0);
                } else if (phase == Fluid.MaterialPhase.GAS)
                {
                    VXRLModuleCompletion.CompleteObjective(1);
                }
            }

            // While the fluid is solid, pouring uses the ice cube particles and sound; leaving the
            // solid phase restores the container's defaults.
            if (!_fluidContainer.HasCustomEmptyingParticles() && phase == Fluid.MaterialPhase.SOLID)
            {
                _fluidContainer.SetCustomEmptyingParticles(iceCubeParticles);
                _fluidContainer.customEmptyingSound = iceCubeSound;
            } else if (_fluidContainer.HasCustomEmptyingParticles() && phase != Fluid.MaterialPhase.SOLID)
            {
                _fluidContainer.SetCustomEmptyingParticles(null);
                _fluidContainer.customEmptyingSound = null;
            }
        }

        private void ActivateIceTray()
        {
            _fluidContainer.EnableFilling(false);
            _tickHandler.Reset();
            _tickHandler.autoTick = true;
            // Only the container's first fluid entry is considered. If its amount is not positive,
            // FirstOrDefault yields the key type's default.
            _fluid = FluidManager.Instance.GetFluid(_fluidContainer.Fluids.Take(1)
                .Where(d => d.Value > 0).Select(d => d.Key).FirstOrDefault());

			float fluidAmount = _fluidContainer.FluidMl();
			
			// Example: 2.3 fluid gives steepLevel 3, so cubes 0, 1 and 2 turn on, with effect
			// heights 0.05, 0.05 and 0.015 (0.3 of 0.05); the loop also stops at cubes.Length.
			float steepLevel = Mathf.Ceil(fluidAmount);

			for (int i = 0; steepLevel > 0 && i < steepLevel && i < cubes.Length; i++)
			{
				var pos = Vector3.up * Mathf.Lerp(0, 0.05f, Mathf.Clamp(fluidAmount - i, 0, 1));
				cubes[i].bubbles.transform.localPosition = pos;
				cubes[i].steam.transform.localPosition = pos;
				cubes[i].gameObject.SetActive(true);
			}
			// The blend weight is the fill percentage, so 2.3 out of a capacity of 10 gives 23.
			overlay.SetBlendShapeWeight(0, fluidAmount/_fluidContainer.Capacity * 100);

			_activated = true;
        }

        public void OnTick(float time, float progress, float multiplier)
        {
            // The loss per frame is frame time × multiplier × evaporation curve ×
            // evaporationMultiplier; with the default 0.001, a curve value of 1 and multiplier 1,
            // a full tray lasts 1000 seconds.
            _scale.y = Mathf.Clamp(_scale.y - Time.deltaTime * multiplier * evaporation.Evaluate(_t) * evaporationMultiplier, 0, 1);
            if (_scale.y <= 0)
                Reset();
                
            scalar.localScale = _scale;
        }

        public void OnStart(float multiplier) 
        {
            // Priming runs only when the ticker is auto-ticking, that is, after activation.
            if (!_tickHandler.autoTick) return;
            _scale = Vector3.one;
            _temp = _tempHandler.GetTemperature();
            // Doing this to prime ice cube, just feels more reactive
            OnTempChanged(20f);
        }

        public void OnFinished(float time, float multiplier)
        {
        }

        /// <summary>
        /// Returns the tray to its idle state: cubes off, handlers reset, container emptied and
        /// fluid cleared. Because the fluid is cleared, later temperature changes draw nothing
        /// until the tray is activated again.
        /// </summary>
        public void Reset()
        {
            _activated = false;
            foreach (IceTrayCube child in cubes)
            {
                if (child.gameObject.activeSelf) 
                {
                    child.gameObject.SetActive(false);
                }
            }
            _tickHandler.autoTick = false;
            _tempHandler.Reset();
            _tickHandler.Reset();
            _tickHandler.autoTick = false;
            _scale = Vector3.one;
            scalar.localScale = _scale;
            _fluidContainer.Reset();
            _fluid = null;
            overlay.SetBlendShapeWeight(0, 0f);
            _tickHandler.autoTick = false;
            _temp = 20f;
            _lastPhase = Fluid.MaterialPhase.LIQUID;
        }

        /// <summary>
        /// The reader takes values in the order the writer sends them: temperature, Y scale,
        /// activated flag.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(_temp);
                stream.SendNext(_scale.y);
                stream.SendNext(_activated);
            }
            else if (stream.IsReading)
            {
                _temp = (float)stream.ReceiveNext();
                _scale.y = (float)stream.ReceiveNext();
                bool receivedActivated = (bool)stream.ReceiveNext();

                // Only a change from false to true runs ActivateIceTray on the receiver; the
                // received scale is applied to the transform on the next tick or reset.
                if (receivedActivated && !_activated)
                {
                    ActivateIceTray();
                }
            }
        }
    }
}
