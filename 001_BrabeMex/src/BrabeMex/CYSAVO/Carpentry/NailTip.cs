/*
 * Checks whether a collider entering the nail tip's trigger is tagged "HammerTail".
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class NailTip : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            other.CompareTag("HammerTail");
        }
    }
}
