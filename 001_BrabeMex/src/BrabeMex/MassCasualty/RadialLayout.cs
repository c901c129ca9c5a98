using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.MassCasualty
{
    /// <summary>
    /// Lays the active children out on a circle of radius fDistance, evenly over the arc from
    /// MinAngle to MaxAngle (degrees), the first at StartAngle.
    /// </summary>
    public class RadialLayout : MonoBehaviour
    {
        public float fDistance = 100f;
        [Range(0f, 360f)] public float MinAngle = 0f;
        [Range(0f, 360f)] public float MaxAngle = 360f;
        [Range(0f, 360f)] public float StartAngle = 0f;

        public void CalculateRadial()
        {
            var children = new List<Transform>();
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf) { children.Add(child); }
            }
            if (children.Count == 0) { return; }

            float step = (MaxAngle - MinAngle) / children.Count;
            float angle = StartAngle;
            foreach (var child in children)
            {
                float rad = angle * Mathf.Deg2Rad;
                child.localPosition = new Vector3(Mathf.Cos(rad) * fDistance, Mathf.Sin(rad) * fDistance, 0f);
                angle += step;
            }
        }
    }
}
