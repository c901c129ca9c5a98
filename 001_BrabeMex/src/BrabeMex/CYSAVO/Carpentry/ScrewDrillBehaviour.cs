/*
 * Copies a drill spinner's rotation onto this object on each DoScrew call. It keeps the Rigidbody
 * kinematic from entering a screw area until exiting it.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class ScrewDrillBehaviour : MonoBehaviour
    {
        private Rigidbody rb;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
        }

        public void DoScrew(Powerdrill powerdrill)
        {
            transform.rotation = powerdrill.spinner.transform.rotation;
        }

        public void EnterScrewArea()
        {
            rb.isKinematic = true;
        }

        public void ExitScrewArea()
        {
            rb.isKinematic = false;
        }
    }
}
