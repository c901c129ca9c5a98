using UnityEngine;
using System.Collections;

public static class AudioSourceExtensions
{
    /// <summary>
    /// Extension method to invoke a callback when an AudioSource finishes playing.
    /// </summary>
    /// <param name="audioSource">The AudioSource instance.</param>
    /// <param name="onCompleteCallback">Callback method to be invoked when the audio finishes.</param>
    public static void OnComplete(this AudioSource audioSource, System.Action onCompleteCallback)
    {
        MonoBehaviour monoBehaviour = audioSource.gameObject.GetComponent<MonoBehaviour>();
        if (monoBehaviour == null)
        {
            Debug.LogError("OnComplete extension method requires a MonoBehaviour on the GameObject.");
            return;
        }

        monoBehaviour.StartCoroutine(WaitForAudioCompletion(audioSource, onCompleteCallback));
    }

    /// <summary>
    /// Coroutine to wait for the audio to complete playback and then invoke the callback.
    /// </summary>
    /// <param name="audioSource">The AudioSource instance.</param>
    /// <param name="onCompleteCallback">Callback method to be invoked when the audio finishes.</param>
    private static IEnumerator WaitForAudioCompletion(AudioSource audioSource, System.Action onCompleteCallback)
    {
        // Wait until the audio is no longer playing
        yield return new WaitUntil(() => !audioSource.isPlaying);

        // Invoke the provided callback
        onCompleteCallback?.Invoke();
    }
}
