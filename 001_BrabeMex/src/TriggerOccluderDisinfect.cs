/*
 * When an object named Occluder enters, swaps the incomplete text for the complete text, plays the
 * sound and raises complete; later entries repeat all of this.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class TriggerOccluderDisinfect : MonoBehaviour
{
    [SerializeField]
    GameObject incompleteText;
    [SerializeField]
    GameObject completeText;

    [SerializeField]
    AudioSource audiosource;

    public UnityEvent complete;

    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "Occluder")
        {
            incompleteText.SetActive(false);
            completeText.SetActive(true);
            audiosource.Play();
            complete?.Invoke();
        }
    }
}
