/*
 * Drives a cake that bakes only while hot enough. Each frame, the cake switches its networked tick
 * handler on or off by comparing the networked temperature with bakingTemp. It also matches the
 * steam particle speed to the tick handler's temporal accelerator. The tick start and finish
 * callbacks write lab report entries and raise the two UnityEvents. Photon serialization mirrors
 * the component's enabled flag, the active states of the three stage objects and whether the steam
 * is playing.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using BrabeMex.Temperature;
using BrabeMex.Tickable;
using Button = PushablePhysicalButton;

namespace BrabeMex.Experiments
{
	/// <summary>
	/// Both handlers are required because Awake fetches them with GetComponent and Update uses them
	/// every frame without null checks.
	/// </summary>
	[RequireComponent(typeof(NetworkedTempHandler))]
	[RequireComponent(typeof(NetworkedTickHandler))]
	public class BakeableCake : MonoBehaviourPun, global::Tickable.ITickReceiver, IPunObservable
	{
		[SerializeField] private ParticleSystem steam;
		[SerializeField]
		private float bakingTemp = 175.0f;
        
		[SerializeField] private GameObject batter;
		[SerializeField] private GameObject inprog;
		[SerializeField] private GameObject baked;
        
		public UnityEngine.Events.UnityEvent onStartedBaking;
		public UnityEngine.Events.UnityEvent onFinishedBaking;

        
        
        
		private NetworkedTempHandler _temp;
		private NetworkedTickHandler _tick;

		private void Awake()
		{
			_temp = GetComponent<NetworkedTempHandler>();
			_tick = GetComponent<NetworkedTickHandler>();
		}

		private void Update()
		{
			if (!enabled) return;
			// Re-evaluated every frame, so the handler can flip back and forth; with the default
			// 175, a reading of 174.9 switches it off and 175.0 switches it on.
			_tick.enabled = _temp.GetTemperature() >= bakingTemp;
			ParticleSystem.MainModule module = steam.main;
			// With no accelerator assigned, the steam runs at normal speed 1; otherwise it uses
			// the accelerator's multiplier.
			module.simulationSpeed = _tick.temporalAccelerator ? _tick.temporalAccelerator.GetMultiplier(false) : 1;
			
		}
        

		public void OnTick(float time, float progress, float multiplier)
		{
			// Do nothing for now
		}

		public void OnStart(float multiplier)
		{
			LabReport.Instance.AddWithTimeStamp("Started baking");
			onStartedBaking?.Invoke();
            
		}
		public void OnFinished(float time, float multiplier)
		{
			LabReport.Instance.AddWithTimeStamp("Finished baking cake");
			onFinishedBaking?.Invoke();
		}

		/// <summary>
		/// The reader takes values in the order the writer sends them: enabled, batter, inprog,
		/// baked, steam.
		/// </summary>
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.IsWriting)
			{
				stream.SendNext(enabled);
				stream.SendNext(batter.activeSelf);
				stream.SendNext(inprog.activeSelf);
				stream.SendNext(baked.activeSelf);
				stream.SendNext(steam.isPlaying);
			}
			else if (stream.IsReading)
			{
				bool newState = (bool)stream.ReceiveNext();
				if (newState != enabled) enabled = newState;
				newState = (bool)stream.ReceiveNext();
				if (newState != batter.activeSelf) batter.SetActive(newState);
				newState = (bool)stream.ReceiveNext();
				if (newState != inprog.activeSelf) inprog.SetActive(newState);
				newState = (bool)stream.ReceiveNext();
				if (newState != baked.activeSelf) baked.SetActive(newState);
				newState = (bool)stream.ReceiveNext();
				// Checking the current playing state first means each received update does not
				// call Play or Stop again.
				if (newState)
				{
					if (!steam.isPlaying) steam.Play();
				}
				else
				{
					if (steam.isPlaying) steam.Stop();
				}
                
			}
		}
	}
}
