using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace BRATAREL
{
    /// <summary>
    /// Abstract base class for always-active agent tools that can execute concurrently based on user prompts.
    /// Tools inherit from this class and can register themselves with an Agent instance to intercept function calls.
    /// </summary>
    public abstract class AgentTool : MonoBehaviour
    {
        /// <summary>
        /// If true, the results of the tool call will be stored in the conversation history and generate an additional API call in order to respond to the tool's output.
        /// </summary>
        public bool use_messages = true;

        /// <summary>
        /// The owner (agent) that has registered this tool.
        /// </summary>
        public Agent owner;

        /// <summary>
        /// Gets the OpenAI tool definition for this tool.
        /// </summary>
        /// <returns>A JObject containing the tool definition in OpenAI format.</returns>
        public abstract JObject GetToolDefinition();

        /// <summary>
        /// Executes the tool with the provided function arguments.
        /// </summary>
        /// <param name="agent">The agent instance that called the tool.</param>
        /// <param name="tool_call">The function call as JSON.</param>
        /// <returns>A result string that can be returned to OpenAI.</returns>
        public abstract Task<string> ExecuteTool(Agent agent, JObject tool_call);

        /// <summary>
        /// Gets the name of the tool for logging and identification purposes.
        /// </summary>
        protected abstract string name { get; }

        /// <summary>
        /// Optional additional system message for a tool call. Returns null by default.
        /// </summary>
        public virtual string GetAdditionalSystemMessage(Agent agent, JObject tool_call)  
        {
            // Returning null means the tool adds no extra system message.
            return null;
        }

        /// <summary>
        /// Helper method to create a base tool definition with common properties.
        /// </summary>
        /// <param name="name">The function name.</param>
        /// <param name="description">The function description.</param>
        /// <param name="parameters">The function parameters schema.</param>
        /// <returns>A JObject containing the tool definition.</returns>
        protected JObject CreateBaseToolDefinition(string name, string description, JObject parameters)
        {
            // The definition sets strict to true, so the parameters schema must meet the chat
            // service's strict-mode rules.
            return new JObject
            {
                ["type"] = "function",
                ["name"] = name,
                ["description"] = description,
                ["parameters"] = parameters,
                ["strict"] = true
            };
        }
    }
}
