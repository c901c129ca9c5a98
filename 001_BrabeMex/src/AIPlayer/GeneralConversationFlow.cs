using System.Collections;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using VXR.AI;

namespace AIPlayer
{
    /// <summary>
    /// Simple general flow: no portal flow, no multi-agent orchestration.
    /// - Sends user text to the ExperienceAgent via AgentManager
    /// - Plays the opening statement at conversation start
    /// - Saves the session after each turn and restores agent threading on resumed sessions
    /// </summary>
    public class GeneralConversationFlow : MonoBehaviour, IConversationFlow
    {
        private ConversationInterface conversationInterface;

        public void Initialize(ConversationInterface conversationInterface)
        {
            this.conversationInterface = conversationInterface;
        }

        /// <summary>
        /// Returns false, and never throws, for empty response text or any failure; the caller
        /// shows the error and re-enables input.
        /// </summary>
        public async Task<bool> HandleUserInput(string userText)
        {
            try
            {
                // One-turn pipeline: get response (text + audio) and then play it
                AgentResponse response = await AgentManager.Instance.GetResponse(userText, "User");

                if (!string.IsNullOrEmpty(response.text))
                    conversationInterface.AddAgentTextToTranscript(response.text);
                else
                    return false;

                conversationInterface.SetSkipButtonActive(true);
                
                // The skip button is shown only while the reply audio plays; if this throws, the
                // catch returns false and the button is left for the caller to hide.
                await AgentManager.Instance.PlayResponseAudioAndContinue(response, null);

                conversationInterface.SetSkipButtonActive(false);
                
                // Persist a minimal session ping after each completed turn
                string lastResponseId = AgentManager.Instance.Agents[0]?.LastSafeResponseId;
                // The -1 values are passed as given; this flow stores only the response id.
                ExperienceSessionManager.Instance.SaveSession(-1, -1f, lastResponseId);

                return true;
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[GeneralConversationFlow] HandleUserInput failed: {ex.Message}\n{ex}");
                return false;
            }
        }

        public void OnConversationRestored(Newtonsoft.Json.Linq.JObject experienceData)
        {
            // Restore ExperienceAgent threading so it can continue with tools/context
            var responseId = ExperienceSessionManager.Instance.PreviousExperienceData?["last_response_id"]?.ToString();
            if (!string.IsNullOrEmpty(responseId))
            {
                AgentManager.Instance.Agents[0].SetPreviousResponseId(responseId);
                Debug.Log($"[GeneralConversationFlow] Restored agent previous_response_id: {responseId}");
            }
            else
            {
                Debug.LogWarning("[GeneralConversationFlow] No last_response_id found in session data — agent will start without conversation history.");
            }
        }

        // --- Lifecycle hooks ---
        public IEnumerator OnConversationStart()
        {
            yield return conversationInterface.PlayOpeningStatement();
        }

        public void OnConversationEnd()
        {
            // no-op for general flow
        }
    }
}
