/*
 * Counts objects named Tape that enter this trigger, destroying each one with sound and particles
 * and showing the running count. At five, it swaps videos and fires an event.
 */
using UnityEngine;
using UnityEngine.Events;

public class CollectTapes : MonoBehaviour
{
    [SerializeField] private ParticleSystem particles;
    [SerializeField] private AudioSource fizzle;
    [SerializeField] private GameObject video;
    [SerializeField] private GameObject oldVideo;
    [SerializeField] private UnityEvent onEventTriggered;
    [SerializeField] private TMPro.TextMeshProUGUI tapeText;
    public int tapesCollected;

    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "Tape")
        {
            Destroy(other.gameObject);
            fizzle.Play();
            particles.Play();
            tapesCollected++;
            tapeText.text = tapesCollected.ToString();
        }
        // The check runs for every entering collider, not only tapes, so a non-tape entry while
        // the count is 5 repeats the swap and event.
        CheckAllTapesCollected();
    }

    private void CheckAllTapesCollected()
    {
        // Exact equality means the payoff fires at five only; a count past five does not trigger
        // it.
        if (tapesCollected == 5)
        {
            oldVideo.SetActive(false);
            video.SetActive(true);
            onEventTriggered.Invoke();
        }
    }
}
