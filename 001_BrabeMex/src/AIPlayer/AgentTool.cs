using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace AIPlayer
{
    /// <summary>
    /// Metadata used by the routing orchestrator to schedule tool execution.
    /// </summary>
    public class ToolMetadata
    {
        /// <summary>
        /// Mutually exclusive tool groups. Tools in the same group should not run simultaneously.
        /// Examples: "ui_navigation", "playback_control", "device_control"
        /// </summary>
        public string[] MutexGroups;

        /// <summary>
        /// Maximum concurrent executions of this specific tool. -1 = unlimited.
        /// </summary>
        public int ConcurrencyLimit;

        /// <summary>
        /// Execution priority. Higher values run before lower ones when conflicts occur.
        /// </summary>
        public int PrecedenceScore;

        /// <summary>
        /// Minimum seconds between repeated executions of this tool. 0 = no debounce.
        /// </summary>
        public float DebounceSeconds;

        /// <summary>
        /// Default metadata for tools that don't specify any constraints.
        /// </summary>
        public static ToolMetadata Default => new ToolMetadata
        {
            MutexGroups = new string[0],
            ConcurrencyLimit = 1,
            PrecedenceScore = 0,
            DebounceSeconds = 0f
        };
    }

    /// <summary>
    /// Base class for AI agent tools. Add functionality here for all tools to benefit from.
    /// </summary>
    public abstract class AgentTool : MonoBehaviour
    {
        /// <summary>
        /// Implement this method to return the tool definition in OpenAI's required format.
        /// </summary>
        public abstract JObject GetToolDefinition();

        /// <summary>
        /// Implement to perform the tool's logic and return a string result.
        /// </summary>
        public abstract Task<string> ExecuteTool(JObject tool_call);
        
        /// <summary>
        /// Helper method to generate the base parts of the tool definition.
        /// This can be used by implementations to reduce repetitive code.
        /// </summary>
        protected JObject CreateBaseToolDefinition(string functionName, string description, JObject parameters)
        {
            // "strict" is true for every tool, so under the OpenAI function-calling rules the
            // parameters schema must list every property as required and disallow additional
            // properties.
            return new JObject
            {
                ["type"] = "function",
                ["name"] = functionName,
                ["description"] = description,
                ["parameters"] = parameters,
                ["strict"] = true
            };
        }
        
        /// <summary>
        /// Gets the name of this tool function.
        /// </summary>
        protected abstract string name { get; }

        /// <summary>
        /// Returns metadata for orchestration. Override to specify mutual exclusion,
        /// concurrency limits, precedence, and debounce constraints.
        /// Default implementation returns ToolMetadata.Default.
        /// </summary>
        public virtual ToolMetadata GetMetadata()
        {
            // Returns a new instance on every call, so a caller that changes it does not affect
            // other tools.
            return ToolMetadata.Default;
        }
    }
}
