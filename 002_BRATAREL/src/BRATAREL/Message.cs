using System;
using UnityEngine;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace BRATAREL
{
    /// <summary>
    /// A plain chat message holder. None of its fields are checked or validated in this class.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Represents the role of the speaker in the conversation:
        /// "system" for system messages,
        /// "user" for messages from the human user,
        /// "assistant" for messages from the AI,
        /// "function_result" for the Result of function calls from the system.
        /// </summary>
        public string role;

        /// <summary>
        /// The content of the message. This is the text-based content.
        /// </summary>
        public string text;

        /// <summary>
        /// Optional developer-defined name for the speaker.
        /// </summary>
        public string name;

        /// <summary>
        /// Constructor initializes the message with the specified role, text, and name.
        /// </summary>
        public Message(string role, string text = null, String name = null)
        {
            this.role = role;
            this.text = text;
            this.name = name;
        }

        /// <summary>
        /// Sanitizes the 'name' field to make it compatible with API character rules (^[a-zA-Z0-9_-]+$).
        /// </summary>
        /// <returns>A sanitized name string for API calls.</returns>
        public string GetApiSafeName()
        {
            // Regex to match (and replace) any character that is NOT a letter, number, underscore, or hyphen.
            string pattern = "[^a-zA-Z0-9_-]";

            // Replace all invalid characters with an empty string.
            return Regex.Replace(name.Replace(' ', '_'), pattern, "");
        }
    }
}
