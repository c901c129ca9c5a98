using System.Collections.Generic;

/// <summary>
/// The networked grabbables whose ownership is in play: each enabled GrabbableNetworkController
/// registers itself and unregisters when disabled.
/// </summary>
public static class ObjectOwnershipGuard
{
    static readonly HashSet<GrabbableNetworkController> registered = new HashSet<GrabbableNetworkController>();

    public static void Register(GrabbableNetworkController controller) => registered.Add(controller);

    public static void Unregister(GrabbableNetworkController controller) => registered.Remove(controller);
}
