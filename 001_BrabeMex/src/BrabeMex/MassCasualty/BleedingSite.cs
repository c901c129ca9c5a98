/*
 * Marks an object as a bleeding site and links it to its Bleeding.
 */
using UnityEngine;

namespace BrabeMex.MassCasualty
{
    public class BleedingSite : MonoBehaviour
    {
        public Bleeding bleeding;
    }
}
