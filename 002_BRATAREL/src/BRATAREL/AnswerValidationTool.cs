/*
 * Lets a language-model agent check a user's reply to one configured question by calling a
 * 'validate_answer' tool. GenerateAgentInstructions and GetToolDefinition describe the tool to the
 * model. ExecuteTool parses the model's arguments, rejects incomplete calls, and passes the answer
 * to ValidateAnswer, which asks OpenAIAPI to grade it and falls back to normalized string matching
 * if that call throws. HandleCorrectAnswer and HandleIncorrectAnswer update the shared
 * isAnsweredCorrectly flag and currentAttempts counter, post the rationale into the owner's
 * conversation and raise the serialized events. ResetValidation clears that state on every
 * OnEnable and on SetQuestion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace BRATAREL {
    /// <summary>
    /// Answer Validation Tool that extends AgentTool to provide answer validation capabilities
    /// Inherits from AgentTool and implements specific answer validation functionality
    /// </summary>
    public class AnswerValidationTool : AgentTool
    {
        /// <summary>
        /// The question is sent to the grader, built into the agent instructions and the additional
        /// system message, and printed by the debug buttons.
        /// </summary>
        [Header("Answer Validation Settings")]
        [SerializeField]
        private string question = "What is the correct answer?";
        
        /// <summary>
        /// Expected answers are passed to the model grader and are also the only reference the
        /// fallback matcher compares against; an empty list makes the fallback reject every answer.
        /// </summary>
        [SerializeField]
        private List<string> correctAnswers = new List<string>();
        
        /// <summary>
        /// In this class it is only set by SetQuestion and printed by the status debug button.
        /// </summary>
        [SerializeField]
        private string explanation = "Please try again with the correct answer.";
        
        /// <summary>
        /// Only HandleIncorrectAnswer compares against this limit, and it raises the max-attempts
        /// event only when the value is above zero, so zero or a negative value turns that event
        /// off.
        /// </summary>
        [SerializeField]
        private int maxAttempts = 3;
        
        /// <summary>
        /// Holds the grading model, minimum length, case handling and reply options read throughout
        /// validation; Initialize can swap in a whole new instance.
        /// </summary>
        [Header("Configuration")]
        [SerializeField]
        private AnswerValidationConfig config = new AnswerValidationConfig();
        
        [Header("Debug Tools")]
        [SerializeField]
        private bool enableDebugButtons = true;
        
        public bool use_messages = false;

        // Events
        [Header("Events")]
        public AnswerValidationCorrectEvent onCorrectAnswer;
        /// <summary>
        /// Raised with the user's answer and the rationale text after every incorrect result,
        /// including answers rejected for being too short.
        /// </summary>
        public AnswerValidationIncorrectEvent onIncorrectAnswer;
        /// <summary>
        /// Raised with the current attempt count once the count reaches maxAttempts, and again on
        /// each later incorrect answer, because the count keeps rising.
        /// </summary>
        public AnswerValidationMaxAttemptsReachedEvent onMaxAttemptsReached;

        // Properties
        public AnswerValidationConfig Config => config;
        /// <summary>
        /// The tool name sent in the definition; it matches the single allowed action value and the
        /// name used in the instructions text.
        /// </summary>
        protected override string name => "validate_answer";
        
        // State tracking
        private bool isAnsweredCorrectly = false;
        /// <summary>
        /// Counts incorrect answers only; a correct answer does not change it, so after one miss
        /// and then a hit the value is 1.
        /// </summary>
        private int currentAttempts = 0;

        private void Awake()
        {
            // Logs the serialized question before OnEnable resets any state.
            Debug.Log($"AnswerValidationTool: Initialized with question: '{question}' (Max attempts: {maxAttempts})");
        }

        private void OnEnable()
        {
            // Ensure tool is reset when enabled
            ResetValidation();
            // Because ResetValidation runs here, disabling and re-enabling the component clears
            // both the correct flag and the attempt count.
            Debug.Log($"AnswerValidationTool: Tool enabled and reset for question: '{question}' (Instance ID: {GetInstanceID()})");
        }

        /// <summary>
        /// Initialize with answer validation settings
        /// </summary>
        public void Initialize(AnswerValidationConfig customConfig = null)
        {
            // A null argument keeps the current config, whether it came from the inspector or from
            // an earlier call.
            if (customConfig != null)
            {
                config = customConfig;
                Debug.Log("AnswerValidationTool: Applied custom configuration");
            }
        }

        /// <summary>
        /// Generate basic instructions for the agent to use the answer validation tool
        /// </summary>
        public string GenerateAgentInstructions(string currentInstructions = "")
        {
            // The doubled braces in this verbatim interpolated string produce literal braces, so
            // the example shows real JSON. The silent-completion paragraph is included only when
            // config.silentCompletion is set. The result is appended after currentInstructions and
            // does not replace it.
            string answerValidationInstructions = $@"

{config.taskDescription} You have access to a 'validate_answer' tool that you MUST use to check the user's response.
QUESTION TO ASK: {question}
TOOL USAGE EXAMPLES:
- validate_answer: {{""action"": ""validate_answer"", ""user_answer"": ""user's MOST RECENT response here""}}
WORKFLOW:
1. Present the question to the user and wait for their response
2. Use action='validate_answer' with the user's MOST RECENT response to check if it's correct
3. CRITICAL: Always extract the latest user message from the conversation history for validation
4. Provide appropriate feedback based on the validation result
5. Continue until the question is answered correctly

VALIDATION BEHAVIOR:
- The tool will determine if the answer is sufficient and invoke appropriate callbacks
- Correct answers will trigger the onCorrectAnswer event
- Incorrect answers will trigger the onIncorrectAnswer event
- Be encouraging and provide helpful feedback for both correct and incorrect answers

IMPORTANT: {config.conversationalGuidance} NEVER show the user the raw tool output or JSON data. Always respond conversationally to the user. {(config.silentCompletion ? "SILENT COMPLETION: When answer validation is complete, the tool will return silently without generating a response. This allows you to continue with other tasks or questions without interruption." : "")}";

            // With the default empty currentInstructions the result starts with the two blank
            // lines in the template.
            return currentInstructions + answerValidationInstructions;
        }

        /// <summary>
        /// Setup method to apply instructions to an existing agent
        /// </summary>
        public void SetupAgent(Agent agent, string currentInstructions = "")
        {
            // A null agent is skipped without logging; otherwise the agent's instructions are
            // overwritten with the combined text built from currentInstructions, not from the
            // agent's existing instructions.
            if (agent != null)
            {
                agent.instructions = GenerateAgentInstructions(currentInstructions);
                Debug.Log("Updated agent instructions to include answer validation guidance");
                
                // Debug: Check if the agent has registered tools
                Debug.Log($"Agent registered tools count: {agent.registeredToolsCount}");
                // Logged only to check that registration happened before the model is told to use
                // the tool.
                Debug.Log($"Agent registered tool names: {string.Join(", ", agent.registeredToolNames)}");
            }
        }

        /// <summary>
        /// Define the tool schema that tells the LLM what capabilities this tool has
        /// Answer Validation Tool schema
        /// </summary>
        public override JObject GetToolDefinition()
        {
            // All three properties are required and additionalProperties is false, so the schema
            // asks the model for exactly action, user_answer and rationale. The enum allows only
            // 'validate_answer', the one case the switch in ExecuteTool accepts.
            var parameters = new JObject
            {
                ["type"] = "object",
                ["properties"] = new JObject
                {
                    ["action"] = new JObject
                    {
                        ["type"] = "string",
                        ["enum"] = new JArray { "validate_answer" },
                        ["description"] = "The action to perform"
                    },
                    ["user_answer"] = new JObject
                    {
                        ["type"] = "string", 
                        ["description"] = "The user's answer to validate (required for validate_answer action, can be empty string for other actions)"
                    },
                    ["rationale"] = new JObject
                    {
                        ["type"] = "string",
                        ["description"] = "Your reasoning for why the answer is correct or incorrect. Explain your decision-making process and how the user's answer relates to the expected correct answer."
                    }
                },
                ["required"] = new JArray { "action", "user_answer", "rationale" },
                ["additionalProperties"] = false
            };

            // The description repeats the rule about taking the latest user message, because the
            // model picks user_answer itself from the conversation.
            return CreateBaseToolDefinition(
                name,
                "Internal tool for validating a user's answer against expected response. Use 'validate_answer' to check if a user's response is correct (requires user_answer and rationale). IMPORTANT: When using validate_answer, ALWAYS pass the MOST RECENT user message as the user_answer parameter and provide a clear rationale for your decision. Look at the conversation history and extract the latest user response (the last message from the user, not from you). The tool will automatically invoke callbacks for correct/incorrect answers.",
                parameters
            );
        }

        /// <summary>
        /// Execute the Answer Validation tool command based on the LLM's decision
        /// </summary>
        public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
        {
            // Logs the tool name from the call before any check, so rejected calls still appear in
            // the log.
            Debug.Log("(Tool called)\n\n" + tool_call["name"] + "\n");
            
            // Check if this tool instance is still valid
            if (!gameObject.activeInHierarchy || !enabled)
            {
                // A component that is disabled, or whose GameObject is inactive in the hierarchy,
                // answers with a message and does not touch the attempt count.
                Debug.LogWarning($"AnswerValidationTool: Tool instance is not active (activeInHierarchy: {gameObject.activeInHierarchy}, enabled: {enabled}). Ignoring tool call.");
                return "Tool instance is no longer active. Please try again.";
            }
            
            // Extract arguments from the tool call object
            JObject args = JObject.Parse(tool_call["arguments"]?.ToString() ?? "{}");
            // args is parsed from the 'arguments' field as JSON text; a missing field becomes an
            // empty object, while malformed JSON makes JObject.Parse throw out of this method.
            string action = args["action"]?.ToString();
            string rationale = args["rationale"]?.ToString();
            
            Debug.Log($"AnswerValidationTool: Tool call details:");
            Debug.Log($"  Action: {action}");
            Debug.Log($"  User Answer: {args["user_answer"]}");
            Debug.Log($"  Rationale: {rationale}");
            Debug.Log($"  Tool Instance ID: {GetInstanceID()}");
            Debug.Log($"  Game Object Active: {gameObject.activeInHierarchy}");

            // The checks run in the order action, rationale, user_answer. Each failure returns an
            // error string to the model before ValidateAnswer runs, so malformed calls never count
            // as attempts.
            if (string.IsNullOrEmpty(action))
            {
                Debug.LogError("AnswerValidationTool: Action argument missing or empty.");
                return "Error: Action argument missing.";
            }

            // The rationale is required here because both result handlers write it into the
            // conversation and pass it on the incorrect event.
            if (string.IsNullOrEmpty(rationale))
            {
                Debug.LogError("AnswerValidationTool: Rationale argument missing or empty.");
                return "Error: Rationale argument is required. Please explain your reasoning for the validation decision.";
            }

            string responseContent = string.Empty;
            switch (action)
            {
                case "validate_answer":
                    // A missing or empty user_answer is rejected here, so ValidateAnswer's own
                    // empty check can only be reached through its length rule.
                    if (string.IsNullOrEmpty(args["user_answer"]?.ToString()))
                    {
                        Debug.LogError("AnswerValidationTool: user_answer is required for validate_answer action.");
                        return "Error: user_answer is required for validate_answer action.";
                    }
                    // ValidateAnswer updates isAnsweredCorrectly and currentAttempts before the
                    // checks below read them.
                    responseContent = await ValidateAnswer(args);
                    break;
                default:
                    Debug.LogError($"AnswerValidationTool: Unknown action '{action}'.");
                    return "Error: Unknown action '" + action + "'. Valid actions are: validate_answer";
            }

            // Check if we should use silent completion for successful answer validation
            if (isAnsweredCorrectly && config.silentCompletion)
            {
                // isAnsweredCorrectly is cleared only by ResetValidation, so once an answer was
                // correct, every later valid call also returns null while silent completion is on.
                Debug.Log("AnswerValidationTool: Silent completion enabled - returning null to prevent agent response");
                return null;
            }

            // Check if we should use direct tool response
            if (config.useDirectToolResponse)
            {
                // The handler's message is returned unchanged to the caller, skipping the extra
                // model round trip below.
                Debug.Log($"AnswerValidationTool: Using direct tool response: {responseContent}");
                return responseContent;
            }

            // Use the agent's logic to generate a response to the tool call
            JObject response = await agent.FetchResponse(tool_call, responseContent, null, null, false, null);
            // FetchResponse received the original tool call and the validation text. The object it
            // returned is passed to GetResponse with a fixed model name, and the resulting string
            // is what ExecuteTool returns.
            Debug.Log($"AnswerValidationTool: Response: {response}");
            return await agent.GetResponse(response, "gpt-4o-mini", "none", true, null);
        }

        /// <summary>
        /// Validate user answer against correct answers
        /// </summary>
        private async Task<string> ValidateAnswer(JObject args)
        {
            Debug.Log($"AnswerValidationTool: ValidateAnswer");
            // user_answer was already checked as non-empty in ExecuteTool; the rationale here is
            // the calling model's reasoning, not the grader's.
            string userAnswer = args["user_answer"]?.ToString();
            string rationale = args["rationale"]?.ToString();
            
            Debug.Log($"AnswerValidationTool: Raw user answer received: '{userAnswer}'");
            Debug.Log($"AnswerValidationTool: Rationale provided: '{rationale}'");
            Debug.Log($"AnswerValidationTool: Current question: '{question}'");
            Debug.Log($"AnswerValidationTool: Expected correct answers: {string.Join(", ", correctAnswers)}");
            
            // Basic length validation
            if (string.IsNullOrEmpty(userAnswer) || userAnswer.Trim().Length < config.minimumAnswerLength)
            {
                // Uses the trimmed length: with a minimum of 2, the answer "  a " has length 1 and
                // is rejected. The fixed prompt text is passed as the rationale, so it appears in
                // the conversation message and on the incorrect event, and the attempt is counted.
                Debug.Log($"AnswerValidationTool: Answer too short (length: {userAnswer?.Length ?? 0}, minimum: {config.minimumAnswerLength})");
                return HandleIncorrectAnswer(userAnswer, "Please provide a more complete answer.");
            }
            
            // Primary path: query OpenAI as a grader
            bool isCorrect = false;
            // Stays null if the grader call throws before returning.
            JObject grading = null;
            try
            {
                // The grader receives the question, every expected answer, the raw user answer and
                // the configured model name.
                grading = await OpenAIAPI.GradeAnswerWithLLM(question, correctAnswers, userAnswer, config.modelGradingModel);
                // A null grading result counts as incorrect and does not fall back to string
                // matching; only an exception reaches the fallback.
                isCorrect = grading != null && grading.Value<bool>("isCorrect");
                if (isCorrect)
                {
                    Debug.Log($"AnswerValidationTool: Model grading marked answer correct. Reason: {grading.Value<string>("reason")}");
                }
                else
                {
                Debug.Log($"AnswerValidationTool: Model grading marked answer incorrect. Reason: {grading?.Value<string>("reason")}");
                Debug.Log($"AnswerValidationTool: DEBUG - User Answer: '{userAnswer}'");
                Debug.Log($"AnswerValidationTool: DEBUG - Correct Answers: {string.Join(" | ", correctAnswers)}");
                Debug.Log($"AnswerValidationTool: DEBUG - Question: '{question}'");
            }
        }
            catch (Exception ex)
            {
                // The fallback compares against correctAnswers after NormalizeAnswer, so "Paris!"
                // matches an expected "paris".
                Debug.LogError($"AnswerValidationTool: Model grading failed: {ex.Message}");
                // Fallback: basic string matching
                isCorrect = IsAnswerCorrectBasic(userAnswer);
            }
            
            // Both handlers receive the calling model's rationale, not the grader's reason, which
            // is only logged.
            if (isCorrect)
        {
                return HandleCorrectAnswer(userAnswer, rationale);
            }
            return HandleIncorrectAnswer(userAnswer, rationale);
        }
        
        /// <summary>
        /// Handle a correct answer
        /// </summary>
        private string HandleCorrectAnswer(string userAnswer, string rationale)
        {
            // Set before the events and the return value, so ExecuteTool's silent-completion check
            // and GetAdditionalSystemMessage see the new state.
            isAnsweredCorrectly = true;
            
            // Add rationale to the conversation history if we have a reference
            if (owner != null && owner.CurrentConversation != null)
            {
                // The color and italic tags are Unity rich-text markup for whatever displays the
                // conversation.
                string rationaleMessage = $"AI believes user is correct ✅: <i><color=green>{rationale}</color></i>";
                var systemMessage = new ConversationMessage(AIConversationParticipant.SystemParticipant, rationaleMessage);
                owner.CurrentConversation.AddMessage(systemMessage, null);
                Debug.Log($"AnswerValidationTool: Added rationale to agent conversation: '{rationaleMessage}'");
            }
            
            // The event is raised before the reply text is chosen, so listeners run even when the
            // reply is empty.
            onCorrectAnswer?.Invoke(userAnswer);
            // currentAttempts counts only misses, so adding one reports which try this was: after
            // two misses the log shows 3.
            Debug.Log($"AnswerValidationTool: Correct answer: '{userAnswer}' (Attempts: {currentAttempts + 1})");
            
            // Check if we should return a response to the user
            if (!config.respondToUserOnCompletion)
            {
                // An empty string is returned instead of a message; ExecuteTool still applies its
                // own silent-completion and direct-response rules to it.
                return "";
            }
            
            // With the custom message turned on, an empty correctMessage is returned as is, with
            // no fallback text.
            return config.useCustomCorrectMessage ? config.correctMessage : $"Correct! Answer validation complete.";
        }
        
        /// <summary>
        /// Handle an incorrect answer
        /// </summary>
        private string HandleIncorrectAnswer(string userAnswer, string rationale)
        {
            // Incremented before the event and the limit check, so the count already includes this
            // answer.
            currentAttempts++;
            
            // Add rationale to the conversation history if we have a reference
            if (owner != null && owner.CurrentConversation != null)
            {
                // Same system-message format as the correct path, with a red tag and a cross
                // instead.
                string rationaleMessage = $"AI believes user is incorrect ❌: <i><color=red>{rationale}</color></i>";
                var systemMessage = new ConversationMessage(AIConversationParticipant.SystemParticipant, rationaleMessage);
                owner.CurrentConversation.AddMessage(systemMessage, null);
                Debug.Log($"AnswerValidationTool: Added rationale to agent conversation: '{rationaleMessage}'");
            }
            
            // Listeners get the rationale, which for a too-short answer is the fixed prompt text
            // passed from ValidateAnswer.
            onIncorrectAnswer?.Invoke(userAnswer, rationale);
            Debug.Log($"AnswerValidationTool: Incorrect answer: '{userAnswer}' (Attempt {currentAttempts}/{maxAttempts})");
            
            // Check if max attempts reached
            if (currentAttempts >= maxAttempts && maxAttempts > 0)
            {
                // With maxAttempts 3, the third miss makes currentAttempts 3 and raises the event;
                // a fourth miss gives 4 and raises it again.
                onMaxAttemptsReached?.Invoke(currentAttempts);
                Debug.Log($"AnswerValidationTool: Max attempts reached ({currentAttempts}/{maxAttempts})");
                
                // The chosen text matches the branch below; only the fallback for an empty custom
                // message differs.
                string maxAttemptsMessage = config.useCustomIncorrectMessage ? config.incorrectMessage : $"Incorrect.";
                return string.IsNullOrEmpty(maxAttemptsMessage) ? $"The correct answer was not provided." : maxAttemptsMessage;
            }
            
            // A custom message turned on but left empty falls back to "Please try again.".
            string incorrectMessage = config.useCustomIncorrectMessage ? config.incorrectMessage : $"Incorrect.";
            return string.IsNullOrEmpty(incorrectMessage) ? $"Please try again." : incorrectMessage;
        }
        
        /// <summary>
        /// Basic answer validation using string matching
        /// </summary>
        private bool IsAnswerCorrectBasic(string userAnswer)
        {
            // Only called from the exception fallback and the test button; an empty answer never
            // matches.
            if (string.IsNullOrEmpty(userAnswer))
            {
                return false;
            }
            
            // The user answer is normalized once, while each expected answer is normalized inside
            // the loop on every call.
            string normalizedUserAnswer = NormalizeAnswer(userAnswer);
            Debug.Log($"AnswerValidationTool: Basic validation - Normalized user answer: '{normalizedUserAnswer}'");
            
            // Returns on the first match, so the order of correctAnswers changes only what is
            // logged.
            foreach (string correctAnswer in correctAnswers)
            {
                string normalizedCorrect = NormalizeAnswer(correctAnswer);
                Debug.Log($"AnswerValidationTool: Basic validation - Comparing '{normalizedUserAnswer}' with correct answer '{normalizedCorrect}'");
                
                // Expected answers that normalize to nothing, such as "?!", are skipped, so they
                // cannot match an empty normalized user answer.
                if (string.IsNullOrEmpty(normalizedCorrect))
                {
                    continue;
                }
                
                // Check for exact match only (length check already done in caller)
                bool exactMatch = string.Equals(normalizedUserAnswer, normalizedCorrect, StringComparison.OrdinalIgnoreCase);
                Debug.Log($"AnswerValidationTool: Basic validation - Exact match result: {exactMatch}");
                
                // The comparison ignores case even when config.caseSensitive is set, so that flag
                // changes the normalized text but not the result of this match.
                if (exactMatch)
                {
                    return true;
                }
            }
            
            Debug.Log($"AnswerValidationTool: Basic validation - No exact matches found for user answer");
            return false;
        }
        
        /// <summary>
        /// Extract user response from conversation format like "[SpeakerName]: Response text"
        /// </summary>
        private string ExtractUserResponse(string text)
        {
            // Returns the text after the speaker tag on the last tagged line that still has text,
            // or the whole input if there is no such line.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            
            // Split by lines to handle multi-line conversations
            string[] lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            
            // Look for lines that contain speaker tags from the end backwards
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                // Lines are scanned from the end, so in "[A]: hi\n[B]: Paris" the later line wins.
                string line = lines[i].Trim();
                
                // Check if this line contains a speaker tag like [SpeakerName]:
                if (System.Text.RegularExpressions.Regex.IsMatch(line, @"^\s*\[[^\]]+\]\s*"))
                {
                    // Extract the text after the speaker tag
                    string userResponse = System.Text.RegularExpressions.Regex.Replace(line, @"^\s*\[[^\]]+\]\s*", "").Trim();
                    
                    // The tag pattern removes the bracketed name and any whitespace but not a
                    // colon, so "[B]: Paris" becomes ": Paris"; only a line such as "[B]" with
                    // nothing after it is empty and skipped.
                    if (!string.IsNullOrEmpty(userResponse))
                    {
                        Debug.Log($"AnswerValidationTool: Extracted user response from conversation: '{userResponse}'");
                        return userResponse;
                    }
                }
            }
            
            // If no speaker tags found or extraction failed, return original text
            Debug.Log($"AnswerValidationTool: No user tag found, using original text: '{text}'");
            // Untagged input comes back with its original whitespace; NormalizeAnswer trims it
            // afterwards.
            return text;
        }

        /// <summary>
        /// Normalize answer for comparison
        /// </summary>
        private string NormalizeAnswer(string text)
        {
            // Trace for "[B]: \"Paris!\"": the extraction gives ": \"Paris!\"", the quote trim
            // drops only the trailing quote because ':' comes first, the punctuation pass removes
            // ':', '"' and '!', and the whitespace pass leaves "Paris", which is then lowercased
            // to "paris" unless case-sensitive.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            
            // First extract user response from conversation format
            string normalized = ExtractUserResponse(text).Trim();
            
            // Also remove any remaining speaker tags that might be embedded within the text
            normalized = System.Text.RegularExpressions.Regex.Replace(normalized, @"^\s*\[[^\]]+\]\s*", "");
            
            // Quotes are trimmed only at the two ends; any still left are removed by the
            // punctuation pass below.
            normalized = normalized.Trim('"', '\'');
            
            // Remove punctuation and collapse whitespace
            normalized = System.Text.RegularExpressions.Regex.Replace(normalized, @"[^\p{L}\p{Nd}\s]", "");
            // Keeps only letters, decimal digits and whitespace, then collapses whitespace runs,
            // so "New   York!" becomes "New York".
            normalized = System.Text.RegularExpressions.Regex.Replace(normalized, @"\s+", " ").Trim();
            
            // With case sensitivity on, the text keeps its case here, but IsAnswerCorrectBasic
            // still compares ignoring case.
            if (!config.caseSensitive)
            {
                normalized = normalized.ToLowerInvariant();
            }
            
            Debug.Log($"AnswerValidationTool: Final normalized answer: '{normalized}'");
            return normalized;
        }

        // AgentTool interface implementations

        public override string GetAdditionalSystemMessage(Agent agent, JObject tool_call)
        {
            // Depends only on isAnsweredCorrectly and config.silentCompletion; the agent and
            // tool_call arguments are not read. Before a correct answer it restates the question,
            // afterwards it reports completion in one of two forms.
            return isAnsweredCorrectly
                ? (config.silentCompletion 
                    ? "The validation question has been answered correctly. The tool will return silently, allowing you to continue with other tasks or questions without interruption."
                    : "The validation question has been answered correctly. You can inform the user that the validation is complete and congratulate them.")
                : $"You are validating the user's answer to this question: '{question}'. Use the validate_answer tool to check their response, but present the question conversationally and provide helpful feedback. When the answer is incorrect, be encouraging and provide guidance. When the answer is correct, celebrate their success. Present the question in a natural, supportive manner.";
        }

        /// <summary>
        /// Check if the question has been answered correctly
        /// </summary>
        public bool IsValidationComplete()
        {
            // Stays true until ResetValidation runs, either directly, through SetQuestion, or on
            // OnEnable.
            return isAnsweredCorrectly;
        }

        /// <summary>
        /// Get the current question
        /// </summary>
        public string GetCurrentQuestion()
        {
            return question;
        }
        
        /// <summary>
        /// Get the expected correct answers
        /// </summary>
        public List<string> GetCorrectAnswers()
        {
            // Returns a copy, so callers that change the list do not change the expected answers.
            return new List<string>(correctAnswers);
        }
        
        /// <summary>
        /// Get the current attempt count
        /// </summary>
        public int GetCurrentAttempts()
        {
            // Counts incorrect answers only, including too-short ones.
            return currentAttempts;
        }
        
        /// <summary>
        /// Get the maximum allowed attempts
        /// </summary>
        public int GetMaxAttempts()
        {
            // The current limit, as serialized or set by SetQuestion.
            return maxAttempts;
        }
        
        /// <summary>
        /// Get the remaining attempts
        /// </summary>
        public int GetRemainingAttempts()
        {
            // Clamped at zero because currentAttempts keeps rising after the limit: with a limit
            // of 3 and 5 misses it returns 0, not -2.
            return Math.Max(0, maxAttempts - currentAttempts);
        }
        
        /// <summary>
        /// Check if max attempts has been reached
        /// </summary>
        public bool HasReachedMaxAttempts()
        {
            // Unlike the check in HandleIncorrectAnswer, there is no positive-limit condition, so
            // a limit of 0 reports true before any answer.
            return currentAttempts >= maxAttempts;
        }

        /// <summary>
        /// Reset the validation state
        /// </summary>
        public void ResetValidation()
        {
            // Leaves the question, answers and config unchanged; only the per-question progress is
            // cleared.
            isAnsweredCorrectly = false;
            currentAttempts = 0;
            Debug.Log("AnswerValidationTool: Validation reset");
        }
        
        /// <summary>
        /// Update the question and correct answers
        /// </summary>
        public void SetQuestion(string newQuestion, List<string> newCorrectAnswers, string newExplanation = "", int newMaxAttempts = 3)
        {
            // Takes the new text and limit as given; a limit of 0 or less turns off the
            // max-attempts event.
            question = newQuestion;
            // Copies the list, so later changes to the caller's list have no effect; a null list
            // makes the List constructor throw before the state is reset.
            correctAnswers = new List<string>(newCorrectAnswers);
            explanation = newExplanation;
            maxAttempts = newMaxAttempts;
            
            // Reset state when question changes
            ResetValidation();
            // Runs after ResetValidation, so the new question starts with zero attempts and no
            // correct flag.
            Debug.Log($"AnswerValidationTool: Question updated to '{question}' with {correctAnswers.Count} correct answers (Max attempts: {maxAttempts})");
        }

        #region Debug Buttons

        /// <summary>
        /// NaughtyAttributes draws this method as a button in the inspector; every button returns
        /// at once when enableDebugButtons is off.
        /// </summary>
        [Button("Show Question Status")]
        private void DebugShowQuestionStatus()
        {
            // The flag only silences these inspector buttons; the tool itself behaves the same
            // either way.
            if (!enableDebugButtons) return;
            
            Debug.Log("📊 AnswerValidationTool: Question Status:");
            Debug.Log($"Question: {question}");
            Debug.Log($"Answered Correctly: {(isAnsweredCorrectly ? "✅ Yes" : "❌ No")}");
            Debug.Log($"Current Attempts: {currentAttempts}/{maxAttempts}");
            Debug.Log($"Remaining Attempts: {GetRemainingAttempts()}");
            Debug.Log($"Max Attempts Reached: {(HasReachedMaxAttempts() ? "✅ Yes" : "❌ No")}");
            Debug.Log($"Correct Answers: {string.Join(", ", correctAnswers)}");
            Debug.Log($"Explanation: {explanation}");
        }

        /// <summary>
        /// Lists each expected answer numbered from 1, or warns when the list is empty.
        /// </summary>
        [Button("Show Correct Answers")]
        private void DebugShowCorrectAnswers()
        {
            if (!enableDebugButtons) return;
            
            // An empty list means the fallback matcher can never accept an answer.
            if (correctAnswers.Count == 0)
            {
                Debug.Log("⚠️ AnswerValidationTool: No correct answers defined.");
                return;
            }

            Debug.Log($"✅ AnswerValidationTool: Correct Answers ({correctAnswers.Count}):");
            
            for (int i = 0; i < correctAnswers.Count; i++)
            {
                Debug.Log($"  {i + 1}. {correctAnswers[i]}");
            }
        }

        /// <summary>
        /// Prints the config values that change grading and replies; each custom message is shown
        /// only when its toggle is on.
        /// </summary>
        [Button("Show Validation Configuration")]
        private void DebugShowValidationConfig()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("⚙️ AnswerValidationTool: Configuration:");
            
            Debug.Log($"  Max Attempts: {maxAttempts}");
            Debug.Log($"  Case Sensitive: {config.caseSensitive}");
            Debug.Log($"  Model Grading Model: {config.modelGradingModel}");
            Debug.Log($"  Minimum Answer Length: {config.minimumAnswerLength}");
            Debug.Log($"  Respond to User on Completion: {config.respondToUserOnCompletion}");
            Debug.Log($"  Silent Completion: {config.silentCompletion}");
            Debug.Log($"  Use Direct Tool Response: {config.useDirectToolResponse}");
            
            Debug.Log($"  Use Custom Correct Message: {config.useCustomCorrectMessage}");
            if (config.useCustomCorrectMessage)
            {
                Debug.Log($"    Correct Message: {config.correctMessage}");
            }
            
            Debug.Log($"  Use Custom Incorrect Message: {config.useCustomIncorrectMessage}");
            if (config.useCustomIncorrectMessage)
            {
                Debug.Log($"    Incorrect Message: {config.incorrectMessage}");
            }
            
            Debug.Log($"  Use Custom Completion Message: {config.useCustomCompletionMessage}");
            if (config.useCustomCompletionMessage)
            {
                Debug.Log($"    Completion Message: {config.completionMessage}");
            }
        }

        /// <summary>
        /// Runs only the fallback matcher, with no model grading, length check or attempt counting,
        /// so the results show how NormalizeAnswer and the exact match behave alone.
        /// </summary>
        [Button("Test Answer Validation")]
        private void DebugTestAnswerValidation()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("🧪 AnswerValidationTool: Testing Answer Validation:");
            Debug.Log($"Question: {question}");
            Debug.Log($"Correct Answers: {string.Join(", ", correctAnswers)}");
            Debug.Log($"Minimum Answer Length: {config.minimumAnswerLength}");
            
            // Test with correct answers
            foreach (string correctAnswer in correctAnswers)
            {
                // Each expected answer should match itself after normalization; a FAIL here means
                // it normalizes to an empty string.
                bool isCorrect = IsAnswerCorrectBasic(correctAnswer);
                Debug.Log($"  Testing '{correctAnswer}': {(isCorrect ? "✅ PASS" : "❌ FAIL")}");
            }
            
            // Test with some incorrect answers
            string[] testIncorrectAnswers = { "B", "W", "I", "m", "Ei" };
            // The fixed short inputs should all fail unless one of them equals an expected answer
            // after normalization.
            foreach (string incorrectAnswer in testIncorrectAnswers)
            {
                bool isCorrect = IsAnswerCorrectBasic(incorrectAnswer);
                Debug.Log($"  Testing single letter '{incorrectAnswer}': {(isCorrect ? "❌ INCORRECTLY PASSED" : "✅ CORRECTLY FAILED")}");
            }
        }

        /// <summary>
        /// Forces the limit state without recording incorrect answers.
        /// </summary>
        [Button("Simulate Max Attempts")]
        private void DebugSimulateMaxAttempts()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("🎯 AnswerValidationTool: Simulating max attempts reached...");
            
            // Sets the count straight to the limit and raises only the max-attempts event; no
            // incorrect event, conversation message or reply is produced.
            currentAttempts = maxAttempts;
            onMaxAttemptsReached?.Invoke(currentAttempts);
            
            Debug.Log($"✅ AnswerValidationTool: Max attempts simulation complete ({currentAttempts}/{maxAttempts})");
        }

        /// <summary>
        /// Runs the same ResetValidation used on enable and by SetQuestion.
        /// </summary>
        [Button("Reset Validation")]
        private void DebugResetValidation()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("🔄 AnswerValidationTool: Resetting answer validation...");
            
            ResetValidation();
            
            Debug.Log("✅ AnswerValidationTool: Validation reset complete.");
        }

        #endregion
    }
    

} 
