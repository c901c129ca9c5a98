/*
 * Runs a course through ObstacleRings in list order, listening to one ring at a time.
 * TrackNextRing unsubscribes from the current ring, advances _ringIndex and skips null entries. It
 * then subscribes to the next ring, enables it and raises NextRingActivate with its transform.
 * When that ring fires, it is deactivated if DeactivateOnTrigger is set, and TrackNextRing runs
 * again. Passing the last ring raises endCourse and, with loop set, wraps to the first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CYSAVO.Drones
{
    public class RingCourse : MonoBehaviour
    {
        [Tooltip("List containing the ordered list of rings in a course.")]
        [SerializeField] public List<ObstacleRing> ObstacleRings;

        public bool loop = false;

        public bool DeactivateOnTrigger = true;
        public bool StartDisabled = true;

        public UnityEvent<Transform> NextRingActivate;

        public UnityEvent endCourse;

        /// <summary>
        /// -1 means no ring is tracked yet, so the first advance lands on index 0.
        /// </summary>
        int _ringIndex = -1;

        void Start()
        {
            if (StartDisabled)
            {
                foreach (ObstacleRing ring in ObstacleRings)
                {
                    ring?.gameObject.SetActive(false);
                }
            }
            TrackNextRing(0);
        }

        void TrackNextRing(int _depth = 0)
        {
            if (ObstacleRings.Count == 0) return;
            // Bounds recursion over null entries, so a looping list of only nulls stops after
            // Count+1 calls.
            if (_depth > ObstacleRings.Count)
            {
                return;
            }
            if (_ringIndex != -1 && ObstacleRings[_ringIndex] != null)
            {
                ObstacleRings[_ringIndex].OnRingTriggeredEvent -= RingCourse_OnRingTriggeredEvent;
            }
            _ringIndex++;
            if (_ringIndex >= ObstacleRings.Count)
            {
                ReachedEnd();
                // Without loop, _ringIndex stays past the end and no ring is subscribed.
                if (!loop) return;
                _ringIndex = 0;
            }
            // A null entry is skipped by recursing with a deeper _depth.
            if (ObstacleRings[_ringIndex] == null)
            {
                TrackNextRing(_depth + 1);
                return;
            }
            ObstacleRings[_ringIndex].OnRingTriggeredEvent += RingCourse_OnRingTriggeredEvent;
            ObstacleRings[_ringIndex].gameObject.SetActive(true);
            NextRingActivate?.Invoke(ObstacleRings[_ringIndex].transform);
        }

        private void RingCourse_OnRingTriggeredEvent()
        {
            var oldRing = ObstacleRings[_ringIndex];

            if (DeactivateOnTrigger) oldRing.gameObject.SetActive(false);

            TrackNextRing(0);
        }

        void ReachedEnd()
        {
            Debug.Log("Reached End");
            endCourse.Invoke();
        }

    }
}
