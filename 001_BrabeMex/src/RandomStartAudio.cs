/*
 * Moves the attached AudioSource's playback position to a random point in its clip at Start, so
 * copies of one sound do not play in step.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RandomStartAudio : MonoBehaviour
{
    private AudioSource audioSource;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void Start()
    {
        PlayWithRandomStart();
    }

    public void PlayWithRandomStart()
    {
        if (audioSource.clip == null)
            return;

        float randomStart = Random.Range(0f, audioSource.clip.length);
        audioSource.time = randomStart;
    }
}
