/*
 * Invokes OnPokedOne and deactivates this object the first time a collider tagged as the forceps
 * tip enters its trigger.
 */
using UnityEngine;
using UnityEngine.Events;

public class ProbePokeForceps : MonoBehaviour
{
    public UnityEvent OnPokedOne;
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag.Equals("Tools_Forceps_Tip"))
        {
            OnPokedOne.Invoke();
            this.transform.gameObject.SetActive(false);
        }
    }
}
