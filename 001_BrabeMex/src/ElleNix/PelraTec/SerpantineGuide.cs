/*
 * Keeps an ordered list of colliders and an index into it. ActivePoint returns the current
 * collider, and NextPoint moves the index forward by one before returning the new current
 * collider.
 */
using System.Collections.Generic;
using UnityEngine;


namespace ElleNix.PelraTec
{
    public class SerpantineGuide : MonoBehaviour
    {
        [SerializeField] private List<Collider> guidePoints;
        private int _activePoint;

        private void Start()
        {
            // Start sets the index back to the first guide point. Only NextPoint changes it after
            // that.
            _activePoint = 0;
        }

        public Collider ActivePoint => guidePoints[_activePoint];

        public Collider NextPoint()
        {
            return guidePoints[++_activePoint];
        }
    }
}
