/*
 * Plays a randomly chosen clip through one AudioSource, for punch, hurt or both at once.
 */
using UnityEngine;

public class AgricultureAnimationSounds : MonoBehaviour
{
    [SerializeField] public AudioClip[] sndPunch;
    [SerializeField] public AudioClip[] sndPersonHurt;
    [SerializeField] public AudioSource audioSource;

    public void PersonHurtSound()
    {
        // Integer Random.Range excludes its upper bound, so three clips give index 0, 1 or 2.
        audioSource.PlayOneShot(sndPersonHurt[Random.Range(0, sndPersonHurt.Length)]);
    }

    public void PunchSound()
    {
        audioSource.PlayOneShot(sndPunch[Random.Range(0, sndPunch.Length)]);
    }

    public void PunchAndPersonHurt()
    {
        PunchSound();
        PersonHurtSound();
    }
}
