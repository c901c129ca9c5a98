/*
 * Lays out the serpentine course along the world Z axis from marker transforms. Each property pair
 * moves a left and a right marker together. updatePath takes the measured front and rear axle
 * positions and spaces three obstacles and the bottleneck at even intervals ahead of the front
 * axle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElleNix.PelraTec
{
    public class SerpantinePath : MonoBehaviour
    {
        /// <summary>
        /// updatePath uses the first three entries of this list.
        /// </summary>
        public List<Transform> m_StraightawayObstacles;
        public Transform m_frontAxleLeft;
        public Transform m_frontAxleRight;
        public Transform m_rearAxleLeft;
        public Transform m_rearAxleRight;
        public Transform m_bottleneckLeft;
        public Transform m_bottleneckRight;

        // Z-coordinate properties
        public float frontAxleZ
        {
            get => getCommonZ(m_frontAxleLeft, m_frontAxleRight);
            set
            {
                setZ(m_frontAxleLeft, value);
                setZ(m_frontAxleRight, value);
            }
        }

        public float rearAxleZ
        {
            get => getCommonZ(m_rearAxleLeft, m_rearAxleRight);
            set
            {
                setZ(m_rearAxleLeft, value);
                setZ(m_rearAxleRight, value);
            }
        }

        public float bottleneckZ
        {
            get => getCommonZ(m_bottleneckLeft, m_bottleneckRight);
            set
            {
                setZ(m_bottleneckLeft, value);
                setZ(m_bottleneckRight, value);
            }
        }

        // Helper to get the Z if both transforms agree
        private float getCommonZ(Transform left, Transform right)
        {
            // If either marker is missing, or the two Z values are not exactly equal, the result
            // is 0.
            if (left == null || right == null) return default;

            float zLeft = left.position.z;
            float zRight = right.position.z;

            return (zLeft == zRight) ? zLeft : default;
        }

        // Helper to update Z
        private void setZ(Transform t, float z)
        {
            if (t != null)
                t.position = new Vector3(t.position.x, t.position.y, z);
        }

        public void updatePath()
        {
            float fz = frontAxleZ;
            // The spacing is the axle gap plus 2.6. For front axle Z 10 and rear axle Z 6, delta
            // is 6.6, which puts the obstacles at 16.6, 23.2 and 29.8 and the bottleneck at 36.4.
            float delta = fz - rearAxleZ + 2.6f;

            setZ(m_StraightawayObstacles[0], fz + delta);
            setZ(m_StraightawayObstacles[1], fz + (2f * delta));
            setZ(m_StraightawayObstacles[2], fz + (3f * delta));
            bottleneckZ = fz + (4f * delta);
        } 

    }
}
