/*
 * Lets a language-model agent decide, through a 'check_continuation' tool call, whether the
 * conversation may move on. SetupAgent writes the decision rules into the agent's instructions and
 * GetToolDefinition advertises a two-action schema; when the agent calls the tool, ExecuteTool
 * parses the arguments, updates the approval state through ApproveContinuation or
 * DisapproveContinuation, and either returns the tool text directly or asks the agent for a
 * follow-up reply. Two flags are shared between ExecuteTool and GetAdditionalSystemMessage, so the
 * extra system message depends on what the last call did, and ResetContinuation clears them before
 * the next evaluation.
 */
using UnityEngine;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using UnityEngine.Events;

namespace BRATAREL
{
    /// <summary>
    /// Raised with no arguments on each approval, including repeated ones, by ApproveContinuation
    /// and by the simulation button.
    /// </summary>
    [System.Serializable]
    public class ContinuationApprovedEvent : UnityEvent
    {
    }

    public class ContinuationTool : AgentTool
    {
        [Header("Continuation Settings")]
        [SerializeField] private string continuationQuery = "Does the user have any more questions or concerns that need to be addressed?";

        [Header("Configuration")]
        [SerializeField] private ContinuationConfig config = new ContinuationConfig();

        [Header("Events")]
        public ContinuationApprovedEvent onContinuationApproved;

        [Header("Debug Tools")]
        [SerializeField] private bool enableDebugButtons = true;

        /// <summary>
        /// Applied in ExecuteTool before the action is validated, so even a missing or unknown
        /// action from the agent is treated as an approval.
        /// </summary>
        [SerializeField] private bool forceContinuation = false;

        // Continuation state
        private bool isContinuationApproved = false;
        /// <summary>
        /// True only between the start and end of the follow-up reply that ExecuteTool requests
        /// after a disapproval; GetAdditionalSystemMessage reads it to choose its disapproval text.
        /// </summary>
        private bool isGeneratingDisapprovalResponse = false;

        /// <summary>
        /// The current continuation configuration.
        /// </summary>
        public ContinuationConfig Config => config;

        /// <summary>
        /// Fixed tool name; the generated instructions and the default system message both refer to
        /// the tool by this exact text.
        /// </summary>
        protected override string name => "check_continuation";

        private void Awake()
        {
            Debug.Log($"ContinuationTool: Initialized with query: '{continuationQuery}'");
        }

        /// <summary>
        /// Initializes the continuation tool with the provided configuration.
        /// </summary>
        public void Initialize(ContinuationConfig customConfig = null)
        {
            // A null argument keeps the current configuration; instructions already generated from
            // the old one are not rebuilt.
            if (customConfig != null)
            {
                config = customConfig;
                Debug.Log($"ContinuationTool: Applied custom configuration");
            }
        }

