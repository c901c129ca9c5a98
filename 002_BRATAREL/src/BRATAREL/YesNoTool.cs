using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NaughtyAttributes;

namespace BRATAREL
{
    /// <summary>
    /// Single responsibility tool to obtain a clear YES/NO from the user with optional attempts.
    /// Emits events only (no direct actions). Parent wires actions to events.
    /// </summary>
    public class YesNoTool : AgentTool
    {
        [Header("Prompt Settings")]
        [SerializeField] private string prompt = "Do you want to continue? Please answer 'yes' or 'no'.";
        [SerializeField] private int maxAttempts = 3;

        [Header("Configuration")]
        [SerializeField] private YesNoConfig config = new YesNoConfig();
        
        [Header("Events")]
        public YesSelectedEvent onYes;
        public NoSelectedEvent onNo;
        public YesNoUndeterminedEvent onUndetermined;
        public YesNoMaxAttemptsReachedEvent onMaxAttemptsReached;

        [Header("Debug Tools")]
        [SerializeField] private bool enableDebugButtons = true;

        [SerializeField] private bool forceYes = false;
        [SerializeField] private bool forceNo = false;

        private bool isComplete = false;
        private bool? finalAnswer = null; // true=yes, false=no, null=none
        private int  currentAttempts = 0;

        public YesNoConfig Config => config;

        protected override string name { get { return "obtain_yes_no"; } }

        // Normalize classification into a dedicated enum for clarity
        private enum YesNoResult { Yes, No, Unclear }

        private void Awake()
        {
            Debug.Log($"YesNoTool: Initialized with prompt: '{prompt}'");
        }

        /// <summary>
        /// Each re-enable clears the result and the attempt count. Disabling and re-enabling the
        /// component therefore restarts the question.
        /// </summary>
        private void OnEnable()
        {
            ResetState();
        }

        /// <summary>
        /// A null argument keeps the current config. The passed object is stored as given, so later
        /// changes to it change this tool's behavior.
        /// </summary>
        public void Initialize(YesNoConfig customConfig = null)
        {
            if (customConfig != null)
            {
                config = customConfig;
                Debug.Log("YesNoTool: Applied custom configuration");
            }
        }

