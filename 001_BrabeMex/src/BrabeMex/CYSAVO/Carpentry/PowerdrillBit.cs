/*
 * Holds the Powerdrill that a bit belongs to, set and read through a plain setter and getter.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class PowerdrillBit : MonoBehaviour
    {
        [SerializeField] protected Powerdrill drill;

        public void SetPowerdrill(Powerdrill _powerdrill)
        {
            drill = _powerdrill;
        }

        public Powerdrill GetPowerdrill()
        {
            return drill;
        }
    }
}
