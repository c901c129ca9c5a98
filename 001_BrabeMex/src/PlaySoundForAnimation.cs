/*
 * Plays this object's AudioSource each time the object is enabled.
 */
using UnityEngine;

public class PlaySoundForAnimation : MonoBehaviour
{
    AudioSource audioSource;

    private void OnEnable()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.Play();
    }
}
