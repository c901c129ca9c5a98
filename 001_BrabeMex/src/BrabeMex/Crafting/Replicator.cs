using UnityEngine;

namespace BrabeMex.Crafting
{
	/// <summary>
	/// Base of the lab's replicators (ReplicatorDebugRoom); no member of it is used by the code here.
	/// </summary>
	public class Replicator : MonoBehaviour
	{
	}
}
