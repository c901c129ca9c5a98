/*
 * Holds dialog data that Unity can serialize. Each DialogItem has a text line, a type string and
 * an optional audio clip, and can carry DialogBranch entries whose condition strings lead to
 * nested follow-up items, so items can form a tree. GenerateAudioClip fills audioClip by sending
 * the text and the agent's voice settings to OpenAIAPI.TextToSpeech.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Diagnostics.Tracing;
using UnityEngine.Serialization;

namespace BRATAREL
{
    [Serializable]
    public class DialogItem
    {
        public string text;
        public string type;
        public AudioClip audioClip;
        public bool isConditionalQuestion = false;
        [Header("Conditional Branching")]
        public List<DialogBranch> conditionalBranches = new List<DialogBranch>();

        /// <summary>
        /// When the agent has no voice, the voice falls back to "alloy". Empty text, a null result
        /// or an exception only logs a message, so any audioClip set earlier is kept.
        /// </summary>
        public async Task GenerateAudioClip(Agent agent)
        {
            if (string.IsNullOrEmpty(text))
            {
                Debug.LogWarning("Cannot generate audio for empty text");
                return;
            }

            try
            {
                string voice = agent.voice ?? "alloy";
                string instructionsText = agent.voiceInstructions ?? null;
                AudioClip result = await OpenAIAPI.TextToSpeech(text, voice, instructions: instructionsText);

                if (result == null)
                {
                    Debug.LogError("Failed to generate audio clip");
                    return;
                }

                audioClip = result;
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error generating audio: {ex.Message}");
            }
        }
    }
    [Serializable]
    public class DialogBranch
    {
        public string condition;
        /// <summary>
        /// Data saved under the field name followUpQuestions still loads into followUp.
        /// </summary>
        [FormerlySerializedAs("followUpQuestions")]
        public List<DialogItem> followUp = new List<DialogItem>();
    }
}
