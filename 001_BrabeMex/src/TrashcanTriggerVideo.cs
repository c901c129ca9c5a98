/*
 * When an object named Letter enters the trigger, destroys it, plays the fizzle sound and
 * particles, activates the video and invokes the event; any other collider is ignored.
 */
using UnityEngine;
using UnityEngine.Events;

public class TrashcanTriggerVideo : MonoBehaviour
{
    [SerializeField] private ParticleSystem particles;
    [SerializeField] private AudioSource fizzle;
    [SerializeField] private GameObject video;
    [SerializeField] private UnityEvent onEventTriggered;
    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "Letter")
        {
            Destroy(other.gameObject);
            fizzle.Play();
            particles.Play();
            video.SetActive(true);
            onEventTriggered.Invoke();
        }
    }
}
