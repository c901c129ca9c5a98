/*
 * Each time the object is enabled, starts the attached AudioSource's clip playing from a randomly
 * chosen sample position.
 */
using UnityEngine;

public class AudioDesync : MonoBehaviour
{

    private AudioSource audioSource;

    void Awake() => audioSource = GetComponent<AudioSource>();


    void OnEnable()
    {

        // The int overload of Range excludes the upper bound, so the offset is always a valid
        // sample index.
        int randomTimeSample = UnityEngine.Random.Range(0, audioSource.clip.samples);
        audioSource.timeSamples = randomTimeSample;
        audioSource.Play();


    }
}
