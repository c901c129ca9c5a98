/*
 * Runs a heating and cooling chamber that drives the temperature of each NetworkedTempHandler
 * whose rigidbody enters its trigger. On the master client a dial sets the target between minTemp
 * and maxTemp. The target, the display unit and the power state then reach other clients through
 * Photon serialization. In each running frame the chamber refreshes its display and VFX and feeds
 * the target to each enabled handler in range, which steps toward it at its own rate. A second
 * dial selects the display unit.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace BrabeMex.Temperature
{
	/// <summary>
	/// Thermal machine that interplate with networked temp handlers to modulate their temperature.
	/// </summary>
	public class ThermalModulator : MonoBehaviourPun, IPunObservable
	{
		/// <summary>
		/// Temperature unit.
		/// </summary>
        public enum Units
		{
			/// <summary>
			/// UpdateUnitKnob maps dial values to these members, and serialization sends them as
			/// ints, so reordering the members changes what other clients read.
			/// </summary>
			FAHRENHEIT,
			CELSIUS,
			KELVIN
		}

		/// <summary>
		/// Changing either bound in the inspector recalculates dialStep and startingValue.
		/// </summary>
		[SerializeField] [OnValueChanged("CalculateDialStep")]
		private float minTemp = -100f;
		[SerializeField] [OnValueChanged("CalculateDialStep")]
		private float maxTemp = 100f;
		[SerializeField] private float roomTemp = 20f;
		[SerializeField] private bool startOn;
		[ReadOnly] public float dialStep;
		[ReadOnly] public float startingValue;
		[SerializeField] private NewGrabbableDialNetworked tempDial;
		[SerializeField] private NewGrabbableDialNetworked unitDial;
		[SerializeField] private PushablePhysicalButton powerButton;
		[SerializeField] private TextMeshProUGUI idleText;
		[SerializeField] private TextMeshProUGUI tempTextText;
		[SerializeField] private TextMeshProUGUI tempText;
		[SerializeField] private TextMeshProUGUI unitTextText;
		[SerializeField] private TextMeshProUGUI unitText;
		[SerializeField] private Renderer coilRenderer;
		[SerializeField] private Material coilHotMat;
		[SerializeField] private Material coilColdMat;
		[SerializeField] private ParticleSystem heatParticles;
		[SerializeField] private ParticleSystem coldParticles;
		
		/// <summary>
		/// Held in Celsius, the unit the conversion helpers take; the other units are used only for
		/// display.
		/// </summary>
		private float _temperature;
		private string prevUnitKey = "";
		private Material _defaultCoilMaterial;
		private bool _running;
		private readonly HashSet<NetworkedTempHandler> _tempHandlers = new HashSet<NetworkedTempHandler>();

		private void CalculateDialStep()
		{
			// The range is spread across the dial's maximum angle and scaled by the snap size. For
			// -100 to 100 on a 180-degree dial that snaps every 9 degrees, dialStep is 200 / 180 *
			// 9 = 10 degrees per snap, and startingValue is the midpoint, 0.
			dialStep = (this.maxTemp - this.minTemp) / this.tempDial.MaximumAngle  * this.tempDial.snapAngleAmount;
			startingValue = (maxTemp + minTemp) / 2;
        }
		/// <summary>
		/// What unit to display the temperature in?
		/// </summary>
		public Units GetUnit { get; private set; }

		private void Start()
		{
			this._running = this.startOn;
			if(coilRenderer) this._defaultCoilMaterial = coilRenderer.material;
			// Without a dial, the target stays at the midpoint of the range.
			if (!tempDial) _temperature = Mathf.Lerp(this.minTemp, this.maxTemp, 0.5f);
		}

		private void Update()
		{
			UpdateVFX();
			
			// The power button is locked while the unit dial is held.
			if (powerButton && unitDial) powerButton.enabled = !unitDial.IsGrabbed();
			
			if (_running)
			{
				// This is the temperature converted to the display unit, rounded to a whole number
				// when written below.
				float tempHundredths = GetUnit switch
				{
					Units.FAHRENHEIT => ConvertToFahrenheit(_temperature),
					Units.KELVIN => ConvertToKelvin(_temperature),
					_ => _temperature
				};
				string unitKey = GetUnit switch
				{
					Units.FAHRENHEIT => "common_temp_f",
					Units.KELVIN => "common_temp_k",
					_ => "common_temp_c"
				};
				string unitPrefix = GetUnit switch
				{
					Units.FAHRENHEIT => "<sup>o</sup>F",
					Units.KELVIN => "<sup>o</sup>K",
					_ => "<sup>o</sup>C"
				};
				this.tempText.text = $"{Mathf.RoundToInt(tempHundredths).ToString()}{unitPrefix}";
				// Translation is requested only when the unit changes, not every frame.
				if (unitKey != this.prevUnitKey)
				{
					VXRLTranslationHandler.TranslateImmediate(this.unitText, unitKey);
					this.prevUnitKey = unitKey;
				}
			}
			
			// Each label is toggled only when its state differs, which avoids a SetActive call
			// every frame.
			if (this.idleText.gameObject.activeSelf == this._running)
				this.idleText.gameObject.SetActive(!this._running);
			if (this.tempText.gameObject.activeSelf != this._running)
                this.tempText.gameObject.SetActive(this._running);
			if (this.tempTextText.gameObject.activeSelf != this._running)
				this.tempTextText.gameObject.SetActive(this._running);
			if (this.unitText.gameObject.activeSelf != this._running)
				this.unitText.gameObject.SetActive(this._running);
			if (this.unitTextText.gameObject.activeSelf != this._running)
				this.unitTextText.gameObject.SetActive(this._running);
			
			if (!_running) return;
			
			UpdateTemp();
			if(unitDial) unitDial.GetCurrentValue();

			foreach (var tempHandler in _tempHandlers)
			{
				if (!tempHandler)//we're checking for destroyed objects; therefore this WILL cause problems regardless of what the IDE might tell you; DO NOT REFACTOR ==
				{
					// Removing from the set invalidates the enumerator, so the loop ends at once
					// and the remaining handlers wait for the next frame.
					_tempHandlers.Remove(tempHandler);
					return;
				}
				if (tempHandler.enabled)
					tempHandler.ReceiveTemp(_temperature, false);
			}
		}

		public void UpdateUnitKnob()
		{
			// The dial value must match exactly: any value other than 0, 0.5 or 1 throws.
			GetUnit = unitDial.GetCurrentValue() switch
			{
				0f => Units.KELVIN,
				0.5f => Units.CELSIUS,
				1f => Units.FAHRENHEIT,
				_ => throw new ArgumentOutOfRangeException()
			};
		}

		public void OnPowerButton()
		{
			if (unitDial && unitDial.IsGrabbed()) return;
			// Toggling refreshes the target and the VFX at once instead of waiting for the next
			// Update.
			_running = !_running;
			UpdateTemp();
			UpdateVFX();
		}

		private void UpdateTemp()
		{
			// Only the master reads the dial; other clients take _temperature from
			// OnPhotonSerializeView.
			if (PhotonNetwork.IsMasterClient && tempDial)
				_temperature = Mathf.Lerp(this.minTemp, this.maxTemp, this.tempDial.GetCurrentValue());
		}

		private void UpdateVFX()
		{
			// A band of 1 degree around room temperature keeps the default look. With roomTemp 20,
			// a temperature of 21.5 shows hot and 19.5 shows default. The early returns keep an
			// effect that is already playing from restarting every frame.
			if (_temperature - roomTemp > 1f && _running)
			{
				if (heatParticles && heatParticles.isPlaying) return;
				if(coldParticles) coldParticles.Stop();
				if(heatParticles) heatParticles.Play();
				if (coilRenderer) coilRenderer.material = coilHotMat;
			}
			else if (roomTemp - _temperature > 1f && _running)
			{
				if (coldParticles && coldParticles.isPlaying) return;
				if(heatParticles) heatParticles.Stop();
				if(coldParticles) coldParticles.Play();
				if (coilRenderer) coilRenderer.material = coilColdMat;
			}
			else
			{
				if (coilRenderer) coilRenderer.material = _defaultCoilMaterial;
				if(heatParticles && heatParticles.isPlaying) heatParticles.Stop();
				if (coldParticles && coldParticles.isPlaying) coldParticles.Stop();
			}
		}
		
		private void OnTriggerEnter(Collider other)
		{
			// Handlers are looked up on the attached rigidbody, so colliders on child objects
			// still resolve to the body's handler. The back-reference lets the handler's receivers
			// read this machine's unit.
			if (!this.enabled || !other.attachedRigidbody) return;
			if (!other.attachedRigidbody.TryGetComponent(out NetworkedTempHandler tempHandler)) return;
			
			_tempHandlers.Add(tempHandler);
			tempHandler.ThermalModulator = this;
		}
		
		private void OnTriggerExit(Collider other)
		{
			if(!this.enabled) return;
			if (!other.attachedRigidbody) return;
			if (!other.attachedRigidbody.TryGetComponent(out NetworkedTempHandler tempHandler)) return;
			_tempHandlers.Remove(tempHandler);
			tempHandler.ThermalModulator = null;
		}
		
		public static float ConvertToFahrenheit(float tempC)
		{
			return ((tempC * 1.8f) + 32);
		}
		
		public static float ConvertToKelvin(float tempC)
		{
			// For example, 20 degrees Celsius gives 293.15 K here and 68 degrees in
			// ConvertToFahrenheit.
			return (tempC + 273.15f );
		}

		public float GetMachineTemperature()
		{
			return _temperature;
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.IsWriting)
			{
				// Reads must follow the same order as writes: unit, then temperature, then
				// running.
				stream.SendNext((int)this.GetUnit);
				stream.SendNext(this._temperature);
				stream.SendNext(this._running);
			}
			else if (stream.IsReading)
			{
				this.GetUnit = (Units)(int)stream.ReceiveNext();
				this._temperature = (float)stream.ReceiveNext();
				this._running = (bool)stream.ReceiveNext();
			}
		}
	}
}
