/*
 * Gives answer feedback by swapping the particle material and playing the particles and a one-shot
 * clip, using the correct or incorrect assets.
 */
using Newtonsoft.Json.Bson;
using UnityEngine;

public class WW2QuizManager : MonoBehaviour
{
    ParticleSystem objParticleSystem;
    ParticleSystemRenderer particleSystemRenderer;
    AudioSource audioSource;

    [SerializeField] private Material CorrectMaterial, IncorrectMaterial;
    [SerializeField] private AudioClip CorrectAudioClip, IncorrectAudioClip; 

    void Start()
    {
        // The particle system, its renderer and the AudioSource must sit on this same GameObject
        // and are fetched in Start, before either answer method can run.
        objParticleSystem = GetComponent<ParticleSystem>();
        particleSystemRenderer = GetComponent<ParticleSystemRenderer>();
        audioSource = GetComponent<AudioSource>();
    }

    public void CorrectAnswer()
    {
        particleSystemRenderer.material = CorrectMaterial;
        objParticleSystem.Play();
        audioSource.PlayOneShot(CorrectAudioClip);
    }

    public void IncorrectAnswer()
    {
        particleSystemRenderer.material = IncorrectMaterial;
        objParticleSystem.Play();
        audioSource.PlayOneShot(IncorrectAudioClip);
    }
}
