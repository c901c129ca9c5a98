/*
 * Plays one clip chosen at random from clips on the assigned AudioSource, and does nothing if no
 * source is set.
 */
using UnityEngine;

public class RandomAudioPlayer : MonoBehaviour {

	public AudioSource source;
	public AudioClip[] clips;

	public void PlayRandomClip() {

		if (source) {
			source.clip = clips[Random.Range(0, clips.Length)];
			source.Play();
		}
	}
}