        public string GenerateAgentInstructions(string currentInstructions = "")
        {
            // The output is appended to currentInstructions, not put in place of them. Calling
            // this again on its own output would add the block a second time.
            string instructions = $@"

{config.taskDescription} You have access to an '{name}' tool that you MUST use to classify the user's MOST RECENT response as YES or NO.
PROMPT TO ASK: {prompt}
TOOL USAGE EXAMPLE:
- {name}: {{""action"": ""classify_yes_no"", ""user_answer"": ""user's MOST RECENT response here"", ""rationale"": ""Why this is yes/no/unclear""}}
WORKFLOW:
1. Present the prompt to the user and wait for their response
2. Use action='classify_yes_no' with the user's MOST RECENT response to classify it
3. If classification is UNCLEAR, ask the user to answer with 'yes' or 'no' and try again
4. Continue until you obtain a clear YES or NO

IMPORTANT: {config.conversationalGuidance} NEVER show the user the raw tool output or JSON data. Always respond conversationally to the user. {(config.silentCompletion ? "SILENT COMPLETION: When classification completes, the tool may return without generating a response." : "")}";

            return currentInstructions + instructions;
        }

        /// <summary>
        /// Update the agent's instructions to include task-specific guidance
        /// </summary>
        public void SetupAgent(Agent agent, string currentInstructions = "")
        {
            if (agent != null)
            {
                agent.instructions = GenerateAgentInstructions(currentInstructions);
                Debug.Log($"Updated agent instructions to include yes/no classification guidance");
                Debug.Log($"Agent registered tools count: {agent.registeredToolsCount}");
                Debug.Log($"Agent registered tool names: {string.Join(", ", agent.registeredToolNames)}");
            }
        }

        /// <summary>
        /// Get the tool definition for the agent
        /// </summary>
        public override JObject GetToolDefinition()
        {
            var parameters = new JObject
            {
                ["type"] = "object",
                ["properties"] = new JObject
                {
                    ["action"] = new JObject
                    {
                        ["type"] = "string",
                        ["enum"] = new JArray { "classify_yes_no" },
                        ["description"] = "Action to classify user's latest response as yes/no/unclear"
                    },
                    ["user_answer"] = new JObject
                    {
                        ["type"] = "string",
                        ["description"] = "The user's answer to classify (required for classify_yes_no)"
                    },
                    ["rationale"] = new JObject
                    {
                        ["type"] = "string",
                        ["description"] = "Your reasoning for classification (yes/no/unclear)"
                    }
                },
                ["required"] = new JArray { "action", "user_answer", "rationale" },
                ["additionalProperties"] = false
            };

            return CreateBaseToolDefinition(name,
                "Internal tool for obtaining a clear yes/no answer from the user. Use 'classify_yes_no' with the MOST RECENT user message and provide rationale. The tool triggers events on yes/no, handles unclear responses with attempts, and supports silent or direct responses.",
                parameters);
        }

        public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
        {
            Debug.Log($"(Tool called)\n\n{tool_call["name"].ToString()}\n");
            
            // Check if this tool instance is still active
            if (!gameObject.activeInHierarchy || !this.enabled)
            {
                Debug.LogWarning($"YesNoTool: Tool instance is not active (activeInHierarchy: {gameObject.activeInHierarchy}, enabled: {this.enabled}). Ignoring tool call.");
                return "Tool instance is no longer active. Please try again.";
            }

            // A missing "arguments" field parses as an empty object. Each required field is then
            // reported as missing instead of throwing here. Malformed JSON still throws from
            // Parse.
            JObject args = JObject.Parse(tool_call["arguments"]?.ToString() ?? "{}");
            string action = args["action"]?.ToString();
            string rationale = args["rationale"]?.ToString();
            
            Debug.Log($"YesNoTool: Tool call details:");
            Debug.Log($"  Action: {action}");
            Debug.Log($"  User Answer: {args["user_answer"]}");
            Debug.Log($"  Rationale: {rationale}");
            Debug.Log($"  Tool Instance ID: {GetInstanceID()}");
            Debug.Log($"  Game Object Active: {gameObject.activeInHierarchy}");
            
            if (string.IsNullOrEmpty(action))
            {
                Debug.LogError("YesNoTool: Action argument missing or empty.");
                return "Error: Action argument missing.";
            }

            // Validate rationale is always provided
            if (string.IsNullOrEmpty(rationale))
            {
                Debug.LogError("YesNoTool: Rationale argument missing or empty.");
                return "Error: Rationale argument is required. Please explain your reasoning for the classification.";
            }

            string result;
            switch (action)
            {
                case "classify_yes_no":
                    if (string.IsNullOrEmpty(args["user_answer"]?.ToString()))
                    {
                        Debug.LogError("YesNoTool: user_answer is required for classify_yes_no action.");
                        return "Error: user_answer is required for classify_yes_no action.";
                    }
                    result = await ClassifyYesNo(args);
                    break;
                default:
                    Debug.LogError($"YesNoTool: Unknown action '{action}'.");
                    return $"Error: Unknown action '{action}'. Valid actions are: classify_yes_no";
            }

            // Check if we should return early due to silent completion
            if (isComplete && config.silentCompletion)
            {
                Debug.Log("YesNoTool: Silent completion enabled - returning null to prevent agent response");
                return null; // This will cause the agent to stop processing
            }

            // Check if we should return direct tool response instead of agent response
            if (config.useDirectToolResponse)
            {
                Debug.Log($"YesNoTool: Using direct tool response: {result}");
                return result; // Return the tool result directly
            }

            // Normal flow: Send tool response back to ChatGPT
            JObject toolResponse = await agent.FetchResponse(tool_call, result);
            Debug.Log($"YesNoTool: Response: {toolResponse}");
            return await agent.GetResponse(toolResponse);
        }
        
        /// <summary>
        /// Classify the user's response as yes/no/unclear
        /// </summary>
        private async Task<string> ClassifyYesNo(JObject args)
        {
            Debug.Log("YesNoTool: ClassifyYesNo");
            string userAnswer = args["user_answer"]?.ToString();
            string rationale = args["rationale"]?.ToString();
            
            Debug.Log($"YesNoTool: Raw user answer received: '{userAnswer}'");
            Debug.Log($"YesNoTool: Rationale provided: '{rationale}'");
            Debug.Log($"YesNoTool: Current prompt: '{prompt}'");

            // Debug overrides run before any classification and skip the attempt counter entirely.
            // If both are set, forceYes wins.
            if (forceYes)
            {
                Debug.Log($"YesNoTool: forceYes enabled - classifying as YES");
                return HandleYes(userAnswer, rationale);
            }
            if (forceNo)
            {
                Debug.Log($"YesNoTool: forceNo enabled - classifying as NO");
                return HandleNo(userAnswer, rationale);
            }

            // Determine classification using either heuristics or LLM grading
            YesNoResult result = YesNoResult.Unclear;
            bool usedModel = false;

            if (config.useModelGrading)
            {
                try
                {
                    var gradeJson = await OpenAIAPI.ClassifyYesNoWithLLM(prompt, userAnswer, config.modelGradingModel, config.treatOkayAsYes);
                    // A null reply or a missing "answer" field gives a null string here, which
                    // falls to Unclear. Matching ignores case, so "YES" counts as yes.
                    var answer = gradeJson?.Value<string>("answer")?.ToLowerInvariant();
                    if (answer == "yes") result = YesNoResult.Yes;
                    else if (answer == "no") result = YesNoResult.No;
                    else result = YesNoResult.Unclear;
                    usedModel = true;
                    Debug.Log($"YesNoTool: Model grading result => {answer} | reason: {gradeJson?.Value<string>("reason")}");
                }
                catch (Exception ex)
                {
                    Debug.LogError($"YesNoTool: Model grading failed, falling back to heuristics: {ex.Message}");
                }
            }

            // The heuristics run when model grading is off, and also when the model call threw. A
            // model reply that parses but is neither "yes" nor "no" still sets usedModel, so it
            // stays Unclear and is not re-checked with the keywords.
            if (!usedModel)
            {
                result = EvaluateYesNo(userAnswer);
            }

            switch (result)
            {
                case YesNoResult.Yes:
                    return HandleYes(userAnswer, rationale);
                case YesNoResult.No:
                    return HandleNo(userAnswer, rationale);
                default:
                    return HandleUnclear(userAnswer);
            }
        }

        // Lightweight classifier for common yes/no variants
        private YesNoResult EvaluateYesNo(string userAnswer)
        {
            string normalized = NormalizeAnswer(userAnswer);
            if (string.IsNullOrEmpty(normalized))
            {
                return YesNoResult.Unclear;
            }

            // Expanded negative indicators
            string[] negatives = new[] 
            {
                "no", "n", "nope", "nah", "negative", "not at all", "no thanks", "no thank you", "dont", "do not", "not now", "not really", "not interested", "stop", "cancel", "absolutely not", "never"
            };
            
            // Expanded positive indicators
            string[] positives = new[] 
            {
                "yes", "y", "yeah", "yep", "yup", "affirmative", "of course", "sure", "certainly", "absolutely", "indeed", "please do", "go ahead", "sounds good", "that works", "correct", "right", "ok", "okay", "alright"
            };

            // Check exact matches first (highest priority)
            if (negatives.Contains(normalized))
            {
                return YesNoResult.No;
            }
            // Exact-match rule for positives: "ok", "okay" and "alright" count as YES only when
            // treatOkayAsYes is set. Otherwise they fall through to the word-boundary scan, which
            // skips them too, so a bare "ok" ends as Unclear.
            if (positives.Contains(normalized) && (config.treatOkayAsYes || (normalized != "ok" && normalized != "okay" && normalized != "alright")))
            {
                return YesNoResult.Yes;
            }

            // Check for substring matches with word boundaries
            string normalizedWithSpaces = $" {normalized} ";
            
            // Check negatives first to avoid "no" matching in "know"
            foreach (var negative in negatives)
            {
                // The padded spaces make this a whole-word test: " no " does not match inside "
                // know ", but it does match inside "i said no way". Because every negative is
                // checked before any positive, "yes but no" classifies as NO.
                if (normalizedWithSpaces.Contains($" {negative} "))
                {
                    return YesNoResult.No;
                }
            }
            
            foreach (var positive in positives)
            {
                // Handle exact "ok/okay/alright" conversion based on config
                if (positive == "ok" || positive == "okay" || positive == "alright")
                {
                    if (!config.treatOkayAsYes)
                    {
                        continue; // Skip this positive if not allowed
                    }
                }
                
                if (normalizedWithSpaces.Contains($" not {positive} "))
                {
                    return YesNoResult.Unclear;
                }
                // Check if positive is found as a whole word (with spaces around it)
                if (normalizedWithSpaces.Contains($" {positive} "))
                {
                    return YesNoResult.Yes;
                }
            }

            // Final single-character fallbacks
            if (normalized == "y" || normalized == "ye" || normalized == "ya")
            {
                return YesNoResult.Yes;
            }
            if (normalized == "n")
            {
                return YesNoResult.No;
            }

            return YesNoResult.Unclear;
        }
        
        /// <summary>
        /// Handle yes classification
        /// </summary>
        private string HandleYes(string userAnswer, string rationale)
        {
            // The state is set before the events fire, so a listener that reads IsComplete or
            // GetFinalAnswer sees the new result.
            isComplete = true;
            finalAnswer = true;
            
            // Also add as a chat bubble so it shows in conversation/HUD
            if (owner != null && owner.CurrentConversation != null)
            {
                string classificationMessage = $"AI classified user response as YES ✅: <i><color=green>{rationale}</color></i>";
                owner.CurrentConversation.AddMessage(
                    new ConversationMessage(AIConversationParticipant.SystemParticipant, classificationMessage));
                Debug.Log($"YesNoTool: Added rationale to agent conversation: '{classificationMessage}'");
            }
            
            // Trigger yes event
            onYes?.Invoke(userAnswer);
            
            Debug.Log($"YesNoTool: YES classification. Attempts: {currentAttempts + 1}");

            // No reply to the user on completion when disabled
            if (!config.respondToUserOnCompletion)
            {
                // An empty string, not null, so the agent still receives a tool result. Only the
                // silent-completion path returns null.
                return string.Empty;
            }
            // Honor explicit messaging flags from config
            if (!config.useCustomYesMessage)
            {
                return "Got it — yes.";
            }
            return config.yesMessage;
        }
        
        /// <summary>
        /// Handle no classification
        /// </summary>
        private string HandleNo(string userAnswer, string rationale)
        {
            isComplete = true;
            finalAnswer = false;
            
            // Also add as a chat bubble so it shows in conversation/HUD
            if (owner != null && owner.CurrentConversation != null)
            {
                string classificationMessage = $"AI classified user response as NO ❌: <i><color=red>{rationale}</color></i>";
                owner.CurrentConversation.AddMessage(
                    new ConversationMessage(AIConversationParticipant.SystemParticipant, classificationMessage));
                Debug.Log($"YesNoTool: Added rationale to agent conversation: '{classificationMessage}'");
            }
            
            // Trigger no event
            onNo?.Invoke(userAnswer);
            
            Debug.Log($"YesNoTool: NO classification. Attempts: {currentAttempts + 1}");
            // No reply to the user on completion when disabled
            if (!config.respondToUserOnCompletion)
            {
                return string.Empty;
            }
            // Honor explicit messaging flags from config
            if (!config.useCustomNoMessage)
            {
                return "Understood — no.";
            }
            return config.noMessage;
        }
        
        /// <summary>
        /// Handle unclear classification: increment attempts and optionally resolve after max
        /// </summary>
        private string HandleUnclear(string userAnswer)
        {
            // Increment attempts for unclear classifications
            currentAttempts++;
            
            // Add as a chat bubble so it shows in conversation/HUD  
            if (owner != null && owner.CurrentConversation != null)
            {
                string classificationMessage = $"AI classification UNCLEAR ⚠️ — ask user to reply 'yes' or 'no'.";
                owner.CurrentConversation.AddMessage(
                    new ConversationMessage(AIConversationParticipant.SystemParticipant, classificationMessage));
                Debug.Log($"YesNoTool: Added unclear classification note to agent conversation: '{classificationMessage}'");
            }

            // Trigger undetermined event
            onUndetermined?.Invoke(userAnswer);

            Debug.Log($"YesNoTool: Unclear classification: '{userAnswer}' (Attempt {currentAttempts}/{maxAttempts})");

            // A maxAttempts of zero or less never triggers the limit, so Unclear can repeat
            // without end. Each Unclear after the limit fires onMaxAttemptsReached again, because
            // the count is not reset here.
            if (currentAttempts >= maxAttempts && maxAttempts > 0)
            {
                onMaxAttemptsReached?.Invoke(currentAttempts);
                Debug.Log($"YesNoTool: Max attempts reached ({currentAttempts}/{maxAttempts})");
                return config.useCustomCompletionMessage ? config.completionMessage : "Max attempts reached without a clear yes/no.";
            }

            // Ask again - return customizable clarification prompt or previous prompt
            return config.useCustomUnclearMessage ? config.unclearMessage : "Please answer 'yes' or 'no'.";
        }
        
        /// <summary>
        /// Extract the actual user response from conversation text that may contain [user] prefixes
        /// </summary>
        private string ExtractUserResponse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Look for the most recent [user] message in the conversation
            // Split by lines and find the last one that starts with [user]
            var lines = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            
            // Find all lines that start with user tags
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                var line = lines[i].Trim();
                // Robustly match any [*] prefix at the start using regex
                // Examples matched: [user], [Player], [USER]
                // Ensures we capture the user's actual content after the tag, even
                // when the name changes or casing differs.
                if (Regex.IsMatch(line, @"^\s*\[[^\]]+\]\s*"))
                {
                    var extracted = Regex.Replace(line, @"^\s*\[[^\]]+\]\s*", "").Trim();
                    if (!string.IsNullOrEmpty(extracted))
                    {
                        Debug.Log($"YesNoTool: Extracted user response from conversation: '{extracted}'");
                        return extracted;
                    }
                }
            }
            
            // If no [user] tag found, return the original text as fallback
            Debug.Log($"YesNoTool: No user tag found, using original text: '{text}'");
            // Untagged input comes back whole, including every line. Later steps fold the newlines
            // into spaces, so several lines are classified as one phrase.
            return text;
        }
        
