/*
 * Lets a forceps tip hold one object at a time: a trigger contact with a Forceps_Grabbable-tagged
 * collider while nothing is held records it, raises OnGrabbed and joins its rigidbody through
 * FixedJointGrab. RemoveChild drops the joint, clears the held flag and raises OnReleased before
 * clearing the reference, so listeners can still read the object.
 */
using UnityEngine;
using UnityEngine.Events;


public class ForcepsGrab : MonoBehaviour
{
    public bool grabbed;

    public UnityEvent OnGrabbed;
    public UnityEvent OnReleased;
    public GameObject currGrabbedObject;
    public GameObject prevGrabbedObject;

    [SerializeField]
    FixedJointGrab jointGrab;

    private void Start()
    {
        // Starts as this object and afterwards keeps the last grabbed object, even after release.
        prevGrabbedObject = gameObject;
    }

    private void OnTriggerEnter(Collider other)
    {
        AddChild(other);
    }

    public void AddChild(Collider col)
    {
        if (col == null) return;

        if (col.tag.Equals("Forceps_Grabbable") && !grabbed)
        {
            currGrabbedObject = col.gameObject;
            prevGrabbedObject = currGrabbedObject;
            OnGrabbed.Invoke();

            jointGrab.AddJoint(currGrabbedObject.GetComponent<Rigidbody>());
            currGrabbedObject.GetComponent<Rigidbody>().isKinematic = false;

            grabbed = true;
        }
    }

    public void RemoveChild()
    {
        if (currGrabbedObject != null)
        {
            currGrabbedObject.GetComponent<Rigidbody>().isKinematic = false;
        }
        jointGrab.RemoveJoint();
        grabbed = false;
        OnReleased.Invoke();
        currGrabbedObject = null;
    }

    public GameObject GetGrabbedObject()
    {
        return currGrabbedObject;
    }


}
