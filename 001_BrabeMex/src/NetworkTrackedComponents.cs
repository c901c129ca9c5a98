using UnityEngine;

/// <summary>
/// A simple class used to hold components so that they can be accessed and adjusted
/// upon being instantiated. NetworkAvatarController caches a reference to this component.
/// </summary>
public class NetworkTrackedComponents : MonoBehaviour
{
	public Transform head;
	public Transform lHand;
	public Transform rHand;
	public Transform jawBone;
	public Transform neckBone;
	public Transform rightIKTarget;
	public Transform leftIKTarget;
}
