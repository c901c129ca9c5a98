/*
 * Shows and carries out mount or dismount for one handle. Each instance is set to act as either a
 * mount or a dismount point. Hovering enables its text and button only when that action is
 * currently allowed: mounting while not driving, and dismounting while driving with the engine
 * off. A click passes the configured correctness flag to TractorControl and hides the prompt
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ElleNix.PelraTec
{
    public class TractorHandleMount : MonoBehaviour
    { 
        [SerializeField] bool IsDismount;
        /// <summary>
        /// Passed on to scoring. A false value makes the mount or dismount count as a penalty in
        /// TractorScoring.
        /// </summary>
        [SerializeField] bool IsCorrect = true;

        [SerializeField] Transform DismountTarget;
        [SerializeField] GameObject Text;
        [SerializeField] Button Button;

        [SerializeField] TractorControl tractor;

        public void HandleOver()
        {
            if (CanHover())
            {
                Text?.SetActive(true);
                Button.interactable = true;
            }
        }

        private bool CanDismount()
        {
            if(!IsDismount) return false;
            // Dismounting requires the engine to be off, which in turn means the tractor was in
            // Park when it was stopped.
            return tractor.IsDriving && !tractor.IsEngineOn;
        }

        private bool CanMount()
        {
            if(IsDismount) return false;
            return !tractor.IsDriving;
        }

        private bool CanHover()
        {
            return CanMount() || CanDismount();
        }

        public void HandleOut(){
            Text?.SetActive(false);
            Button.interactable = false;
        }

        public void HandleClick()
        {
            if(IsDismount)
            {
                // The click does not check CanHover again, so the button's interactable state is
                // what limits when this runs.
                tractor.MountDown(DismountTarget, IsCorrect);
            } else
            {
                tractor.MountUp(IsCorrect);
            }
            HandleOut();
        }


    }
}
