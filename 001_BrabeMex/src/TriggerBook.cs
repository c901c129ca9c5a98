/*
 * Opens a book in one call: plays its sound, fires the open trigger and hides the lock object.
 */
using UnityEngine;

public class TriggerBook : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private GameObject lockObject;

    [SerializeField]
    private AudioSource audioSource;

    public void BookTrigger()
    {
        audioSource.Play();
        animator.SetTrigger("open");
        lockObject.SetActive(false);
    }
}
