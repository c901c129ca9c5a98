/*
 * Measures how loud the AudioSource is playing and reports changes. Each frame while audio plays,
 * it reads 1024 output samples, takes their root mean square, and invokes OnVolumeChanged when the
 * value moves by more than 0.001.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BRATAREL
{
	[RequireComponent(typeof(AudioSource))]
	public class AudioSourceGetVolume : MonoBehaviour
	{
		float[] samples = new float[1024];
		float lastVolume = 0f;

		public UnityEvent<float> OnVolumeChanged;

		AudioSource audioSource;

		void Start()
		{
			audioSource = this.GetComponent<AudioSource>();
		}

		void Update()
		{
			// Nothing is reported while stopped, so the last value stays at whatever was last
			// sent.
			if (!audioSource.isPlaying)
			{
				return;
			}

			// Channel 0 only; other channels of stereo output are not measured.
			audioSource.GetOutputData(samples, 0);

			float total = 0f;
			for (int i = 0; i < samples.Length; i++)
			{
				total += samples[i] * samples[i];
			}

			// Example: every sample at ±0.5 gives a total of 1024 × 0.25 = 256, and √(256 / 1024)
			// = 0.5.
			float rms = Mathf.Sqrt(total / samples.Length);

			// Only update if volume has changed significantly
			if (Mathf.Abs(rms - lastVolume) > 0.001f)
			{
				lastVolume = rms;
				OnVolumeChanged.Invoke(lastVolume);
			}
		}
	}
}
