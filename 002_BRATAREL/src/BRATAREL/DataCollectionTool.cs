/*
 * Runs a form-filling dialogue for an agent, keeping one of two kinds of state depending on
 * whether a non-empty JSON template is assigned. In fixed-field mode collectedData holds string
 * answers and remainingFields, a copy of requiredFields, shrinks as fields arrive; in template
 * mode currentData, a deep copy of the template, receives values converted to each template
 * field's JSON type. ResetCollection rebuilds both states and must run before any tool call, which
 * Awake ensures. GenerateAgentInstructions, GetToolDefinition, ExecuteTool and
 * GetAdditionalSystemMessage all branch on the same UsesTemplate test, so instructions, schema and
 * handling match one mode.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using UnityEngine.Events;

namespace BRATAREL
{
    /// <summary>
    /// Carries a JObject payload: onTaskCompleted receives a new object built from collectedData,
    /// while onDataCollectionCompleted receives the live currentData instance, which later set
    /// calls can still change until ResetCollection replaces it.
    /// </summary>
    [System.Serializable]
    public class DataCollectionCompletedEvent : UnityEvent<JObject>
    {
    }

    /// <summary>
    /// A sample AgentTool that demonstrates a multi-step data collection workflow.
    /// This tool guides the agent through gathering required information in a structured way.
    /// Note: This is a TOOL that the agent can use, not a standalone agent itself.
    /// It works in one of two ways: with a JObject template that has fields (targetDataObject), the
    /// 'collect_data' tool fills the template's fields (check_status, get_missing_fields, set_field,
    /// set_multiple_fields); otherwise it walks the fixed requiredFields list (start, collect_field, complete).
    /// </summary>
    public class DataCollectionTool : AgentTool
    {
        [Header("Collection Settings")]
        [SerializeField] private string collectionName = "form";
        [SerializeField] private string collectionDescription = "Collect information from the user";
        /// <summary>
        /// Order matters: StartCollection names the first entry as the next field and CollectField
        /// always proposes remainingFields[0], so with the defaults email is requested before city.
        /// The list must not be empty when 'start' runs, because StartCollection reads index 0.
        /// </summary>
        [SerializeField] private List<FormField> requiredFields = new List<FormField>
        {
            new FormField { name = "email", description = "The email of the user", required = true },
            new FormField { name = "city", description = "The city of the user", required = true }
        };
        /// <summary>
        /// Appended to the completion text that ExecuteTool and GetAdditionalSystemMessage return
        /// when showToolOutputToUser is on.
        /// </summary>
        [SerializeField] private string formCompletedExecutionMessage = "(The form has been completed.)";

        [Header("Data Collection Settings")]
        [SerializeField]
        private JObjectSerializable targetDataObject = null;
        
        [Header("Configuration")]
        [SerializeField] private DataCollectionConfig config = new DataCollectionConfig();
        
        [Header("Events")]
        public UnityEvent onTaskStarted;
        /// <summary>
        /// Fixed mode only: raised by CompleteCollection once every required field has been
        /// collected.
        /// </summary>
        public DataCollectionCompletedEvent onTaskCompleted;
        /// <summary>
        /// Template mode only: raised by CheckStatus, SetMultipleFields or SetFieldInternal,
        /// whichever first finds nothing missing after a reset.
        /// </summary>
        public DataCollectionCompletedEvent onDataCollectionCompleted;

        [Header("Debug Tools")]
        [SerializeField] private bool enableDebugButtons = true;

        // Collection state
        private Dictionary<string, string> collectedData = new Dictionary<string, string>();
        /// <summary>
        /// Null until ResetCollection first runs; it is a separate list from requiredFields, so
        /// removals never shrink requiredFields.
        /// </summary>
        private List<FormField> remainingFields;
        /// <summary>
        /// Set by CompleteCollection in fixed mode or the first time nothing is missing in template
        /// mode; the guards on this flag make onDataCollectionCompleted fire once per reset.
        /// </summary>
        private bool isCollectionComplete = false;
        /// <summary>
        /// Set together with isCollectionComplete by CompleteCollection; StartCollection clears it,
        /// and ResetCollection clears it only while ongoingTask is null or empty.
        /// </summary>
        private bool isTaskCompleted = false;
        private string ongoingTask = null;
        /// <summary>
        /// Template-mode working copy; its keys are fixed at reset and SetFieldInternal refuses
        /// names outside them.
        /// </summary>
        private JObject currentData;

        // Public properties for editor access
        public JObjectSerializable TargetDataObject => targetDataObject;
        /// <summary>
        /// The current collection configuration.
        /// </summary>
        public DataCollectionConfig Config => config;

        /// <summary>
        /// The tool name comes from collectionName, so tools on the same agent need distinct
        /// collection names. The instructions refer to the tool by that name.
        /// With a template the tool is always named collect_data.
        /// </summary>
        protected override string name => UsesTemplate ? "collect_data" : collectionName;

        /// <summary>
        /// A template counts once it has at least one field; an empty one leaves the fixed field list in use.
        /// </summary>
        private bool UsesTemplate => targetDataObject?.JObject != null && targetDataObject.JObject.Count > 0;

        private void Awake()
        {
            // Without this first reset remainingFields would still be null and currentData unset,
            // so the first collect_field or set_field call would throw.
            ResetCollection();
            if (UsesTemplate)
            {
                // currentData here is the fresh deep copy of the template made by the reset above.
                Debug.Log($"DataCollectionTool: Initialized with target data: {currentData}");
            }
        }

        /// <summary>
        /// Initializes the data collection tool with the provided configuration.
        /// </summary>
        public void Initialize(DataCollectionConfig customConfig = null)
        {
            // A null argument keeps the current configuration; instruction text built earlier
            // keeps the old wording.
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
            if (UsesTemplate)
            {
                // Template mode gets its own text, which names the collect_data tool and the
                // template's fields.
                return GenerateTemplateInstructions(currentInstructions);
            }

            // Interpolated verbatim text: doubled braces print literal JSON braces, and name
            // inserts collectionName so the instructions match the tool name in GetToolDefinition.
            string dataCollectionInstructions = $@"

{config.taskDescription}
You have access to a '{name}' tool that you MUST use to complete your tasks. 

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

        private string GenerateTemplateInstructions(string currentInstructions)
        {
            // Lists every template property name whatever its current value, so already filled
            // fields are named too.
            List<string> missingFields = new List<string>();
            if (targetDataObject?.JObject != null)
            {
                missingFields = targetDataObject.JObject.Properties().Select(p => p.Name).ToList();
            }
            // Falls back to 'No fields defined' when the template has no properties.
            string missingFieldsText = missingFields.Count > 0 ? string.Join(", ", missingFields) : "No fields defined";

            // Plain verbatim string, not interpolated, so JSON braces appear single and only
            // doubled quotes are escaped; the field list is inserted twice and the
            // silent-completion paragraph only when silentCompletion is on.
            string dataCollectionInstructions = @"

" + config.taskDescription + @" You have access to a 'collect_data' tool that you MUST use to gather the following information.
AVAILABLE FIELDS: " + missingFieldsText + @"
TOOL USAGE EXAMPLES:
- check_status: {""action"": ""check_status"", ""field_name"": """", ""field_value"": """"}
- get_missing_fields: {""action"": ""get_missing_fields"", ""field_name"": """", ""field_value"": """"}
- set_field: {""action"": ""set_field"", ""field_name"": ""allergiesToMedication"", ""field_value"": ""false""}
- set_multiple_fields: {""action"": ""set_multiple_fields"", ""field_name"": """", ""field_value"": """", ""fields_to_set"": {""hasHadSurgery"": ""false"", ""whatSurgeries"": ""none""}}
IMPORTANT: For set_multiple_fields, you MUST include the fields_to_set parameter even though it's not in the required array.
WORKFLOW:
1. Use the collect_data tool with action='check_status' to see what's missing (do this internally, don't show the user)
2. Use action='get_missing_fields' to get a list of what needs to be collected (do this internally)
3. Ask the user ONE conversational question at a time about the missing information
4. After each user response, analyze if their answer provides information for multiple fields
5. Use action='set_field' to record a single field, or action='set_multiple_fields' to set multiple fields at once
6. Use context clues! If one piece of obtained information informs another field, use set_multiple_fields to set both fields
7. Continue until all fields are completed

CONTEXT CLUES EXAMPLES:
- If a user's answer to one question logically answers another question, set both fields
- If a user mentions they don't have something, related fields about that topic can often be set to 'none' or 'false'
- If a user provides comprehensive information, check if it covers multiple fields
- AGGRESSIVE LOGICAL INFERENCE: If a user says 'no' to a primary condition, automatically set related follow-up fields to appropriate default values:
  * Look for 'has' + 'what' field pairs (e.g., hasX=false → whatX='none')
  * Look for condition + details field pairs (e.g., condition=false → details='N/A')
  * Look for boolean + description field pairs (e.g., boolean=false → description='none')
  * Analyze field names for logical relationships and dependencies
- ALWAYS think: 'If X is false/no, what other fields become logically answerable?'
- Study the available field names to identify logical groupings and dependencies

IMPORTANT: " + config.conversationalGuidance + @" NEVER show the user the raw tool output or JSON data. Always respond conversationally to the user. CRITICAL: Do NOT add acknowledgments like 'Thanks', 'Great to hear', 'Good', or similar phrases after each data collection. Simply ask the next question naturally without acknowledging the previous response. NEVER show the user raw tool output like 'Data collection incomplete' or 'Set 0 fields successfully'. Always convert tool outputs into natural conversation. " + (config.silentCompletion ? "SILENT COMPLETION: When all data collection is complete, the tool will return silently without generating a response. This allows you to continue with other tasks or questions without interruption." : "") + @" ONLY use the exact field names listed above: " + missingFieldsText;

            return currentInstructions + dataCollectionInstructions;
        }

        /// <summary>
        /// Sets up an agent with data collection-specific instructions.
        /// </summary>
        public void SetupAgent(Agent agent, string currentInstructions = "")
        {
            // The agent's instructions are overwritten with the combined text, so pass the
            // existing instructions to keep them; a null agent is ignored.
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

        public override JObject GetToolDefinition()
        {
            // Must agree with ExecuteTool: the template schema offers check_status,
            // get_missing_fields, set_field and set_multiple_fields, the fixed one start,
            // collect_field and complete.
            if (UsesTemplate)
            {
                return GetTemplateToolDefinition();
            }

            // All three string arguments are required and extra properties refused, so the model
            // sends empty strings for fields an action does not use.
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

        private JObject GetTemplateToolDefinition()
        {
            // fields_to_set is declared here but left out of the required list, and its
            // additionalProperties entry limits its values to strings; the instructions ask the
            // model to send it anyway for set_multiple_fields.
            var properties = new JObject
            {
                ["action"] = new JObject
                {
                    ["type"] = "string",
                    ["enum"] = new JArray { "check_status", "set_field", "get_missing_fields", "set_multiple_fields" },
                    ["description"] = "The action to perform"
                },
                ["field_name"] = new JObject { ["type"] = "string", ["description"] = "Name of the field to set (required for set_field action, can be empty string for other actions)" },
                ["field_value"] = new JObject { ["type"] = "string", ["description"] = "Value to set for the field (required for set_field action, can be empty string for other actions)" },
                ["fields_to_set"] = new JObject
                {
                    ["type"] = "object",
                    ["description"] = "Object containing multiple field names and values to set at once (required for set_multiple_fields action)",
                    ["additionalProperties"] = new JObject { ["type"] = "string" }
                },
            };

            var parameters = new JObject
            {
                ["type"] = "object",
                ["properties"] = properties
            };
            parameters["required"] = new JArray { "action", "field_name", "field_value" };
            // additionalProperties false at the top level still permits fields_to_set because it
            // is listed under properties.
            parameters["additionalProperties"] = false;

            // Create a more flexible description that explains the flexible field handling
            string description = "Internal tool for tracking form data collection. Use 'check_status' to see current state, 'get_missing_fields' to get list of missing fields, 'set_field' to set a single field (requires field_name and field_value), or 'set_multiple_fields' to set multiple fields at once (requires fields_to_set object). CRITICAL: Use AGGRESSIVE logical inference! When a user answers 'no' to a primary condition, immediately use set_multiple_fields to set related follow-up fields to appropriate defaults. Look for field name patterns like 'has/what' pairs, condition/details pairs, or boolean/description pairs. Example: if hasX=false, then whatX='none'. ALWAYS analyze field names for logical relationships and think: 'What other fields become logically answerable from this response?' Use set_multiple_fields liberally to capture all logical connections.";

            return CreateBaseToolDefinition(name, description, parameters);
        }

        /// <summary>
        /// Template mode hands off entirely to ExecuteTemplateTool; the rest handles the
        /// fixed-field actions, then picks what to return according to showToolOutputToUser and
        /// completion.
        /// </summary>
        public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
        {
            if (UsesTemplate)
            {
                return await ExecuteTemplateTool(agent, tool_call);
            }

            Debug.Log($"(Tool called)\n\n{tool_call["name"].ToString()}\n");
            
            // Debug: Log what tool is being executed
            Debug.Log($"DataCollectionTool: ExecuteTool called");

            // A missing arguments value becomes an empty object, which then fails the action
            // check; malformed JSON makes JObject.Parse throw out of this method.
            string jsonString = tool_call["arguments"]?.ToString() ?? "{}";

            // Parse the JSON string into a JObject
            JObject jObject = JObject.Parse(jsonString);

            // Extract action value
            string action = jObject["action"]?.ToString();

            // An empty or missing action returns the error at once, before any state changes.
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

            // With showToolOutputToUser on, the tool text is returned as is, except once
            // collection is complete, when a fixed completion sentence plus
            // formCompletedExecutionMessage replaces it. An unknown action reaches this point too,
            // its error text standing in as toolResult.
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
                // With showToolOutputToUser off and collection unfinished, toolResult is
                // discarded: the agent gets an empty string when confirmations are required and
                // ReadyToContinue reports false, and a fixed instruction to end its turn
                // otherwise.
                bool isReady = false;
                if (!isCollectionComplete)
                {
                    // The ready check runs after the action has already updated state, so a false
                    // result only suppresses the reply, not the recorded value.
                    if (config.requireConfirmationAfterEachField)
                    {
                        // FORCE a ready check if confirmations are required
                        isReady = await agent.ReadyToContinue();

                        if (!isReady)
                        {
                            Debug.LogWarning($"DataCollectionTool: Agent is not ready to continue. Waiting for further user response.");
                            return "";
                        }
                        else
                        {
                            Debug.LogWarning($"DataCollectionTool: Agent is READY to continue.");
                        }
                    }
                    Debug.LogWarning($"DataCollectionTool: Collection is still NOT complete, so WAIT FOR RESPONSE.");

                    // The same instruction is returned after start, each collect_field and a
                    // refused complete.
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

        /// <summary>
        /// Starts a fresh fixed-field run: state is reset, onTaskStarted fires, and the returned
        /// prompt names all fields and the first one. With the default list it reads 'Required
        /// fields: email, city.' and asks for email first.
        /// </summary>
        private Task<string> StartCollection(JObject args)
        {
            // Reset happens first so the event handlers and the returned field list see an empty
            // collection.
            ResetCollection();
            isTaskCompleted = false;
            
            // Trigger task started event
            onTaskStarted?.Invoke();
            
            Debug.Log($"DataCollectionTool: '{collectionName}' data collection started");
            
            // Return a clear message that forces the agent to use the tool again
            string requiredFields = string.Join(", ", this.requiredFields.ConvertAll(f => f.name));
            // Reads requiredFields[0] more than once, so an empty requiredFields list makes this
            // throw.
            return Task.FromResult($"{config.collectionDescription} has started. You MUST now ask the user for each required field and use the collect_field action to collect their responses. Required fields: {requiredFields}.\n\nCRITICAL: You must reply with something that triggers the next tool call! DO NOT respond with a regular message. The next step is to collect field: {this.requiredFields[0].name} ({this.requiredFields[0].description}). Ask the user for this information and use collect_field to record their response.\n\nExample tool call: {{\"action\": \"collect_field\", \"field_name\": \"{this.requiredFields[0].name}\", \"field_value\": \"User's answer\"}}\n\nIMPORTANT: You MUST continue using the collect_field action until all fields are collected. Do not stop after starting collection. Do not output regular messages - only use tool calls to continue the workflow.");
        }

        /// <summary>
        /// Stores the value under the given name, then removes the first remaining field with that
        /// name. An unknown or already collected name makes Find return null, so nothing is removed
        /// while the value is still stored. Example with the defaults: collecting email leaves
        /// [city], so the reply asks for city; collecting city next empties the list and tells the
        /// agent to call 'complete'.
        /// </summary>
        private Task<string> CollectField(JObject args)
        {
            string fieldName = args["field_name"]?.ToString() ?? "";
            
            string fieldValue = args["field_value"]?.ToString() ?? "";

            collectedData[fieldName] = fieldValue;
            remainingFields.Remove(remainingFields.Find(f => f.name == fieldName));
            
            Debug.Log($"DataCollectionTool: Collected {fieldName}: {fieldValue}");
            
            // Check if we have all required fields
            if (remainingFields.Count == 0)
            {
                // Return a clear message that forces the agent to complete the tool
                return Task.FromResult($"All required information has been collected. You MUST now use the 'complete' action to finish the {config.collectionDescription}. Do not provide any other response until you have called the complete action. " +

                    $"You MUST NOT respond with anything else. You MUST call the complete action to finish the task. The next step is: call the complete action. Remember to continue using the {name} tool until all information is collected, then use action 'complete' to finish. Reply: {{\"action\": \"complete\"}}" +
                    
                    $"You MUST NOT respond with anything else. You MUST call the complete action to finish the task.");
            }
            
            // The next field is always the first remaining one in requiredFields order, regardless
            // of which field was just collected.
            FormField nextField = remainingFields[0];
            Debug.Log($"DataCollectionTool: Next field to collect: '{nextField.name}' with description: '{nextField.description}'");
            Debug.Log($"DataCollectionTool: Remaining fields count: {remainingFields.Count}");
            
            // Return a clear message that forces the agent to continue using the tool
            return Task.FromResult($"{fieldName} collected successfully. Runtime: next step is to collect field: {nextField.name} ({nextField.description}). Ask the user for this information and use collect_field to record their response. Remember to continue using the collect_field action until all fields are collected. Do not stop after collecting one field. Do not output regular messages - only use tool calls to continue the workflow.\n\nExample: {{\"action\": \"collect_field\", \"field_name\": \"{nextField.name}\", \"field_value\": \"User's answer\"}}");
        }

        /// <summary>
        /// Refuses while any required field remains, listing their names. Otherwise it sets both
        /// completion flags and fires onTaskCompleted with collectedData turned into a JObject of
        /// string values.
        /// </summary>
        private Task<string> CompleteCollection(JObject args)
        {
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
            
            // The returned text tells the agent to stop calling this tool; ExecuteTool then
            // decides whether it reaches the agent directly or through a follow-up reply.
            string output = $"{config.completionMessage} All required fields have been collected. Stop using {name}, then follow the rest of your instructions and use any additional tools needed to complete your task. Continue the conversation and ask the user any follow-up questions you need to complete the task.";

            // Trigger completion event
            onTaskCompleted?.Invoke(JObject.FromObject(collectedData));
            
            return Task.FromResult(output);
        }

        private async Task<string> ExecuteTemplateTool(Agent agent, JObject tool_call)
        {
            Debug.Log("(Tool called)\n\n" + tool_call["name"].ToString() + "\n");
            // Same parsing as the fixed path: missing arguments become an empty object and
            // malformed JSON throws.
            JObject jsonObject = JObject.Parse(tool_call["arguments"]?.ToString() ?? "{}");
            var action = jsonObject["action"]?.ToString();
            
            Debug.Log($"DataCollectionTool: Tool call details:");
            Debug.Log($"  Action: {action}");
            Debug.Log($"  Field name: {jsonObject["field_name"]}");
            Debug.Log($"  Field value: {jsonObject["field_value"]}");
            Debug.Log($"  Fields to set: {jsonObject["fields_to_set"]}");

            // Checked before any state change, so a missing action leaves the form untouched.
            if (string.IsNullOrEmpty(action))
            {
                Debug.LogError("DataCollectionTool: Action argument missing or empty.");
                return "Error: Action argument missing.";
            }

            string toolResponse;

            switch (action)
            {
                // check_status can itself mark the form complete and raise
                // onDataCollectionCompleted.
                case "check_status":
                    toolResponse = await CheckStatus();
                    break;
                case "get_missing_fields":
                    toolResponse = await GetMissingFields();
                    break;
                // set_field is rejected when either string is missing or empty, so an empty value
                // can never be stored through this action.
                case "set_field":
                    if (string.IsNullOrEmpty(jsonObject["field_name"]?.ToString()))
                    {
                        Debug.LogError("DataCollectionTool: field_name is required for set_field action.");
                        return "Error: field_name is required for set_field action.";
                    }
                    if (string.IsNullOrEmpty(jsonObject["field_value"]?.ToString()))
                    {
                        Debug.LogError("DataCollectionTool: field_value is required for set_field action.");
                        return "Error: field_value is required for set_field action.";
                    }
                    toolResponse = await SetField(jsonObject);
                    break;
                // Only null, JSON null or an empty object is rejected here; a non-object value
                // passes, then SetMultipleFields finds no JObject and returns its own error, which
                // still goes on to the follow-up reply below.
                case "set_multiple_fields":
                    var fieldsToSet = jsonObject["fields_to_set"];
                    if (fieldsToSet == null || fieldsToSet.Type == JTokenType.Null || 
                        (fieldsToSet.Type == JTokenType.Object && ((JObject)fieldsToSet).Count == 0))
                    {
                        Debug.LogError("DataCollectionTool: fields_to_set is required for set_multiple_fields action.");
                        return "Error: fields_to_set is required for set_multiple_fields action. Use format: {\"action\": \"set_multiple_fields\", \"field_name\": \"\", \"field_value\": \"\", \"fields_to_set\": {\"fieldName1\": \"value1\", \"fieldName2\": \"value2\"}}";
                    }
                    toolResponse = await SetMultipleFields(jsonObject);
                    break;
                // Unknown actions and the validation failures above return their error text
                // directly, with no follow-up reply.
                default:
                    Debug.LogError($"DataCollectionTool: Unknown action '{action}'.");
                    return $"Error: Unknown action '{action}'. Valid actions are: check_status, get_missing_fields, set_field, set_multiple_fields";
            }

            // Check if collection is complete and silent completion is enabled
            if (GetMissingFieldNames().Count == 0 && config.silentCompletion)
            {
                Debug.Log("DataCollectionTool: Silent completion enabled - returning null to prevent agent response");
                return null; // Return null to prevent any agent response generation
            }

            // Sends the tool call and the action's result back to the agent with the extra
            // arguments shown, then requests the reply with 'none' as the tool-choice override and
            // history saving on; that reply is what the tool returns.
            var fetchResponse = await agent.FetchResponse(
                              tool_call,
                              toolResponse,
                              null,
                              null,
                              true,
                              null
                          );

            Debug.Log($"DataCollectionTool: Response: {fetchResponse}");
            return await agent.GetResponse(
                fetchResponse,
                overrideToolChoiceForNextTurn: "none",
                overrideAddToMessageHistory: true
            );
        }

        /// <summary>
        /// Marks completion the first time nothing is missing, then reports one of three states.
        /// Example: with name empty and age set, missing is [name] and completed is [age], giving
        /// 'Data collection partially complete. 1 fields still need to be collected.'
        /// </summary>
        private async Task<string> CheckStatus()
        {
            Debug.Log("DataCollectionTool: CheckStatus");
            var missingFields = GetMissingFieldNames();
            var completedFields = GetCompletedFieldNames();

            if (missingFields.Count == 0 && !isCollectionComplete)
            {
                isCollectionComplete = true;
                onDataCollectionCompleted?.Invoke(currentData);
            }

            if (missingFields.Count == 0)
            {
                return $"Data collection complete. All required information has been collected.";
            }
            else if (completedFields.Count == 0)
            {
                return $"Data collection incomplete. {missingFields.Count} fields still need to be collected.";
            }
            else
            {
                return $"Data collection partially complete. {missingFields.Count} fields still need to be collected.";
            }
        }

        /// <summary>
        /// Names come out in currentData property order, which is the template's order.
        /// </summary>
        private async Task<string> GetMissingFields()
        {
            Debug.Log("DataCollectionTool: GetMissingFields");
            var missingFields = GetMissingFieldNames();
            if (missingFields.Count == 0)
            {
                return "All required information has been collected.";
            }
            else
            {
                return $"Missing fields: {string.Join(", ", missingFields)}";
            }
        }

        /// <summary>
        /// The caller has already rejected a missing or empty name or value, so both strings reach
        /// SetFieldInternal non-empty.
        /// </summary>
        private async Task<string> SetField(JObject args)
        {
            Debug.Log("DataCollectionTool: SetField");
            var fieldName = args["field_name"]?.ToString();
            var fieldValue = args["field_value"]?.ToString();
            return await SetFieldInternal(fieldName, fieldValue);
        }

        /// <summary>
        /// Sets each entry independently with no rollback: failures are collected while successful
        /// fields stay set. Example: with a boolean hasX field, entries hasX 'false', whatX 'none'
        /// and other '1', where other is not a template field, give 'Set 2 fields successfully, 1
        /// errors occurred.' followed by the schema error.
        /// </summary>
        private async Task<string> SetMultipleFields(JObject args)
        {
            Debug.Log("DataCollectionTool: SetMultipleFields");
            var fieldsToSet = args["fields_to_set"] as JObject;
            
            // Repeats the caller's check so this method stands on its own; a non-object
            // fields_to_set ends here.
            if (fieldsToSet == null || fieldsToSet.Count == 0)
            {
                Debug.LogError("DataCollectionTool: fields_to_set is required for set_multiple_fields action.");
                return "Error: fields_to_set is required for set_multiple_fields action.";
            }

            var results = new List<string>();
            var successCount = 0;
            var errorCount = 0;

            foreach (var kvp in fieldsToSet)
            {
                var fieldName = kvp.Key;
                // Non-string JSON values are turned into their text form, so true arrives as
                // 'True', which bool.TryParse accepts.
                var fieldValue = kvp.Value?.ToString();

                // Empty and whitespace-only values are rejected per field rather than failing the
                // whole call.
                if (string.IsNullOrEmpty(fieldValue) || fieldValue.Trim() == "")
                {
                    results.Add($"Error: field_value is required for field '{fieldName}'");
                    errorCount++;
                    continue;
                }

                // An exception from one field becomes an error entry so the loop continues with
                // the next.
                try
                {
                    var result = await SetFieldInternal(fieldName, fieldValue);
                    // Text results starting with 'Error:' count as failures and are kept for the
                    // summary; anything else counts as a success.
                    if (result.StartsWith("Error:"))
                    {
                        results.Add(result);
                        errorCount++;
                    }
                    else
                    {
                        successCount++;
                    }
                }
                catch (Exception ex)
                {
                    results.Add($"Error setting field '{fieldName}': {ex.Message}");
                    errorCount++;
                }
            }

            // Check completion status
            var currentMissingFields = GetMissingFieldNames();
            if (currentMissingFields.Count == 0 && !isCollectionComplete)
            {
                isCollectionComplete = true;
                onDataCollectionCompleted?.Invoke(currentData);
            }

            // The error branch lists only failure messages; successful fields are reported by
            // count alone.
            if (errorCount == 0)
            {
                if (currentMissingFields.Count == 0)
                {
                    return $"Successfully set {successCount} fields. Data collection complete.";
                }
                else
                {
                    return $"Successfully set {successCount} fields. {currentMissingFields.Count} fields still need to be collected.";
                }
            }
            else
            {
                return $"Set {successCount} fields successfully, {errorCount} errors occurred. {string.Join("; ", results)}";
            }
        }

        /// <summary>
        /// Only names already present in currentData can be set, so the template's keys form the
        /// schema. The conversion target comes from the template's token, not the current value, so
        /// a field keeps its type across repeated sets. Booleans go through bool.TryParse, which
        /// ignores case but rejects 'yes' or 'no'; integers through int.TryParse, which rejects
        /// '3.5' and values outside the 32-bit range; strings and every other token type are stored
        /// as text.
        /// </summary>
        private async Task<string> SetFieldInternal(string fieldName, string fieldValue)
        {
            if (!currentData.ContainsKey(fieldName))
            {
                Debug.LogError($"DataCollectionTool: Field '{fieldName}' is not part of the data collection schema.");
                return $"Error: Field '{fieldName}' is not part of the data collection schema. Available fields are: {string.Join(", ", currentData.Properties().Select(p => p.Name))}";
            }

            try
            {
                if (targetDataObject.JObject?[fieldName] != null)
                {
                    if (targetDataObject.JObject[fieldName].Type == JTokenType.Boolean)
                    {
                        if (bool.TryParse(fieldValue, out bool boolValue))
                        {
                            currentData[fieldName] = boolValue;
                        }
                        else
                        {
                            Debug.LogError($"DataCollectionTool: '{fieldValue}' cannot be converted to boolean for field '{fieldName}'.");
                            return $"Error: '{fieldValue}' cannot be converted to boolean for field '{fieldName}'. Please provide 'true' or 'false'.";
                        }
                    }
                    else if (targetDataObject.JObject[fieldName].Type == JTokenType.Integer)
                    {
                        if (int.TryParse(fieldValue, out int intValue))
                        {
                            currentData[fieldName] = intValue;
                        }
                        else
                        {
                            Debug.LogError($"DataCollectionTool: '{fieldValue}' cannot be converted to integer for field '{fieldName}'.");
                            return $"Error: '{fieldValue}' cannot be converted to integer for field '{fieldName}'. Please provide a valid number.";
                        }
                    }
                    else if (targetDataObject.JObject[fieldName].Type == JTokenType.String)
                    {
                        currentData[fieldName] = fieldValue;
                    }
                    else
                    {
                        currentData[fieldName] = fieldValue; // Default to string
                    }
                }
                else
                {
                    currentData[fieldName] = fieldValue; // Default to string if not defined in target
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"DataCollectionTool: Error setting field '{fieldName}': {ex.Message}");
                return $"Error setting field '{fieldName}': {ex.Message}";
            }

            // After a successful set, completion is re-evaluated here so set_field alone can
            // finish the form and fire onDataCollectionCompleted.
            var missingFields = GetMissingFieldNames();

            if (missingFields.Count == 0 && !isCollectionComplete)
            {
                isCollectionComplete = true;
                onDataCollectionCompleted?.Invoke(currentData);
            }

            if (missingFields.Count == 0)
            {
                return $"Field '{fieldName}' set successfully. Data collection complete.";
            }
            else
            {
                return $"Field '{fieldName}' set successfully. {missingFields.Count} fields still need to be collected.";
            }
        }

        /// <summary>
        /// A field is missing only when its value is absent, JSON null or an empty string; false, 0
        /// and whitespace-only text all count as filled, so template defaults of those kinds are
        /// never asked for.
        /// </summary>
        private List<string> GetMissingFieldNames()
        {
            var missing = new List<string>();
            foreach (var kvp in currentData)
            {
                var value = kvp.Value;
                if (value == null || value.Type == JTokenType.Null || (value.Type == JTokenType.String && string.IsNullOrEmpty(value.ToString())))
                {
                    missing.Add(kvp.Key);
                }
            }
            return missing;
        }

        /// <summary>
        /// Exact complement of GetMissingFieldNames over the same currentData keys.
        /// </summary>
        private List<string> GetCompletedFieldNames()
        {
            var completed = new List<string>();
            foreach (var kvp in currentData)
            {
                var value = kvp.Value;
                if (value != null && value.Type != JTokenType.Null && !(value.Type == JTokenType.String && string.IsNullOrEmpty(value.ToString())))
                {
                    completed.Add(kvp.Key);
                }
            }
            return completed;
        }

        /// <summary>
        /// Resets all collection state, used by tool.
        /// </summary>
        public void ResetCollection()
        {
            // Rebuilds both modes' state; the deep clone keeps tool edits away from the template,
            // and this runs from Awake, StartCollection, SetTargetDataObject and, after
            // completion, GetAdditionalSystemMessage.
            collectedData.Clear();
            remainingFields = new List<FormField>(requiredFields);
            isCollectionComplete = false;
            // With no template, currentData becomes an empty object, so GetMissingFieldNames
            // returns nothing and GetNextFieldToCollect returns null.
            currentData = targetDataObject?.JObject != null ? targetDataObject.JObject.DeepClone() as JObject : new JObject();

            if (string.IsNullOrEmpty(ongoingTask))
            {
                isTaskCompleted = false;
            }
            
            // name depends on UsesTemplate, so the log shows collect_data or collectionName.
            Debug.Log($"DataCollectionTool [{name}]: Collection state reset");
        }

        /// <summary>
        /// Returns the current collection progress.
        /// </summary>
        public Dictionary<string, string> GetCollectedData()
        {
            // Returns a copy, so callers can change it without touching the tool's state.
            return new Dictionary<string, string>(collectedData);
        }

        /// <summary>
        /// Returns additional system message to guide AI response after tool execution.
        /// </summary>
        public override string GetAdditionalSystemMessage(Agent agent, JObject tool_call)
        {
            // Template mode always returns guidance; fixed mode returns nothing unless
            // showToolOutputToUser is on.
            if (UsesTemplate)
            {
                return GetTemplateSystemMessage();
            }
            if (config.showToolOutputToUser == false)
            {
                return "";
            }
            // Resets state as a side effect, so only the first call after completion gets the
            // completion text; a second call sees the full remainingFields list again and asks for
            // the first field, email with the defaults.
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
                        $"CRITICAL: Data collection continues - you MUST NOT respond with regular text until you have called the {name} tool. " +
                        $"You MUST call {name} now with action 'collect_field' for field '{nextField.name}' ({nextField.description}). " +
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

        private string GetTemplateSystemMessage()
        {
            // Lists the missing names and, separately, every template name, so the agent is told
            // what is left and which names are valid.
            var missingFields = GetMissingFieldNames();
            List<string> availableFields = new List<string>();
            if (targetDataObject?.JObject != null)
            {
                availableFields = targetDataObject.JObject.Properties().Select(p => p.Name).ToList();
            }
            string availableFieldsText = availableFields.Count > 0 ? string.Join(", ", availableFields) : "No fields defined";

            // Once nothing is missing the wording depends on silentCompletion, matching the null
            // return in ExecuteTemplateTool.
            if (missingFields.Count == 0)
            {
                if (config.silentCompletion)
                {
                    return "All data collection fields have been completed. The tool will return silently, allowing you to continue with other tasks or questions without interruption.";
                }
                else
                {
                    return "All data collection fields have been completed. You can inform the user that the form is complete and thank them for their cooperation.";
                }
            }

            return $"You are collecting information for a form. The following information is still needed: {string.Join(", ", missingFields)}. Use the collect_data tool to check status and set field values, but ask questions conversationally. CRITICAL: Use AGGRESSIVE logical inference! If a user's answer provides information for multiple fields, use the set_multiple_fields action to set them all at once. LOGICAL INFERENCE PATTERNS: When analyzing the available field names, look for these common patterns:\n- 'has' + 'what' pairs (e.g., if hasX=false, then whatX='none')\n- Condition + details pairs (e.g., if condition=false, then details='N/A')\n- Boolean + description pairs (e.g., if boolean=false, then description='none')\n- Any field dependencies where one answer logically determines another\nALWAYS think: 'What other fields become logically answerable from this response?' Study the field names to identify relationships. Ask one question at a time in a natural, professional manner. After each response, analyze ALL possible logical connections and use set_multiple_fields to set as many fields as possible. CRITICAL: Do NOT add acknowledgments like 'Thanks', 'Great to hear', 'Good', or similar phrases after each data collection. Simply ask the next question naturally without acknowledging the previous response. NEVER show the user raw tool output like 'Data collection incomplete' or 'Set 0 fields successfully'. Always convert tool outputs into natural conversation. ONLY use these exact field names: {availableFieldsText}";
        }

        public string GetNextFieldToCollect()
        {
            var missingFields = GetMissingFieldNames();
            // Returns the first missing template field, or null when nothing is missing, including
            // in fixed mode where currentData has no fields.
            return missingFields.Count > 0 ? missingFields[0] : null;
        }

        public JObject GetCurrentData()
        {
            // A deep copy, so callers cannot alter the working data.
            return currentData.DeepClone() as JObject;
        }

        public bool IsCollectionComplete()
        {
            return isCollectionComplete;
        }

        public void SetTargetDataObject(JObject newTargetData)
        {
            // The reset that follows rebuilds currentData and remainingFields from the new
            // template; because the mode follows the template, the tool name can change here,
            // while tool definitions and instructions produced earlier keep the old name.
            targetDataObject = (JObjectSerializable)newTargetData;
            ResetCollection(); // Reset collection when target data changes
        }

        /// <summary>
        /// NaughtyAttributes draws these as inspector buttons; each does nothing while
        /// enableDebugButtons is off. The first group reports fixed-field state.
        /// </summary>
        [Button("Show Collection Status")]
        private void DebugShowCollectionStatus()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log($"📊 DataCollectionTool [{name}]: Collection Status:");
            // Total Fields counts requiredFields, while the template buttons below count
            // currentData.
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

        /// <summary>
        /// Runs a fixed-field collection without an agent: StartCollection fires onTaskStarted,
        /// each field gets a test_ value written directly rather than via CollectField, and
        /// CompleteCollection fires onTaskCompleted with those values. The returned tasks are
        /// already complete, so ignoring them loses no work.
        /// </summary>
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

        #region Debug Methods
        /// <summary>
        /// The buttons in this region inspect template-mode state in currentData.
        /// </summary>
        [NaughtyAttributes.Button("Show Missing Fields", NaughtyAttributes.EButtonEnableMode.Always)]
        private void DebugShowMissingFields()
        {
            if (!enableDebugButtons) return;
            
            var missingFields = GetMissingFieldNames();
            if (missingFields.Count == 0)
            {
                Debug.Log("✅ DataCollectionTool: All fields are complete! No missing fields.");
            }
            else
            {
                Debug.Log($"❌ DataCollectionTool: Missing Fields ({missingFields.Count}):");
                for (int i = 0; i < missingFields.Count; i++)
                {
                    Debug.Log($"  {i + 1}. {missingFields[i]}");
                }
            }
        }

        [NaughtyAttributes.Button("Show Completed Fields", NaughtyAttributes.EButtonEnableMode.Always)]
        private void DebugShowCompletedFields()
        {
            if (!enableDebugButtons) return;
            
            var completedFields = GetCompletedFieldNames();
            if (completedFields.Count == 0)
            {
                Debug.Log("📝 DataCollectionTool: No fields have been completed yet.");
            }
            else
            {
                Debug.Log($"✅ DataCollectionTool: Completed Fields ({completedFields.Count}):");
                for (int i = 0; i < completedFields.Count; i++)
                {
                    var fieldName = completedFields[i];
                    // Completed names come from currentData itself, so the indexer always finds a
                    // value.
                    var value = currentData[fieldName];
                    Debug.Log($"  {i + 1}. {fieldName}: {value}");
                }
            }
        }

        [NaughtyAttributes.Button("Show All Fields Status", NaughtyAttributes.EButtonEnableMode.Always)]
        private void DebugShowAllFieldsStatus()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("📊 DataCollectionTool: All Fields Status:");
            Debug.Log($"Collection Complete: {(isCollectionComplete ? "✅ Yes" : "❌ No")}");
            Debug.Log($"Total Fields: {currentData.Count}");
            
            var missingFields = GetMissingFieldNames();
            var completedFields = GetCompletedFieldNames();
            
            Debug.Log($"Completed: {completedFields.Count} | Missing: {missingFields.Count}");
            Debug.Log("---");
            
            foreach (var kvp in currentData)
            {
                var fieldName = kvp.Key;
                var value = kvp.Value;
                var isCompleted = !missingFields.Contains(fieldName);
                var status = isCompleted ? "✅" : "❌";
                // Missing fields print as NOT SET instead of their null or empty value.
                var displayValue = isCompleted ? value.ToString() : "NOT SET";
                Debug.Log($"{status} {fieldName}: {displayValue}");
            }
        }

        [NaughtyAttributes.Button("Show Current Data JSON", NaughtyAttributes.EButtonEnableMode.Always)]
        private void DebugShowCurrentDataJSON()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("📄 DataCollectionTool: Current Data (JSON):");
            // Formatting.Indented prints the working copy as multi-line JSON.
            Debug.Log(currentData.ToString(Formatting.Indented));
        }

        [NaughtyAttributes.Button("Show Target Data Schema", NaughtyAttributes.EButtonEnableMode.Always)]
        private void DebugShowTargetDataSchema()
        {
            if (!enableDebugButtons) return;
            
            if (targetDataObject?.JObject != null)
            {
                Debug.Log("🎯 DataCollectionTool: Target Data Schema:");
                // Prints the template itself, not the working copy, so values set by the tool do
                // not appear here.
                Debug.Log(targetDataObject.JObject.ToString(Formatting.Indented));
            }
            else
            {
                Debug.Log("⚠️ DataCollectionTool: No target data schema set.");
            }
        }
        #endregion
    }
} 
