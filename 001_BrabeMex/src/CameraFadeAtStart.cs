/*
 * Starts the van audio once, when the scene's Start runs.
 */
using UnityEngine;

public class CameraFadeAtStart : MonoBehaviour
{
    [SerializeField]
    private AudioSource vanAudioSource;

    [SerializeField]
    private float targetAlpha;

    private void Start()
    {
        vanAudioSource.Play();
    }
}
