/*
 * Returns an object to a spawn point, or to where it stood at Start when none is set, and stops
 * its motion.
 */
using UnityEngine;

public class MoveToTransform : MonoBehaviour
{
    public Transform spawnPoint;

    private Vector3 spawnPosition;
    private Quaternion spawnRotation;
    
    // Start is called before the first frame update
    void Start()
    {
        spawnPosition = this.transform.position;
        spawnRotation = this.transform.rotation;
    }

    public void MoveToPoint()
    {
        if (spawnPoint == null)
        {
            gameObject.transform.position = spawnPosition;
            gameObject.transform.rotation = spawnRotation;
        }
        else
        {
            gameObject.transform.position = spawnPoint.position;
            gameObject.transform.rotation = spawnPoint.rotation;
        }
        
        // Zeroing both velocities keeps the rigidbody from carrying its old motion away from the
        // new spot; the object needs a Rigidbody.
        gameObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        gameObject.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
    }
}
