using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using OpenAI;
using TMPro;
using UnityEngine.Events;
using Recognissimo.Components;

namespace DorsaVel
{
    /// <summary>
    /// Class that handles the One-Way Speech Prompt for NPCs
    /// </summary>
    public class NPCSimplePrompt : MonoBehaviour
    {
        /// <summary>
        /// The speaker that will speak the prompt
        /// </summary>
        [SerializeField]
        private AudioSource Speaker;

        /// <summary>
        /// The text to speak by the speaker
        /// </summary>
        [TextArea(5, 5)]
        public string TextToSpeak;

        /// <summary>
        /// The translation that is resolved and spoken by the speaker
        /// </summary>
        public VXRLTranslation translation;

        /// <summary>
        /// The translation the cached clip was made from. A new reference makes the clip regenerate
        /// on the next speak.
        /// </summary>
        private VXRLTranslation OriginalTranslation;

        /// <summary>
        /// The voices that the NPC Simple Prompt can speak as
        /// </summary>
        public enum OAI_Voice
        {
            Alloy,
            Echo,
            Fable,

            Onyx,
            Nova,
            Shimmer
        };

        /// <summary>
        /// The current voice that will be used
        /// </summary>
        public OAI_Voice voice;

        /// <summary>
        /// The status text for what the voice will soon vocalize
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI DisplayText;

        /// <summary>
        /// The pitch at which the voice will soon vocalize
        /// </summary>
        [SerializeField, Range(-3f, 3f)]
        float SpeechPitch = 1.0f;

        public UnityEvent<AudioClip> ClipGenerated;
        public UnityEvent SpeakRequestSent;
        public UnityEvent AudioFinished;
        public UnityEvent AudioEndedManual;

        readonly OpenAIApi openai = new OpenAIApi();

        private AudioClipSpeechSource speechSource;

        /// <summary>
        /// OpenAI text to speech api
        /// </summary>
        /// <param name="textToSpeak">Text to convert to speech</param>
        /// <returns>An audiofile as the response</returns>
        private async Task<AudioClip> TextToSpeech(string textToSpeak)
        {
            var req = new CreateSpeechRequest
            {
                Model = "tts-1",
                Voice = GetVoice(),
                Input = textToSpeak,
                ResponseFormat = "mp3"
            };
            return await openai.CreateSpeech(req);
        }

        private void OnEnable()
        {
            if (TryGetComponent<AudioClipSpeechSource>(out AudioClipSpeechSource component))
            {
                speechSource = component;
            }
        }

        /// <summary>
        /// Toggles speaking the prompt
        /// </summary>
        /// <param name="Toggle">Speak or stop speaking</param>
        public void SpeakTheText(bool Toggle)
        {
            if (Toggle) StartCoroutine(SpeakingRoutine());
            else
            {
                if (Speaker.isPlaying)
                {
                    Speaker.Stop();
                    AudioEndedManual?.Invoke();
                }
            }
        }

        private bool StartedPlaying;

        private AudioClip GeneratedClip;
        /// <summary>
        /// The main routine for speaking
        /// </summary>
        private IEnumerator SpeakingRoutine()
        {
            SpeakRequestSent.Invoke();

            string resolvedText = VXRLTranslationRuntimeData.Resolve(translation, "english");

            // A new clip is generated only when none is cached or the translation asset has been
            // replaced. Changes to TextToSpeak, or edits inside the same translation object, reuse
            // the old clip unless ResetInput is called.
            if (GeneratedClip == null || !ReferenceEquals(OriginalTranslation, translation))
            {
                var AudioTask = TextToSpeech(resolvedText);
                // Waits for the request to finish. If it faults or is cancelled, the failure is
                // logged and nothing is played.
                yield return new WaitUntil(() => AudioTask.IsCompleted);
                if (!AudioTask.IsCompletedSuccessfully)
                {
                    Debug.LogError("Speech request failed for " + this.gameObject.name + ": " + (AudioTask.IsCanceled ? "cancelled" : AudioTask.Exception?.ToString()));
                    yield break;
                }
                GeneratedClip = AudioTask.Result;
                OriginalTranslation = translation;
            }

            ClipGenerated.Invoke(GeneratedClip);
            if (speechSource != null)
            {
                speechSource.clip = GeneratedClip;
            }

            // Only logs. A missing AudioSource still throws on the next line.
            if (!Speaker)
            {
                Debug.LogError("HEY! You've gotta actually assign the AudioSource to " + this.gameObject.name);
            }
            Speaker.pitch = SpeechPitch;
            Speaker.clip = GeneratedClip;
            if (DisplayText)
            {
                VXRLTranslationHandler.Translate(DisplayText, translation);
            }

            Speaker.Play();
            yield return null;
        }

        /// <summary>
        /// Gets the voice as a string.
        /// </summary>
        /// <returns></returns>
        private string GetVoice()
        {
            switch (voice)
            {
                case OAI_Voice.Alloy:
                    return "alloy";
                case OAI_Voice.Echo:
                    return "echo";
                case OAI_Voice.Fable:
                    return "fable";
                case OAI_Voice.Onyx:
                    return "onyx";
                case OAI_Voice.Nova:
                    return "nova";
                case OAI_Voice.Shimmer:
                    return "shimmer";
                // Any enum value not listed falls back to "echo".
                default:
                    return "echo";
            }
        }

        private void Update()
        {
            FinishedPlaying();
        }

        /// <summary>
        /// Works like an edge detector. AudioFinished fires once on the first frame after playback
        /// goes from playing to stopped, whether it ended naturally or was stopped.
        /// </summary>
        private void FinishedPlaying()
        {
            if (Speaker.isPlaying)
            {
                StartedPlaying = true;
            }

            if (StartedPlaying && !Speaker.isPlaying)
            {
                AudioFinished?.Invoke();
                StartedPlaying = false;
            }
        }

        /// <summary>
        /// End the playback immediately.
        /// </summary>
        public void EndPlayback()
        {
            if (Speaker.isPlaying)
            {
                Speaker.Stop();
                AudioEndedManual?.Invoke();
                // Resets StartedPlaying so FinishedPlaying does not fire AudioFinished a second
                // time for this stop.
                AudioFinished?.Invoke();
                StartedPlaying = false;
            }
        }

        public void ResetInput()
        {
            GeneratedClip = null;
        }
    }
}
