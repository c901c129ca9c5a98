/*
 * Abstract base that holds the shared buffer settings, the recording state fields and the
 * recording events for voice recorders. Its virtual methods do nothing or return defaults, so all
 * behaviour comes from a derived class such as VoiceRecordingManager. A single static _instance is
 * shared by every subclass.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace BRATAREL
{
    public abstract class VoiceRecordingManagerBase : MonoBehaviour
    {
        protected static VoiceRecordingManagerBase _instance;

        /// <summary>
        /// maxRecordingDuration caps one recording in seconds and bufferWindowSeconds is the
        /// microphone buffer length; the derived class clamps the buffer to the cap and passes it
        /// on in whole seconds.
        /// </summary>
        [Header("Buffer")]
        [SerializeField] protected float maxRecordingDuration = 15f;
        [SerializeField] protected float bufferWindowSeconds = 15f;
        [SerializeField] protected float startPaddingSeconds = 2f; // Audio included at the beginning of recording

        [SerializeField] public MicrophoneHandlerBase microphoneHandler;

        // Protected state fields accessible to derived classes
        protected float timeSinceVolumeChange = 0f;
        protected float recordingStartTime = 0f;
        protected bool isBelowEndThreshold = false;
        protected bool isRecording = false;
        protected float lastVolumeCheckTime = 0f;
        /// <summary>
        /// One millisecond, in seconds, of fetch time after which the derived coroutine yields a
        /// frame.
        /// </summary>
        protected const float MAX_PROCESSING_TIME_PER_FRAME = 0.001f;
        protected bool isProcessingAudio = false;
        /// <summary>
        /// Sample indices into the microphone buffer that bound the current recording.
        /// </summary>
        protected int startPositionOfCurrentRecording = 0;
        protected int endPositionOfCurrentRecording = 0;

        public static VoiceRecordingManagerBase Instance => _instance;

        public float MaxRecordingDuration => maxRecordingDuration;

        public MicrophoneHandlerBase MicrophoneHandler => microphoneHandler;

        /// <summary>
        /// Returns true unless a derived class overrides it.
        /// </summary>
        public virtual bool AllowProcessing ()
        {
            return true;
        }

        public bool IsRecording => isRecording;

        // Events
        public event Action OnRecordingStarted;
        public event Action OnRecordingEnded;
        public event Action<AudioClip> OnRecordingReady;

        protected virtual void Awake()
        {
            // Here only the first instance to wake claims the slot; VoiceRecordingManager then
            // overwrites it with itself.
            if (Instance == null)
            {
                _instance = this;
            }
        }

        protected void RaiseOnRecordingStarted()
        {
            OnRecordingStarted?.Invoke();
        }

        /// <summary>
        /// Despite its name, raises OnRecordingReady with the clip.
        /// </summary>
        protected void RaiseOnRecordingEnded(AudioClip clip)
        {
            OnRecordingReady?.Invoke(clip);
        }

        public virtual float GetCurrentVolume() { return 0f; }
        public virtual void SetMicrophoneHandler(MicrophoneHandlerBase handler) { }
        protected virtual void CleanupPreviousHandler() { }
        protected virtual void HandleStartRecording(float currentVolume, float deltaTime) { }
        protected virtual void HandleRecording(float currentVolume, float deltaTime) { }
        public virtual void StartRecording() { }
        public virtual void StopRecording() { }
        protected virtual IEnumerator ProcessRecordedAudioAsync() { yield return null; }
        protected virtual IEnumerator SaveAudioFileAsync(AudioClip clip) { yield return null; }
        protected virtual void Cleanup() { }
        protected virtual void ValidateSettings() { }
        protected virtual void UpdateMicrophoneHandler() { }

        /// <summary>
        /// Returns every state field to its idle default, including the stored sample positions.
        /// </summary>
        protected virtual void ClearBuffersAndState()
        {
            // Clear state
            timeSinceVolumeChange = 0f;
            recordingStartTime = 0f;
            lastVolumeCheckTime = 0f;
            isBelowEndThreshold = false;
            isRecording = false;
            isProcessingAudio = false;

            startPositionOfCurrentRecording = 0;
            endPositionOfCurrentRecording = 0;

            Debug.Log("VoiceRecordingManagerBase: Buffers and state cleared");
        }
    }
}
