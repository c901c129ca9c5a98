using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BRATAREL
{
    public class DataCollectionTool : AgentTool
    {
        [Header("Data Collection Settings")]
        [SerializeField]
        private JObjectSerializable targetDataObject = null;

        [Header("Configuration")]
        [SerializeField]
        private DataCollectionConfig config = new DataCollectionConfig();

        [Header("Events")]
        public DataCollectionCompletedEvent onDataCollectionCompleted;

        [Header("Debug Tools")]
        [SerializeField]
        private bool enableDebugButtons = true;

        private JObject currentData;
        private bool isCollectionComplete = false;

        // Public properties for editor access
        public JObjectSerializable TargetDataObject => targetDataObject;
        public DataCollectionConfig Config => config;

        protected override string name => "collect_data";

        /// <summary>
        /// The working copy is a deep clone so that recording answers never mutates the serialized
        /// template, which keeps the original types for type checks and the blank state for
        /// ResetCollection.
        /// </summary>
        private void Awake()
        {
            if (targetDataObject != null)
            {
                currentData = targetDataObject.JObject.DeepClone() as JObject;
                Debug.Log($"DataCollectionTool: Initialized with target data: {currentData}");
            }
            else
            {
                currentData = new JObject();
                Debug.Log("DataCollectionTool: Initialized as null");
            }
        }

        /// <summary>
        /// Passing null keeps the existing configuration rather than clearing it.
        /// </summary>
        public void Initialize(DataCollectionConfig customConfig = null)
        {
            if (customConfig != null)
            {
                config = customConfig;
                Debug.Log("DataCollectionTool: Applied custom configuration");
            }
        }

        /// <summary>
        /// The field list comes from the template's property names, every one of them, not from the
        /// current missing fields, despite the variable name. With no template the text reads "No
        /// fields defined".
        /// </summary>
        public string GenerateAgentInstructions(string currentInstructions = "")
        {
            List<string> missingFields = new List<string>();
            if (targetDataObject?.JObject != null)
            {
                missingFields = targetDataObject.JObject.Properties().Select(p => p.Name).ToList();
            }
            string missingFieldsText = missingFields.Count > 0 ? string.Join(", ", missingFields) : "No fields defined";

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
        /// Replaces the agent's instructions with currentInstructions plus the generated guidance,
        /// so any earlier instructions not passed in are dropped. A null agent does nothing.
        /// </summary>
        public void SetupAgent(Agent agent, string currentInstructions = "")
        {
            if (agent != null)
            {
                agent.instructions = GenerateAgentInstructions(currentInstructions);
                Debug.Log("Updated agent instructions to include data collection guidance");
                Debug.Log($"Agent registered tools count: {agent.registeredToolsCount}");
                Debug.Log($"Agent registered tool names: {string.Join(", ", agent.registeredToolNames)}");
            }
        }

        public override JObject GetToolDefinition()
        {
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
            // field_name and field_value are marked required even for actions that ignore them, so
            // callers send empty strings; fields_to_set is left out of the required list, which is
            // why the instructions tell the agent to include it explicitly for
            // set_multiple_fields.
            parameters["required"] = new JArray { "action", "field_name", "field_value" };
            // Disallowing extra top-level properties means any argument outside the four listed is
            // invalid under this schema.
            parameters["additionalProperties"] = false;

            // Create a more flexible description that explains the flexible field handling
            string description = "Internal tool for tracking form data collection. Use 'check_status' to see current state, 'get_missing_fields' to get list of missing fields, 'set_field' to set a single field (requires field_name and field_value), or 'set_multiple_fields' to set multiple fields at once (requires fields_to_set object). CRITICAL: Use AGGRESSIVE logical inference! When a user answers 'no' to a primary condition, immediately use set_multiple_fields to set related follow-up fields to appropriate defaults. Look for field name patterns like 'has/what' pairs, condition/details pairs, or boolean/description pairs. Example: if hasX=false, then whatX='none'. ALWAYS analyze field names for logical relationships and think: 'What other fields become logically answerable from this response?' Use set_multiple_fields liberally to capture all logical connections.";

            return CreateBaseToolDefinition(name, description, parameters);
        }

        public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
        {
            Debug.Log("(Tool called)\n\n" + tool_call["name"].ToString() + "\n");
            // Missing arguments are treated as an empty object, which then fails the action check
            // below. Malformed JSON in arguments is not caught here and throws out of this method.
            JObject jsonObject = JObject.Parse(tool_call["arguments"]?.ToString() ?? "{}");
            var action = jsonObject["action"]?.ToString();
            
            Debug.Log($"DataCollectionTool: Tool call details:");
            Debug.Log($"  Action: {action}");
            Debug.Log($"  Field name: {jsonObject["field_name"]}");
            Debug.Log($"  Field value: {jsonObject["field_value"]}");
            Debug.Log($"  Fields to set: {jsonObject["fields_to_set"]}");

            if (string.IsNullOrEmpty(action))
            {
                Debug.LogError("DataCollectionTool: Action argument missing or empty.");
                return "Error: Action argument missing.";
            }

            string toolResponse;

            switch (action)
            {
                case "check_status":
                    toolResponse = await CheckStatus();
                    break;
                case "get_missing_fields":
                    toolResponse = await GetMissingFields();
                    break;
                case "set_field":
                    // An empty string counts as missing in GetMissingFieldNames, so rejecting
                    // empty values here keeps set_field from ever "setting" a field that would
                    // still be reported as missing.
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
                case "set_multiple_fields":
                    var fieldsToSet = jsonObject["fields_to_set"];
                    // Checked here as well as in SetMultipleFields so that a null, missing or
                    // empty object returns before any work. A non-object value such as a string
                    // passes this check and is caught by the "as JObject" cast inside
                    // SetMultipleFields.
                    if (fieldsToSet == null || fieldsToSet.Type == JTokenType.Null || 
                        (fieldsToSet.Type == JTokenType.Object && ((JObject)fieldsToSet).Count == 0))
                    {
                        Debug.LogError("DataCollectionTool: fields_to_set is required for set_multiple_fields action.");
                        return "Error: fields_to_set is required for set_multiple_fields action. Use format: {\"action\": \"set_multiple_fields\", \"field_name\": \"\", \"field_value\": \"\", \"fields_to_set\": {\"fieldName1\": \"value1\", \"fieldName2\": \"value2\"}}";
                    }
                    toolResponse = await SetMultipleFields(jsonObject);
                    break;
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

            // The tool result is fed back to the agent, and the reply it produces is returned with
            // tool choice forced to "none" for the next turn, so the agent answers the user rather
            // than chaining another tool call immediately.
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

        private async Task<string> CheckStatus()
        {
            Debug.Log("DataCollectionTool: CheckStatus");
            var missingFields = GetMissingFieldNames();
            var completedFields = GetCompletedFieldNames();

            // The same latch is checked in CheckStatus, SetFieldInternal and SetMultipleFields, so
            // whichever runs first after the last field is filled raises the event; the others see
            // the flag and skip.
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

        private async Task<string> SetField(JObject args)
        {
            Debug.Log("DataCollectionTool: SetField");
            var fieldName = args["field_name"]?.ToString();
            var fieldValue = args["field_value"]?.ToString();
            return await SetFieldInternal(fieldName, fieldValue);
        }

        private async Task<string> SetMultipleFields(JObject args)
        {
            Debug.Log("DataCollectionTool: SetMultipleFields");
            var fieldsToSet = args["fields_to_set"] as JObject;
            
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
                var fieldValue = kvp.Value?.ToString();

                // Unlike set_field, whitespace-only values are also rejected per field. One bad
                // entry does not stop the others: each field is tried and errors are counted and
                // reported together.
                if (string.IsNullOrEmpty(fieldValue) || fieldValue.Trim() == "")
                {
                    results.Add($"Error: field_value is required for field '{fieldName}'");
                    errorCount++;
                    continue;
                }

                try
                {
                    var result = await SetFieldInternal(fieldName, fieldValue);
                    // SetFieldInternal reports failures as strings starting with "Error:", so a
                    // prefix check separates them from success messages; exceptions are caught
                    // separately below.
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
            // SetFieldInternal may already have raised the event during the loop; this check is a
            // no-op then, because the flag is already set.
            if (currentMissingFields.Count == 0 && !isCollectionComplete)
            {
                isCollectionComplete = true;
                onDataCollectionCompleted?.Invoke(currentData);
            }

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
                // With any error the per-field error messages are joined with "; " after the
                // counts, e.g. 2 successes and 1 bad value gives "Set 2 fields successfully, 1
                // errors occurred. Error: ...".
                return $"Set {successCount} fields successfully, {errorCount} errors occurred. {string.Join("; ", results)}";
            }
        }

        private async Task<string> SetFieldInternal(string fieldName, string fieldValue)
        {
            // Only keys already present in currentData can be set, so the schema copied in Awake
            // or ResetCollection fixes the allowed field set; unknown names return an error
            // listing the valid keys instead of adding a new field.
            if (!currentData.ContainsKey(fieldName))
            {
                Debug.LogError($"DataCollectionTool: Field '{fieldName}' is not part of the data collection schema.");
                return $"Error: Field '{fieldName}' is not part of the data collection schema. Available fields are: {string.Join(", ", currentData.Properties().Select(p => p.Name))}";
            }

            try
            {
                // Types are read from the template, not from currentData, because currentData is
                // overwritten with the parsed value. A template value of true makes the field
                // boolean; 5 makes it integer; anything else, including null or a nested object,
                // stores the raw string.
                if (targetDataObject.JObject?[fieldName] != null)
                {
                    if (targetDataObject.JObject[fieldName].Type == JTokenType.Boolean)
                    {
                        // bool.TryParse accepts "true"/"false" in any case and ignores surrounding
                        // whitespace, but rejects "yes", "no", "1" and "0"; the error text asks
                        // the agent to resend as true or false.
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
                        // int.TryParse rejects decimals such as "3.5" and values outside the Int32
                        // range, so a template integer that needs a larger or fractional value
                        // will always fail here.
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

            var missingFields = GetMissingFieldNames();

            // Completion fires the event at most once per collection: isCollectionComplete latches
            // true and is only cleared by ResetCollection. Later edits that empty a field again do
            // not clear the flag or re-raise the event.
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

        private List<string> GetMissingFieldNames()
        {
            var missing = new List<string>();
            foreach (var kvp in currentData)
            {
                var value = kvp.Value;
                // A field counts as missing only when it is absent-valued: null, JSON null, or an
                // empty string. A whitespace-only string, false, 0 or an empty array all count as
                // answered, so a schema default of false or 0 is already "complete" before the
                // user says anything.
                if (value == null || value.Type == JTokenType.Null || (value.Type == JTokenType.String && string.IsNullOrEmpty(value.ToString())))
                {
                    missing.Add(kvp.Key);
                }
            }
            return missing;
        }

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
        /// Recomputed on every call so the agent sees the current missing fields; once none remain
        /// the text depends on silentCompletion.
        /// </summary>
        override public string GetAdditionalSystemMessage(Agent agent, JObject tool_call)
        {
            var missingFields = GetMissingFieldNames();
            List<string> availableFields = new List<string>();
            if (targetDataObject?.JObject != null)
            {
                availableFields = targetDataObject.JObject.Properties().Select(p => p.Name).ToList();
            }
            string availableFieldsText = availableFields.Count > 0 ? string.Join(", ", availableFields) : "No fields defined";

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

        /// <summary>
        /// Returns fields in the template's property order; null means nothing is missing.
        /// </summary>
        public string GetNextFieldToCollect()
        {
            var missingFields = GetMissingFieldNames();
            return missingFields.Count > 0 ? missingFields[0] : null;
        }

        /// <summary>
        /// Returns a deep copy so callers cannot change the collected data behind the tool's back.
        /// </summary>
        public JObject GetCurrentData()
        {
            return currentData.DeepClone() as JObject;
        }

        public bool IsCollectionComplete()
        {
            return isCollectionComplete;
        }

        /// <summary>
        /// Restores every field to its template value and rearms the completion event.
        /// </summary>
        public void ResetCollection()
        {
            if (targetDataObject != null)
            {
                currentData = targetDataObject.JObject.DeepClone() as JObject;
            }
            else
            {
                currentData = new JObject();
            }
            isCollectionComplete = false;
        }

        /// <summary>
        /// Relies on a conversion from JObject to JObjectSerializable; any collected answers are
        /// discarded by the reset.
        /// </summary>
        public void SetTargetDataObject(JObject newTargetData)
        {
            targetDataObject = (JObjectSerializable)newTargetData;
            ResetCollection(); // Reset collection when target data changes
        }

        #region Debug Methods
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
                // Missing fields show "NOT SET" instead of their null or empty value.
                var displayValue = isCompleted ? value.ToString() : "NOT SET";
                Debug.Log($"{status} {fieldName}: {displayValue}");
            }
        }

        [NaughtyAttributes.Button("Show Current Data JSON", NaughtyAttributes.EButtonEnableMode.Always)]
        private void DebugShowCurrentDataJSON()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("📄 DataCollectionTool: Current Data (JSON):");
            Debug.Log(currentData.ToString(Formatting.Indented));
        }

        [NaughtyAttributes.Button("Show Target Data Schema", NaughtyAttributes.EButtonEnableMode.Always)]
        private void DebugShowTargetDataSchema()
        {
            if (!enableDebugButtons) return;
            
            if (targetDataObject?.JObject != null)
            {
                Debug.Log("🎯 DataCollectionTool: Target Data Schema:");
                Debug.Log(targetDataObject.JObject.ToString(Formatting.Indented));
            }
            else
            {
                Debug.Log("⚠️ DataCollectionTool: No target data schema set.");
            }
        }

        [NaughtyAttributes.Button("Reset Collection", NaughtyAttributes.EButtonEnableMode.Always)]
        private void DebugResetCollection()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("🔄 DataCollectionTool: Resetting data collection...");
            ResetCollection();
            Debug.Log("✅ DataCollectionTool: Collection reset complete.");
        }
        #endregion
    }
} 
