/*
 * Moves a box when it enters a trigger, matched by the other object's name: palet, GrabBox or raf,
 * each with its own placement and event.
 */
using UnityEngine;
using UnityEngine.Events;

public class CobotBox : MonoBehaviour
{
    public UnityEvent onPalet, onRaf;
    [SerializeField]
    private Transform rafPos;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "palet")
        {
            onPalet.Invoke();
            gameObject.GetComponent<Autohand.Grabbable>().ForceHandsRelease();
            gameObject.transform.rotation = Quaternion.identity;
            // The box is placed on the pallet's first child, so the pallet must have one.
            var pos = other.gameObject.transform.GetChild(0).transform.position; 
            gameObject.transform.position = pos;
        }
        if (other.gameObject.name == "GrabBox")
        {
            gameObject.transform.parent = other.gameObject.transform;
            gameObject.GetComponent<Rigidbody>().useGravity = false;
        }
        if (other.gameObject.name == "raf")
        {
            onRaf.Invoke();
            // Turning off the collider and making the body kinematic keep further triggers and
            // physics from moving it off rafPos.
            gameObject.GetComponent<BoxCollider>().enabled = false;
            gameObject.transform.parent = null;
            gameObject.GetComponent<Rigidbody>().isKinematic = true;
            gameObject.transform.position = rafPos.position;
            gameObject.transform.rotation = rafPos.rotation;
        }
    }
}
