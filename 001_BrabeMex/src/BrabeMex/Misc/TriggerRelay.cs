/*
 * Passes trigger-enter events from this object on to a CraftingStation, but only while this object
 * is active in the hierarchy.
 */
using UnityEngine;
using BrabeMex.Crafting;

namespace BrabeMex.Misc
{
    public class TriggerRelay : MonoBehaviour
    {
        [SerializeField] private CraftingStation target;
        
        private void OnTriggerEnter(Collider other)
        {
            if (gameObject.activeInHierarchy)
            {
                target.OnTriggerEnter(other);
            }
        }
    }
}
