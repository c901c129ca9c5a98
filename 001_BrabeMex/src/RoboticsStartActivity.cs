/*
 * Raises OnPlayerNearby when an object tagged "Player" enters and OnPlayerLeft when it leaves. It
 * listens to both trigger and collision callbacks, so it reacts to a trigger collider or a solid
 * one.
 */
using UnityEngine;
using UnityEngine.Events;

public class RoboticsStartActivity : MonoBehaviour
{

    [SerializeField]
    private UnityEvent OnPlayerNearby;
    [SerializeField]
    private UnityEvent OnPlayerLeft;

    private void OnTriggerEnter(Collider other)
    {
        // The tag comparison is exact, so untagged or differently tagged colliders are ignored.
        if(other.tag == "Player")
        {
            OnPlayerNearby.Invoke();
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        if(other.gameObject.tag == "Player")
        {
            OnPlayerNearby.Invoke();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if(other.tag == "Player")
        {
            OnPlayerLeft.Invoke();
        }
    }
    
    private void OnCollisionExit(Collision other)
    {
        if(other.gameObject.tag == "Player")
        {
            OnPlayerLeft.Invoke();
        }
    }
}
