/*
 * Holds one static Rigidbody reference shared program-wide; the setter routes through SetNewDrone,
 * which just stores it.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace CYSAVO.Drones
{
    public class WeatherLayers : MonoBehaviour
    {
        private static Rigidbody _drone;
        public static Rigidbody Drone
        {
            get => _drone;
            set => SetNewDrone(value);
        }
        private static void SetNewDrone(Rigidbody drone)
        {
            _drone = drone;
        }
    }
}
