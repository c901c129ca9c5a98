using UnityEngine;

namespace PlayerInteracting.Hands
{
    /// <summary>
    /// Marks the Autohand player rig that a network player's hands link to; the rig linker names it.
    /// </summary>
    public class AutohandPlayerRigLink : MonoBehaviour
    {
    }
}
