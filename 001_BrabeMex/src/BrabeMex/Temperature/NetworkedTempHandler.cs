using System;
using Photon.Pun;
using Tickable;
using UnityEngine;
using BrabeMex.Breakables;
using BrabeMex.Crafting;
using TelegramSystem;

namespace BrabeMex.Temperature
{
	/// <summary>
	/// Handles the syncing of temperature in photon networks.
	/// This acts as a middle man between all sub-systems and physical temperature receivers.
	/// </summary>
	[DisallowMultipleComponent]
	public sealed class NetworkedTempHandler : MonoBehaviourPun, IPunObservable, ICraftingDataReceiver, ILazyTelegram
	{
		[SerializeField] [Tooltip("How many degrees the temperature will change per second? (while in a Thermal Modulator)")]
		private float step = 5;
		
		[Tooltip("Sometimes you might want to only provide temperature to a thermometer AFTER something happens")]
		[SerializeField] private bool thermometerCantSeeUntilChanged;
		
		[Tooltip("Starting temperature")]
		[SerializeField] [NaughtyAttributes.Label("Starting Temperature")]
		private float temperature;

		[Tooltip("Will this object break at extreme temperatures? (Requires BreakableItem componenet to work)")]
		[SerializeField] private bool breakAtExtremes;
		
		[Tooltip("If breakAtExtremes, min & max temperatures until it breaks")]
		[SerializeField] [NaughtyAttributes.ShowIf("breakAtExtremes")]
		private float minBreak;
		[Tooltip("If breakAtExtremes, min & max temperatures until it breaks")]
		[SerializeField] [NaughtyAttributes.ShowIf("breakAtExtremes")]
		private float maxBreak;

		private ITempReceiver[] _tempReceivers;
		private BreakableItem _breakableItem;
		/// <summary>
		/// Bounds set by crafting completion data. Infinity means that side is unbounded.
		/// </summary>
		private float _minTemp = float.NegativeInfinity;
		private float _maxTemp = float.PositiveInfinity;
		private float _startTemp;

		[HideInInspector] public bool ThermometerReading;
		[HideInInspector] public ThermalModulator ThermalModulator;
		public event Action<float> OnTempEvent;

		public float Step => step;
		
		private void Awake()
		{
			_tempReceivers = GetComponentsInChildren<ITempReceiver>();
			foreach (ITempReceiver tempReceiver in _tempReceivers)
				this.OnTempEvent += tempReceiver.OnTempChanged;
			// Kept for Reset and for spotting the first change from the start temperature.
			_startTemp = temperature;
		}
		
		public void Reset()
		{
			temperature = _startTemp;
			_minTemp = float.NegativeInfinity;
			_maxTemp = float.PositiveInfinity;
			ThermometerReading = !thermometerCantSeeUntilChanged;
		}
		private void Start()
		{
			_breakableItem = GetComponent<BreakableItem>();
			// Without a BreakableItem, breaking at extremes is turned off, so ReceiveTemp never
			// dereferences a missing component.
			if(!_breakableItem)
				breakAtExtremes = false;
			ThermometerReading = !thermometerCantSeeUntilChanged;
		}
		
		private void OnDestroy()
		{
			foreach (ITempReceiver tempReceiver in _tempReceivers)
				this.OnTempEvent -= tempReceiver.OnTempChanged;;
		}
		
		/// <summary>
		/// Accepts completion data from the crafting system.
		/// Expected format is TempMinMax:<min_temperature>,<max_temperature>, that is where the temp capability should end.
		/// For example, a temperature range of -10 to 20 degrees will resume heating as soon as it exits -10, and resumes cooling as soon as it exits 20.
		/// </summary>
		/// <param name="interaction">The interaction that called this.</param>
		/// <param name="data">The dictionary containing the interaction's data. This must contain a value for the "completion_data" key.</param>
		public void AcceptData(GameObject interaction, System.Collections.Generic.Dictionary<string, object> data)
		{
			// Only the master relays, and it uses a buffered RPC so players who join later also
			// get the bounds.
			if (!PhotonNetwork.IsMasterClient || !data.ContainsKey("completion_data")) return;
			base.photonView.SendTelegram("AcceptCompletionData", RpcTarget.AllBuffered, (string)data["completion_data"]);
		}
		
		/// <summary>
		/// Accepts completion data from the crafting system via RPC.
		/// Expected format is TempMinMax:<min_temperature>,<max_temperature>, that is where the temp capability should end.
		/// For example, a temperature range of -10 to 20 degrees will resume heating as soon as it exits -10, and resumes cooling as soon as it exits 20.
		/// </summary>
		/// <param name="data">Raw string data in the format of TempMinMax:<min_temperature>,<max_temperature>.</param>
		private void AcceptDataRPC(string data)
		{
			// Example: "TempMinMax:-10,20" splits into ["TempMinMax","-10","20"], giving bounds of
			// -10 and 20.
			string[] parts = data.Split(':', ',');
			if(!parts[0].Equals("TempMinMax")) return;
			
			// Clears earlier bounds and restores the start temperature before the new ones apply.
			Reset();
			
			if (parts[1].Equals("X")) _minTemp = float.NegativeInfinity;
			else float.TryParse(parts[1], out _minTemp);
			
			if (parts[2].Equals("X")) _maxTemp = float.PositiveInfinity;
			else float.TryParse(parts[2], out _maxTemp);
		}
		
		public void ReceiveTemp(float temp, bool hardSet, bool overrideEnabled = false, float stepMultiplier = 1f)
		{
			if (!this.enabled && !overrideEnabled) return;
			// The thermometer can read once a target differing from the start temperature arrives.
			if (thermometerCantSeeUntilChanged && Math.Abs(_startTemp - temp) > float.Epsilon) ThermometerReading = true;
			if (hardSet)
				temperature = temp;
			else
			{
				// Example: step 5, deltaTime 0.02 and multiplier 1 move the temperature by 0.1
				// degrees toward temp.
				float delta = Time.deltaTime * step * stepMultiplier * (temp < temperature ? -1 : 1);
				// Snaps to the target when it is closer than one step, so it does not oscillate
				// around it. The result is then held within the crafting bounds.
				temperature = Mathf.Clamp(Mathf.Abs(temperature - temp) < Mathf.Abs(delta) ? temp : temperature + delta, _minTemp, _maxTemp);
			}

			this.OnTempEvent?.Invoke(temperature);

			if (!this.breakAtExtremes) return;
			// Breaks when outside minBreak..maxBreak. It is checked on every call, so it keeps
			// firing while the temperature stays outside.
			if (temperature >= this.minBreak && temperature <= this.maxBreak) return;
			_breakableItem.InvokeOnBreak(999f);
		}

		public float GetTemperature()
		{
			return temperature;
		}
		
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.IsWriting)
			{
				stream.SendNext(this.enabled);
				stream.SendNext(this.temperature);
			}
			else if (stream.IsReading)
			{
				this.enabled = (bool)stream.ReceiveNext();
				float newTemp = (float)stream.ReceiveNext();
				// Receivers are notified only when the value actually changed.
				if (Math.Abs(this.temperature - newTemp) > Mathf.Epsilon)
				{
					this.temperature = newTemp;
					this.OnTempEvent?.Invoke(this.temperature);
				}
			}
		}

		public void LazyRegister()
		{
			// The name must match the one sent in AcceptData.
			Telegram.Register("AcceptCompletionData", photonView, new Action<string>(AcceptDataRPC));
		}
	}
}
