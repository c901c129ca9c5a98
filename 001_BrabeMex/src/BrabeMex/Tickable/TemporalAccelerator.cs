using UnityEngine;

namespace BrabeMex.Tickable
{
	/// <summary>
	/// Speeds up time for the networked tick handlers of the scene. While it runs (active and
	/// enabled) it ticks every auto-ticking handler with its multiplier each frame, in place of the
	/// handler's own x1 tick.
	/// </summary>
	public class TemporalAccelerator : MonoBehaviour
	{
		[Tooltip("How many times faster than real time the handlers run")]
		public float multiplier = 1f;

		private void OnEnable()
		{
			foreach (var handler in FindObjectsOfType<NetworkedTickHandler>())
			{
				handler.temporalAccelerator = this;
			}
		}

		private void Update()
		{
			foreach (var handler in FindObjectsOfType<NetworkedTickHandler>())
			{
				handler.temporalAccelerator = this;
				if (handler.autoTick) handler.ReceiveTick(multiplier);
			}
		}

		public bool IsRunning()
		{
			return isActiveAndEnabled;
		}

		/// <summary>
		/// The multiplier; with onlyWhileRunning, 1 while the accelerator is stopped.
		/// </summary>
		public float GetMultiplier(bool onlyWhileRunning = true)
		{
			return onlyWhileRunning && !IsRunning() ? 1f : multiplier;
		}
	}
}
