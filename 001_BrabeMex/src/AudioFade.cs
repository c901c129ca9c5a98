/*
 * Fades an AudioSource's volume up to its starting level or down to silence over fadeDuration
 * seconds, with one coroutine per call. A shared currentlyFading flag makes a new fade wait until
 * the running one ends, so calls queue rather than overlap. The fade-in target is the volume read
 * in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// A helper class for fading audio in and out
[RequireComponent(typeof(AudioSource))]
public class AudioFade : MonoBehaviour
{
    private AudioSource audioSource;
    public float fadeDuration = 3.0f;
    float endFadeInVolume;
    [SerializeField]
    bool currentlyFading = false;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }
    private void Start()
    {
        endFadeInVolume = audioSource.volume;
    }

    public void SetDuration(float duration)
    {
        fadeDuration = duration;
    }

    // Start fading in and out, respectively
    public void StartFadeIn()
    {
        StartCoroutine(FadeIn());
    }
    private IEnumerator FadeIn()
    {
        while (currentlyFading)
        {
            yield return null;
        }
        if (!audioSource.isPlaying)
        {
            audioSource.Play();
        }

        float startVolume = audioSource.volume;
        float elapsed = 0f;
        currentlyFading = true;
        while (audioSource.volume < endFadeInVolume)
        {
            elapsed += Time.deltaTime;
            // Progress is linear: with fadeDuration 3 and 1.5 s elapsed, t is 0.5, halfway from
            // startVolume to the target.
            var t = Mathf.Clamp01(elapsed / fadeDuration);

            audioSource.volume = Mathf.Lerp(startVolume, endFadeInVolume, t);

            yield return null;
        }
        audioSource.volume = endFadeInVolume;
        currentlyFading = false;
    }

    // Start fading in and out, respectively
    public void StartFadeOut()
    {
        StartCoroutine(FadeOut());
    }
    private IEnumerator FadeOut()
    {
        while (currentlyFading)
        {
            yield return null;
        }
        if (!audioSource.isPlaying)
        {
            audioSource.Play();
        }

        float startVolume = audioSource.volume;
        currentlyFading = true;
        while (audioSource.volume > 0)
        {
            // Volume steps down by a fixed share of the starting volume per second, so reaching
            // zero takes about fadeDuration whatever the frame rate; for example, 1.0 over 3 s
            // drops about 0.33 each second.
            audioSource.volume -= startVolume * Time.deltaTime / fadeDuration;

            yield return null;
        }
        audioSource.Stop();
        audioSource.volume = 0;
        currentlyFading = false;
    }
}
