/*
 * Freezes a dropped object when it enters a trigger whose rigidbody is tagged "replicator", by
 * making its own rigidbody kinematic; objects held over the network are skipped.
 */
using UnityEngine;
using BrabeMex.Misc;

namespace BrabeMex.Experiments
{
	public class ReplicatedObjectGravityBypass : MonoBehaviour
	{
		private Rigidbody _rigidBody;
		private GrabbableNetworkController _grabbable;

		private void Awake()
		{
			_rigidBody = GetComponent<Rigidbody>();
			_grabbable = GetComponent<GrabbableNetworkController>();
		}

		private void OnTriggerEnter(Collider other)
		{
			if (_grabbable.IsHeldNetworked) return;

			if (!_rigidBody || _rigidBody.isKinematic || !other.attachedRigidbody) return;

			if (!other.attachedRigidbody.gameObject.IsTaggedAs("replicator")) return;

			_rigidBody.isKinematic = true;
		}
	}
}
