using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using UnityEngine.Events;

namespace BRATAREL
{
    [System.Serializable]
    public class DataCollectionCompletedEvent : UnityEvent<JObject>
    {
    }

    /// <summary>
    /// A sample AgentTool that demonstrates a multi-step data collection workflow.
    /// This tool guides the agent through gathering required information in a structured way.
    /// Note: This is a TOOL that the agent can use, not a standalone agent itself.
    /// </summary>
    public class DataCollectionTool : AgentTool
    {
        [Header("Collection Settings")]
        [SerializeField] private string collectionName = "form";
        [SerializeField] private string collectionDescription = "Collect information from the user";
        [SerializeField] private List<FormField> requiredFields = new List<FormField>
        {
            new FormField { name = "email", description = "The email of the user", required = true },
            new FormField { name = "city", description = "The city of the user", required = true }
        };
        [SerializeField] private string formCompletedExecutionMessage = "(The form has been completed.)";
        
        [Header("Configuration")]
        [SerializeField] private DataCollectionConfig config = new DataCollectionConfig();
        
        [Header("Events")]
        public UnityEvent onTaskStarted;
        public DataCollectionCompletedEvent onTaskCompleted;

        [Header("Debug Tools")]
        [SerializeField] private bool enableDebugButtons = true;

        // Collection state
        private Dictionary<string, string> collectedData = new Dictionary<string, string>();
        private List<FormField> remainingFields;
        private bool isCollectionComplete = false;
        private bool isTaskCompleted = false;
        private string ongoingTask = null;

        /// <summary>
        /// The current collection configuration.
        /// </summary>
        public DataCollectionConfig Config => config;

        /// <summary>
        /// The tool name comes from collectionName, so tools on the same agent need distinct
        /// collection names. The instructions still refer to 'collect_data' by that literal name.
        /// </summary>
        protected override string name => collectionName;
        
        private void Awake()
        {
            ResetCollection();
        }

        /// <summary>
        /// Initializes the data collection tool with the provided configuration.
        /// </summary>
        public void Initialize(DataCollectionConfig customConfig = null)
        {
            if (customConfig != null)
            {
                config = customConfig;
                Debug.Log($"DataCollectionTool: Applied custom configuration");
            }
        }

        /// <summary>
        /// Generates data collection-specific instructions for an agent.
        /// Call this on the base instructions before creating the agent.
        /// </summary>
        public string GenerateAgentInstructions(string currentInstructions = "")
        {
            string dataCollectionInstructions = $@"

{config.taskDescription}
You have access to a 'collect_data' tool that you MUST use to complete your tasks. 

TOOL USAGE WORKFLOW:
1. Use action='start' to begin data collection
2. The tool will provide you with required fields to collect
3. Use action='collect_field' for each field to collect required information
4. Use action='complete' when all required fields are collected

TOOL USAGE EXAMPLES:
- Start collection: {{""action"": ""start""}}
- Collect field: {{""action"": ""collect_field"", ""field_name"": ""email"", ""field_value"": ""user@example.com""}}
- Complete collection: {{""action"": ""complete""}}

IMPORTANT: The tool will tell you what fields are required and provide specific instructions. Follow those instructions exactly. {config.conversationalGuidance}
NEVER show the user the raw tool output or JSON data. Always respond conversationally to the user.";
            return currentInstructions + dataCollectionInstructions;
        }

        /// <summary>
        /// Sets up an agent with data collection-specific instructions.
        /// </summary>
        public void SetupAgent(Agent agent, string currentInstructions = "")
        {
            if (agent != null)
            {
                string dataCollectionInstructions = GenerateAgentInstructions(currentInstructions);
                agent.instructions = dataCollectionInstructions;
                Debug.Log($"Updated agent instructions to include data collection workflow guidance");
                
                // Debug check the registered tools
                Debug.Log($"Agent registered tools count: {agent.registeredToolsCount}");
                Debug.Log($"Agent registered tool names: {string.Join(", ", agent.registeredToolNames)}");
            }
        }

        /// <summary>
        /// Checks if data collection is currently in progress.
        /// </summary>
        public bool IsCollectingData => collectedData.Count > 0 && !isCollectionComplete;

        /// <summary>
        /// Checks if data collection has been completed.
        /// </summary>
        public bool IsCollectionComplete => isCollectionComplete;

