/*
 * Tracks a well rope. Each frame the capsule's height is set to half the distance between the two
 * ends, and while the dynamic end is non-kinematic its vertical movement is added to a running
 * length. A move that would take that length below zero is undone by restoring the last accepted
 * height.
 */
using Autohand;
using UnityEngine;

public class AgricultureWell : MonoBehaviour
{
    [SerializeField]
    private Transform dynamicEnd, staticEnd;

    [SerializeField]
    private CapsuleCollider capsuleCollider;
    
    private Grabbable grab;

    private float lastPos;

    /// <summary>
    /// Starts at zero and is never set from the distance, so the running total of accepted moves
    /// cannot go negative.
    /// </summary>
    private float currentLength;
    
    private void Awake()
    {
        grab = dynamicEnd.GetComponent<Grabbable>();
        lastPos = dynamicEnd.position.y;
    }
    
    // Update is called once per frame
    void Update()
    {
        capsuleCollider.height = Vector3.Distance(dynamicEnd.position, staticEnd.position) * .5f;
        if (!grab.body.isKinematic)
        {
            var _delta = dynamicEnd.position.y - lastPos;
            if(_delta != 0)
            {
                if (currentLength + _delta >= 0)
                {
                    dynamicEnd.position += new Vector3(0, _delta, 0);
                    currentLength += _delta;
                    lastPos = dynamicEnd.position.y;
                }
                else
                {
                    dynamicEnd.transform.position = new Vector3(dynamicEnd.transform.position.x, lastPos,dynamicEnd.transform.position.z);
                }
            }
        }
    }
}
