/*
 * Spins its object every frame at RotationSpeed degrees per second. Start can roll each axis speed
 * within its range and flip the sign of each axis.
 */
using UnityEngine;

namespace ValriFen.Participle.Examples
{
    public class RotateRandom : MonoBehaviour
    {
        public bool randomSign = false;
        public bool randomXOnStart = false;
        public bool randomYOnStart = false;
        public bool randomZOnStart = false;
        public float xMin = 5.0f;
        public float xMax = 10.0f;
        public float yMin = 5.0f;
        public float yMax = 10.0f;
        public float zMin = 5.0f;
        public float zMax = 10.0f;
        public Vector3 RotationSpeed;
        public Space spaceSetting = Space.Self;

        private void Start()
        {
            if (randomXOnStart)
            {
                RotationSpeed.x = Random.Range(xMin, xMax);
            }

            if (randomYOnStart)
            {
                RotationSpeed.y = Random.Range(yMin, yMax);
            }

            if (randomZOnStart)
            {
                RotationSpeed.z = Random.Range(zMin, zMax);
            }

            if (randomSign)
            {
                // Each axis gets its own roll, so signs can differ per axis; an axis left at zero
                // stays zero.
                RotationSpeed.x *= RandomSign();
                RotationSpeed.y *= RandomSign();
                RotationSpeed.z *= RandomSign();
            }
        }

        private int RandomSign()
        {
            // Integer Range returns 0 or 1, so each sign is equally likely.
            if (Random.Range(0, 2) == 0)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        void LateUpdate()
        {
            // Scaled by deltaTime so the rate does not depend on frame rate: a y speed of 90 makes
            // a quarter turn per second, in the space set by spaceSetting.
            transform.Rotate(RotationSpeed.x * Time.deltaTime, RotationSpeed.y * Time.deltaTime, RotationSpeed.z * Time.deltaTime, spaceSetting);
        }
    }
}