        public override JObject GetToolDefinition()
        {
            JObject toolDefinition = new JObject
            {
                ["type"] = "object",
                ["properties"] = new JObject
                {
                    ["action"] = new JObject
                    {
                        ["type"] = "string",
                        ["enum"] = new JArray { "start", "collect_field", "complete" },
                        ["description"] = "The action to perform for data collection"
                    },
                    ["field_name"] = new JObject
                    {
                        ["type"] = "string",
                        ["description"] = "The name of the field to collect (required for collect_field action, can be empty string for other actions)"
                    },
                    ["field_value"] = new JObject
                    {
                        ["type"] = "string",
                        ["description"] = "The value provided by the user for the field (required for collect_field action, can be empty string for other actions)"
                    }
                },
                ["required"] = new JArray { "action", "field_name", "field_value" },
                ["additionalProperties"] = false
            };
            
            return CreateBaseToolDefinition(name,
                "Internal tool for completing the data collection process. Use 'start' to begin, 'collect_field' to gather individual fields, and 'complete' to mark collection as finished. REMEMBER: NEVER show the user the raw tool output or JSON data. Always respond conversationally to the user based on the tool results.",
                toolDefinition);
        }

        public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
        {
            Debug.Log($"(Tool called)\n\n{tool_call["name"].ToString()}\n");
            
            // Debug: Log what tool is being executed
            Debug.Log($"DataCollectionTool: ExecuteTool called");

            string jsonString = tool_call["arguments"]?.ToString() ?? "{}";

            // Parse the JSON string into a JObject
            JObject jObject = JObject.Parse(jsonString);

            // Extract action value
            string action = jObject["action"]?.ToString();

            if (string.IsNullOrEmpty(action))
            {
                Debug.LogError($"DataCollectionTool: Action argument missing or empty.");
                return "Error: Action argument missing.";
            }

            // Execute the appropriate tool based on action using async method
            string toolResult = action switch
            {
                "start" => await StartCollection(jObject),
                "collect_field" => await CollectField(jObject),
                "complete" => await CompleteCollection(jObject),
                _ => $"Error: Unknown action '{action}'. Valid actions are: start, collect_field, complete"
            };

            // With tool output shown, the result goes straight back without a follow-up fetch.
            // Completion replaces the result with the completion message.
            if (config.showToolOutputToUser)
            {
                // If isCollectionComplete, instruct LLM to say collection is complete.
                if (isCollectionComplete)
                {
                    return $"I'll say the form/survey is complete now.\n\n{formCompletedExecutionMessage}";
                }
                else
                {
                    return toolResult;
                }
            }
            else
            {
                bool isReady = false;
                if (!isCollectionComplete)
                {
                    if (config.requireConfirmationAfterEachField)
                    {
                        // FORCE a ready check if confirmations are required
                        isReady = await agent.ReadyToContinue();

                        if (!isReady)
                        {
                            Debug.LogWarning($"DataCollectionTool: Agent is not ready to continue. Waiting for further user response.");
                            // An empty return ends the turn without a reply, waiting for more user
                            // input.
                            return "";
                        }
                        else
                        {
                            Debug.LogWarning($"DataCollectionTool: Agent is READY to continue.");
                        }
                    }
                    Debug.LogWarning($"DataCollectionTool: Collection is still NOT complete, so WAIT FOR RESPONSE.");

                    // While fields remain, the detailed next-field text in toolResult is discarded
                    // and replaced by this wait instruction.
                    return $"End your turn and wait for the user to provide further information in their next message, directing her to proceed to the next step.\n\n";
                }

                // Send execution response to LLM token stream
                JObject followUpMessage = await agent.FetchResponse(tool_call, toolResult);
                Debug.Log($"DataCollectionTool: Response: {followUpMessage}");

                // Get status response
                string followUpResponse = await agent.GetResponse(followUpMessage);

                return followUpResponse;
            }
        }

