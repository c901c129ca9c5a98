using UnityEngine;
using System;

namespace VXRL.Audio
{
    public class SimpleAmbient : MonoBehaviour
    {
        private AudioSource _source;
        private Transform _cameraTransform;

        public float CenterRadius = 20f;
        public float MaxDistance = 500f;

        void Awake()
        {
            _source = GetComponent<AudioSource>();
            _cameraTransform = Camera.main.transform;
        }

        void Update()
        {
            float pan = PanMagnitude();
            float pan_lr = PanLR(pan);
            _source.panStereo = pan_lr;
        }

        float PanMagnitude()
        {
            // Distance beyond CenterRadius; inside that radius the sound stays centred.
            float pan = (_cameraTransform.position - transform.position).magnitude - CenterRadius;
            if (pan <= 0f) return 0f;
            // This equals pan / MaxDistance, e.g. at 270 units with radius 20 and max 500: 250 /
            // 500 = 0.5; it reaches 1 from 520 units on.
            pan = 1.0f - ((MaxDistance - pan) / MaxDistance);
            if (pan >= 1.0f) pan = 1.0f;
            return pan;
        }

        float PanLR(float pan)
        {
            // angle between camera (x,z) and audio source (x,z) 4X [-1,1]
            // lerp to 0 by angle diff to UP vector

            Vector3 toSource = transform.position - _cameraTransform.position;
            Vector3 cameraRight = _cameraTransform.right;
            // With y kept non-negative the right-to-up angle stays within 0..90.
            cameraRight.y = Mathf.Abs(cameraRight.y);

            toSource.y = 0f; // Flatten Y to project onto horizontal plane
            Vector3 cameraForward = _cameraTransform.forward;
            cameraForward.y = 0f;

            // Get signed angle between camera forward and toSource around the camera's up
            float angle = Vector3.SignedAngle(cameraForward, toSource, _cameraTransform.up);

            // Convert angle from [-180, 180] to [-0.5, 0.5]
            float initialPan = angle / 360.0f;

            float rightToUpAngle = Vector3.Angle(cameraRight, Vector3.up); // 0 to 90
            float pitchInfluence = rightToUpAngle / 90.0f;
            // Scales ±90° to ±1; sources further round fold back, e.g. 135° gives 1.5, reflected
            // to 0.5, and straight behind gives 0.
            initialPan *= 4f;

            // Wrap back into [-1, 1] by bouncing off extremes
            if (initialPan < -1f)
            {
                initialPan = -1f - (initialPan + 1f); // reflect back above -1
            }
            else if (initialPan > 1f)
            {
                initialPan = 1f - (initialPan - 1f);  // reflect back below 1
            }

            // A level right axis keeps the full pan; as it tilts toward vertical the pan fades to
            // 0.
            initialPan = Mathf.Lerp(initialPan, 0, 1f - pitchInfluence);

            // add pan
            initialPan = Mathf.Lerp(initialPan, 0, 1f - pan);

            return initialPan;
        }
    }
}
