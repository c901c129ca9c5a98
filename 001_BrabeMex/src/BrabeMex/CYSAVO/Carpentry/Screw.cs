/*
 * Caches the object's Rigidbody and Grabbable in Awake for other components to use, next to a
 * driver bit reference that is assigned from outside.
 */
using UnityEngine;
using Autohand;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class Screw : MonoBehaviour
    {
        [HideInInspector] public DriverBit driverBit;

        [HideInInspector] public Rigidbody rb;
        [HideInInspector] public Grabbable grabbable;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            grabbable = GetComponent<Grabbable>();
        }
    }
}
