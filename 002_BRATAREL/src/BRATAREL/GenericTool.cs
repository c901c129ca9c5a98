/*
 * Turns a serialized GenericToolConfig into an agent tool. It builds a JSON function schema from
 * the configured actions and appends usage text to the agent's instructions. On each call it
 * validates the arguments, grades any user answer, tracks attempts and completion, and builds a
 * reply. ExecuteTool runs ValidateParameters, ExecuteValidation, DetermineSuccess and
 * GenerateResponseMessage in that order, and HandleActionResponse then decides how the message
 * reaches the model or the caller. Attempt counts, completion flags and stored results live in
 * three dictionaries that OnEnable and ResetState clear, so each enable starts a fresh session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace BRATAREL
{
    /// <summary>
    /// The three state dictionaries belong to the instance and persist across calls until a reset,
    /// so two GenericTool components never share progress.
    /// </summary>
    public class GenericTool : AgentTool
    {
        /// <summary>
        /// Initialize can replace the config at runtime. Every method reads this field when it
        /// runs, so a swap takes effect on the next schema build or call.
        /// </summary>
        [Header("Configuration")]
        [SerializeField] private GenericToolConfig config = new GenericToolConfig();
        
        /// <summary>
        /// When enableDebugButtons is false, the three inspector button methods return at once.
        /// </summary>
        [Header("Debug Tools")]
        [SerializeField] private bool enableDebugButtons = true;

        /// <summary>
        /// The base class identifies the tool by this configured name, and the same name is used in
        /// the schema and the follow-up call.
        /// </summary>
        protected override string name => config.toolName;
        /// <summary>
        /// This is the same flag that HandleActionResponse passes to FetchResponse in
        /// Conversational mode.
        /// </summary>
        public bool use_messages => config.useMessages;
        
        /// <summary>
        /// Attempts are keyed by action name. A call is counted only after parameter checks pass
        /// and validation returns no "Error:" result.
        /// </summary>
        private Dictionary<string, int> actionAttempts = new Dictionary<string, int>();
        /// <summary>
        /// Completion is keyed by completionStateKey, not by action name, so actions that share a
        /// key share one flag.
        /// </summary>
        private Dictionary<string, bool> completionStates = new Dictionary<string, bool>();
        /// <summary>
        /// This holds the latest outcome per action name; each counted call overwrites the previous
        /// entry.
        /// </summary>
        private Dictionary<string, object> actionResults = new Dictionary<string, object>();

        /// <summary>
        /// Get the current configuration (read-only access for debug tools)
        /// </summary>
        public GenericToolConfig Config => config;

        /// <summary>
        /// Reports the tool name and action count from the serialized config as it stands at load
        /// time.
        /// </summary>
        private void Awake()
        {
            Debug.Log($"GenericTool: Initialized with tool name: '{config.toolName}' ({config.actions.Count} actions)");
        }

        /// <summary>
        /// Disabling and re-enabling the component discards all attempts and completion flags.
        /// </summary>
        private void OnEnable()
        {
            // Reset state when tool is enabled
            ResetState();
        }

        /// <summary>
        /// Initialize the tool with a custom configuration
        /// </summary>
        public void Initialize(GenericToolConfig customConfig = null)
        {
            // A null argument keeps the current config. State is not reset here, so counts stay
            // keyed by the old action names until ResetState runs.
            if (customConfig != null)
            {
                config = customConfig;
                // The config is held by reference, so later changes to customConfig's contents are
                // seen by this tool.
                Debug.Log("GenericTool: Applied custom configuration");
            }
        }

        /// <summary>
        /// Generate agent instructions that include the task description and tool usage.
        /// Does not clobber existing instructions.
        /// </summary>
        /// <param name="currentInstructions">The current system instructions.</param>
        /// <returns>The instructions with the tool config concatenated</returns>
        public string GenerateAgentInstructions(string currentInstructions = "")
        {
            // The leading blank line separates the appended block from currentInstructions.
            string toolInstructions = $"\n\n{config.taskDescription}\n";
            toolInstructions += $"You have access to a '{config.toolName}' tool with the following actions:\n\n";
            
            // An action "ask" with one required string parameter "user_answer" yields "ACTION:
            // ask", its description line, "  Parameters:" and "    - user_answer (String): ...
            // [REQUIRED]". The type is printed through the enum's ToString.
            foreach (var action in config.actions)
            {
                toolInstructions += $"ACTION: {action.actionName}\n";
                toolInstructions += $"  Description: {action.actionDescription}\n";
                
                // Actions with no parameters get no Parameters header.
                if (action.parameters.Count > 0)
                {
                    toolInstructions += "  Parameters:\n";
                    foreach (var param in action.parameters)
                    {
                        toolInstructions += $"    - {param.parameterName} ({param.parameterType}): {param.description}";
                        if (param.isRequired)
                        {
                            toolInstructions += " [REQUIRED]";
                        }
                        toolInstructions += "\n";
                    }
                }
                toolInstructions += "\n";
            }
            
            // The workflow and guidance text come from the config, and the final rule is fixed for
            // every tool.
            toolInstructions += config.workflowInstructions + "\n\n";
            toolInstructions += "IMPORTANT: " + config.conversationalGuidance + "\n";
            toolInstructions += "NEVER show the user the raw tool output or JSON data. Always respond conversationally to the user.";
            
            // Existing text is kept unchanged in front, so calling this with text that already
            // holds the tool block repeats the block.
            return currentInstructions + toolInstructions;
        }

        /// <summary>
        /// Apply the tool configuration to an agent's instructions.
        /// </summary>
        /// <param name="agent">The agent to setup</param>
        /// <param name="currentInstructions">Any existing system instructions. Do not clobber</param>
        public void SetupAgent(Agent agent, string currentInstructions = "")
        {
            // A null agent is ignored without any log.
            if (agent != null)
            {
                // This replaces agent.instructions outright. Pass the base instructions as
                // currentInstructions, or earlier tool text is kept or lost depending on what is
                // passed.
                agent.instructions = GenerateAgentInstructions(currentInstructions);
                Debug.Log("GenericTool: Updated agent instructions");
                
                // Debug current tool registration state
                Debug.Log($"Agent registered tools count: {agent.registeredToolsCount}");
                Debug.Log($"Agent registered tool names: {string.Join(", ", agent.registeredToolNames)}");
            }
        }

        /// <summary>
        /// Builds one flat parameter object that merges the parameters of every action. It adds
        /// "action" as an enum of the action names and "rationale", and both are required.
        /// </summary>
        public override JObject GetToolDefinition()
        {
            // Build the main tool definition with action parameter
            var properties = new JObject();
            // This list becomes the schema's "required" array, and the duplicate check below keeps
            // each name once.
            var requiredProps = new List<string>();

            // Add action parameter with dynamic enum
            properties["action"] = new JObject
            {
                ["type"] = "string",
                ["enum"] = new JArray(config.actions.Select(a => a.actionName).ToArray()),
                ["description"] = "The action to perform"
            };
            // "action" is added first, so a configured parameter with that name is skipped by the
            // first-definition check below.
            requiredProps.Add("action");

            // Add rationale which is always required
            properties["rationale"] = new JObject
            {
                ["type"] = "string",
                ["description"] = "Your reasoning for this action"
            };
            // "rationale" is required by both the schema and ExecuteTool, which rejects calls
            // without it.
            requiredProps.Add("rationale");

            // Add all unique parameters from all actions
            foreach (var action in config.actions)
            {
                // Parameters are merged across actions by name alone. The schema does not tie them
                // to the action that uses them.
                foreach (var param in action.parameters)
                {
                    // Only add the first definition of each parameter
                    if (!properties.ContainsKey(param.parameterName))
                    {
                        var paramDef = new JObject();
                        
                        // Enum parameters map to JSON strings. A type not listed here gets a
                        // definition with only a description.
                        switch (param.parameterType)
                        {
                            case ParameterType.String:
                                paramDef["type"] = "string";
                                break;
                            case ParameterType.Integer:
                                paramDef["type"] = "integer";
                                break;
                            case ParameterType.Number:
                                paramDef["type"] = "number";
                                break;
                            case ParameterType.Boolean:
                                paramDef["type"] = "boolean";
                                break;
                            case ParameterType.Enum:
                                paramDef["type"] = "string";
                                // An Enum parameter with no values becomes an unrestricted string.
                                if (param.enumValues.Count > 0)
                                {
                                    paramDef["enum"] = new JArray(param.enumValues.ToArray());
                                }
                                break;
                        }
                        
                        paramDef["description"] = param.description;
                        properties[param.parameterName] = paramDef;
                        
                        if (param.isRequired && !requiredProps.Contains(param.parameterName))
                        {
                            requiredProps.Add(param.parameterName);
                        }
                    }
                }
            }

            // Setting additionalProperties to false restricts the model to the merged property
            // names.
            var parameters = new JObject
            {
                ["type"] = "object",
                ["properties"] = properties,
                ["required"] = new JArray(requiredProps.ToArray()),
                ["additionalProperties"] = false
            };

            // The tool-level name and description come from the config, and the shared base helper
            // wraps the parameter schema.
            return CreateBaseToolDefinition(config.toolName, config.toolDescription, parameters);
        }

        /// <summary>
        /// Entry point for a model tool call. Each early return below skips attempt counting, and
        /// only the later ones go through HandleActionResponse.
        /// </summary>
        public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
        {
            Debug.Log("(Tool called)\n\n" + tool_call["name"].ToString() + "\n");
            // An inactive or disabled instance answers with a retry message before it parses
            // anything.
            if (!gameObject.activeInHierarchy || !enabled)
            {
                Debug.LogWarning("GenericTool: Tool instance is not active. Ignoring tool call.");
                return "Tool instance is no longer active. Please try again.";
            }

            // Missing arguments parse as an empty object, which then fails the action check below.
            var args = JObject.Parse(tool_call["arguments"]?.ToString() ?? "{}");
            
            string actionName = args["action"]?.ToString();
            string rationale = args["rationale"]?.ToString();
            
            Debug.Log($"GenericTool: Tool call details:");
            Debug.Log($"  Action: {actionName}");
            Debug.Log($"  Rationale: {rationale}");
            
            // The action is checked before the rationale, so a call missing both reports only the
            // action.
            if (string.IsNullOrEmpty(actionName))
            {
                Debug.LogError("GenericTool: Action argument missing or empty.");
                return "Error: Action argument missing.";
            }
            
            if (string.IsNullOrEmpty(rationale))
            {
                Debug.LogError("GenericTool: Rationale argument missing or empty.");
                return "Error: Rationale argument is required.";
            }

            // Find the action configuration
            var actionConfig = config.actions.FirstOrDefault(a => a.actionName == actionName);
            // Matching is exact and case-sensitive. The first action with that name wins if names
            // repeat.
            if (actionConfig == null)
            {
                Debug.LogError($"GenericTool: Unknown action '{actionName}'.");
                // The error lists the valid names so the model can retry with one of them.
                return $"Error: Unknown action '{actionName}'. Valid actions are: {string.Join(", ", config.actions.Select(a => a.actionName))}";
            }

            // Validate required parameters
            string paramValidation = ValidateParameters(args, actionConfig);
            // ValidateParameters returns null when every check passes. Its "Error:" text goes
            // straight back to the model.
            if (!string.IsNullOrEmpty(paramValidation))
            {
                return paramValidation;
            }

            // Check if action is already completed (and should be marked complete on success)
            if (actionConfig.markCompleteOnSuccess && 
                !string.IsNullOrEmpty(actionConfig.completionStateKey) &&
                completionStates.ContainsKey(actionConfig.completionStateKey) && 
                completionStates[actionConfig.completionStateKey])
            {
                // A completed action short-circuits before the attempt limit and validation, and
                // it is not counted. Its message still goes through the configured response mode.
                Debug.Log($"GenericTool: Action '{actionName}' already completed.");
                return await HandleActionResponse(
                    actionConfig,
                    "Action already completed.",
                    args,
                    agent);
            }

            // Check attempt limits
            if (actionConfig.maxAttempts > 0)
            {
                // A maxAttempts of zero or less means no limit. With maxAttempts 3, the fourth
                // counted call returns "Maximum attempts reached." without validating.
                int attempts = actionAttempts.ContainsKey(actionName) ? actionAttempts[actionName] : 0;
                // The limit reply also passes through HandleActionResponse, so a Silent action
                // returns null here.
                if (attempts >= actionConfig.maxAttempts)
                {
                    Debug.Log($"GenericTool: Max attempts reached for action '{actionName}'.");
                    return await HandleActionResponse(
                        actionConfig,
                        "Maximum attempts reached.",
                        args,
                        agent);
                }
            }

            // Execute the validation
            string validationResult = await ExecuteValidation(args, actionConfig);
            
            // Early return if there was a critical error
            if (!string.IsNullOrEmpty(validationResult) && validationResult.StartsWith("Error:"))
            {
                // Error results (an empty user_answer) return raw. They skip attempt counting,
                // completion, the delegate and the response mode.
                return validationResult;
            }

            // Track attempts
            if (!actionAttempts.ContainsKey(actionName))
            {
                // Counting starts at zero on first use, then increments whether or not the answer
                // succeeds.
                actionAttempts[actionName] = 0;
            }
            // Model-grading failures still count, because they come back as "unclear" or
            // "incorrect" rather than "Error:".
            actionAttempts[actionName]++;

            // Determine success and process result
            bool succeeded = DetermineSuccess(validationResult, actionConfig);
            
            // Mark as complete if successful and configured to do so
            if (succeeded && actionConfig.markCompleteOnSuccess && 
                !string.IsNullOrEmpty(actionConfig.completionStateKey))
            {
                // The flag is set only on success. A later call for any action sharing this key
                // then takes the already-completed path.
                completionStates[actionConfig.completionStateKey] = true;
            }

            // Store result
            actionResults[actionName] = new { 
                success = succeeded, 
                result = validationResult, 
                rationale = rationale,
                parameters = args 
            };

            // Call the action executed delegate
            actionConfig.onActionExecuted?.Invoke(actionName, args);

            // Generate response message
            string message = GenerateResponseMessage(actionConfig, succeeded, validationResult, rationale);
            
            // Handle the response based on the configured mode
            return await HandleActionResponse(actionConfig, message, args, agent);
        }

        /// <summary>
        /// Only required parameters are checked. An optional parameter's length limits are not
        /// enforced.
        /// </summary>
        private string ValidateParameters(JObject args, ActionConfig actionConfig)
        {
            foreach (var param in actionConfig.parameters)
            {
                if (param.isRequired)
                {
                    // Returns at the first failing parameter, in configured order, so the model
                    // sees one problem at a time.
                    if (!args.ContainsKey(param.parameterName) || args[param.parameterName] == null)
                    {
                        return $"Error: Required parameter '{param.parameterName}' is missing.";
                    }

                    // Non-string tokens are measured in their text form, so the integer 12345
                    // counts as five characters.
                    string value = args[param.parameterName]?.ToString();
                    
                    if (param.validateNotEmpty && string.IsNullOrEmpty(value))
                    {
                        return $"Error: Parameter '{param.parameterName}' cannot be empty.";
                    }

                    // With minLength 3, "ab" fails. A limit of zero disables the check.
                    if (param.minLength > 0 && value.Length < param.minLength)
                    {
                        return $"Error: Parameter '{param.parameterName}' must be at least {param.minLength} characters.";
                    }

                    if (param.maxLength > 0 && value.Length > param.maxLength)
                    {
                        return $"Error: Parameter '{param.parameterName}' must be no more than {param.maxLength} characters.";
                    }
                }
            }
            // Null, not an empty string, is the pass signal that ExecuteTool tests with
            // IsNullOrEmpty.
            return null; // All validations passed
        }

        /// <summary>
        /// Returns "success", an "Error:" string, "yes", "no" or "unclear" (YesNo mode), or
        /// "correct" or "incorrect" (AnswerValidation mode). DetermineSuccess and
        /// GenerateResponseMessage compare against these exact strings.
        /// </summary>
        private async Task<string> ExecuteValidation(JObject args, ActionConfig actionConfig)
        {
            if (actionConfig.validationMode == ValidationMode.None)
            {
                return "success";
            }

            // The answer is read from the fixed key "user_answer", whatever parameters the action
            // declares.
            string userAnswer = args["user_answer"]?.ToString() ?? "";

            if (actionConfig.validationMode == ValidationMode.YesNoClassification)
            {
                // Validate user_answer is provided
                if (string.IsNullOrEmpty(userAnswer))
                {
                    // An empty answer is an error here, so it is not counted as an attempt.
                    return "Error: user_answer parameter is required for YesNo validation.";
                }

                // Use model grading or rule-based evaluation
                if (actionConfig.useModelGrading)
                {
                    try
                    {
                        // The grader's "answer" field is lowercased. If the field is absent, the
                        // result is null, which DetermineSuccess treats as not "yes" and the
                        // message treats as unclear.
                        var response = await OpenAIAPI.ClassifyYesNoWithLLM(
                            actionConfig.yesNoPrompt, 
                            userAnswer, 
                            actionConfig.modelGradingModel, 
                            actionConfig.treatOkayAsYes);
                        
                        // Expected format: { "answer": "yes" | "no" | "unclear", "reason": "..." }
                        return response?.Value<string>("answer")?.ToLowerInvariant();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"GenericTool: Model grading failed: {ex.Message}");
                        // A grading exception is reported as "unclear", which counts as a failed
                        // attempt.
                        return "unclear";
                    }
                }
                else
                {
                    // The rule-based path needs no network call and completes synchronously.
                    return EvaluateYesNo(userAnswer, actionConfig.treatOkayAsYes);
                }
            }
            else if (actionConfig.validationMode == ValidationMode.AnswerValidation)
            {
                // Validate user_answer is provided
                if (string.IsNullOrEmpty(userAnswer))
                {
                    // As with YesNo mode, a missing answer returns an error instead of counting as
                    // a wrong answer.
                    return "Error: user_answer parameter is required for AnswerValidation.";
                }

                // Check minimum length
                if (userAnswer.Trim().Length < actionConfig.minimumAnswerLength)
                {
                    // The length check runs on the trimmed answer. With minimumAnswerLength 5, "
                    // abc " trims to three characters and is marked incorrect without grading.
                    return "incorrect";
                }

                // Use model grading or rule-based evaluation
                if (actionConfig.useModelGrading)
                {
                    try
                    {
                        // The model receives the question, the accepted answers and the user's
                        // text. Only its "isCorrect" boolean is used.
                        var response = await OpenAIAPI.GradeAnswerWithLLM(
                            actionConfig.validationQuestion, 
                            actionConfig.correctAnswers, 
                            userAnswer, 
                            actionConfig.modelGradingModel);
                        
                        // Expected format: { "isCorrect": true | false, "reason": "..." }
                        return response != null && response.Value<bool>("isCorrect") ? "correct" : "incorrect";
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"GenericTool: Model grading failed: {ex.Message}");
                        // A grading exception counts as an incorrect, counted attempt.
                        return "incorrect";
                    }
                }
                else
                {
                    // Rule-based grading needs an exact match after both sides are normalized.
                    return IsAnswerCorrect(userAnswer, actionConfig.correctAnswers, actionConfig.caseSensitive) ? "correct" : "incorrect";
                }
            }

            // Validation modes not handled above pass as "success".
            return "success";
        }

        /// <summary>
        /// Converts ExecuteValidation's string into a boolean. Modes other than YesNo and
        /// AnswerValidation always succeed.
        /// </summary>
        private bool DetermineSuccess(string validationResult, ActionConfig actionConfig)
        {
            if (actionConfig.validationMode == ValidationMode.None)
            {
                return true;
            }
            
            if (actionConfig.validationMode == ValidationMode.YesNoClassification)
            {
                // Both "unclear" and null count as failure.
                return validationResult == "yes";
            }
            
            if (actionConfig.validationMode == ValidationMode.AnswerValidation)
            {
                return validationResult == "correct";
            }

            return true;
        }

        /// <summary>
        /// A non-empty custom message replaces every generated text, whether the action succeeded
        /// or not.
        /// </summary>
        private string GenerateResponseMessage(ActionConfig actionConfig, bool succeeded, string validationResult, string rationale)
        {
            // Generate response message
            if (actionConfig.useCustomMessage && !string.IsNullOrEmpty(actionConfig.customMessage))
            {
                return actionConfig.customMessage;
            }
            else if (actionConfig.validationMode == ValidationMode.YesNoClassification)
            {
                // "no" is a valid classification but is still not a success, so completion is not
                // marked.
                if (validationResult == "yes") return "Got it — yes.";
                if (validationResult == "no") return "Understood — no.";
                return "Please answer 'yes' or 'no'.";
            }
            else if (actionConfig.validationMode == ValidationMode.AnswerValidation)
            {
                // The fixed replies do not include the validation detail or the rationale.
                if (succeeded) return $"That's correct! Well done.";
                return $"That's not quite right. Let me help you understand.";
            }
            else
            {
                // Modes not handled above fall here, and they always report success, because
                // DetermineSuccess returns true for them.
                return succeeded ? $"Action completed successfully." : $"Action could not be completed.";
            }
        }

        /// <summary>
        /// Silent returns null and Empty returns an empty string; only Conversational sends the
        /// message back to the model for a spoken reply.
        /// </summary>
        private async Task<string> HandleActionResponse(ActionConfig actionConfig, string message, JObject args, Agent agent)
        {
            // Add rationale to conversation if configured
            if (actionConfig.addRationaleToConversation && owner != null && owner.CurrentConversation != null)
            {
                // The rationale is re-read from the arguments because the early-return paths do
                // not pass it in.
                string rationale = args["rationale"]?.ToString() ?? "";
                // The note uses rich-text tags, so the rationale shows in italic cyan where the
                // conversation renders markup.
                string conversationNote = $"AI action '{actionConfig.actionName}': <i><color=cyan>{rationale}</color></i>";
                // The note is added before the response is produced, so it appears ahead of any
                // spoken reply.
                owner.CurrentConversation.AddMessage(new ConversationMessage(
                    AIConversationParticipant.SystemParticipant, 
                    conversationNote));
            }

            // Handle response based on configured mode
            switch (actionConfig.responseMode)
            {
                // A null return tells the caller that no reply text exists for this call.
                case ResponseMode.Silent:
                    // No response needed
                    return null;
                    
                // An empty string is still a reply, unlike the null of Silent.
                case ResponseMode.Empty:
                    // Send empty response back to the model
                    return "";
                    
                // The status text goes back unchanged, with no second model round trip.
                case ResponseMode.DirectToolResponse:
                    // Return the message directly to the client without processing
                    return message;
                    
                // Any unrecognized mode also takes this path.
                case ResponseMode.Conversational:
                // The model gets a tool-call object rebuilt from the configured name and the
                // arguments, plus the message. GetResponse then produces the final reply with
                // config.responseModel.
                default:
                    // Get a natural language response from the model
                    var calledResponse = await agent.FetchResponse(
                        new JObject { 
                            ["name"] = config.toolName,
                            ["arguments"] = args.ToString()
                        },
                        message,
                        null,
                        null,
                        config.useMessages,
                        null);
                    
                    // Then get the model's final response
                    return await agent.GetResponse(calledResponse, config.responseModel, 
                        "none", true, null);
            }
        }

        /// <summary>
        /// The answer is normalized first, then matched as whole words or phrases. "No" words are
        /// checked before "yes" words, and a negated "yes" word is treated as unclear.
        /// </summary>
        private string EvaluateYesNo(string userAnswer, bool treatOkayAsYes)
        {
            var norm = NormalizeAnswer(userAnswer);
            // Input that is empty or only punctuation is unclear.
            if (string.IsNullOrEmpty(norm)) return "unclear";

            // Define common yes/no variations
            var noWords = new[] { "no", "n", "nope", "nah", "negative", "not at all",
                                  "no thanks", "dont", "do not", "not now", "stop",
                                  "cancel", "absolutely not", "never" };
            
            // Apostrophes are removed during normalization, so "don't" arrives as "dont" and
            // matches the no list.
            var yesWords = new[] { "yes", "y", "yeah", "yep", "yup", "affirmative", 
                                   "of course", "sure", "certainly", "absolutely", "indeed",
                                   "please do", "go ahead", "sounds good", "that works", 
                                   "correct", "right" };

            // "ok", "okay" and "alright" count as yes only when this flag is set. Otherwise such
            // answers are unclear.
            if (treatOkayAsYes)
            {
                yesWords = yesWords.Concat(new[] { "ok", "okay", "alright" }).ToArray();
            }

            // Check for 'no' variations first (more strict)
            foreach (var w in noWords)
            {
                // Padding both sides with spaces limits matches to whole words, so "nobody" does
                // not match "no". Mixed text such as "yes no" returns "no" because this loop runs
                // first.
                if ((" " + norm + " ").Contains(" " + w + " "))
                    return "no";
            }

            // Check for 'yes' variations
            foreach (var w in yesWords)
            {
                // "not sure" contains no no-word, but it matches " not sure " here and returns
                // unclear instead of yes.
                if ((" " + norm + " ").Contains(" not " + w + " "))
                    return "unclear";
                // The first yes-word found decides the result, and list order only affects which
                // negation check fires first.
                if ((" " + norm + " ").Contains(" " + w + " "))
                    return "yes";
            }

            // Handle single character responses
            if (norm == "y" || norm == "ye" || norm == "ya") return "yes";
            // "n" alone is already caught by the no list, so this check returns the same result.
            if (norm == "n") return "no";

            // Text matching neither list, such as "maybe", is unclear and fails the action.
            return "unclear";
        }

        /// <summary>
        /// Returns false when there is no answer or no accepted answers to compare against.
        /// </summary>
        private bool IsAnswerCorrect(string userAnswer, List<string> correctAnswers, bool caseSensitive)
        {
            // An empty accepted-answer list means rule-based grading can never succeed.
            if (string.IsNullOrEmpty(userAnswer) || correctAnswers == null || correctAnswers.Count == 0)
                return false;

            // The user's answer is normalized once, while each accepted answer is normalized
            // inside the loop.
            var normalizedUserAnswer = NormalizeAnswer(userAnswer);
            
            foreach (var correctAnswer in correctAnswers)
            {
                var normalizedCorrectAnswer = NormalizeAnswer(correctAnswer);
                // Accepted answers that normalize to nothing are skipped so they cannot match an
                // empty user answer.
                if (string.IsNullOrEmpty(normalizedCorrectAnswer)) continue;

                // Both strings are already lowercased by NormalizeAnswer before this comparison.
                var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                
                // Exact match
                if (string.Equals(normalizedUserAnswer, normalizedCorrectAnswer, comparison))
                    return true;
            }

            // Close or partial answers do not count, only an exact normalized match.
            return false;
        }

        /// <summary>
        /// "[A] \"Paris!\"" becomes "paris": the bracket prefix, quotes and punctuation are
        /// dropped, then the text is lowercased.
        /// </summary>
        private string NormalizeAnswer(string text)
        {
            // Null and empty input both become an empty string, so callers can test the result
            // with IsNullOrEmpty.
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // Remove common prefixes like [A], [B], etc.
            var normalized = Regex.Replace(text.Trim(), @"^\s*\[[^\]]+\]\s*", "");
            
            // Remove quotes
            normalized = normalized.Trim('"', '\'');
            
            // Remove punctuation and extra whitespace
            normalized = Regex.Replace(normalized, @"[^\p{L}\p{Nd}\s]", "");
            // Runs of whitespace collapse to single spaces, which the space-padded word matching
            // in EvaluateYesNo relies on.
            normalized = Regex.Replace(normalized, @"\s+", " ");
            
            return normalized.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Returns extra guidance for the action named in the call. It uses the same completion
        /// test as ExecuteTool so the two agree.
        /// </summary>
        public override string GetAdditionalSystemMessage(Agent agent, JObject tool_call)
        {
            // The arguments are parsed the same way as in ExecuteTool, with missing ones treated
            // as an empty object.
            var args = JObject.Parse(tool_call["arguments"]?.ToString() ?? "{}");
            string actionName = args["action"]?.ToString();
            
            var actionConfig = config.actions.FirstOrDefault(a => a.actionName == actionName);
            // An unknown or missing action yields null, meaning no extra message.
            if (actionConfig == null)
            {
                return null;
            }

            // Check if action is already completed
            if (actionConfig.markCompleteOnSuccess && 
                !string.IsNullOrEmpty(actionConfig.completionStateKey) &&
                completionStates.ContainsKey(actionConfig.completionStateKey) && 
                completionStates[actionConfig.completionStateKey])
            {
                // The completion check comes before the mode-specific guidance, so a completed
                // action gets only this line.
                return "This action has already been completed successfully.";
            }

            // Add action-specific guidance
            if (actionConfig.validationMode == ValidationMode.YesNoClassification)
            {
                // The text embeds the configured prompt or question so the model knows what it is
                // grading.
                return $"You are obtaining a YES/NO answer to this prompt: '{actionConfig.yesNoPrompt}'. Use the tool to classify their response.";
            }
            else if (actionConfig.validationMode == ValidationMode.AnswerValidation)
            {
                return $"You are validating the user's answer to this question: '{actionConfig.validationQuestion}'. Use the tool to check their response.";
            }

            // Actions with no validation mode get their name and description.
            return $"You are using the '{actionConfig.actionName}' action. {actionConfig.actionDescription}";
        }

        /// <summary>
        /// Check if a specific action/completion state is complete
        /// </summary>
        public bool IsActionComplete(string completionStateKey)
        {
            // A key that has never been set reads as not complete.
            return completionStates.ContainsKey(completionStateKey) && completionStates[completionStateKey];
        }

        /// <summary>
        /// Get the number of attempts made for a specific action
        /// </summary>
        public int GetActionAttempts(string actionName)
        {
            // An action that has never been counted reports zero.
            return actionAttempts.ContainsKey(actionName) ? actionAttempts[actionName] : 0;
        }

        /// <summary>
        /// Reset all state for this tool instance
        /// </summary>
        public void ResetState()
        {
            // Clears all three dictionaries together. Attempts, completion and results have no
            // other reset path except ResetAction.
            actionAttempts.Clear();
            completionStates.Clear();
            actionResults.Clear();
            Debug.Log("GenericTool: State reset");
        }

        /// <summary>
        /// Reset state for a specific action
        /// </summary>
        public void ResetAction(string actionName)
        {
            // The attempt count, the completion flag and the stored result are cleared
            // independently, so an unknown name only clears entries stored under it.
            actionAttempts.Remove(actionName);
            
            var actionConfig = config.actions.FirstOrDefault(a => a.actionName == actionName);
            if (actionConfig != null && !string.IsNullOrEmpty(actionConfig.completionStateKey))
            {
                // Clearing the shared completion key also reopens every other action that uses it.
                completionStates.Remove(actionConfig.completionStateKey);
            }
            
            actionResults.Remove(actionName);
            Debug.Log($"GenericTool: Action '{actionName}' reset");
        }
        
        #region Debug Buttons
        
        /// <summary>
        /// The NaughtyAttributes Button attribute puts these methods in the inspector. They only
        /// log or reset state.
        /// </summary>
        [Button("Show Tool Status")]
        private void DebugShowStatus()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("📊 GenericTool: Status:");
            
            Debug.Log($"Tool Name: {config.toolName}");
            Debug.Log($"Actions: {config.actions.Count}");
            
            foreach (var action in config.actions)
            {
                var attempts = GetActionAttempts(action.actionName);
                // Actions without a completion key always show Complete=False.
                var isComplete = !string.IsNullOrEmpty(action.completionStateKey) && 
                                IsActionComplete(action.completionStateKey);
                Debug.Log($"  - {action.actionName}: Attempts={attempts}, Complete={isComplete}");
            }
        }

        [Button("Show Configuration")]
        private void DebugShowConfiguration()
        {
            if (!enableDebugButtons) return;
            
            Debug.Log("⚙️ GenericTool: Configuration:");
            
            Debug.Log($"Tool Name: {config.toolName}");
            Debug.Log($"Tool Description: {config.toolDescription}");
            Debug.Log($"Response Model: {config.responseModel}");
            Debug.Log($"Use Messages: {config.useMessages}");
            Debug.Log($"Actions: {config.actions.Count}");
            
            foreach (var action in config.actions)
            {
                Debug.Log($"  Action: {action.actionName}");
                Debug.Log($"    Validation Mode: {action.validationMode}");
                Debug.Log($"    Response Mode: {action.responseMode}");
                Debug.Log($"    Max Attempts: {action.maxAttempts}");
            }
        }

        /// <summary>
        /// Same as calling ResetState, but gated by enableDebugButtons.
        /// </summary>
        [Button("Reset All")]
        private void DebugResetAll()
        {
            if (!enableDebugButtons) return;
            ResetState();
        }
        
        #endregion
    }
}
