using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using BRATAREL;

public class MicrophoneManagerBasic : MonoBehaviour
{
    #region Declarations

    [Header("Shared Audio Components")]
    [SerializeField] private VoiceActivityDetection vad;
    [SerializeField] private MicrophoneAndroid microphoneAndroid;
    [SerializeField] private GameObject waveformDisplayContainer;
    [SerializeField] private WaveformRenderer waveformRenderer;
    
    [Header("Events")]
    public UnityEvent OnRecordingStart = new UnityEvent();
    public UnityEvent OnRecordingStop = new UnityEvent();
    public UnityEvent<string> OnRecordingReady = new UnityEvent<string>();
    public UnityEvent OnSpeechStart = new UnityEvent();
    public UnityEvent OnSpeechEnd = new UnityEvent();
    public UnityEvent OnSpeechProcessing = new UnityEvent();

    [Header("Data")]
    private List<float> recordedAudioData = null;

    [Header("State")]
    private RecordingState currentState = RecordingState.Idle;
    
    #endregion

    #region Getters and Setters

    public List<float> RecordedAudioData => recordedAudioData;
    public RecordingState CurrentState => currentState;
    public bool IsRecording => currentState == RecordingState.Recording;
    public int SampleRate => microphoneAndroid != null ? microphoneAndroid.GetCurrentFrequency() : 0;

    public enum RecordingState
    {
        Idle,
        Recording,
        Processing
    }

    #endregion

    #region Initialization

    private void Awake()
    {
        // ensure essential serialized references are assigned
        if (vad == null)
        {
            Debug.LogError("MicrophoneManager: VoiceActivityDetection component not assigned!");
            // Disabling here keeps OnEnable from subscribing through a null vad.
            this.enabled = false;
            return;
        }
        
        if (microphoneAndroid == null)
        {
            Debug.LogError("MicrophoneManager: MicrophoneAndroid component not assigned!");
            this.enabled = false;
            return;
        }
        
        // VAD should be off by default and only started when recording begins
        vad.enabled = false;
    }
    
    private void OnEnable()
    {
        // subscribe to VAD events
        vad.OnSpeechStart.AddListener(HandleSpeechStart);
        vad.OnSpeechEnd.AddListener(HandleSpeechEnd);
        
        // subscribe to MicrophoneAndroid events
        if (microphoneAndroid != null)
        {
            microphoneAndroid.dataEvent.AddListener(HandleMicrophoneDataReceived);
        }
    }
    
    private void OnDisable()
    {
        // unsubscribe from VAD events
        if (vad != null)
        {
            vad.OnSpeechStart.RemoveListener(HandleSpeechStart);
            vad.OnSpeechEnd.RemoveListener(HandleSpeechEnd);
        }
        
        // unsubscribe from MicrophoneAndroid events
        if (microphoneAndroid != null)
        {
            microphoneAndroid.dataEvent.RemoveListener(HandleMicrophoneDataReceived);
        }
        
        // stop recording if active
        if (currentState != RecordingState.Idle)
        {
            StopRecordingInternal(false);
        }
    }

    private void Start()
    {
        InitializeMicrophone();
    }

    #endregion

    #region --Button Handlers--

    /// <summary>
    /// Only the Idle and Recording states act; a click during Processing is ignored, so a
    /// transcription cannot overlap another.
    /// </summary>
    private void HandleMicrophoneButtonClick()
    {
        switch (currentState)
        {
            case RecordingState.Idle:
                StartRecording();
                break;
            case RecordingState.Recording:
                StopRecordingInternal(true);
                break;
            case RecordingState.Processing:
                // cannot do anything while processing
                break;
        }
    }

    #endregion

    #region State Management

    public void StartRecording()
    {
        Debug.Log("StartRecording called");
        if (currentState != RecordingState.Idle)
            return;

        currentState = RecordingState.Recording;
        // Clearing the data stops stale audio from an earlier take from being sent on stop.
        recordedAudioData = null;
        Debug.Log("StartRecording: currentState = RecordingState.Recording");

        // show waveform
        if (waveformRenderer != null)
        {
            waveformDisplayContainer.SetActive(true);
            waveformRenderer.ClearWaveform();
        }

        // enable VAD and start detection
        vad.enabled = true;
        vad.StartVAD();
        Debug.Log("StartRecording: vad.StartVAD() called");

        // Get the sample rate AFTER VAD has started the microphone
        int sampleRate = microphoneAndroid.GetCurrentFrequency();
        if (sampleRate <= 0)
        {
            Debug.LogWarning("MicrophoneManager: Could not get valid sample rate after starting VAD. Waveform might not display correctly.");
        }
        // If waveform renderer needs a sample rate, pass it:
        if (waveformRenderer != null)
        {
            waveformRenderer.SetSampleRate(sampleRate);
        }

        OnRecordingStart.Invoke();
    }

