/*
 * Runs a small state machine over MicrophoneAndroid audio chunks to find one utterance. StartVAD
 * moves Idle to Listening and starts the microphone, refreshing the device list first if it is
 * empty. A loud chunk moves to Speaking, enough quiet time moves to Stopping, and after a trailing
 * window the buffered audio is copied to OnSpeechEnd and the microphone is stopped.
 */
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Integrates with MicrophoneAndroid to perform Voice Activity Detection (VAD).
/// Determines when the user is speaking based on audio input levels and duration thresholds.
/// </summary>
public class VoiceActivityDetection : MonoBehaviour
{
    /// <summary>
    /// Flow is Idle → Listening → Speaking → Stopping → Idle; StopVAD returns to Idle from any
    /// state.
    /// </summary>
    private enum VadState { Idle, Listening, Speaking, Stopping }

    [Header("VAD Settings")]
    [Tooltip("Audio level below which is considered silence.")]
    [Range(0f, 1f)]
    [SerializeField] private float silenceThreshold = 0.01f;
    [Tooltip("Duration of silence (in seconds) required after speech to trigger the end event.")]
    [SerializeField] private float requiredSilenceDuration = 1.0f;

    [Tooltip("How long (in seconds) to keep recording after speech ends to capture trailing sounds.")]
    [SerializeField] private float keepRecordingAfterSpeechDuration = 0.5f;


    [Header("Events")]

    public UnityEvent OnSpeechStart = new UnityEvent();
    public UnityEvent<List<float>> OnSpeechEnd = new UnityEvent<List<float>>();

    private MicrophoneAndroid microphoneAndroid;
    private bool isSpeaking = false;
    private float silenceTimer = 0f;
    private float stopTimer = 0f;
    private int sampleRate = 0;
    private List<float> audioBuffer = new List<float>();
    /// <summary>
    /// Set when StartVAD finds no devices; OnDeviceListUpdated consumes it to start once the list
    /// arrives.
    /// </summary>
    private bool startPending = false;
    private VadState currentState = VadState.Idle;

    void Awake()
    {
        microphoneAndroid = GetComponent<MicrophoneAndroid>();
        // The microphone then only starts through TryBegin's Begin call.
        microphoneAndroid.isAutoStart = false; // Ensure auto-start is disabled
    }

    void OnEnable()
    {
        microphoneAndroid.dataEvent.AddListener(OnMicrophoneDataReceived);
        microphoneAndroid.startEvent.AddListener(OnRecordingStart);
        microphoneAndroid.deviceListEvent.AddListener(OnDeviceListUpdated);
    }

    void OnDisable()
    {
        microphoneAndroid.dataEvent.RemoveListener(OnMicrophoneDataReceived);
        microphoneAndroid.startEvent.RemoveListener(OnRecordingStart);
        microphoneAndroid.deviceListEvent.RemoveListener(OnDeviceListUpdated);
        // Clears a deferred start so a device list update arriving while disabled cannot start
        // recording.
        startPending = false;
        if (currentState != VadState.Idle)
        {
            StopVAD();
        }
    }

    void OnRecordingStart()
    {
        // The rate converts chunk lengths into seconds for both timers; without a positive rate,
        // chunks are ignored.
        sampleRate = microphoneAndroid.GetCurrentFrequency();
        if (sampleRate <= 0)
        {
            Debug.LogError("VAD: Invalid sample rate obtained from MicrophoneAndroid.");
            StopVAD();
        }
    }