        /// <summary>
        /// Normalize answer text for easier yes/no classification
        /// </summary>
        private string NormalizeAnswer(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            
            // First, extract the user response from conversation tags
            string normalized = ExtractUserResponse(text);
            normalized = normalized.Trim();
            
            // Remove any remaining [user] tags as a final safety measure
            normalized = Regex.Replace(normalized, @"^\s*\[[^\]]+\]\s*", ""); // Remove [anyname] prefix of any length
            
            // Remove common punctuation and quotes at the beginning/end
            normalized = normalized.Trim('"', '\'');
            
            // Remove common punctuation that might affect classification
            normalized = Regex.Replace(normalized, @"[^\p{L}\p{Nd}\s]", "");
            
            // Normalize whitespace
            normalized = Regex.Replace(normalized, @"\s+", " ").Trim();
            
            // Convert to lowercase
            normalized = normalized.ToLowerInvariant();
            
            Debug.Log($"YesNoTool: Final normalized answer: '{normalized}'");
            return normalized;
        }
        
        /// <summary>
        /// This returns the completion text whenever isComplete is true, until ResetState runs,
        /// whatever the current tool_call holds.
        /// </summary>
        public override string GetAdditionalSystemMessage(Agent agent, JObject tool_call)
        {
            if (isComplete)
            {
                return config.silentCompletion
                    ? "A clear YES/NO has been obtained. The tool will return silently so you can proceed without interruption."
                    : "A clear YES/NO has been obtained. You can acknowledge and proceed accordingly.";
            }
            else
            {
                return $"You are obtaining a YES/NO answer to this prompt: '{prompt}'. Use the obtain_yes_no tool to classify their response. If unclear, ask them to answer with 'yes' or 'no' and try again.";
            }
        }
        
