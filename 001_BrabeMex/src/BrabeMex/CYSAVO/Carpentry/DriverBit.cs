/*
 * Bit that carries a screw. Awake links the screw back to this bit, and the remaining methods hide
 * or show that screw object.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class DriverBit : PowerdrillBit
    {
        [SerializeField] private Pool screwPool;
        public Screw screw;

        public DalmebexPlacePoint screwPlacePoint;

        private void Awake()
        {
            screw.driverBit = this;
        }

        /// <summary>
        /// Ignores the rigidbody argument; the overload lets events that pass a rigidbody hide the
        /// screw.
        /// </summary>
        public void RemoveScrew(Rigidbody rb)
        {
            RemoveScrew();
        }

        public void RemoveScrew()
        {
            // A null screw makes the call do nothing.
            if (screw == null) return;
            screw.gameObject.SetActive(false);
        }

        public void SetNewScrew()
        {
            screw.gameObject.SetActive(true); 
        }
    }
}
