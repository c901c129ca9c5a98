/*
 * Connects a Recognissimo speech recognizer to a status string. OnEnable subscribes to its result
 * and error events, StartRecording and StopRecording start and stop processing, and recognized
 * text accumulates in a nested helper. Status shows only finalized results, joined with spaces; an
 * error replaces it with the message wrapped in a red rich-text color tag.
 */
using Recognissimo;
using Recognissimo.Components;
using UnityEngine;
using UnityEngine.Events;

public class SpeechToTextManager : MonoBehaviour
{
    [SerializeField]
    private Recognissimo.Components.SpeechRecognizer recognizer;
    [SerializeField]
    private StreamingAssetsLanguageModelProvider languageModelProvider;

    [HideInInspector]
    public string status;

    private readonly RecognizedText _recognizedText = new();
    private Recognissimo.Components.Result prevString;

    void OnEnable()
    {
        Debug.Log("Initializing Speech to Text");
        
        // Fails fast when the provider lists no language models, before any listener is attached.
        if (languageModelProvider.languageModels.Count == 0) throw new System.InvalidOperationException("No language models.");

        recognizer.Finished.AddListener(() => { Debug.Log("Finished"); });

        recognizer.PartialResultReady.AddListener(OnPartialResult);
        recognizer.ResultReady.AddListener(OnResult);
        recognizer.InitializationFailed.AddListener(OnError);
        recognizer.RuntimeFailed.AddListener(OnError);
    }

    public void StartRecording()
    {
        Debug.Log("Starting Processing...");
        recognizer.StartProcessing();
    }

    public void StopRecording()
    {
        Debug.Log("Stopping Processing...");
        recognizer.StopProcessing();
        // Stopping blanks the status but keeps the accumulated text; ClearText empties both.
        UpdateStatus("");
    }
    
    public void ClearText()
    {
        _recognizedText.Clear();
        UpdateStatus("");
    }

    private void UpdateStatus(string text)
    {
        status = text;
        Debug.Log("Status set to: " + status);
    }
    
    /// <summary>
    /// Partial text is stored but is not part of CurrentText, so status stays at the last finalized
    /// text until a full result arrives.
    /// </summary>
    private void OnPartialResult(Recognissimo.Components.PartialResult partial)
    {
        _recognizedText.Append(partial);
        UpdateStatus(_recognizedText.CurrentText);
    }

    private void OnResult(Recognissimo.Components.Result result)
    {
        _recognizedText.Append(result);
        UpdateStatus(_recognizedText.CurrentText);
    }

    private void OnError(SpeechProcessorException exception)
    {
        UpdateStatus($"<color=red>{exception.Message}</color>");
    }

    private class RecognizedText
    {
        private string _changingText;
        private string _stableText;

        public string CurrentText => _stableText;

        public void Append(Recognissimo.Components.Result result)
        {
            _changingText = "";
            // Each final result adds a leading space; starting from null, the results hello and
            // then world give " hello world".
            _stableText += " " + result.text;
        }

        public void Append(Recognissimo.Components.PartialResult partialResult)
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