        /// <summary>
        /// Check if the YesNoTool has a completed result
        /// </summary>
        public bool IsComplete()
        {
            return isComplete;
        }
        
        /// <summary>
        /// Get the final YES/NO answer if complete
        /// </summary>
        public bool? GetFinalAnswer()
        {
            return finalAnswer;
        }
        
        /// <summary>
        /// Get the current attempts count
        /// </summary>
        public int GetCurrentAttempts()
        {
            return currentAttempts;
        }
        
        /// <summary>
        /// Get the maximum attempts allowed
        /// </summary>
        public int GetMaxAttempts()
        {
            return maxAttempts;
        }
        
        /// <summary>
        /// Get remaining attempts
        /// </summary>
        public int GetRemainingAttempts()
        {
            // Clamped at zero, because currentAttempts can go past maxAttempts. For example,
            // maxAttempts 3 with 5 attempts returns 0, not -2.
            return Math.Max(0, maxAttempts - currentAttempts);
        }
        
        /// <summary>
        /// Check if max attempts reached
        /// </summary>
        public bool HasReachedMaxAttempts()
        {
            // Unlike HandleUnclear, this does not exclude maxAttempts <= 0. With maxAttempts set
            // to 0, this reports true from the start even though no limit event ever fires.
            return currentAttempts >= maxAttempts;
        }
        
