/*
 * A component holding a private AudioSource field and nothing else.
 */
using UnityEngine;

public class NetworkedAudioSource : MonoBehaviour
{
    private AudioSource audioSource;
}
