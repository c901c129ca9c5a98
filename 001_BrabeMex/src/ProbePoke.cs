/*
 * Invokes OnPokedOne and deactivates this object when a collider tagged as the probe tip enters
 * its trigger.
 */
using UnityEngine;
using UnityEngine.Events;

public class ProbePoke : MonoBehaviour
{
    public UnityEvent OnPokedOne;
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag.Equals("Tools_Probe_Tip"))
        {
            OnPokedOne.Invoke();
            this.transform.gameObject.SetActive(false);
        }
    }
}
