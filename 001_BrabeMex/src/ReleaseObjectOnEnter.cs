/*
 * Any collider entering this trigger that carries a Grabbable is forced out of every hand holding
 * it and then destroyed.
 */
using UnityEngine;
using Autohand;

public class ReleaseObjectOnEnter : MonoBehaviour {

	private void Start() {
		
	}

	private void Update() {
		
	}

	private void OnTriggerEnter(Collider other) {
		Grabbable objectToRelease = other.GetComponent<Grabbable>();

		if(objectToRelease != null) {
			// Hands let go before the object is destroyed.
			objectToRelease.ForceHandsRelease();
			Destroy(objectToRelease.gameObject);
        }
	}
}