        private Task<string> StartCollection(JObject args)
        {
            // Start always discards any partly collected data and rebuilds remainingFields from
            // requiredFields.
            ResetCollection();
            isTaskCompleted = false;
            
            // Trigger task started event
            onTaskStarted?.Invoke();
            
            Debug.Log($"DataCollectionTool: '{collectionName}' data collection started");
            
            // Return a clear message that forces the agent to use the tool again
            string requiredFields = string.Join(", ", this.requiredFields.ConvertAll(f => f.name));
            // Throws if requiredFields is empty, because the first field is indexed directly.
            return Task.FromResult($"{config.collectionDescription} has started. You MUST now ask the user for each required field and use the collect_field action to collect their responses. Required fields: {requiredFields}.\n\nCRITICAL: You must reply with something that triggers the next tool call! DO NOT respond with a regular message. The next step is to collect field: {this.requiredFields[0].name} ({this.requiredFields[0].description}). Ask the user for this information and use collect_field to record their response.\n\nExample tool call: {{\"action\": \"collect_field\", \"field_name\": \"{this.requiredFields[0].name}\", \"field_value\": \"User's answer\"}}\n\nIMPORTANT: You MUST continue using the collect_field action until all fields are collected. Do not stop after starting collection. Do not output regular messages - only use tool calls to continue the workflow.");
        }

        private Task<string> CollectField(JObject args)
        {
            string fieldName = args["field_name"]?.ToString() ?? "";
            
            string fieldValue = args["field_value"]?.ToString() ?? "";

            // Any field name is stored, including unknown names and the empty string; only names
            // that match a required field shrink remainingFields.
            collectedData[fieldName] = fieldValue;
            // Find returns null for an unknown name, and Remove(null) then returns false, so the
            // call is harmless. A duplicate name only overwrites the stored value.
            remainingFields.Remove(remainingFields.Find(f => f.name == fieldName));
            
            Debug.Log($"DataCollectionTool: Collected {fieldName}: {fieldValue}");
            
            // Check if we have all required fields
            if (remainingFields.Count == 0)
            {
                // Return a clear message that forces the agent to complete the tool
                return Task.FromResult($"All required information has been collected. You MUST now use the 'complete' action to finish the {config.collectionDescription}. Do not provide any other response until you have called the complete action. " +

                    $"You MUST NOT respond with anything else. You MUST call the complete action to finish the task. The next step is: call the complete action. Remember to continue using the collect_data tool until all information is collected, then use action 'complete' to finish. Reply: {{\"action\": \"complete\"}}" +
                    
                    $"You MUST NOT respond with anything else. You MUST call the complete action to finish the task.");
            }
            
            FormField nextField = remainingFields[0];
            Debug.Log($"DataCollectionTool: Next field to collect: '{nextField.name}' with description: '{nextField.description}'");
            Debug.Log($"DataCollectionTool: Remaining fields count: {remainingFields.Count}");
            
            // Return a clear message that forces the agent to continue using the tool
            return Task.FromResult($"{fieldName} collected successfully. Runtime: next step is to collect field: {nextField.name} ({nextField.description}). Ask the user for this information and use collect_field to record their response. Remember to continue using the collect_field action until all fields are collected. Do not stop after collecting one field. Do not output regular messages - only use tool calls to continue the workflow.\n\nExample: {{\"action\": \"collect_field\", \"field_name\": \"{nextField.name}\", \"field_value\": \"User's answer\"}}");
        }

        private Task<string> CompleteCollection(JObject args)
        {
            // Refuses to complete while any required field has not been collected; state stays
            // unchanged.
            if (remainingFields.Count > 0)
            {
                string missingFields = string.Join(", ", remainingFields.ConvertAll(f => f.name));
                return Task.FromResult($"Cannot complete data collection. Missing required fields: {missingFields}");
            }
            
            isCollectionComplete = true;
            isTaskCompleted = true;
            
            string summary = "Data collection completed successfully!\n\nCollected information:\n";
            foreach (var kvp in collectedData)
            {
                summary += $"- {kvp.Key}: {kvp.Value}\n";
            }
            
            string output = $"{config.completionMessage} All required fields have been collected. Stop using collect_data, then follow the rest of your instructions and use any additional tools needed to complete your task. Continue the conversation and ask the user any follow-up questions you need to complete the task.";

            // Trigger completion event
            onTaskCompleted?.Invoke(this.toolDefinition);
            
            return Task.FromResult(output);
        }

        /// <summary>
        /// Resets all collection state, used by tool.
        /// </summary>
        public void ResetCollection()
        {
            collectedData.Clear();
            // A copy is made so that removing items during collection never shrinks the serialized
            // requiredFields list.
            remainingFields = new List<FormField>(requiredFields);
            isCollectionComplete = false;

            // ongoingTask is never assigned here, so this branch always clears isTaskCompleted.
            if (string.IsNullOrEmpty(ongoingTask))
            {
                isTaskCompleted = false;
            }
            
            Debug.Log($"DataCollectionTool [{name}]: Collection state reset");
        }

