/*
 * Callback that receives the NetworkedGrabbableSource an object was grabbed from.
 */
using BrabeMex.Experiments;

public interface ISourceGrabbable
{
    void OnGrabbedFromSource(NetworkedGrabbableSource source);
}
