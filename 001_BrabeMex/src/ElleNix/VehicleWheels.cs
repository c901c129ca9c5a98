/*
 * Wraps WheelColliders for vehicle code. Each VehicleWheel forwards steering, torque and friction
 * to its collider. On every physics step it copies the collider's world pose onto its own
 * transform and sets both friction stiffnesses from the static friction of the ground it touches.
 * VehicleWheels is a serializable list that sends one steer, motor or brake value to every wheel
 * it holds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElleNix
{
    public class VehicleWheel : MonoBehaviour
    {
        [SerializeField] WheelCollider wheelCollider; // Wheel collider.

        public float steerAngle { get => wheelCollider.steerAngle ;
            set =>   wheelCollider.steerAngle = value;
        }

        public float motorTorque {
          get => wheelCollider.motorTorque;
            set => wheelCollider.motorTorque = value;
        }

        public float brakeTorque {
            get => wheelCollider.brakeTorque;
            set => wheelCollider.brakeTorque = value;
        }

        public WheelFrictionCurve forwardFriction {
            set {
                wheelCollider.forwardFriction = value;
            }
            get {
                return wheelCollider.forwardFriction;
            }
        }
        
          public WheelFrictionCurve sidewaysFriction {
            set {
                wheelCollider.sidewaysFriction = value;
            }
            get {
                return wheelCollider.sidewaysFriction;
            }
        }

        public float staticFriction {
            set
            {
                // WheelFrictionCurve is a struct, so each curve is copied, edited and assigned
                // back. Editing a getter's result alone would not reach the collider.
                var f = forwardFriction;
                var s = sidewaysFriction;
                // Only stiffness changes; the rest of each curve is kept as it was.
                f.stiffness = s.stiffness = value;

                forwardFriction = f;
                sidewaysFriction = s;

            }
        }

        void FixedUpdate()
        {

            UpdatePose();
            FrictionUpdate();
        }

        public void UpdatePose()
        {
            if (wheelCollider == null)
                return;

            Vector3 pos;
            Quaternion rot;

            wheelCollider.GetWorldPose(out pos, out rot);

            // Writing the pose straight onto this transform makes the wheel follow the suspension
            // travel and spin simulated by the collider.
            transform.position = pos;
            transform.rotation = rot;
            
        }


        /// <summary>
        /// Update the friction based on the ground type
        /// </summary>
        public void FrictionUpdate()
        {

            if (wheelCollider == null)
                return;

            WheelHit hit;
            if (wheelCollider.GetGroundHit(out hit))
            {
                // Both stiffnesses take the ground collider's static friction, so a surface with
                // 0.6 gives both curves a stiffness of 0.6.
                staticFriction = hit.collider.material.staticFriction;
            }
        }
    }

    [System.Serializable]
    public class VehicleWheels
    {
    [SerializeField] List<VehicleWheel> _wheels;

        public float steerAngle { 
            set
            {
                foreach (var item in _wheels)
                {
                    item.steerAngle = value;
                }
            }
        }
        public float motorTorque { 
            set
            {
                foreach (var item in _wheels)
                {
                    item.motorTorque = value;
                }
            }
        }
        public float brakeTorque { 
            set
            {
                foreach (var item in _wheels)
                {
                    item.brakeTorque = value;
                }
            }
        }
    }
}
