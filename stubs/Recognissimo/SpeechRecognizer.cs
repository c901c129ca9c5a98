// Stands in for Recognissimo's speech recognizer (Recognissimo.Components: SpeechRecognizer, its results, the
// microphone and audio clip sources and the language model provider; Recognissimo: SpeechProcessorException). No speech engine or
// model is here: processing starts and stops and reports no words.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Recognissimo
{
    public class SpeechProcessorException : Exception
    {
        public SpeechProcessorException(string message) : base(message) { }
    }
}

namespace Recognissimo.Components
{
    [Serializable]
    public class Word
    {
        public string word;
        public float conf;
    }

    [Serializable]
    public class Result
    {
        public string text;
        public List<Word> result = new List<Word>();
    }

    [Serializable]
    public class PartialResult
    {
        public string partial;
    }

    [Serializable] public class PartialResultEvent : UnityEvent<PartialResult> { }
    [Serializable] public class ResultEvent : UnityEvent<Result> { }
    [Serializable] public class SpeechProcessorErrorEvent : UnityEvent<SpeechProcessorException> { }

    public class SpeechRecognizer : MonoBehaviour
    {
        public bool EnableDetails;
        public UnityEvent Finished = new UnityEvent();
        public PartialResultEvent PartialResultReady = new PartialResultEvent();
        public ResultEvent ResultReady = new ResultEvent();
        public SpeechProcessorErrorEvent InitializationFailed = new SpeechProcessorErrorEvent();
        public SpeechProcessorErrorEvent RuntimeFailed = new SpeechProcessorErrorEvent();
        bool processing;

        /// <summary>
        /// Only a flag is set here: no model is loaded and nothing is listened to, so this stub
        /// never raises InitializationFailed, RuntimeFailed, PartialResultReady or ResultReady,
        /// unlike Recognissimo, which raises them.
        /// </summary>
        public void StartProcessing() => processing = true;

        public void StopProcessing()
        {
            if (!processing) return;
            processing = false;
            Finished?.Invoke();
        }
    }

    public class MicrophoneSpeechSource : MonoBehaviour
    {
        public int DefaultMaxRecordingTime = 1;
        public float CurrentVolumeLevel => 0f;
        // The recording; nothing is captured here, so it stays unset.
        public AudioClip _clip;
    }

    public class AudioClipSpeechSource : MonoBehaviour
    {
        public AudioClip clip;
    }

    [Serializable]
    public class StreamingAssetsLanguageModel
    {
        public SystemLanguage language;
        public string path;
    }

    public class StreamingAssetsLanguageModelProvider : MonoBehaviour
    {
        public List<StreamingAssetsLanguageModel> languageModels = new List<StreamingAssetsLanguageModel>();
    }
}

namespace Recognissimo.Phonemes { internal static class NamespaceMarker { } }
