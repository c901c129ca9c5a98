/*
 * Lets other components play a grab sound and a release sound, each through its own assigned
 * AudioSource.
 */
using UnityEngine;

public class HandAudioSources : MonoBehaviour {
    
    public AudioSource GrabAudioSource;
    public AudioSource ReleaseAudioSource;
    
    public void PlayGrab() {
        GrabAudioSource.Play();
    }
    public void PlayRelease() {
        ReleaseAudioSource.Play();
    }
}
