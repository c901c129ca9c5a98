/*
 * Completes on the first OnConnect from any of its slots: it sets isComplete, plays the sound and
 * particles, and unsubscribes from every slot so it runs only once.
 */
using UnityEngine;

public class WirePuzzle : MonoBehaviour
{
    [SerializeField] private BreadboardSlot[] slots;

    [SerializeField] private ParticleSystem particleSys;

    [SerializeField] private AudioSource audioSource;

    public bool isComplete { get; private set; } = false;

    // Start is called before the first frame update
    void Start()
    {
        foreach (BreadboardSlot slot in slots)
        {
            slot.OnConnect += CompletePuzzle;
        }
    }

    private void CompletePuzzle()
    {
        isComplete = true;
        audioSource.Play();
        particleSys.Play();
        foreach (BreadboardSlot slot in slots)
        {
            slot.OnConnect -= CompletePuzzle;
        }
    }
}