    private void OnMicrophoneDataReceived(float[] data)
    {
        if (currentState == VadState.Idle || sampleRate <= 0) return;

        float currentMax = 0f;
        for (int i = 0; i < data.Length; i++)
        {
            currentMax += Mathf.Abs(data[i]);
        }
        // This is the mean absolute amplitude, not a maximum: a chunk of 0.02 and −0.04 gives
        // 0.03, above the default 0.01 threshold.
        currentMax = currentMax / data.Length;

        // For example, 1024 samples at 16000 Hz is 0.064 s, so 1.0 s of silence needs 16
        // consecutive quiet chunks.
        float chunkDuration = (float)data.Length / sampleRate;

        switch (currentState)
        {
            case VadState.Listening:
                if (currentMax > silenceThreshold)
                {
                    currentState = VadState.Speaking;
                    isSpeaking = true;
                    silenceTimer = 0f;
                    // Audio from before the first loud chunk is discarded.
                    audioBuffer.Clear();
                    audioBuffer.AddRange(data);
                    OnSpeechStart.Invoke();
                }
                break;

            case VadState.Speaking:
                audioBuffer.AddRange(data);
                if (currentMax > silenceThreshold)
                {
                    silenceTimer = 0f;
                }
                else
                {
                    // A single loud chunk resets this, so only unbroken silence counts.
                    silenceTimer += chunkDuration;
                    if (silenceTimer >= requiredSilenceDuration)
                    {
                        currentState = VadState.Stopping;
                        stopTimer = 0f;

                    }
                }
                break;

            case VadState.Stopping:
                // Loudness is no longer checked here; every chunk is kept until the trailing
                // window ends.
                audioBuffer.AddRange(data);
                stopTimer += chunkDuration;
                if (stopTimer >= keepRecordingAfterSpeechDuration)
                {
                    isSpeaking = false;
                    // A copy is passed so listeners keep their data after TryBegin clears
                    // audioBuffer.
                    var bufferedAudio = new List<float>(audioBuffer);
                    OnSpeechEnd.Invoke(bufferedAudio);
                    StopVAD();
                }
                break;
        }
    }

    void OnDeviceListUpdated(List<BRATAREL.Device> list)
    {
        // Only a start deferred by StartVAD, and only while still Idle, is resumed.
        if (!startPending || currentState != VadState.Idle)
        {
            return;
        }

        startPending = false;
        TryBegin();
    }

    public void StartVAD()
    {
        Debug.Log("StartVAD called");
        if (currentState != VadState.Idle)
        {
            Debug.LogWarning("VAD is already active.");
            return;
        }

        if (microphoneAndroid.devices.Count == 0)
        {
            startPending = true;
            microphoneAndroid.RefreshDeviceList();
            return;
        }

        TryBegin();
    }

    private void TryBegin()
    {
        Debug.Log("TryBegin called");
        if (!microphoneAndroid.isValid && microphoneAndroid.devices.Count > 0)
        {
            // An out-of-range index is clamped into the device list before giving up.
            microphoneAndroid.micIndex = Mathf.Clamp(microphoneAndroid.micIndex, 0, microphoneAndroid.devices.Count - 1);
        }

        if (!microphoneAndroid.isValid)
        {
            Debug.LogError("VAD: Cannot start, invalid microphone selected in MicrophoneAndroid.");
            return;
        }

        // State is reset before Begin so the first incoming chunk is handled as Listening.
        currentState = VadState.Listening;
        silenceTimer = 0f;
        stopTimer = 0f;
        isSpeaking = false;
        audioBuffer.Clear();
        microphoneAndroid.Begin();
        Debug.Log("TryBegin: microphoneAndroid.Begin() called");
    }

    public void StopVAD()
    {
        // Skips only when already Idle and not recording; otherwise the microphone is ended.
        if (currentState == VadState.Idle && !microphoneAndroid.isRecording) return;

        microphoneAndroid.End();
        currentState = VadState.Idle;
        isSpeaking = false;
        silenceTimer = 0f;
        stopTimer = 0f;
        startPending = false;
    }

    public List<float> GetBufferedAudioSnapshot()
    {
        // audioBuffer is not cleared by StopVAD, so this still returns the last utterance after it
        // ends, as a copy, or null when empty.
        return audioBuffer.Count > 0 ? new List<float>(audioBuffer) : null;
    }

    public int GetSampleRate() => sampleRate;

    public bool IsSpeaking() => isSpeaking;
}