        /// <summary>
        /// Generates continuation-specific instructions for an agent.
        /// Call this on the base instructions before creating the agent.
        /// </summary>
        public string GenerateAgentInstructions(string currentInstructions = "")
        {
            // Verbatim interpolated string: doubled quotes become single quotes and doubled braces
            // become literal JSON braces in the prompt, while taskDescription, continuationQuery
            // and conversationalGuidance are spliced in from their current values.
            string continuationInstructions = $@"

{config.taskDescription}
You have access to a 'check_continuation' tool that you MUST use to evaluate whether it's appropriate to continue.

CONTINUATION QUERY: {continuationQuery}

CRITICAL CONTINUATION RULES:
🚫 NEVER CONTINUE when the user:
- Has asked ANY question (they need an answer first!)
- Expresses confusion, concern, or uncertainty
- Says things like ""wait"", ""hold on"", ""I don't understand""
- Requests clarification or more information
- Seems hesitant or unsure about anything

✅ CONTINUE when the user:
- Has explicitly indicated they're ready (""okay"", ""got it"", ""ready"", ""yes"", ""sure"")
- Shows understanding and satisfaction with simple acknowledgments
- Has no outstanding questions or concerns
- Gives positive acknowledgment without new questions
- Says things like ""alright"", ""sounds good"", ""that works"", ""I understand""
- Provides simple confirmations like ""yep"", ""yeah"", ""right"", ""correct""
- Responds negatively to questions about having questions/concerns (""no"", ""nope"", ""none"", ""nothing"", ""all good"")

TOOL USAGE WORKFLOW:
1. Use action='approve_continuation' when you determine it's appropriate to continue
2. Use action='disapprove_continuation' when you determine it's not appropriate to continue

TOOL USAGE EXAMPLES:
- approve_continuation: {{""action"": ""approve_continuation"", ""rationale"": ""User has indicated they're ready to proceed""}}
- disapprove_continuation: {{""action"": ""disapprove_continuation"", ""rationale"": ""User has asked a question that needs to be addressed first""}}

HOW TO EVALUATE:
- Look at the user's MOST RECENT message - did they ask a question or express concern?
- If YES: DO NOT CONTINUE - address their question/concern first
- If NO: Check if they've indicated readiness, understanding, or simple acknowledgment
- Look for positive signals like confirmations, agreements, or simple acknowledgments
- CONTEXT MATTERS: ""No""/""Nope"" responses to ""any questions?"" are POSITIVE continuation signals
- When the user seems satisfied and hasn't asked new questions, it's likely safe to continue

IMPORTANT: {config.conversationalGuidance}
NEVER show the user the raw tool output or JSON data. Always respond conversationally to the user.
A user asking a question is NEVER a reason to continue - it's a reason to STOP and help them!";
            // The block starts with blank lines, so it is appended after the caller's instructions
            // without any further separator.
            return currentInstructions + continuationInstructions;
        }

        /// <summary>
        /// Sets up an agent with continuation-specific instructions.
        /// </summary>
        public void SetupAgent(Agent agent, string currentInstructions = "")
        {
            // The agent's instructions are replaced by the combined text, so callers must pass the
            // existing instructions as currentInstructions to keep them; a null agent is ignored.
            if (agent != null)
            {
                string continuationInstructions = GenerateAgentInstructions(currentInstructions);
                agent.instructions = continuationInstructions;
                Debug.Log($"Updated agent instructions to include continuation evaluation guidance");
                
                // Debug check the registered tools
                Debug.Log($"Agent registered tools count: {agent.registeredToolsCount}");
                Debug.Log($"Agent registered tool names: {string.Join(", ", agent.registeredToolNames)}");
            }
        }

        public override JObject GetToolDefinition()
        {
            // Both arguments are required and extra properties are refused, so the model must send
            // a rationale string even when it has nothing to say.
            var parameters = new JObject
            {
                ["type"] = "object",
                ["properties"] = new JObject
                {
                    ["action"] = new JObject
                    {
                        ["type"] = "string",
                        ["enum"] = new JArray { "approve_continuation", "disapprove_continuation" },
                        ["description"] = "The action to perform for continuation evaluation"
                    },
                    ["rationale"] = new JObject
                    {
                        ["type"] = "string",
                        ["description"] = "Explanation for why continuation is appropriate (required for approve_continuation action, can be empty string for other actions)"
                    }
                },
                ["required"] = new JArray { "action", "rationale" },
                ["additionalProperties"] = false
            };

            return CreateBaseToolDefinition(name,
                "Internal tool for managing continuation decisions. Use 'approve_continuation' to approve moving forward when appropriate, or 'disapprove_continuation' to prevent continuation when the user has questions or concerns that need to be addressed first. IMPORTANT: This tool helps manage conversation flow based on user readiness and satisfaction.",
                parameters);
        }

        public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
        {
            Debug.Log($"(Tool called)\n\n{tool_call["name"].ToString()}\n");
            
            // The arguments arrive as a JSON string; a missing value becomes an empty object,
            // which then fails the action check unless forceContinuation is on, and malformed JSON
            // makes JObject.Parse throw out of this method.
            string jsonString = tool_call["arguments"]?.ToString() ?? "{}";

            // Parse the JSON string into a JObject
            JObject jObject = JObject.Parse(jsonString);

            // Extract action value
            string action = jObject["action"]?.ToString();

            if (forceContinuation)
            {
                action = "approve_continuation";
            }

            // Debug: Log tool call details
            Debug.Log($"ContinuationTool: Tool call details:");
            Debug.Log($"  Action: {action}");
            Debug.Log($"  Rationale: {jObject["rationale"]}");

            if (string.IsNullOrEmpty(action))
            {
                Debug.LogError("ContinuationTool: Action argument missing or empty.");
                return "Error: Action argument missing.";
            }

            // Execute the appropriate tool based on action
            string toolResult;
            // An unknown action returns its error text at once, leaving both state flags
            // untouched.
            switch (action)
            {
                case "approve_continuation":
                    toolResult = await ApproveContinuation(jObject);
                    break;
                case "disapprove_continuation":
                    toolResult = await DisapproveContinuation(jObject);
                    break;
                default:
                    Debug.LogError($"ContinuationTool: Unknown action '{action}'.");
                    return $"Error: Unknown action '{action}'. Valid actions are: approve_continuation, disapprove_continuation";
            }

            // Decides whether a follow-up reply is needed. Approval with
            // respondToUserOnContinuation off returns an empty string even though the state
            // changed and the event fired; disapproval with conversational responses off returns
            // the disapproval text itself. Approval with responses on, or disapproval with
            // conversational responses on, falls through to the follow-up below.
            if (action == "approve_continuation" && !config.respondToUserOnContinuation)
            {
                return "";
            }
            else if (action == "disapprove_continuation" && !config.generateConversationalResponseOnDisapproval)
            {
                return toolResult;
            }
            else if (action == "disapprove_continuation" && config.generateConversationalResponseOnDisapproval)
            {
                isGeneratingDisapprovalResponse = true;
            }

            // If show generated response, follow up with agent response
            JObject followUpMessage = await agent.FetchResponse(tool_call, toolResult);
            Debug.Log($"ContinuationTool: Response: {followUpMessage}");

            string followUpResponse = await agent.GetResponse(followUpMessage);

            // Cleared once the reply is back, so later system messages fall back to the default
            // text because the approval flag is also false after a disapproval.
            isGeneratingDisapprovalResponse = false;
            return followUpResponse;
        }

        /// <summary>
        /// Sets the approval flag before invoking onContinuationApproved, so listeners already see
        /// IsContinuationApproved return true; the work is synchronous and the result is wrapped
        /// with Task.FromResult.
        /// </summary>
        private Task<string> ApproveContinuation(JObject args)
        {
            Debug.Log("ContinuationTool: ApproveContinuation");

            // The rationale is only logged here; the returned text carries continuationMessage
            // instead.
            string rationale = args["rationale"]?.ToString() ?? "";
            
            // Approve the continuation
            isContinuationApproved = true;
            
            // Trigger approval event
            onContinuationApproved?.Invoke();
            
            Debug.Log($"ContinuationTool: Continuation approved. Rationale: {rationale}");
            
            return Task.FromResult($"Continuation approved! {config.continuationMessage}");
        }

        /// <summary>
        /// Clears approval and returns text that embeds the model's rationale and
        /// disapprovalResponseInstructions, which ExecuteTool either returns as is or hands to the
        /// agent for a conversational reply.
        /// </summary>
        private Task<string> DisapproveContinuation(JObject args)
        {
            Debug.Log("ContinuationTool: DisapproveContinuation");

            string rationale = args["rationale"]?.ToString() ?? "";
            
            // Disapprove the continuation - DO NOT SET isContinuationApproved = true
            isContinuationApproved = false;
            
            Debug.Log($"ContinuationTool: Continuation disapproved. Rationale: {rationale}");
            
            // Return a message that explicitly prevents continuation and forces addressing user concerns
            return Task.FromResult($"Continuation has been disapproved because: {rationale}. The user has questions or concerns that need to be addressed before proceeding. {config.disapprovalResponseInstructions}");
        }

        /// <summary>
        /// Returns a string description of the response length constraint.
        /// </summary>
        private string GetResponseLengthConstraint()
        {
            // Builds an optional clause for the system message. Example: enforcement on, sentence
            // limit on with maxSentences 3 and paragraph limit on with maxParagraphs 1 gives
            // 'IMPORTANT: Keep your response concise - use no more than 3 sentences and no more
            // than 1 paragraph. ' with a trailing space. It is empty when enforcement is off or
            // neither limit is enabled.
            if (!config.enforceResponseLength)
            {
                return "";
            }

            var constraints = new System.Collections.Generic.List<string>();
            
            if (config.useSentenceLimit)
            {
                constraints.Add($"no more than {config.maxSentences} sentence{(config.maxSentences == 1 ? "" : "s")}");
            }
            
            if (config.useParagraphLimit)
            {
                constraints.Add($"no more than {config.maxParagraphs} paragraph{(config.maxParagraphs == 1 ? "" : "s")}");
            }

            if (constraints.Count == 0)
            {
                return "";
            }

            // The trailing space lets the disapproval message place its next sentence directly
            // after the clause.
            return $"IMPORTANT: Keep your response concise - use {string.Join(" and ", constraints)}. ";
        }

        /// <summary>
        /// Returns additional system message to guide AI response after tool execution.
        /// </summary>
        public override string GetAdditionalSystemMessage(Agent agent, JObject tool_call)
        {
            // Checks the approval flag first, then the disapproval-reply flag, and otherwise
            // reminds the agent of the query; the length clause is added only in the first two
            // branches.
            string responseLengthConstraint = GetResponseLengthConstraint();

            if (isContinuationApproved)
            {
                // Continuation approved - proceed normally
                string approvedMessage = "Continuation has been approved. You can proceed with the next steps.";
                // An empty clause leaves the approved text unchanged instead of adding a dangling
                // space.
                return string.IsNullOrEmpty(responseLengthConstraint) ? approvedMessage : approvedMessage + " " + responseLengthConstraint;
            }
            else if (isGeneratingDisapprovalResponse)
            {
                // Continuation disapproved - MUST address user's concern, NOT continue with workflow
                return $"" +
                    $"{responseLengthConstraint}" +
                    $"CRITICAL: Continuation has been DISAPPROVED. The user has questions or concerns that MUST be addressed before proceeding. " +
                    $"You MUST NOT continue with the workflow or transition to the next step. " +
                    $"Instead, you MUST directly address the user's question or concern. " +
                    $"{config.disapprovalResponseInstructions} " +
                    $"After addressing their concern, ask if they are ready to proceed, but do NOT continue until they indicate readiness.";
            }
            else
            {
                // Default case - no continuation query executed yet
                return $"You are managing continuation decisions. The specific query to consider is: '{continuationQuery}'. Use the check_continuation tool to approve or disapprove continuation based on the conversation context. Approve when the user is ready to proceed, disapprove when they have questions or concerns that need addressing.";
            }
        }

        /// <summary>
        /// Returns whether continuation is currently approved.
        /// </summary>
        public bool IsContinuationApproved()
        {
            // Reflects whichever of ApproveContinuation, DisapproveContinuation, the simulation
            // button or a reset ran most recently.
            return isContinuationApproved;
        }

        /// <summary>
        /// Returns the current continuation query.
        /// </summary>
        public string GetContinuationQuery()
        {
            return continuationQuery;
        }

        /// <summary>
        /// Resets the continuation state.
        /// </summary>
        public void ResetContinuation()
        {
            // Clearing both flags returns GetAdditionalSystemMessage to its default text; without
            // this an earlier approval keeps its approved branch active.
            isContinuationApproved = false;
            isGeneratingDisapprovalResponse = false;
            Debug.Log("ContinuationTool: Continuation state reset");
        }

        /// <summary>
        /// Updates the continuation query.
        /// </summary>
        public void SetContinuationQuery(string newQuery)
        {
            // The new query is used as is, including null or empty, and instructions already built
            // keep the old query.
            continuationQuery = newQuery;
            Debug.Log($"ContinuationTool: Updated continuation query to: '{continuationQuery}'");
        }

        /// <summary>
        /// NaughtyAttributes draws this as an inspector button; like the other debug buttons it
        /// does nothing while enableDebugButtons is off.
        /// </summary>
        [Button("Show Continuation Status")]
        private void DebugShowContinuationStatus()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("📊 ContinuationTool: Continuation Status:");
            Debug.Log($"Continuation Query: {continuationQuery}");
            Debug.Log($"Continuation Approved: {(isContinuationApproved ? "✅ Yes" : "❌ No")}");
        }

        [Button("Show Configuration")]
        private void DebugShowConfiguration()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("⚙️ ContinuationTool: Configuration:");
            Debug.Log($"  Continuation Query: {continuationQuery}");
            Debug.Log($"  Show Tool Output to User: {config.showToolOutputToUser}");
            Debug.Log($"  Respond to User on Continuation: {config.respondToUserOnContinuation}");
            Debug.Log($"  Generate Conversational Response on Disapproval: {config.generateConversationalResponseOnDisapproval}");
            Debug.Log($"  Continuation Message: {config.continuationMessage}");
            Debug.Log($"  Disapproval Response Instructions: {config.disapprovalResponseInstructions}");
            Debug.Log($"  Enforce Response Length: {config.enforceResponseLength}");
            // The limits are printed only when length enforcement is on, because
            // GetResponseLengthConstraint ignores them otherwise.
            if (config.enforceResponseLength)
            {
                Debug.Log($"    Use Sentence Limit: {config.useSentenceLimit} (Max: {config.maxSentences})");
                Debug.Log($"    Use Paragraph Limit: {config.useParagraphLimit} (Max: {config.maxParagraphs})");
            }
        }

        /// <summary>
        /// Changes state and fires onContinuationApproved exactly as a real approval does, but
        /// without any agent or tool call.
        /// </summary>
        [Button("Simulate Continuation Approval")]
        private void DebugSimulateContinuationApproval()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("🎯 ContinuationTool: Simulating continuation approval...");
            
            isContinuationApproved = true;
            onContinuationApproved?.Invoke();
            
            Debug.Log("✅ ContinuationTool: Continuation approval simulation complete");
        }

        [Button("Reset Continuation")]
        private void DebugResetContinuation()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("🔄 ContinuationTool: Resetting continuation state...");
            
            // Delegates to ResetContinuation, so both flags are cleared together.
            ResetContinuation();
            
            Debug.Log("✅ ContinuationTool: Continuation reset complete.");
        }
    }
}
