/*
 * Records this object's position and rotation two seconds after Start; ResetStartingPosition moves
 * it back to that recorded pose.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StartingPosition : MonoBehaviour
{
    Vector3 startingPosition;
    Quaternion startingRotation;
    Rigidbody rb;
    float getPositionDelay = 2.0f;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(GetStartingPosition());
        rb = GetComponent<Rigidbody>();
    }

    private IEnumerator GetStartingPosition()
    {
        // Until this delay ends, the stored pose holds default values, so an earlier reset moves
        // the object to the origin.
        yield return new WaitForSeconds(getPositionDelay);
        startingPosition = this.transform.position;
        startingRotation = this.transform.rotation;
    }

    public void ResetStartingPosition()
    {
        this.transform.position = startingPosition;
        this.transform.rotation = startingRotation;
    }
}
