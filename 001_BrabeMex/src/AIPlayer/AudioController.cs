/*
 * Keeps one shared AudioSource for the scene, with helpers to set a clip, seek, play and stop it.
 * It also mutes the source while the application loses focus or is paused. On return it restores
 * the mute flag and volume it saved. _mutedByFocusLoss marks that a mute is in effect, so when
 * focus and pause events both arrive, the second one does not overwrite the saved values with the
 * muted ones.
 */
using UnityEngine;
using NaughtyAttributes;

namespace AIPlayer
{
    public class AudioController : MonoBehaviour
    {
        public AudioSource audioSource;
        public static AudioController Instance { get; private set; }

        [Header("Focus Behavior")]
        public bool muteOnFocusLost = true;

        /// <summary>
        /// Set only by ApplyMuteIfEnabled and cleared only by RestoreMuteIfApplied, so each saved
        /// pair is restored at most once.
        /// </summary>
        private bool _mutedByFocusLoss;
        private bool _prevMute;
        private float _prevVolume;

        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                // Only this component is destroyed; a duplicate's GameObject stays in the scene.
                Destroy(this);
                return;
            }
            Instance = this;
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus) RestoreMuteIfApplied();
            else ApplyMuteIfEnabled();
        }

        private void OnApplicationPause(bool isPaused)
        {
            if (!isPaused) RestoreMuteIfApplied();
            else ApplyMuteIfEnabled();
        }
        void ApplyMuteIfEnabled()
        {
            // With no AudioSource assigned, or the option off, nothing is saved, so a later
            // restore also does nothing.
            if (!muteOnFocusLost || _mutedByFocusLoss || audioSource == null) return;
            _prevMute = audioSource.mute;
            _prevVolume = audioSource.volume;
            audioSource.mute = true;
            audioSource.volume = 0f;
            _mutedByFocusLoss = true;
        }

        void RestoreMuteIfApplied()
        {
            // Restores only what ApplyMuteIfEnabled itself changed; a mute or volume set by other
            // code while not muted here is left alone.
            if (!_mutedByFocusLoss || audioSource == null) return;
            audioSource.mute = _prevMute;
            audioSource.volume = _prevVolume;
            _mutedByFocusLoss = false;
        }

        /// <summary>
        /// Sets the clip and start position without playing it; PlayAudio starts playback from that
        /// time.
        /// </summary>
        public void SetAudioClip(AudioClip clip, float time = 0f)
        {
            Debug.Log("SetAudioClip: " + clip.name + " at time: " + time);
            audioSource.clip = clip;
            audioSource.time = time;
        }

        [Button]
        public void PlayAudio()
        {
            Debug.Log("PlayAudio: " + audioSource.clip.name);
            audioSource.Play();
        }

        public void PlayAudioFromTime(AudioClip clip, float time)
        {
            Debug.Log("PlayAudioFromTime: " + clip.name + " from " + time + "s");
            audioSource.clip = clip;
            audioSource.time = time;
            audioSource.Play();
        }

        public void StopAudio()
        {
            audioSource.Stop();
        }

        public void PauseAudio()
        {
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
        }

        public float GetCurrentAudioTime()
        {
            return audioSource.time;
        }

        public bool IsPlaying()
        {
            return audioSource.isPlaying;
        }
    }
}
