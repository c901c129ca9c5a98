/*
 * Declares a Replicator subtype that adds no members of its own.
 */
namespace BrabeMex.Crafting 
{
	public class ReplicatorDebugRoom : Replicator 
	{
	}
}
