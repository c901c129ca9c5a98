/*
 * Exposes the last-woken instance through a static field and plays one-shot clips, either at a
 * world position or through its own AudioSource.
 */
using UnityEngine;
using Photon.Pun;
public class AudioManager : MonoBehaviour

{
    public static AudioManager instance;
    public AudioSource audioSource;
    private PhotonView photonView;
    void Awake()
    {
        instance = this;
        audioSource = GetComponent<AudioSource>();
    }
    public void PlaySound(AudioClip clip, Vector3 position)
    {
        AudioSource.PlayClipAtPoint(clip, position);
    }
    public void PlaySound(AudioClip clip)
    {
        audioSource.PlayOneShot(clip);
    }
}
