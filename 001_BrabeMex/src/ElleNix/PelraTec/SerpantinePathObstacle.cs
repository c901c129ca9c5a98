/*
 * Scores contact between the tractor and one course obstacle. A trigger entry starts a short
 * check, and a touch is logged if no physical collision has happened by then or when the tractor
 * leaves the trigger. A collision logs a hit. TractorControl turns these into penalties of 1 point
 * for a touch and 2 points for a hit.
 */
using System.Collections;
using UnityEngine;

namespace ElleNix.PelraTec
{
    public class SerpantinePathObstacle: MonoBehaviour
    {
        [SerializeField] string obstacleKey = "cysavo_tractor_obstacle_obstacle";
        [SerializeField] Collider LightTouch;
        [SerializeField] Collider Hit;
        /// <summary>
        /// Set by a collision. While it is set, a touch is no longer logged for the current pass.
        /// </summary>
        private bool hit = false;

        [SerializeField] private TractorControl tractor;

        /// <summary>
        /// Once set, these flags are not cleared here, so each obstacle logs at most one touch and
        /// one hit for as long as it exists.
        /// </summary>
        private bool touchLogged = false;
        private bool hitLogged = false;

        private bool isTractor(Collider c)
        {
            if (c.GetComponent<TractorControl>() != null) return true;
            if (c.GetComponent<TractorTrailerControl>() != null) return true;
            return false;
        }

        private void OnEnable()
        {
            if (tractor == null)
            {
                // Falls back to the first TractorControl in the scene when none is assigned in the
                // inspector.
                tractor = FindFirstObjectByType<TractorControl>();
            }
        }

        private void OnTriggerEnter(Collider c)
        {
            if (isTractor(c))
            {
                // A coroutine is started for each tractor or trailer collider that enters. The
                // touchLogged check inside it stops repeat logging.
                StartCoroutine(checkForHit());
            }
           
        }

        private void OnTriggerExit(Collider c)
        {
            if (isTractor(c))
            {
                if (!hit && !touchLogged)
                {
                    HandleTouch();
                }
            }
        }

        private void OnCollisionEnter(Collision c)
        {
            if (isTractor(c.collider))
            {
                hit = true;
                if (!hitLogged) HandleHit();
            }
        }

        private void OnCollisionExit(Collision c)
        {
            if (isTractor(c.collider))
            {
            }
        }

        private void HandleTouch()
        {
            tractor?.LogLightTouch(obstacleKey);
            touchLogged = true;
        }

        private void HandleHit()
        {
            tractor?.LogHit(obstacleKey);
            hitLogged = true;
        }

        private IEnumerator checkForHit()
        {
            // The 0.125 second grace lets a collision that follows the trigger entry register as a
            // hit, so the same contact is not also counted as a light touch.
            yield return new WaitForSeconds(.125f);
            if(!touchLogged && !hit)
            {
                HandleTouch();
            }
            yield return null;
        }


        public void ResetObject()
        {
            // Only the hit flag is cleared. A later collision can set it again, but because
            // hitLogged stays set it does not log a second hit.
            hit = false;
        }

    }
}
