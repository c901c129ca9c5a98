/*
 * Plays a knock sound, sets the Open animator trigger and raises OnKnock the first time an object
 * tagged Hand collides with the door. Later collisions are ignored because the flag is never
 * reset.
 */
using UnityEngine;
using UnityEngine.Events;

public class KnockableDoor : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip audioClip;
    [SerializeField] private Animator animator;

    private bool isKnocked = false;

    public UnityEvent OnKnock;
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag.Equals("Hand") && !isKnocked)
        {
            audioSource.PlayOneShot(audioClip);
            animator.SetTrigger("Open");
            OnKnock.Invoke();

            isKnocked = true; 
        }
    }
}
