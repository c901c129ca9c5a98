/*
 * Exposes Invoke so other code can fire the onInvoke UnityEvent set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Misc;

namespace BrabeMex.Crafting
{
    [DisallowMultipleComponent]
    public class CraftingFeedback : MonoBehaviour
    {
        [SerializeField] private UnityEvent onInvoke;

        public void Invoke()
        {
            onInvoke.Invoke();
        }
    }
}
