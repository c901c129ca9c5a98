/*
 * Returns this object to its spawn pose when it enters a trigger tagged TeleportGround. It goes to
 * spawnPoint if one is set, otherwise to the position and rotation recorded in Start, and its
 * Rigidbody is then stopped and optionally made kinematic.
 */
using UnityEngine;

public class DroppedObjectReset : MonoBehaviour {

	public Transform spawnPoint;
	public bool makeKinematic;
	Vector3 spawnPosition;
	Quaternion spawnRotation;

	void Start() {
		spawnPosition = transform.position;
		spawnRotation = transform.rotation;
	}
	
	void OnTriggerEnter(Collider other) {
		if (other.tag == "TeleportGround") {
			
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