        /// <summary>
        /// Reset the state to try again
        /// </summary>
        public void ResetState()
        {
            isComplete = false;
            finalAnswer = null;
            currentAttempts = 0;
            
            Debug.Log("YesNoTool: State reset");
        }
        
        /// <summary>
        /// Set a new prompt for the YesNoTool
        /// </summary>
        public void SetPrompt(string newPrompt, int newMaxAttempts = 3)
        {
            prompt = newPrompt;
            maxAttempts = newMaxAttempts;
            ResetState();
            
            Debug.Log($"YesNoTool: Prompt updated to '{prompt}' (Max attempts: {maxAttempts})");
        }
        
        #region Debug Methods
        
        [Button("Show Yes/No Status")]
        private void DebugShowStatus()
        {
            // The buttons stay visible in the inspector either way; this flag only stops them from
            // acting. Simulate YES/NO fire the same events and chat message as a real
            // classification.
            if (!enableDebugButtons) return;
            
            Debug.Log($"📊 YesNoTool: Status:");
            Debug.Log($"Prompt: {prompt}");
            Debug.Log($"Complete: {(isComplete ? "✅ Yes" : "❌ No")}");
            Debug.Log($"Final Answer: {(finalAnswer.HasValue ? (finalAnswer.Value ? "YES" : "NO") : "UNCLEAR")}");
            Debug.Log($"Current Attempts: {currentAttempts}/{maxAttempts}");
            Debug.Log($"Remaining Attempts: {GetRemainingAttempts()}");
            Debug.Log($"Max Attempts Reached: {(HasReachedMaxAttempts() ? "✅ Yes" : "❌ No")}");
        }
        
