using UnityEngine;

namespace PlayerInteracting.Hands
{
    /// <summary>
    /// The link between the local Autohand player rig and the network player's hands, named by the
    /// rig linker's alias (AutoHandNetworkPlayerRigLinker); no file calls a member of it.
    /// </summary>
    public class AutohandPlayerRigLink : MonoBehaviour
    {
    }
}
