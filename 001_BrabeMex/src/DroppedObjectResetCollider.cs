/*
 * Puts this object back at spawnPoint, or at the pose recorded in Start when none is set, once it
 * collides with an object tagged TeleportGround. It then clears its Rigidbody's velocities and
 * optionally makes it kinematic.
 */
using UnityEngine;

public class DroppedObjectResetCollider : MonoBehaviour {

	public Transform spawnPoint;
	public bool makeKinematic;
	Vector3 spawnPosition;
	Quaternion spawnRotation;

	void Start() {
		spawnPosition = transform.position;
		spawnRotation = transform.rotation;
	}
	
	/// <summary>
	/// Needs non-trigger colliders, since Unity sends OnCollisionEnter only for physical contacts.
	/// </summary>
	void OnCollisionEnter(Collision collision) {
		if (collision.gameObject.tag == "TeleportGround") {
			
			if (spawnPoint == null) {	
				gameObject.transform.position = spawnPosition;
				gameObject.transform.rotation = spawnRotation;
			}

			else {	
			gameObject.transform.position = spawnPoint.position;
			gameObject.transform.rotation = spawnPoint.rotation;
			}
			
			
			gameObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			gameObject.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
			
			if (makeKinematic) {
			gameObject.GetComponent<Rigidbody>().isKinematic = true;
			}
	}
	
	}
	
}
