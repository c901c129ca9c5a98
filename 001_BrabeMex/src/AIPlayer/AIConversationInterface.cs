using System.Collections;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OpenAI;
using UnityEngine;

namespace AIPlayer
{
    /// <summary>
    /// One reply from an agent: its text, the audio clip for it, and the agent that produced it.
    /// </summary>
    public struct AgentResponse
    {
        public string text;
        public AudioClip audio;
        public ExperienceAgent agent;
    }

    /// <summary>
    /// Full stands alone for a whole reply; Start, Middle and End are only used together when a
    /// reply is split into chunks.
    /// </summary>
    public enum TTSContext
    {
        Start,   // First sentence of response
        Middle,  // Streaming chunks
        End,     // Last sentence of response
        Full     // Complete response (non-streaming)
    }

    public enum AudioSourceProvider
    {
        OpenAI,
        ElevenLabs
    }

    /// <summary>
    /// Interface for conversation flow strategies.
    /// Implementations handle how the AI conversation is orchestrated
    /// (single-agent pipeline, multi-agent switching, external pipeline, etc.)
    /// </summary>
    public interface IConversationFlow
    {
        /// <summary>
        /// Called once to hand the flow its conversation interface.
        /// </summary>
        void Initialize(ConversationInterface conversationInterface);

        /// <summary>
        /// Called when user speech is recognized.
        /// Returns false if input should be ignored (e.g., agent busy).
        /// </summary>
        Task<bool> HandleUserInput(string userText);

        /// <summary>
        /// Called after history restoration, if flow supports state restoration.
        /// </summary>
        void OnConversationRestored(JObject experienceData);

        /// <summary>
        /// Called when conversation starts.
        /// Returns coroutine for playing intro audio, or null to skip.
        /// </summary>
        IEnumerator OnConversationStart();

        /// <summary>
        /// Called when conversation ends.
        /// </summary>
        void OnConversationEnd();
    }
}
