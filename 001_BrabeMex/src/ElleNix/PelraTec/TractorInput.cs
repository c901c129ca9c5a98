/*
 * Feeds player input to TractorControl on every physics step. Throttle and brake come from two
 * input actions that are enabled only while the steering dial is grabbed and disabled once it is
 * let go. Steering comes from the dial's current value.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace ElleNix.PelraTec
{

    [RequireComponent(typeof(TractorControl))]
    public class TractorInput : MonoBehaviour
        
    {
        [SerializeField] InputAction accelerateAxis;
        [SerializeField] InputAction brakeAxis;
        [SerializeField] NewGrabbableDial wheel;

        TractorControl _tractor;
        public float Acceleration
        {
            get
            {
                return accelerateAxis.ReadValue<float>();
            }
        }

        public float Steering
        {
            get
            {
                // Maps the dial's value to steering from -1 to 1 when the value is between 0 and
                // 1. A value of 0.25 gives -0.5, and 0.5 gives straight ahead.
                return (wheel.GetCurrentValue() * 2) - 1;
            }
        }

        public float Braking
        {
            get
            {
                return brakeAxis.ReadValue<float>();
            }
        }


        public void Start()
        {
            _tractor = GetComponent<TractorControl>();
        }

        public void FixedUpdate()
        {
            // The actions are switched only when the grab state and the enabled state disagree, so
            // Enable and Disable are not called on every step.
            if(!accelerateAxis.enabled && wheel.IsGrabbed())
            {
                accelerateAxis.Enable();
                brakeAxis.Enable();
            } else if(accelerateAxis.enabled && !wheel.IsGrabbed())
            {
                accelerateAxis.Disable();
                brakeAxis.Disable();
            }

            // Input is sent on every physics step, even when the player is not driving.
            // TractorControl.SetInput decides whether to use it.
            _tractor?.SetInput(Acceleration, Steering, Braking);
        }

     }
}
