/*
 * Fires OnTrigger on every frame while two flags are both set: one marks that something is inside
 * the dispenser's zone, and the other marks that the trigger is pulled. Four public methods set
 * and clear these flags.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CYSAVO_HVAC
{
    public class SoapDispenser : MonoBehaviour
    {
        private bool isInTrigger = false;
        private bool pullTrigger = false;

        [SerializeField] private ModuleStepManager stepManager;
        [SerializeField] private UnityEvent OnTrigger;

        public void IsInTrigger()
        {
            isInTrigger = true;
        }

        public void IsNotInTrigger()
        {
            isInTrigger = false;
        }

        public void PullTrigger()
        {
            pullTrigger = true;
        }

        public void ReleaseTrigger()
        {
            pullTrigger = false;
        }

        private void Update()
        {
            if (isInTrigger)
            {
                if (pullTrigger)
                {
                    // This runs once per frame rather than once per pull, so holding the trigger
                    // inside the zone keeps invoking listeners.
                    OnTrigger.Invoke();
                }
            }
        }
    }
}
