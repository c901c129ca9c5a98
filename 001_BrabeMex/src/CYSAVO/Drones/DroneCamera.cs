using UnityEngine;

namespace CYSAVO.Drones {
	/// <summary>
	/// Manages camera-movement inputs for drones.
	/// </summary>
	public class DroneCamera : MonoBehaviour {

		/// <summary>
		/// Set by Awake; stays null until a DroneCamera has woken.
		/// </summary>
		public static DroneCamera MainDroneCamera;

		/// <summary>
		/// Defines the sensitivity of camera lateral movement.
		/// </summary>
		[SerializeField, Tooltip("Sensitivity of camera lateral movement.")]
		protected static float SensitivityX = 1.0f;

		/// <summary>
		/// Defines the sensitivity of camera vertical movement.
		/// </summary>
		[SerializeField, Tooltip("Sensitivity of camera vertical movement.")]
		protected static float SensitivityY = 1.0f;

		void Awake() {
			// The first instance to wake becomes the shared one; later instances leave it
			// unchanged while it lives.
			if (MainDroneCamera == null) {
				MainDroneCamera = this;
			}
		}
	}
}
