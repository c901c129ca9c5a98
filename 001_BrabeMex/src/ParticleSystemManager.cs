/*
 * Plays correct or incorrect feedback: each call swaps the particle renderer's material, restarts
 * the particle system and plays the matching clip as a one-shot.
 */
using UnityEngine;

public class ParticleSystemManager : MonoBehaviour
{
    ParticleSystem particleSystem;

    ParticleSystemRenderer particleSystemRenderer;

    AudioSource audioSource;

    [SerializeField] Material CorrectMaterial;
    [SerializeField] Material IncorrectMaterial;

    [SerializeField] AudioClip CorrectAudioClip;
    [SerializeField] AudioClip IncorrectAudioClip;


    // Start is called before the first frame update
    void Start()
    {
        // All three components are taken from this GameObject in Start, so Correct and Incorrect
        // rely on Start having run.
        particleSystem = GetComponent<ParticleSystem>();
        particleSystemRenderer = GetComponent<ParticleSystemRenderer>();
        audioSource = GetComponent<AudioSource>();
    }

    public void Correct()
    {
        particleSystemRenderer.material = CorrectMaterial;
        particleSystem.Play();
        audioSource.PlayOneShot(CorrectAudioClip);
    }

    public void Incorrect()
    {
        particleSystemRenderer.material = IncorrectMaterial;
        particleSystem.Play();
        audioSource.PlayOneShot(IncorrectAudioClip);
    }


}
