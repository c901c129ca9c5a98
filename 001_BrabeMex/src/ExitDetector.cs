/*
 * When the ObjectRespawner's current spawned object leaves this trigger, the master client waits a
 * fixed delay and then asks the respawner to spawn a new object. isWaiting blocks further triggers
 * during the delay, so one exit leads to at most one request.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExitDetector : MonoBehaviour
{
    private float spawnDelay = 2f;

    [SerializeField]
    private ObjectRespawner objectRespawner;

    private bool isWaiting;

    private WaitForSeconds spawnDelayTime;

    private void Start()
    {
        spawnDelayTime = new WaitForSeconds(spawnDelay);
    }

    private void OnTriggerExit(Collider other)
    {
        Debug.LogError("Current Spawned Obj: " + objectRespawner.currentSpawnedObject?.ToString() + " " + isWaiting);

        // Only the master reacts, and only to the rigidbody of the current spawned object, when it
        // is not in spawnedObjects and no respawn is already pending.
        if (PhotonNetwork.IsMasterClient && !objectRespawner.spawnedObjects.Contains(other.attachedRigidbody.gameObject) && other.attachedRigidbody.gameObject == objectRespawner.currentSpawnedObject && !isWaiting)
        {
            Debug.LogError("Triggered by " + other);
            StartCoroutine(SpawnCoroutine());
        }
    }

    private IEnumerator SpawnCoroutine()
    {
        // The view is taken before the field may be cleared below and before the delay.
        var view = objectRespawner.currentSpawnedObject.GetComponent<PhotonView>();

        // set it so the respawner doesnt get stuck because previously spawned object doesnt exist anymore
        if (!PhotonNetwork.IsMasterClient)
            objectRespawner.currentSpawnedObject = null;

        isWaiting = true;

        // spawnDelay is 2 seconds. This WaitForSeconds is built once in Start and reused.
        yield return spawnDelayTime;

        // Only the client that owns the exiting object's view sends the spawn request.
        if (view.IsMine)
        {
            objectRespawner.RPCSpawnObject();
        }

        isWaiting = false;
        yield return null;
    }
}
