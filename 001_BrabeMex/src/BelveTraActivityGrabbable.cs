/*
 * Puts a grabbed object back under the parent it had at Start whenever a hand lets go of it.
 */
using Autohand;

using UnityEngine;

public class BelveTraActivityGrabbable : MonoBehaviour
{
	private Grabbable grabbable;
	private Transform cachedParent;

	private void Start ()
	{
		grabbable = GetComponent<Grabbable> ();
		grabbable.OnReleaseEvent += OnRelease;

		cachedParent = transform.parent;
	}

	private void OnRelease (Hand hand, Grabbable grabbable)
	{
		transform.parent = cachedParent;
	}
}
