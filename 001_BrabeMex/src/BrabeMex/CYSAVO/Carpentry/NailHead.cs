/*
 * Checks whether a collider entering the nail head's trigger is tagged "HammerHead".
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class NailHead : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            other.CompareTag("HammerHead");
        }
    }
}