        [Button("Show Configuration")]
        private void DebugShowConfiguration()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log($"⚙️ YesNoTool: Configuration:");
            Debug.Log($"  Treat 'ok/okay' as YES: {config.treatOkayAsYes}");
            Debug.Log($"  Respond to User on Completion: {config.respondToUserOnCompletion}");
            Debug.Log($"  Silent Completion: {config.silentCompletion}");
            Debug.Log($"  Use Direct Tool Response: {config.useDirectToolResponse}");
            Debug.Log($"  Use Model Grading: {config.useModelGrading}");
            Debug.Log($"  Model Grading Model: {config.modelGradingModel}");
            Debug.Log($"  Use Custom Yes Message: {config.useCustomYesMessage}");
            if (config.useCustomYesMessage)
            {
                Debug.Log($"    Yes Message: {config.yesMessage}");
            }
            Debug.Log($"  Use Custom No Message: {config.useCustomNoMessage}");
            if (config.useCustomNoMessage)
            {
                Debug.Log($"    No Message: {config.noMessage}");
            }
            Debug.Log($"  Use Custom Unclear Message: {config.useCustomUnclearMessage}");
            if (config.useCustomUnclearMessage)
            {
                Debug.Log($"    Unclear Message: {config.unclearMessage}");
            }
            Debug.Log($"  Use Custom Completion Message: {config.useCustomCompletionMessage}");
            if (config.useCustomCompletionMessage)
            {
                Debug.Log($"    Completion Message: {config.completionMessage}");
            }
        }

        [Button("Simulate YES")]
        private void DebugSimulateYes()
        {
            if (!enableDebugButtons) return;
            HandleYes("yes", "Simulated YES");
        }

        [Button("Simulate NO")]
        private void DebugSimulateNo()
        {
            if (!enableDebugButtons) return;
            HandleNo("no", "Simulated NO");
        }

        [Button("Reset")]
        private void DebugReset()
        {
            if (!enableDebugButtons) return;
            ResetState();
        }
        
        #endregion
    }
}