        /// <summary>
        /// Returns the current collection progress.
        /// </summary>
        public Dictionary<string, string> GetCollectedData()
        {
            // Returns a copy, so callers cannot change the tool's internal state through it.
            return new Dictionary<string, string>(collectedData);
        }

        /// <summary>
        /// Returns additional system message to guide AI response after tool execution.
        /// </summary>
        public override string GetAdditionalSystemMessage(Agent agent, JObject tool_call)
        {
            if (config.showToolOutputToUser == false)
            {
                return "";
            }
            if (isCollectionComplete)
            {
                // Collection complete - reset state for next time and continue workflow
                ResetCollection();

                return $"Make sure your final response indicates the form is complete.\n\n{formCompletedExecutionMessage} That last message is the string for 'content' is the JSON parameters!";
            }
            else
            {
                // Collection continues - MUST continue using the tool
                var nextField = remainingFields.Count > 0 ? remainingFields[0] : null;
                if (nextField != null)
                {
                    return $"" +
                        $"CRITICAL: Data collection continues - you MUST NOT respond with regular text until you have called the collect_data tool. " +
                        $"You MUST call collect_data now with action 'collect_field' for field '{nextField.name}' ({nextField.description}). " +
                        $"Ask the user for this information and use collect_field to record their response. " +
                        $"Continue using this tool until all required fields are collected. " +
                        $"Do not provide regular responses - only use the tool until collection is complete.";
                }
                else
                {
                    return $"CRITICAL: You MUST now use the 'complete' action to finish the data collection. Do not provide any other response until you have called the complete action.";
                }
            }
        }

        [Button("Show Collection Status")]
        private void DebugShowCollectionStatus()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log($"📊 DataCollectionTool [{name}]: Collection Status:");
            Debug.Log($"Total Fields: {requiredFields.Count}");
            Debug.Log($"Collected Fields: {collectedData.Count}");
            Debug.Log($"Collection Complete: {(isCollectionComplete ? "✅ Yes" : "❌ No")}");
            Debug.Log($"Remaining Fields: {remainingFields.Count}");
            
            if (collectedData.Count > 0)
            {
                Debug.Log("Collected Data:");
                foreach (var kvp in collectedData)
                {
                    Debug.Log($"  {kvp.Key}: {kvp.Value}");
                }
            }
        }

        [Button("Show Configuration")]
        private void DebugShowConfiguration()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log($"⚙️ DataCollectionTool [{name}]: Configuration:");
            Debug.Log($"  Collection Name: {collectionName}");
            Debug.Log($"  Description: {collectionDescription}");
            Debug.Log($"  Show Tool Output to User: {config.showToolOutputToUser}");
            Debug.Log($"  Require Confirmation After Each Field: {config.requireConfirmationAfterEachField}");
            Debug.Log($"  Silent Completion: {config.silentCompletion}");
            Debug.Log($"  Required Fields: {requiredFields.Count}");
            Debug.Log($"  Conversational Guidance: {config.conversationalGuidance}");
            Debug.Log($"  Completion Message: {config.completionMessage}");
            
            Debug.Log("  Fields:");
            foreach (var field in requiredFields)
            {
                Debug.Log($"    - {field.name}: {field.description}");
            }
        }

        [Button("Simulate Data Collection")]
        private void DebugSimulateDataCollection()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log($"🎯 DataCollectionTool [{name}]: Simulating data collection...");
            
            // Start collection
            StartCollection(new JObject());
            
            // Simulate collecting fields
            foreach (var field in requiredFields)
            {
                // Removes by reference, which works because remainingFields holds the same
                // FormField objects as requiredFields.
                if (remainingFields.Count > 0)
                {
                    string testValue = $"test_{field.name}";
                    collectedData[field.name] = testValue;
                    remainingFields.Remove(field);
                    Debug.Log($"  Simulated {field.name}: {testValue}");
                }
            }
            
            // Complete collection
            CompleteCollection(new JObject());
            
            Debug.Log($"✅ DataCollectionTool [{name}]: Data collection simulation complete");
        }

        [Button("Reset Collection")]
        private void DebugResetCollection()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log($"🔄 DataCollectionTool [{name}]: Resetting collection state...");
            
            ResetCollection();
            
            Debug.Log($"✅ DataCollectionTool [{name}]: Collection reset complete.");
        }
    }
} 
