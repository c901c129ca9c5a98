/*
 * Rotates this object about its local axes each frame from two static input vectors that other
 * code writes. The pitch, yaw and roll flags, set directly or through the setters, choose which
 * axes respond.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace CYSAVO.Drones
{
    public class SpinnerSphere : MonoBehaviour
    {
        [SerializeField] private PlayerInput PlayerInputs;
        private InputAction _lateralMoveAction;
        private InputAction _verticalAndTurnMoveAction;
        public bool pitch;
        public bool yaw;
        public bool roll;
        public bool throttle;
        public float speed = 1f;
        /// <summary>
        /// Static, so every SpinnerSphere reads the same input values.
        /// </summary>
        public static Vector2 LateralVector;
        public static Vector2 VerticalTurnVector;
        // Start is called before the first frame update
        void Start()
        {
                                                   
        }

        public void SetPitch(bool doesPitch)
        {
            pitch = doesPitch;
        }

        public void SetYaw(bool doesYaw)
        {
            yaw = doesYaw;
        }

        public void SetRoll(bool doesRoll)
        {
            roll = doesRoll;
        }
        // Update is called once per frame
        void Update()
        {
            Vector3 rotation = Vector3.zero;
            // Lateral y pitches about x, turn x yaws about y, and lateral x rolls about z with its
            // sign flipped. With speed 1 and LateralVector (0.5,0), rolling turns the object -0.5
            // degrees per frame.
            if(pitch) rotation.x += LateralVector.y;
            if(yaw) rotation.y += VerticalTurnVector.x;
            if(roll) rotation.z -= LateralVector.x;
            // Applied per frame, not scaled by deltaTime.
            rotation *= speed;
            transform.Rotate(rotation, Space.Self);
        }
    }
}
