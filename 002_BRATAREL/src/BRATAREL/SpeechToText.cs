using UnityEngine;
using System.Threading.Tasks;
using System;

namespace BRATAREL
{
    public class SpeechToText : MonoBehaviour
    {
        public string model = "gpt-4o-mini-transcribe";
        public Action<string> OnTranscriptionComplete;
        private bool isTranscribing = false;

        /// <summary>
        /// Processes a recorded audio clip and converts it to text
        /// </summary>
        /// <param name="recording">The audio clip to transcribe</param>
        public async Task<string> ProcessClip(AudioClip recording)
        {
            // isTranscribing is never set to true here, so this check never returns early.
            if (isTranscribing) return null;

            // Audio is sent as WAV; the result is passed to listeners and also returned.
            string result = await OpenAIAPI.SpeechToText(AudioFileHandler.ConvertAudioClipToWav(recording), model, (AIConversationManager)null);
            Debug.Log($"Transcription complete: {result}");
            OnTranscriptionComplete?.Invoke(result);
            return result;
        }
    }
}
