/*
 * Tracks a fixed set of statements that the model must work into its replies and lets the model
 * report progress through one tool, integrate_statements, whose action argument picks the
 * operation. On Awake or ResetIntegration the target list is copied into pendingStatements.
 * Marking a statement moves it from pending to integratedStatements, and the first time pending
 * becomes empty the isIntegrationComplete flag is set and the completion event is raised once. A
 * successful action's text is sent back to the agent through FetchResponse and GetResponse, and
 * the model's reply is returned rather than the raw status. GenerateAgentInstructions and
 * SetupAgent write the pending list into the agent's instructions once, while
 * GetAdditionalSystemMessage rebuilds it from the current state on each call.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;
using BRATAREL;
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;


namespace BRATAREL
{
	public class StatementIntegrationTool : AgentTool
    {
        /// <summary>
        /// Source list. Marking never changes it; pendingStatements is a separate copy made from
        /// it.
        /// </summary>
        [Header("Statement Integration Settings")]
        [SerializeField] private List<string> targetStatements = new List<string>();

        [Header("Configuration")]
        [SerializeField] private StatementIntegrationConfig config = new StatementIntegrationConfig();

        [Header("Debug Tools")]
        [SerializeField] private bool enableDebugButtons = true;

        [Header("Events")]
        public StatementIntegrationCompletedEvent onStatementIntegrationCompleted;

        /// <summary>
        /// Null until Awake or ResetIntegration assigns it, and every method that reads Count
        /// expects it to be set.
        /// </summary>
        private List<string> pendingStatements;
        /// <summary>
        /// Kept in the order statements were marked.
        /// </summary>
        private List<string> integratedStatements = new List<string>();
        /// <summary>
        /// Guards the completion event so the three places that check for an empty pending list
        /// raise it only once.
        /// </summary>
        private bool isIntegrationComplete = false;

        // Public properties to access targetStatements and config
        public List<string> TargetStatements => targetStatements;
        public StatementIntegrationConfig Config => config;

        protected override string name => "integrate_statements";

        /// <summary>
        /// Copying keeps the targets intact while pending shrinks.
        /// </summary>
        private void Awake()
        {
            // Initialize pending statements list
            pendingStatements = new List<string>(targetStatements);
            Debug.Log($"StatementIntegrationTool: Initialized with {pendingStatements.Count} target statements");
        }



        /// <summary>
        /// A null argument keeps the current config. A non-null one is kept by reference, so the
        /// caller's later edits apply here too.
        /// </summary>
        public void Initialize(StatementIntegrationConfig customConfig = null)
        {
            // Apply custom configuration if provided
            if (customConfig != null)
            {
                config = customConfig;
                Debug.Log($"StatementIntegrationTool: Applied custom configuration");
            }
        }

        // Generate agent instructions for statement integration
        public string GenerateAgentInstructions(string currentInstructions = "")
        {
            // The list is frozen into the text at call time. Example: pending ["A","B"] gives "A,
            // B" in both places below, and later marks do not update it.
            var pendingStatementsText = pendingStatements.Count > 0 ? string.Join(", ", pendingStatements) : "No statements defined";

            // Verbatim interpolated string: doubled braces and doubled quotes come out as literal
            // braces and quotes in the JSON examples.
            var integrationInstructions = $@"

{config.taskDescription}
You are REQUIRED to work every statement from the pending list into the conversation.
After you use a statement in your reply, you MUST call the 'mark_integrated' action for that statement, or 'mark_multiple_integrated' if multiple statements are used.
Continue this process until all statements are integrated. Do not skip or ignore any statements. Do not use a statement more than once.

PENDING STATEMENTS TO INTEGRATE: {pendingStatementsText}

TOOL USAGE WORKFLOW:
1. Call get_pending_statements to see which statements remain.
2. Choose one or more statements from the list and work it into your next reply to the user.
3. IMMEDIATELY call 'mark_integrated' for a single used statement or 'mark_multiple_integrated' if multiple statements on the used statements.
4. Repeat until all statements are integrated.

TOOL USAGE EXAMPLES:
- get_pending_statements: {{""action"": ""get_pending_statements""}}
- mark_integrated: {{""action"": ""mark_integrated"", ""statement"": ""Welcome to our experience!""}}
- mark_multiple_integrated: {{""action"": ""mark_multiple_integrated"", ""statements"": [""Welcome to our experience!"", ""Please follow safety guidelines.""]}}

INTEGRATION GUIDELINES:
- Find natural conversation moments to share the information
- You can combine multiple statements in one response if they're related, but you must mark them all as integrated
- Be conversational and engaging when sharing the information

IMPORTANT: {config.conversationalGuidance}
NEVER show the user the raw tool output or JSON data. Always respond conversationally to the user.
ONLY use the exact statement values listed above: {pendingStatementsText}

REMEMBER: After you use a statement from the pending list, you MUST call mark_integrated for that statement before moving on to the next one.";

            // Appends to, rather than replaces, whatever instructions the caller passes.
            return currentInstructions + integrationInstructions;
        }

        // Set up an agent with statement integration instructions
        public void SetupAgent(Agent agent, string currentInstructions = "")
        {
            // A null agent is ignored. The agent's instructions are overwritten with the passed
            // text plus the generated block, so the caller must pass any existing instructions to
            // keep them.
            if (agent != null)
            {
                agent.instructions = GenerateAgentInstructions(currentInstructions);
                Debug.Log("Updated agent instructions to include statement integration guidance");
                Debug.Log($"Agent registered tools count: {agent.registeredToolsCount}");
                Debug.Log($"Agent registered tool names: {String.Join(", ", agent.registeredToolNames)}");
            }
        }

        /// <summary>
        /// The action enum limits the model to the four operations that ExecuteTool switches on.
        /// </summary>
        public override JObject GetToolDefinition()
        {
            var properties = new JObject
            {
                ["action"] = new JObject
                {
                    ["type"] = "string",
                    ["enum"] = new JArray { "check_status", "mark_integrated", "get_pending_statements", "mark_multiple_integrated" },
                    ["description"] = "The action to perform"
                },
                ["statement"] = new JObject
                {
                    ["type"] = "string",
                    ["description"] = "The statement to mark as integrated (required for mark_integrated action, can be empty string for other actions)"
                },
                ["statements"] = new JObject
                {
                    ["type"] = "array",
                    ["description"] = "Array of statements to mark as integrated at once (required for mark_multiple_integrated action)",
                    ["items"] = new JObject
                    {
                        ["type"] = "string"
                    }
                }
            };

            // All three fields are required with no extras allowed, so the model sends an empty
            // statement or statements for actions that don't use them.
            var required = new JArray { "action", "statement", "statements" };

            var toolDefinition = new JObject
            {
                ["type"] = "object",
                ["properties"] = properties,
                ["required"] = required,
                ["additionalProperties"] = false
            };

            return CreateBaseToolDefinition(
                name,
                "Internal tool for tracking statement integration into conversations. Use 'check_status' to see current state, 'get_pending_statements' to get list of pending statements, 'mark_integrated' to mark a single statement as integrated (requires statement), or 'mark_multiple_integrated' to mark multiple statements at once (requires statements array). IMPORTANT: Use this tool internally to track integration - work statements into conversations naturally and mark them as integrated after sharing them with the user.",
                toolDefinition
            );
        }

        /// <summary>
        /// Validation errors return at once without a model follow-up. Only a successful action
        /// result is sent back through the agent.
        /// </summary>
        public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
        {
            Debug.Log($"(Tool called)\n\n{tool_call["name"].ToString()}\n");
            
            // A missing arguments value parses as an empty object, which then fails the action
            // check.
            JObject args = JObject.Parse(tool_call["arguments"]?.ToString() ?? "{}");
            string action = args["action"]?.ToString();
            
            // Debug logging
            Debug.Log("StatementIntegrationTool: Tool call details:");
            Debug.Log($"  Action: {action}");
            Debug.Log($"  Statement: {args["statement"]}");
            Debug.Log($"  Statements: {args["statements"]}");
            
            if (String.IsNullOrEmpty(action))
            {
                Debug.LogError("StatementIntegrationTool: Action argument missing or empty.");
                return "Error: Action argument missing.";
            }

            string result;
            switch (action)
            {
                case "check_status":
                    result = await CheckStatus();
                    break;
                case "get_pending_statements":
                    result = await GetPendingStatements();
                    break;
                case "mark_integrated":
                    // Rejects a missing or empty statement before any state changes.
                    if (args["statement"]?.ToString() == null || String.IsNullOrEmpty(args["statement"]?.ToString()))
                    {
                        Debug.LogError("StatementIntegrationTool: statement is required for mark_integrated action.");
                        return "Error: statement is required for mark_integrated action.";
                    }
                    result = await MarkIntegrated(args);
                    break;
                case "mark_multiple_integrated":
                    // Check if statements field exists and is not null
                    var statementsField = args["statements"];
                    // Rejects a missing value, a JSON null or an empty array. A non-array value
                    // passes here and is rejected in MarkMultipleIntegrated.
                    if (statementsField == null || statementsField.Type == JTokenType.Null ||
                        (statementsField.Type == JTokenType.Array && ((JArray)statementsField).Count == 0))
                    {
                        Debug.LogError("StatementIntegrationTool: statements is required for mark_multiple_integrated action.");
                        return "Error: statements is required for mark_multiple_integrated action. Use format: {\"action\": \"mark_multiple_integrated\", \"statement\": \"\", \"statements\": [\"statement1\", \"statement2\"]}";
                    }
                    result = await MarkMultipleIntegrated(args);
                    break;
                default:
                    Debug.LogError($"StatementIntegrationTool: Unknown action '{action}'.");
                    return $"Error: Unknown action '{action}'. Valid actions are: check_status, get_pending_statements, mark_integrated, mark_multiple_integrated";
            }

            // The action result is given to the agent as the tool output, and the model's
            // follow-up response is what this call returns.
            JObject followup = await agent.FetchResponse(tool_call, result);
            Debug.Log($"StatementIntegrationTool: Response: {followup}");
            return await agent.GetResponse(followup);
        }



        /// <summary>
        /// Also raises completion when pending starts empty, such as with no targets, so a status
        /// check alone can finish integration.
        /// </summary>
        private async Task<string> CheckStatus()
        {
            Debug.Log($"StatementIntegrationTool: CheckStatus");
            
            if (pendingStatements.Count == 0 && !isIntegrationComplete)
            {
                isIntegrationComplete = true;
                onStatementIntegrationCompleted?.Invoke();
            }

            if (pendingStatements.Count == 0)
            {
                return $"Statement integration complete. All required statements have been integrated into the conversation.";
            }
            else
            {
                // The reply separates "incomplete", when nothing is marked yet, from "partially
                // complete".
                if (integratedStatements.Count == 0)
                {
                    return $"Statement integration incomplete. {pendingStatements.Count} statements still need to be integrated.";
                }
                else
                {
                    return $"Statement integration partially complete. {pendingStatements.Count} statements still need to be integrated.";
                }
            }
        }

        private async Task<string> GetPendingStatements()
        {
            Debug.Log($"StatementIntegrationTool: GetPendingStatements");
            
            // Lists the pending statements joined with ", " when any remain.
            if (pendingStatements.Count == 0)
            {
                return $"All required statements have been integrated into the conversation.";
            }
            else
            {
                return $"Pending statements: {string.Join(", ", pendingStatements)}";
            }
        }
        
        private async Task<string> MarkIntegrated(JObject args)
        {
            Debug.Log($"StatementIntegrationTool: MarkIntegrated");
            string statement = args["statement"]?.ToString();
            return await MarkIntegratedInternal(statement);
        }

        /// <summary>
        /// Each entry is handled on its own, so earlier successes stay marked when later entries
        /// fail.
        /// </summary>
        private async Task<string> MarkMultipleIntegrated(JObject args)
        {
            Debug.Log($"StatementIntegrationTool: MarkMultipleIntegrated");
            // Yields null for any non-array value, which the check below turns into an error.
            var statementsArray = args["statements"] as JArray;
            
            if (statementsArray == null || statementsArray.Count == 0)
            {
                Debug.LogError("StatementIntegrationTool: statements is required for mark_multiple_integrated action.");
                return "Error: statements is required for mark_multiple_integrated action.";
            }

            var results = new List<string>();
            var successCount = 0;
            var errorCount = 0;

            // Example: pending [A,B] and input ["A","A","Z"]. The first A succeeds, the second A
            // fails because it is no longer pending, and Z fails, giving "Marked 1 statements
            // successfully, 2 errors occurred." followed by the two error texts.
            foreach (var statementToken in statementsArray)
            {
                string statement = statementToken?.ToString();
                
                // Blank or whitespace-only entries count as errors, not as statements.
                if (String.IsNullOrEmpty(statement) || statement.Trim() == "")
                {
                    results.Add("Error: statement is required for mark_multiple_integrated action.");
                    errorCount++;
                    continue;
                }

                try
                {
                    var result = await MarkIntegratedInternal(statement);
                    // Failure is detected by the "Error:" prefix that MarkIntegratedInternal puts
                    // on its rejection text.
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
                    results.Add($"Error marking statement as integrated: {ex.Message}");
                    errorCount++;
                }
            }

            // Check if all statements are integrated
            if (pendingStatements.Count == 0 && !isIntegrationComplete)
            {
                isIntegrationComplete = true;
                onStatementIntegrationCompleted?.Invoke();
            }

            if (errorCount == 0)
            {
                if (pendingStatements.Count == 0)
                {
                    return $"Successfully marked {successCount} statements as integrated. Statement integration complete.";
                }
                else
                {
                    return $"Successfully marked {successCount} statements as integrated. {pendingStatements.Count} statements still need to be integrated.";
                }
            }
            else
            {
                // Only error texts are collected, so successes appear here just as a count.
                return $"Marked {successCount} statements successfully, {errorCount} errors occurred. {string.Join("; ", results)}";
            }
        }

        /// <summary>
        /// Matching is exact string equality, so case and spacing must match a target. Remove takes
        /// only the first copy, so a duplicated target must be marked once per copy.
        /// </summary>
        private async Task<string> MarkIntegratedInternal(string statement)
        {
            // Check if the statement is in the pending list
            if (!pendingStatements.Contains(statement))
            {
                Debug.LogError($"StatementIntegrationTool: Statement is not in the pending statements list: '{statement}'");
                // The rejection lists what is still pending, so the model can retry with an exact
                // value.
                return $"Error: Statement is not in the pending statements list. Available statements are: {string.Join(", ", pendingStatements)}";
            }

            // Remove from pending and add to integrated
            pendingStatements.Remove(statement);
            integratedStatements.Add(statement);
            Debug.Log($"StatementIntegrationTool: Marked statement as integrated: '{statement}'");

            // Check if integration is complete
            if (pendingStatements.Count == 0 && !isIntegrationComplete)
            {
                isIntegrationComplete = true;
                onStatementIntegrationCompleted?.Invoke();
            }

            if (pendingStatements.Count == 0)
            {
                return $"Statement marked as integrated. Statement integration complete.";
            }
            else
            {
                return $"Statement marked as integrated. {pendingStatements.Count} statements still need to be integrated.";
            }
        }

        /// <summary>
        /// Built fresh on each call, unlike the instructions text, so it always reflects current
        /// progress.
        /// </summary>
        public override string GetAdditionalSystemMessage(Agent agent, JObject tool_call)
        {
            var pendingStatementsText = pendingStatements.Count > 0 ? string.Join(", ", pendingStatements) : "";
            
            if (pendingStatements.Count == 0)
            {
                return "All required statements have been integrated into the conversation. You can continue the conversation naturally without needing to work in any specific statements.";
            }
            else
            {
                return $"You are integrating important statements into your conversation. The following statements still need to be worked in: {pendingStatementsText}. Use the 'integrate_statements' tool to check status and mark statements as integrated, but work them into the conversation naturally. After naturally integrating a statement or multiple statements, mark them as integrated using the tool. ";
            }
        }

        /// <summary>
        /// Pending keeps target order, so this is the earliest unmarked target, or null when none
        /// remain.
        /// </summary>
        public string GetNextStatementToIntegrate()
        {
            if (pendingStatements.Count > 0)
            {
                return pendingStatements[0];
            }
            return null;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the tracked list.
        /// </summary>
        public List<string> GetCurrentStatements()
        {
            return new List<string>(integratedStatements);
        }

        public bool IsIntegrationComplete()
        {
            return isIntegrationComplete;
        }

        /// <summary>
        /// Rebuilds pending from the current targets and clears the flag so the event can fire
        /// again.
        /// </summary>
        public void ResetIntegration()
        {
            pendingStatements = new List<string>(targetStatements);
            integratedStatements.Clear();
            isIntegrationComplete = false;
        }

        // Method to set new target statements (useful for runtime changes)
        public void SetTargetStatements(List<string> newTargetStatements)
        {
            targetStatements = new List<string>(newTargetStatements);
            ResetIntegration();
        }

        /// <summary>
        /// Inspector-only diagnostics; these methods only log and change state only through Reset
        /// Integration.
        /// </summary>
        [Button("Show Pending Statements")]
        private void DebugShowPendingStatements()
        {
            if (!enableDebugButtons) return;

            if (pendingStatements.Count == 0)
            {
                Debug.Log("✅ StatementIntegrationTool: All statements are integrated! No pending statements.");
                return;
            }

            Debug.Log($"❌ StatementIntegrationTool: Pending Statements ({pendingStatements.Count}):");
            for (int i = 0; i < pendingStatements.Count; i++)
            {
                Debug.Log($"  {i + 1}. {pendingStatements[i]}");
            }
        }

        [Button("Show Integrated Statements")]
        private void DebugShowIntegratedStatements()
        {
            if (!enableDebugButtons) return;

            if (integratedStatements.Count == 0)
            {
                Debug.Log("📝 StatementIntegrationTool: No statements have been integrated yet.");
                return;
            }

            Debug.Log($"✅ StatementIntegrationTool: Integrated Statements ({integratedStatements.Count}):");
            for (int i = 0; i < integratedStatements.Count; i++)
            {
                var statement = integratedStatements[i];
                Debug.Log($"  {i + 1}. {statement}");
            }
        }

        [Button("Show All Statements Status")]
        private void DebugShowAllStatementsStatus()
        {
            if (!enableDebugButtons) return;

            Debug.Log("📊 StatementIntegrationTool: All Statements Status:");
            Debug.Log($"Integration Complete: {(isIntegrationComplete ? "✅ Yes" : "❌ No")}");
            Debug.Log($"Total Statements: {targetStatements.Count}");
            Debug.Log($"Integrated: {integratedStatements.Count} | Pending: {pendingStatements.Count}");
            Debug.Log("---");
            
            Debug.Log("📝 Pending Statements:");
            for (int i = 0; i < pendingStatements.Count; i++)
            {
                Debug.Log($"  ❌ {pendingStatements[i]}");
            }
            
            Debug.Log("✅ Integrated Statements:");
            for (int i = 0; i < integratedStatements.Count; i++)
            {
                Debug.Log($"  ✅ {integratedStatements[i]}");
            }
        }

        [Button("Show Current Statements JSON")]
        private void DebugShowCurrentStatementsJSON()
        {
            if (!enableDebugButtons) return;

            // Snapshot of pending, integrated and the completion flag, logged as indented JSON.
            var statementsData = new JObject
            {
                ["pending"] = new JArray(pendingStatements),
                ["integrated"] = new JArray(integratedStatements),
                ["complete"] = isIntegrationComplete
            };

            var jsonString = statementsData.ToString(Newtonsoft.Json.Formatting.Indented);
            Debug.Log($"📄 StatementIntegrationTool: Current Statements (JSON):");
            Debug.Log(jsonString);
        }

        [Button("Show Target Statements Schema")]
        private void DebugShowTargetStatementsSchema()
        {
            if (!enableDebugButtons) return;

            if (targetStatements.Count > 0)
            {
                Debug.Log($"🎯 StatementIntegrationTool: Target Statements:");
                for (int i = 0; i < targetStatements.Count; i++)
                {
                    Debug.Log($"  {i + 1}. {targetStatements[i]}");
                }
            }
            else
            {
                Debug.Log("⚠️ StatementIntegrationTool: No target statements set.");
            }
        }

        [Button("Reset Integration")]
        private void DebugResetIntegration()
        {
            if (!enableDebugButtons) return;

            Debug.Log($"🔄 StatementIntegrationTool: Resetting statement integration...");
            // The same reset that runtime callers use, so pending is rebuilt from the current
            // targets.
            ResetIntegration();
            Debug.Log($"✅ StatementIntegrationTool: Integration reset complete.");
        }
	}
}
