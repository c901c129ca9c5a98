/*
 * Advances a timed process from zero to lifetime seconds and reports its start, each tick and its
 * finish to ITickReceiver components and to inspector UnityEvents. Ticks come through ReceiveTick,
 * driven either by Update at rate 1 when autoTick is set or by an outside caller with its own
 * multiplier. Photon serialization carries the timer state to other clients, which raise a tick
 * event on each update they receive.
 */
using System;
using Photon.Pun;
using Tickable;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.Tickable
{
	/// <summary>
	/// Handles the ticking logic for a networked tickable object.
	/// </summary>
	[DisallowMultipleComponent]
	public sealed class NetworkedTickHandler : MonoBehaviourPun, IPunObservable
	{
		[Tooltip("The amount of time the process takes to complete at 100% time flow, in seconds")]
		public float lifetime = 10f;

		[Tooltip("The starting progress for this listener")]
		public float progress = 0;

		[Tooltip("Automatically ticks this listener forward at a rate of x1, using update. Do NOT overuse this!")]
		public bool autoTick;
		
		private float _time;
		private bool _finished;
		private ITickReceiver[] _tickables;

		public event Action<float> OnStartedEvent;
		public event Action<float, float, float> OnTickEvent;
		public event Action<float, float> OnFinishedEvent;
		
		public UnityEvent onStartedUnityEvent;
		public UnityEvent onFinishedUnityEvent;
		
		[HideInInspector] public TemporalAccelerator temporalAccelerator;

		private void Awake()
		{
			// Only receivers on this GameObject are wired, not those on its children.
			_tickables = GetComponents<ITickReceiver>();
			foreach (var tickable in _tickables)
			{
				this.OnStartedEvent += tickable.OnStart;
				this.OnTickEvent += tickable.OnTick;
				this.OnFinishedEvent += tickable.OnFinished;
			}
			this.OnStartedEvent += this.CallStartUnityEvent;
			this.OnFinishedEvent += this.CallFinishUnityEvent;
		}
		
		private void Update()
		{
			// Auto ticking pauses while an attached TemporalAccelerator reports that it is
			// running.
			if (!this.autoTick || temporalAccelerator && temporalAccelerator.IsRunning()) return;
			this.ReceiveTick(1);
		}

		private void OnDestroy()
		{
			foreach (var tickable in _tickables)
			{
				this.OnStartedEvent -= tickable.OnStart;
				this.OnTickEvent -= tickable.OnTick;
				this.OnFinishedEvent -= tickable.OnFinished;
			}
		}
		
		public void ReceiveTick(float multiplier)
		{
			if (!this.enabled || _finished) return;
			// Start fires while the elapsed time is still zero, which is the first tick after
			// creation or after Reset.
			if (_time == 0) this.OnStartedEvent?.Invoke(multiplier);
			// Time advances by deltaTime scaled by the multiplier and is clamped to the lifetime.
			// With lifetime 10 and multiplier 2 at 50 frames per second, each call adds 0.04
			// seconds, so progress reaches 1 after 250 calls.
			_time = Mathf.Clamp(_time + Time.deltaTime * multiplier, 0, this.lifetime);
			progress = _time / lifetime;
			this.OnTickEvent?.Invoke(_time, this.progress, multiplier);
			if (_time < this.lifetime) return;
			// Finish fires once; later calls return early until Reset clears the flag.
			_finished = true;
			this.OnFinishedEvent?.Invoke(_time, multiplier);
		}
		
		public void Reset()
		{
			_time = 0f;
			_finished = false;
		}
		
		private void CallStartUnityEvent(float arg0)
		{
			this.onStartedUnityEvent?.Invoke();
		}
		
		private void CallFinishUnityEvent(float arg0, float arg1)
		{
			this.onFinishedUnityEvent?.Invoke();
		}
		
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.IsWriting)
			{
				stream.SendNext(this.enabled);
				stream.SendNext(this._time);
				stream.SendNext(this.lifetime);
				stream.SendNext(this.progress);
				stream.SendNext(this.autoTick);
				stream.SendNext(this._finished);
			}
			else if (stream.IsReading)
			{
				// Values must be read in write order. The tick event is raised before _finished is
				// read, using the accelerator's multiplier, or 0 when there is no accelerator.
				this.enabled = (bool)stream.ReceiveNext();
				this._time = (float)stream.ReceiveNext();
				this.lifetime = (float)stream.ReceiveNext();
				this.progress = (float)stream.ReceiveNext();
				this.autoTick = (bool)stream.ReceiveNext();
				this.OnTickEvent?.Invoke(_time, progress, temporalAccelerator ? temporalAccelerator.GetMultiplier() : 0f);
				this._finished = (bool)stream.ReceiveNext();
			}
		}
	}
}
