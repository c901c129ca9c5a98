/*
 * Asset holding a vehicle's engine clips and its steering, motor and braking values. It also holds
 * shared runtime state: the driving and engine flags and the gear. Setting GearShift raises
 * GearShiftChange on every assignment, even when the value is unchanged. Reset returns the gear to
 * Park through the same setter.
 */
using UnityEngine;
using SolreTix;
using TMPro;

namespace ElleNix
{
    [CreateAssetMenu(menuName = "Vehicle Controller")]
    public class VehicleController : ScriptableObject
    {
        [SerializeField] AudioClip _EngineStart;
        public AudioClip EngineStart { get => _EngineStart; }


        [SerializeField] AudioClip _EngineIdle;
        public AudioClip EngineIdle { get => _EngineIdle; }


        [SerializeField] AudioClip _EngineStop;
        public AudioClip EngineStop { get => _EngineStop; }

        [SerializeField] float _MaxSteerAngle = 45f;
        public float MaxSteerAngle { get => _MaxSteerAngle; }

        [SerializeField] float _MotorForce = 5f;
        public float MotorForce { get => _MotorForce; }

        [SerializeField] float _BrakingForce = 5f;
        public float BrakingForce { get => _BrakingForce; }


        public bool IsDriving;
        public bool IsEngineOn;
        /// <summary>
        /// Assigning this field directly would skip GearShiftChange, so change the gear through
        /// GearShift.
        /// </summary>
        private GearState _gearShift = GearState.Park;
        [System.Serializable]
        public enum GearState {Park, Neutral, Drive, Reverse };
        public event System.Action GearShiftChange;
        public GearState GearShift {
            get { return _gearShift; }
            set { _gearShift = value; GearShiftChange?.Invoke(); }
        }

        public void Reset(){
            GearShift = GearState.Park;
        }

    }
}     
