/*
 * Drives a speech recognizer from a single toggle, plays an activation sound on start and collects
 * recognized text into a status label. OnEnable checks that language models exist and subscribes
 * the result and error handlers. ToggleRecordingState flips recordingState around StartRecording
 * and StopRecording. Final results are appended to the nested text buffer and shown, errors are
 * shown in red, and stopping clears the buffer.
 */
using System;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Newtonsoft.Json;
using Recognissimo;
using Recognissimo.Components;
using Result = Recognissimo.Components.Result;


public class STTManager : MonoBehaviour
{
    [SerializeField] private SpeechRecognizer recognizer;
    [SerializeField] private StreamingAssetsLanguageModelProvider languageModelProvider;
    [SerializeField] private TextMeshProUGUI status;
    [SerializeField] private AudioSource SFXPlayer;

    [SerializeField]
    AudioClip activationClip;
    bool recordingState;
    
    Result prevString;
    readonly RecognizedText _recognizedText = new RecognizedText();

    private void OnEnable()
    {
        Debug.Log("Initializing Speech to Text");

        // Throwing here ends OnEnable early, so no recognizer listeners are added when the
        // provider lists no models.
        if (languageModelProvider.languageModels.Count == 0)
        {
            throw new InvalidOperationException("No language models.");
        }

        recognizer.Finished.AddListener(() =>
        {
            Debug.Log("Finished");
        });
        recognizer.ResultReady.AddListener(OnResult);
        recognizer.InitializationFailed.AddListener(OnError);
        recognizer.RuntimeFailed.AddListener(OnError);
        
      
    }

    public void ToggleRecordingState()
    {
        // recordingState changes only after the call, so StopRecording runs while it is still true
        // and StartRecording while it is still false.
        if(recordingState)
        {
            StopRecording();
            recordingState = false;
        }
        else
        {
            StartRecording();
            recordingState = true;
        }
    }

    public void StartRecording()
    {
        Debug.Log("Starting Processing...");
        SFXPlayer.PlayOneShot(activationClip);
        recognizer.StartProcessing();
    }

    public void StopRecording()
    {
        Debug.Log("Stopping Processing...");
        recognizer.StopProcessing();
        _recognizedText.Clear();
    }

    /// <summary>
    /// Results or errors that arrive while recordingState is false leave the label as it was.
    /// </summary>
    void UpdateStatus(string text)
    {
        if(recordingState)
            status.text = text;
    }

    void OnPartialResult(PartialResult partial)
    {
        _recognizedText.Append(partial);
        UpdateStatus(_recognizedText.CurrentText);
        
    }
    
    void OnResult(Result result)
    {
        
        _recognizedText.Append(result);
        UpdateStatus(_recognizedText.CurrentText);
        
    }
    void OnError(SpeechProcessorException exception)
    {
        UpdateStatus(@"<color=red>" + exception.Message + @"</color>");
    }
    
    /// <summary>
    /// Each final result is appended after a space to the stable text, which is what CurrentText
    /// returns. Starting from a null string, results "a" then "b" give " a b". Clear empties both
    /// strings.
    /// </summary>
    private class RecognizedText
    {
        private string _changingText;
        private string _stableText;

        public string CurrentText => _stableText;

        public void Append(Result result)
        {
            _changingText = "";
            _stableText += " " + result.text;
        }

        public void Append(PartialResult partialResult)
        {
            _changingText = partialResult.partial;
        }

        public void Clear()
        {
            _changingText = "";
            _stableText = "";
        }
    }
    
}
