/*
 * Turns the user's latest reply into one of a fixed list of options through calls to the agent
 * tool named obtain_selection. SetupAgent writes usage instructions into the agent, and
 * GetToolDefinition describes the call's JSON arguments. ExecuteTool checks each call and passes
 * the answer to ClassifySelection, which forces an option or matches one by number, exact text or
 * contained word, and otherwise counts the answer as unclear. HandleOption and HandleUnclear share
 * the completion flag, the chosen option and the attempt counter, which stay until ResetState runs
 * on enable, from SetPrompt or from the debug button. The returned text is then dropped, returned
 * directly or handed back to the agent, depending on the config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using NaughtyAttributes;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace BRATAREL
{
    /// <summary>
    /// Tool for obtaining a clear selection from a finite list of options (e.g., yes/no/goto/undo).
    /// Classifies user's latest response into one of the configured selections or triggers unclear handling.
    /// Supports silent completion (no agent response) or direct tool responses.
    /// </summary>
    public class SelectionTool : AgentTool
    {
        [Header("Prompt Settings")]
        [SerializeField] private string prompt = "Please choose one option.";
        /// <summary>
        /// Number of unclear answers after which HandleUnclear gives the max-attempts text; zero or
        /// less turns that limit off there.
        /// </summary>
        [SerializeField] private int maxAttempts = 3;

        [Header("Options")]
        [SerializeField] private List<SelectionOption> options = new();

        /// <summary>
        /// onAnySelection gets the raw user answer right after the chosen option's own onSelected.
        /// onUndetermined gets it on every unclear answer, and onMaxAttemptsReached gets the
        /// attempt count.
        /// </summary>
        [Header("Events")]
        public SelectionAnyEvent onAnySelection;
        public SelectionUndeterminedEvent onUndetermined;
        public SelectionMaxAttemptsReachedEvent onMaxAttemptsReached;

        [Header("Configuration")]
        [SerializeField] private SelectionConfig config = new();
        [Header("Debug Tools")]
        [SerializeField] private bool enableDebugButtons = true;
        [SerializeField] private int forceSelectionIndex = -1; // -1 disabled; 0..n-1 forces that option

        // State tracking
        private bool isComplete = false;
        /// <summary>
        /// finalSelection and finalSelectionIndex hold the last chosen option and stay null and -1
        /// until one is chosen. currentAttempts counts only unclear answers and is not cleared by a
        /// successful choice.
        /// </summary>
        private string finalSelection;
        private int finalSelectionIndex = -1;
        private int currentAttempts = 0;

        public SelectionConfig Config => config;
        /// <summary>
        /// This one name is used in the tool definition, the generated instructions and the example
        /// call, so all three stay in agreement.
        /// </summary>
        protected override string name => "obtain_selection";

        private void Awake()
        {
            Debug.Log($"SelectionTool: Initialized with prompt: '{prompt}'");
        }

        private void OnEnable()
        {
            // Re-enabling the component starts a fresh selection; ExecuteTool also refuses calls
            // while the component is disabled or its object is inactive.
            ResetState();
        }

        /// <summary>
        /// Replaces the whole config only when one is given; null keeps the serialized config, and
        /// no selection state is reset.
        /// </summary>
        public void Initialize(SelectionConfig customConfig = null)
        {
            if (customConfig != null)
            {
                config = customConfig;
                Debug.Log($"SelectionTool: Applied custom configuration");
            }
        }

        public string GenerateAgentInstructions(string currentInstructions = "")
        {
            // Options are numbered from 1, matching the numeric answers that EvaluateSelection
            // maps back by subtracting one; e.g. options Yes and No give "1. Yes, 2. No".
            var optionsList = options != null && options.Count > 0
                ? string.Join(", ", options.Select((o, i) => $"{i + 1}. {o.selection}"))
                : "(no options configured)";

            // Doubled braces in this verbatim interpolated string produce literal braces, so the
            // example call reads as JSON. The silent-completion sentence is added only when
            // config.silentCompletion is set.
            string selectionInstructions = $@"

{config.taskDescription} You have access to an '{name}' tool that you MUST use to classify the user's MOST RECENT response as one of the configured options.
PROMPT TO ASK: {prompt}
OPTIONS: {optionsList}
TOOL USAGE EXAMPLE:
- {name}: {{""action"": ""classify_selection"", ""user_answer"": ""user's MOST RECENT response here"", ""rationale"": ""Why this maps to a specific option or none/unclear""}}
WORKFLOW:
1. Present the prompt and options to the user and wait for their response
2. Use action='classify_selection' with the user's MOST RECENT response to classify it
3. If classification is UNCLEAR, ask the user to choose one of the listed options (or say 'none') and try again
4. Continue until you obtain a clear selection or none

IMPORTANT: {config.workflowInstructions} NEVER show the user the raw tool output or JSON data. Always respond conversationally to the user. {(config.silentCompletion ? "SILENT COMPLETION: When classification completes, the tool may return without generating a response." : "")}";

            return currentInstructions + selectionInstructions;
        }

        public void SetupAgent(Agent agent, string currentInstructions = "")
        {
            if (agent != null)
            {
                // The combined text replaces whatever instructions the agent held before.
                agent.instructions = GenerateAgentInstructions(currentInstructions);
                Debug.Log("Updated agent instructions to include selection classification guidance");
                Debug.Log($"Agent registered tools count: {agent.registeredToolsCount}");
                Debug.Log($"Agent registered tool names: {string.Join(", ", agent.registeredToolNames)}");
            }
        }

        /// <summary>
        /// The schema allows a single action value, requires all three fields and rejects extra
        /// properties; CreateBaseToolDefinition receives it together with the tool name and
        /// description.
        /// </summary>
        public override JObject GetToolDefinition()
        {
            JObject properties = new JObject
            {
                ["action"] = new JObject { ["type"] = "string", ["enum"] = new JArray("classify_selection"), ["description"] = "Action to classify user's latest response to a configured option or none" },
                ["user_answer"] = new JObject { ["type"] = "string", ["description"] = "The user's answer to classify (required for classify_selection)" },
                ["rationale"] = new JObject { ["type"] = "string", ["description"] = "Your reasoning for the classification" }
            };

            JObject parameters = new JObject
            {
                ["type"] = "object",
                ["properties"] = properties,
                ["required"] = new JArray("action", "user_answer", "rationale"),
                ["additionalProperties"] = false
            };

            return CreateBaseToolDefinition(name, "Internal tool for obtaining a clear selection from a list of options. Use 'classify_selection' with the MOST RECENT user message and provide rationale. The tool triggers per-option events, handles unclear responses with attempts, and supports silent or direct responses.", parameters);
        }

        public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
        {
            Debug.Log($"(Tool called)\n\n{tool_call["name"]}\n");

            // This guard runs before the arguments are parsed, so a call routed to an inactive
            // instance changes no state and only gets a retry message.
            if (!gameObject.activeInHierarchy || !this.enabled)
            {
                Debug.LogWarning($"SelectionTool: Tool instance is not active (activeInHierarchy: {gameObject.activeInHierarchy}, enabled: {this.enabled}). Ignoring tool call.");
                return "Tool instance is no longer active. Please try again.";
            }

            // Missing arguments parse as an empty object, which then fails the action check below.
            JObject parsedArgs = JObject.Parse(tool_call["arguments"]?.ToString() ?? "{}");

            string action = parsedArgs["action"]?.ToString();
            string rationale = parsedArgs["rationale"]?.ToString();

            Debug.Log($"SelectionTool: Tool call details:");
            Debug.Log($"  Action: {action}");
            Debug.Log($"  User Answer: {parsedArgs["user_answer"]}");
            Debug.Log($"  Rationale: {rationale}");
            Debug.Log($"  Tool Instance ID: {GetInstanceID()}");
            Debug.Log($"  Game Object Active: {gameObject.activeInHierarchy}");

            // Checks run in order: action, rationale, then user_answer inside the action case. The
            // first failure returns an error string at once, before any event fires or any attempt
            // is counted.
            if (string.IsNullOrEmpty(action))
            {
                Debug.LogError("SelectionTool: Action argument missing or empty.");
                return "Error: Action argument missing.";
            }

            if (string.IsNullOrEmpty(rationale))
            {
                Debug.LogError("SelectionTool: Rationale argument missing or empty.");
                return "Error: Rationale argument is required. Please explain your reasoning for the classification.";
            }

            string result;

            switch (action)
            {
                case "classify_selection":
                    if (string.IsNullOrEmpty(parsedArgs["user_answer"]?.ToString()))
                    {
                        Debug.LogError("SelectionTool: user_answer is required for classify_selection action.");
                        return "Error: user_answer is required for classify_selection action.";
                    }
                    result = await ClassifySelection(parsedArgs);
                    break;
                default:
                    Debug.LogError($"SelectionTool: Unknown action '{action}'.");
                    return $"Error: Unknown action '{action}'. Valid actions are: classify_selection";
            }

            // isComplete stays true after an earlier successful call, so once silent completion is
            // reached, later calls, even unclear ones, also return null and no agent reply is
            // fetched.
            if (isComplete && config.silentCompletion)
            {
                Debug.Log("SelectionTool: Silent completion enabled - returning null to prevent agent response");
                return null;
            }

            // Direct mode returns the classification text as the tool output. Otherwise the text
            // goes with the tool call to agent.FetchResponse and the reply comes from
            // agent.GetResponse, so result may be an empty string when respondToUserOnCompletion
            // is off.
            if (config.useDirectToolResponse)
            {
                Debug.Log($"SelectionTool: Using direct tool response: {result}");
                return result;
            }

            JObject response = await agent.FetchResponse(tool_call, result, null, null, false);
            Debug.Log($"SelectionTool: Response: {response}");
            return await agent.GetResponse(response);
        }

        #region Classification
        /// <summary>
        /// The work is synchronous and wrapped in completed tasks. A forceSelectionIndex inside the
        /// option range skips matching entirely, while an out-of-range value such as the default -1
        /// falls through to EvaluateSelection. The rationale only reaches the conversation note and
        /// never affects which option is chosen.
        /// </summary>
        private Task<string> ClassifySelection(JObject args)
        {
            Debug.Log("SelectionTool: ClassifySelection");
            string userAnswer = args["user_answer"]?.ToString();
            string rationale = args["rationale"]?.ToString();

            Debug.Log($"SelectionTool: Raw user answer received: '{userAnswer}'");
            Debug.Log($"SelectionTool: Rationale provided: '{rationale}'");
            Debug.Log($"SelectionTool: Current prompt: '{prompt}'");

            if (forceSelectionIndex >= 0 && forceSelectionIndex < options.Count)
            {
                Debug.Log($"SelectionTool: forceSelectionIndex enabled - classifying as option index {forceSelectionIndex}");
                return Task.FromResult(HandleOption(forceSelectionIndex, userAnswer, rationale, "(forced)"));
            }

            EvaluationResult evaluation = EvaluateSelection(userAnswer);
            if (evaluation.type == MatchType.Option)
            {
                return Task.FromResult(HandleOption(evaluation.optionIndex, userAnswer, rationale, evaluation.matchedAlias));
            }
            else
            {
                return Task.FromResult(HandleUnclear(userAnswer));
            }
        }

        /// <summary>
        /// Records the choice before raising events, so IsComplete and GetFinalSelection already
        /// report it inside listeners. The note is added only when the owner has a current
        /// conversation.
        /// </summary>
        private string HandleOption(int index, string userAnswer, string rationale, string matchedAlias)
        {
            isComplete = true;
            finalSelectionIndex = index;
            finalSelection = (options != null && index >= 0 && index < options.Count) ? options[index].selection : null;

            // Add rationale to conversation
            if (owner != null && owner.CurrentConversation != null)
            {
                string rationaleMessage = $"AI classified user selection as '{finalSelection}' ✅ (matched: {matchedAlias}): <i><color=green>{rationale}</color></i>";
                owner.CurrentConversation.AddMessage(new ConversationMessage(AIConversationParticipant.SystemParticipant, rationaleMessage));
                Debug.Log($"SelectionTool: Added rationale to agent conversation: '{rationaleMessage}'");
            }

            // Both events share one try block: if the option's onSelected throws, onAnySelection
            // is skipped, but the exception is logged and the response text is still returned.
            try
            {
                options?[index].onSelected?.Invoke(userAnswer);
                onAnySelection?.Invoke(userAnswer);
            }
            catch (Exception e)
            {
                Debug.LogError($"SelectionTool: Exception while invoking option event: {e}");
            }

            Debug.Log($"SelectionTool: OPTION classification. Attempts: {currentAttempts + 1}. Index: {index}, Selection: '{finalSelection}'");

            // With respondToUserOnCompletion off, the tool returns an empty string. Otherwise the
            // literal {selection} placeholder in the template is replaced; e.g. selection Yes with
            // the default template gives "Got it — Yes.", and a custom message without the
            // placeholder comes back unchanged.
            if (!config.respondToUserOnCompletion)
            {
                return "";
            }

            // Perform simple response replacement
            return ((config.useCustomSelectionMessage ? config.selectionMessage : "Got it — {selection}.")
                .Replace("{selection}", (finalSelection ?? "")));
        }

        /// <summary>
        /// Counts the attempt first. With maxAttempts 3, the first two unclear answers get the
        /// re-ask text and the third gets the max-attempts text and fires onMaxAttemptsReached with
        /// 3. Because the check is &gt;=, a fourth unclear answer fires it again with 4.
        /// </summary>
        private string HandleUnclear(string userAnswer)
        {
            currentAttempts++;

            // Add unclear note to conversation
            if (owner != null && owner.CurrentConversation != null)
            {
                string rationaleMessage = $"AI classification UNCLEAR ⚠️ — ask user to choose one of the listed options.";
                owner.CurrentConversation.AddMessage(new ConversationMessage(AIConversationParticipant.SystemParticipant, rationaleMessage));
                Debug.Log($"SelectionTool: Added unclear classification note to agent conversation: '{rationaleMessage}'");
            }

            onUndetermined?.Invoke(userAnswer);

            Debug.Log($"SelectionTool: Unclear classification: '{userAnswer}' (Attempt {currentAttempts}/{maxAttempts})");

            // A maxAttempts of zero or less skips this branch, so unclear answers are asked again
            // without limit.
            if (currentAttempts >= maxAttempts && maxAttempts > 0)
            {
                onMaxAttemptsReached?.Invoke(currentAttempts);
                Debug.Log($"SelectionTool: Max attempts reached ({currentAttempts}/{maxAttempts})");

                if (!config.useCustomCompletionMessage)
                {
                    return "Max attempts reached without a clear selection.";
                }

                return config.completionMessage;
            }

            var optionsList = options != null && options.Count > 0
                ? string.Join(", ", options.Select((o, i) => $"{i + 1}. {o.selection}"))
                : "(no options configured)";
            // A custom unclear message replaces the generated text completely; the option list
            // built above is used only in the default message.
            if (!config.useCustomUnclearMessage)
            {
                return $"Please choose one option by name or number: {optionsList}";
            }
            return config.unclearMessage;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Scans lines from the last one upward and returns the text after a leading bracket tag
        /// from the first tagged line with a non-empty remainder; e.g. "hi\n[User] option two"
        /// gives "option two". When no line qualifies, the whole text is returned untrimmed.
        /// </summary>
        private string ExtractUserResponse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            string[] lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                string line = lines[i].Trim();

                if (Regex.IsMatch(line, @"^\s*\[[^\]]+\]\s*"))
                {
                    string userTagMessage = Regex.Replace(line, @"^\s*\[[^\]]+\]\s*", "").Trim();
                    if (!string.IsNullOrEmpty(userTagMessage))
                    {
                        Debug.Log($"SelectionTool: Extracted user response from conversation: '{userTagMessage}'");
                        return userTagMessage;
                    }
                }
            }

            Debug.Log($"SelectionTool: No user tag found, using original text: '{text}'");
            return text;
        }

        /// <summary>
        /// Produces the form that EvaluateSelection compares against: tag removed, quotes trimmed,
        /// everything but letters, digits and whitespace dropped, whitespace runs collapsed, and
        /// the result lowercased. E.g. "\"Yes, please!\"" becomes "yes please".
        /// </summary>
        private string NormalizeAnswer(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            string s = ExtractUserResponse(text).Trim();
            // This strips a leading tag left in place when ExtractUserResponse returned the whole
            // text, for instance a lone tagged line with nothing after the tag.
            s = Regex.Replace(s, @"^\s*\[[^\]]+\]\s*", "");
            s = s.Trim('"', '\'');
            s = Regex.Replace(s, @"[^\p{L}\p{Nd}\s]", "");
            s = Regex.Replace(s, @"\s+", " ").Trim();
            s = s.ToLowerInvariant();

            Debug.Log($"SelectionTool: Final normalized answer: '{s}'");
            return s;
        }

        /// <summary>
        /// Uses the same cleaning as NormalizeAnswer without the tag and quote steps, so option
        /// names and aliases compare on equal terms; e.g. "Go To!" becomes "go to".
        /// </summary>
        private string NormalizeToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return string.Empty;
            }
            string s = token.Trim();
            s = Regex.Replace(s, @"[^\p{L}\p{Nd}\s]", "");
            s = Regex.Replace(s, @"\s+", " ").Trim();
            return s.ToLowerInvariant();
        }

        /// <summary>
        /// Depends only on isComplete and config, not on tool_call; before completion it restates
        /// the prompt and the 1-based option list.
        /// </summary>
        public override string GetAdditionalSystemMessage(Agent agent, JObject tool_call)
        {
            if (isComplete)
            {
                if (config.silentCompletion)
                {
                    return "A clear selection has been obtained. The tool will return silently so you can proceed without interruption.";
                }
                else
                {
                    return "A clear selection has been obtained. You can acknowledge and proceed accordingly.";
                }
            }

            var optionsList = options != null && options.Count > 0
                ? string.Join(", ", options.Select((o, i) => $"{i + 1}. {o.selection}"))
                : "(no options configured)";
            return $"You are obtaining a selection for this prompt: '{prompt}'. Options: {optionsList}. Use the obtain_selection tool to classify their response. If unclear, ask them to choose one option and try again.";
        }
        #endregion

        #region Public API
        public bool IsComplete()
        {
            return isComplete;
        }

        public string GetFinalSelection()
        {
            return finalSelection;
        }

        public int GetFinalSelectionIndex()
        {
            return finalSelectionIndex;
        }

        public int GetCurrentAttempts()
        {
            return currentAttempts;
        }

        public int GetMaxAttempts()
        {
            return maxAttempts;
        }

        /// <summary>
        /// Clamped at zero because currentAttempts keeps growing past maxAttempts on further
        /// unclear answers.
        /// </summary>
        public int GetRemainingAttempts()
        {
            return Math.Max(0, maxAttempts - currentAttempts);
        }

        /// <summary>
        /// Unlike HandleUnclear, this does not set aside a maxAttempts of zero or less, so such a
        /// limit reports true here from the start.
        /// </summary>
        public bool HasReachedMaxAttempts()
        {
            return currentAttempts >= maxAttempts;
        }

        public void ResetState()
        {
            isComplete = false;
            finalSelection = null;
            finalSelectionIndex = -1;
            currentAttempts = 0;
            Debug.Log("SelectionTool: State reset");
        }

        /// <summary>
        /// Changing the prompt also sets the attempt limit (3 unless given) and clears any earlier
        /// selection and count; options and config are left unchanged.
        /// </summary>
        public void SetPrompt(string newPrompt, int newMaxAttempts = 3)
        {
            prompt = newPrompt;
            maxAttempts = newMaxAttempts;
            ResetState();
            Debug.Log($"SelectionTool: Prompt updated to '{prompt}' (Max attempts: {maxAttempts})");
        }
        #endregion

        #region Debug Methods
        /// <summary>
        /// These are NaughtyAttributes inspector buttons, and each one returns at once when
        /// enableDebugButtons is off.
        /// </summary>
        [Button("Show Selection Status")]
        private void DebugShowStatus()
        {
            if (!enableDebugButtons)
            {
                return;
            }
            Debug.Log($"📊 SelectionTool: Status:");
            Debug.Log($"Prompt: {prompt}");
            Debug.Log($"Complete: {(isComplete ? "✅ Yes" : "❌ No")}");
            Debug.Log($"Final Selection: {(finalSelection != null ? finalSelection : "NONE/UNCLEAR")}");
            Debug.Log($"Final Selection Index: {finalSelectionIndex}");
            Debug.Log($"Current Attempts: {currentAttempts}/{maxAttempts}");
            Debug.Log($"Remaining Attempts: {GetRemainingAttempts()}");
            Debug.Log($"Max Attempts Reached: {(HasReachedMaxAttempts() ? "✅ Yes" : "❌ No")}");
        }

        [Button("Show Options")]
        private void DebugShowOptions()
        {
            if (!enableDebugButtons)
            {
                return;
            }
            Debug.Log($"⚙️ SelectionTool: Options:");
            if (options == null || options.Count == 0)
            {
                Debug.Log("  (none)");
                return;
            }
            for (int i = 0; i < options.Count; i++)
            {
                var o = options[i];
                string aliasesStr = (o.aliases != null && o.aliases.Length > 0) ? string.Join(", ", o.aliases) : "(no aliases)";
                Debug.Log($"  {i + 1}. {o.selection} — aliases: {aliasesStr}");
            }
        }

        [Button("Reset")]
        private void DebugReset()
        {
            if (!enableDebugButtons)
            {
                return;
            }
            ResetState();
        }
        #endregion

        private enum MatchType
        {
            Option,
            Unclear
        }

        /// <summary>
        /// optionIndex and matchedAlias mean something only when type is Option. matchedAlias holds
        /// the raw text that matched, or "#n" for a number, and appears in the conversation note.
        /// </summary>
        private struct EvaluationResult
        {
            public MatchType type;
            public int optionIndex;
            public string matchedAlias;
        }

        /// <summary>
        /// Tries the matchers in a fixed order and returns the first hit: a number, then exact
        /// equality with any option or alias, then whole-word containment. So an exact alias on a
        /// later option beats containment on an earlier one.
        /// </summary>
        private EvaluationResult EvaluateSelection(string userAnswer)
        {
            string normalized = NormalizeAnswer(userAnswer);
            if (string.IsNullOrEmpty(normalized))
            {
                // An answer with only punctuation, such as "?!", normalizes to empty and counts as
                // unclear.
                return new EvaluationResult { type = MatchType.Unclear };
            }

            // 0) Numeric selection (1..N)
            if (config.allowNumericSelection)
            {
                // Only a standalone number of one to three digits counts, and the first one found
                // is used; e.g. "2 or 3" gives index 1. A number outside 1..N, such as 0, or 9
                // with three options, falls through to the text matchers instead of failing.
                var numMatch = Regex.Match(normalized, @"\b(\d{1,3})\b");
                if (numMatch.Success && int.TryParse(numMatch.Groups[1].Value, out int oneBased))
                {
                    int zeroBased = oneBased - 1;
                    if (zeroBased >= 0 && zeroBased < options.Count)
                    {
                        return new EvaluationResult { type = MatchType.Option, optionIndex = zeroBased, matchedAlias = $"#{oneBased}" };
                    }
                }
            }

            // 1) Exact match on selection token
            for (int i = 0; i < options.Count; i++)
            {
                string token = NormalizeToken(options[i].selection);
                if (!string.IsNullOrEmpty(token) && normalized == token)
                {
                    return new EvaluationResult { type = MatchType.Option, optionIndex = i, matchedAlias = options[i].selection };
                }

                // Exact match on aliases
                if (options[i].aliases != null)
                {
                    foreach (var alias in options[i].aliases)
                    {
                        string aliasToken = NormalizeToken(alias);
                        if (!string.IsNullOrEmpty(aliasToken) && normalized == aliasToken)
                        {
                            return new EvaluationResult { type = MatchType.Option, optionIndex = i, matchedAlias = alias };
                        }
                    }
                }
            }

            // 2) Containment match across selection and aliases
            for (int i = 0; i < options.Count; i++)
            {
                var candidates = new List<string>();
                if (!string.IsNullOrEmpty(options[i].selection))
                {
                    candidates.Add(options[i].selection);
                }
                if (options[i].aliases != null)
                {
                    candidates.AddRange(options[i].aliases);
                }

                foreach (var raw in candidates)
                {
                    string token = NormalizeToken(raw);
                    // Padding both strings with spaces limits matches to whole words or phrases:
                    // token "no" matches "i say no" but not "i know". Options are checked in list
                    // order, so an answer naming two options picks the earlier one.
                    if (!string.IsNullOrEmpty(token) && (" " + normalized + " ").Contains(" " + token + " "))
                    {
                        return new EvaluationResult { type = MatchType.Option, optionIndex = i, matchedAlias = raw };
                    }
                }
            }

            // 3) No match
            return new EvaluationResult { type = MatchType.Unclear };
        }
    }
}