    public void StopRecording(bool processData = false)
    {
        StopRecordingInternal(processData);
    }

    /// <summary>
    /// async void: exceptions outside the try are not observed by callers, and StopRecording
    /// returns before transcription finishes.
    /// </summary>
    private async void StopRecordingInternal(bool processData)
    {
        Debug.Log("StopRecordingInternal called with processData: " + processData);
        if (currentState != RecordingState.Recording)
            return;

        // This is always true past the guard above; it only names the condition used below.
        bool wasRecording = (currentState == RecordingState.Recording);

        // if processData is true and we are transitioning from recording state,
        // ensure audio data is captured from VAD BEFORE vad.StopVAD() clears it.
        // this is key if user clicks "stop" to process.
        if (processData && wasRecording)
        {
            // Speech end already fills the buffer; a manual stop falls back to the VAD snapshot,
            // which must be taken before StopVAD.
            if (recordedAudioData == null || recordedAudioData.Count == 0)
            {
                if (vad != null)
                {
                    recordedAudioData = vad.GetBufferedAudioSnapshot();
                }
            }
        }

        // fire OnRecordingStop if we were actually recording.
        if (wasRecording)
        {
            OnRecordingStop.Invoke();
        }

        // stop VAD if active
        if (vad.enabled)
        {
            vad.StopVAD();
            vad.enabled = false;
        }

        // process data only if intended and if we were transitioning from an active recording.
        // recordedAudioData should have been populated if processData was true and we were recording.
        if (processData && wasRecording && recordedAudioData != null && recordedAudioData.Count > 0)
        {
            Debug.Log("StopRecordingInternal processing data");
            currentState = RecordingState.Processing;
            OnSpeechProcessing.Invoke();

            // freeze waveform if it was displaying
            if (waveformRenderer != null)
            {
                waveformRenderer.PauseScrolling();
            }

            try
            {
                int src_frequency = microphoneAndroid.GetCurrentFrequency();
                // The await resumes after StopRecordingInternal has returned. The state stays
                // Processing until then, so StartRecording is refused.
                string text = await OpenAIAPI.SpeechToText(recordedAudioData, src_frequency);
                // reset state *before* invoking OnRecordingReady so that any downstream listeners
                // see the state as Idle and don't try to stop/restart the microphone
                // while we are still processing.
                currentState = RecordingState.Idle;

                OnRecordingReady.Invoke(text);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Speech-to-Text failed: {e.Message}");
                currentState = RecordingState.Idle; // return to idle on error
            }
        }
        else
        {
            // just clear if not processing or no data
            ClearRecording();
        }
        
        // hide waveform
        if (waveformDisplayContainer != null)
        {
            waveformDisplayContainer.SetActive(false);
        }
    }

    public void ClearRecording()
    {
        if (currentState == RecordingState.Idle)
            return;
            
        currentState = RecordingState.Idle;
        recordedAudioData = null;

        // stop VAD if it's running
        if (vad.enabled)
        {
            vad.StopVAD();
            vad.enabled = false;
        }
    }

    #endregion

    #region Microphone Handling

    public void InitializeMicrophone()
    {
        // MicrophoneAndroid is independent of VAD during initialization
        // It will be controlled by VAD only when recording starts
        microphoneAndroid.enabled = true;
    }

    #endregion

    #region Event Handlers

    // handle VAD speech start event
    private void HandleSpeechStart()
    {
        OnSpeechStart.Invoke();
    }
    
    // handle microphone data received event
    private void HandleMicrophoneDataReceived(float[] data)
    {
        if (currentState == RecordingState.Recording && waveformRenderer != null)
        {
            waveformRenderer.UpdateWaveform(data);
        }
    }

    // handle VAD speech end event
    private void HandleSpeechEnd(List<float> finalAudioBuffer)
    {       
        if (currentState == RecordingState.Recording)
        {
            // The buffer is copied before stopping, so clearing the VAD cannot change the audio
            // that gets sent.
            recordedAudioData = new List<float>(finalAudioBuffer);
            StopRecordingInternal(true);    
            // This fires after the stop has reached its first await, so listeners see Processing,
            // or Idle when there was no audio.
            OnSpeechEnd.Invoke();
        }
    }

    #endregion
}
