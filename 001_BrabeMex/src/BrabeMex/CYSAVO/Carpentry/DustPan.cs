/*
 * Dust pan component with a Clean method that takes a collider.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class DustPan : MonoBehaviour
    {
        public void Clean(Collider collider)
        {
        }
    }
}
