/*
 * Runs a practice interview against the OpenAI Responses API through a server proxy, chaining
 * every request to an earlier response id so the model keeps the whole conversation. A question
 * request forces the ask_interview_question tool and an evaluation request sends the user's answer
 * and forces the evaluate_interview_answer tool. After each successful request, the response id
 * and an "ok" function_call_output for each function call in it are stored as pending. The next
 * request continues from that pending response and sends those outputs as its first input.
 * RecordSpokenAssistantLineAsync can instead flush the pending outputs together with the line that
 * was actually spoken, so the transcript shows that line as the assistant turn. All of this state
 * lives in one shared instance, which ClearConversationContext resets and
 * RestoreConversationThreading reseeds from a saved id.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace AIPlayer
{
    /// <summary>
    /// Holds the conversation threading state for one interview at a time. Every caller shares it
    /// through Instance, so question, evaluation and flush calls must follow each other in
    /// interview order.
    /// </summary>
    public class InterviewAIClient
    {
        #region Singleton
        private static InterviewAIClient _instance;
        /// <summary>
        /// Created on first access; the private constructor leaves this property as the only way to
        /// get an instance.
        /// </summary>
        public static InterviewAIClient Instance => _instance ?? (_instance = new InterviewAIClient());
        private InterviewAIClient() { }
        #endregion

        /// <summary>
        /// Sent as previous_response_id when nothing is pending. Only a successful flush or
        /// RestoreConversationThreading sets it; question and evaluation requests leave it
        /// unchanged and record their ids as pending instead.
        /// </summary>
        private string _previousResponseId;
        /// <summary>
        /// Id of the latest question or evaluation response whose function calls have not yet been
        /// answered. While it is set, it takes the place of _previousResponseId as the thread to
        /// continue.
        /// </summary>
        private string _pendingToolResponseId;
        /// <summary>
        /// Built by BuildOkToolAcksFromResponse. It counts as pending only together with a
        /// non-empty _pendingToolResponseId and at least one entry (see HasPendingToolAcks).
        /// </summary>
        private JArray _pendingToolAcks;  // Accumulated function_call_outputs
        /// <summary>
        /// Written with the full spoken statement after each generated question and reset by
        /// ClearConversationContext.
        /// </summary>
        private string _lastAgentQuestion; // Track what agent last asked, for transcript repair

        /// <summary>
        /// Returns the last successful Responses API response ID (for debugging/save). Null if no successful call yet.
        /// </summary>
        public string LastSafeResponseId => _previousResponseId;

        /// <summary>
        /// OpenAI Responses endpoint through the server proxy — api_key stays on the server.
        /// Uses the app's configured base URL (<see cref="RestUtility.baseURL"/>).
        /// </summary>
        private static string GetResponsesProxyUrl()
        {
            // A null baseURL becomes empty, so the result is just the path. Trimming a trailing
            // '/' keeps a base that ends in a slash from producing a double slash before "ai".
            string baseUrl = (RestUtility.baseURL ?? string.Empty).TrimEnd('/');
            return baseUrl + "/ai/proxy/openai/responses";
        }

        #region Context Management

        /// <summary>
        /// Clear conversation context for a new session.
        /// </summary>
        public void ClearConversationContext()
        {
            // Resets all four fields, so the next question request sends no previous_response_id
            // and starts a fresh thread with the placeholder input.
            _previousResponseId = null;
            _pendingToolResponseId = null;
            _pendingToolAcks = null;
            _lastAgentQuestion = null;
        }

        /// <summary>
        /// Continue Responses API conversational state after reloading a session that saved <see cref="LastSafeResponseId"/>.
        /// </summary>
        public void RestoreConversationThreading(string lastResponseId)
        {
            // A null or empty id is ignored and leaves the current state as it was.
            if (string.IsNullOrEmpty(lastResponseId))
                return;
            // Pending outputs are dropped so that the next request continues from the restored id
            // rather than from an in-memory pending response.
            _pendingToolResponseId = null;
            _pendingToolAcks = null;
            _previousResponseId = lastResponseId;
        }

        /// <summary>
        /// All interview tools (needed for repair requests).
        /// </summary>
        private JArray BuildAllInterviewToolDefinitions()
        {
            // Pending outputs may come from either a question or an evaluation response, so the
            // flush offers both tool definitions.
            var tools = new JArray();
            tools.Add(GetAskQuestionToolDefinition());
            tools.Add(GetEvaluationToolDefinition());
            return tools;
        }

        /// <summary>
        /// Spoken interviewer line after TTS (full statement: transition + question + hints).
        /// Repairs agent transcript by flushing pending tool calls with the spoken line.
        /// </summary>
        public async Task RecordSpokenAssistantLineAsync(string assistantLine)
        {
            // Nothing is sent for an empty line. The flush also returns early when nothing is
            // pending, so calling this after a fallback question costs no request.
            if (string.IsNullOrEmpty(assistantLine))
                return;
            await TryFlushPendingAsAssistantMessageAsync(assistantLine, BuildAllInterviewToolDefinitions());
        }

        private bool HasPendingToolAcks()
        {
            // All three conditions must hold; an empty ack array, such as one built from a
            // response with no function calls, means nothing is pending.
            return !string.IsNullOrEmpty(_pendingToolResponseId) &&
                   _pendingToolAcks != null &&
                   _pendingToolAcks.Count > 0;
        }

        /// <summary>
        /// Builds one "ok" output per function_call item that has a call_id. For example, an output
        /// holding one message item and two function_call items yields two acks. A null response or
        /// a missing output array yields an empty array.
        /// </summary>
        private static JArray BuildOkToolAcksFromResponse(JObject response)
        {
            var acks = new JArray();
            if (response == null)
                return acks;
            JArray output = response["output"] as JArray;
            if (output == null)
                return acks;
            foreach (var item in output)
            {
                // The null-conditional makes a null item count as non-function and skips it, as it
                // does message items.
                if (item?["type"]?.ToString() != "function_call")
                    continue;
                string callId = item["call_id"]?.ToString();
                // A function call with no call_id cannot be answered, so it gets no output.
                if (string.IsNullOrEmpty(callId))
                    continue;
                acks.Add(new JObject
                {
                    ["type"] = "function_call_output",
                    ["call_id"] = callId,
                    ["output"] = "ok"
                });
            }
            return acks;
        }

        /// <summary>
        /// Sends the pending tool call outputs with the spoken line as an assistant message, then stores the
        /// resulting response id for the next turn (so transcript order matches what was spoken).
        /// </summary>
        private async Task TryFlushPendingAsAssistantMessageAsync(string assistantLine, JArray tools)
        {
            // With nothing pending or no line to record, the state stays as it is and no request
            // is made.
            if (!HasPendingToolAcks() || string.IsNullOrEmpty(assistantLine))
                return;

            // The inputs answer the pending calls, and the instructions ask the model to repeat
            // the spoken line verbatim. The new response therefore places that line after the tool
            // outputs. No tool_choice is set, so the model may reply with plain text here.
            var flushPayload = new JObject
            {
                ["input"] = _pendingToolAcks,
                ["model"] = "gpt-4o",
                ["instructions"] = "You are the interviewer. Output EXACTLY the following line as a single assistant message, and nothing else:\n" + assistantLine,
                ["previous_response_id"] = _pendingToolResponseId,
                ["tools"] = tools
            };

            try
            {
                // Uses the same positional arguments as the question and evaluation requests. A
                // usable reply is expected to arrive as a JObject.
                object flushResult = await RestUtility.DispatchRequest(
                    "POST",
                    GetResponsesProxyUrl(),
                    Encoding.UTF8.GetBytes(flushPayload.ToString()),
                    null,
                    null,
                    false,
                    false,
                    true,
                    RestUtility.ResponseType.text,
                    null,
                    null,
                    false,
                    true,
                    false,
                    null);

                // State moves forward only on a JObject result. On null or any other result the
                // pending outputs stay in place, and the next question or evaluation request still
                // sends them. If the reply has no "id", _previousResponseId becomes null and a
                // later request without pending outputs sends no previous_response_id.
                if (flushResult is JObject flushResponse)
                {
                    _previousResponseId = flushResponse["id"]?.ToString();
                    _pendingToolResponseId = null;
                    _pendingToolAcks = null;
                }
            }
            catch (ServerHtmlErrorException htmlEx)
            {
                // Failures are only logged as warnings. The pending state is kept, so the
                // interview can continue.
                UnityEngine.Debug.LogWarning($"[InterviewAIClient] Pending flush transcript step failed (HTML error): {htmlEx.Message}");
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning($"[InterviewAIClient] Pending flush transcript step failed: {ex.Message}");
            }
        }
        #endregion

        #region Tool Definitions
        /// <summary>
        /// Strict mode, both fields required and additionalProperties false ask the model for
        /// exactly these two strings. AskQuestionResult.Parse still falls back to empty strings if
        /// one is absent.
        /// </summary>
        private JObject GetAskQuestionToolDefinition()
        {
            return new JObject
            {
                ["type"] = "function",
                ["name"] = "ask_interview_question",
                ["description"] = "Generate the interviewer's next statement.",
                ["parameters"] = new JObject
                {
                    ["type"] = "object",
                    ["properties"] = new JObject
                    {
                        ["transition_phrase"] = new JObject
                        {
                            ["type"] = "string",
                            ["description"] = "Short transition phrase before the question."
                        },
                        ["question_with_hints"] = new JObject
                        {
                            ["type"] = "string",
                            ["description"] = "The interview question with subtle hints."
                        }
                    },
                    ["required"] = new JArray { "transition_phrase", "question_with_hints" },
                    ["additionalProperties"] = false
                },
                ["strict"] = true
            };
        }

        /// <summary>
        /// Same strict shape as the question tool. The feedback text here is what the interviewer
        /// says back, while reasoning is only stored on the result.
        /// </summary>
        private JObject GetEvaluationToolDefinition()
        {
            return new JObject
            {
                ["type"] = "function",
                ["name"] = "evaluate_interview_answer",
                ["description"] = "Evaluate the user's interview answer against the provided guidance criteria. You MUST call this tool to provide your evaluation.",
                ["parameters"] = new JObject
                {
                    ["type"] = "object",
                    ["properties"] = new JObject
                    {
                        ["is_satisfactory"] = new JObject
                        {
                            ["type"] = "boolean",
                            ["description"] = "True if the user's answer adequately addresses the question based on the answer guidance criteria. False if the answer is too brief, off-topic, or missing key elements."
                        },
                        ["feedback"] = new JObject
                        {
                            ["type"] = "string",
                            ["description"] = "Speak in first person. If satisfactory: brief encouraging comment. If not satisfactory: simply ask for more info (e.g., 'Could you tell me more about...?'). NO judgments about readiness or preparation."
                        },
                        ["reasoning"] = new JObject
                        {
                            ["type"] = "string",
                            ["description"] = "Brief internal reasoning for this evaluation (for logging)."
                        }
                    },
                    ["required"] = new JArray { "is_satisfactory", "feedback", "reasoning" },
                    ["additionalProperties"] = false
                },
                ["strict"] = true
            };
        }
        #endregion

        #region API Methods

        /// <summary>
        /// Generate an interview question with context from previous Q&A.
        /// Returns the transition phrase and question/hints separately.
        /// </summary>
        public async Task<AskQuestionResult> GenerateQuestionWithContextAsync(
            string question,
            string answerGuidance,
            InterviewEvaluationResult previousEvaluation = null,
            string previousQuestion = null,
            string previousAnswer = null)
        {
            // Any exception, including a failed cast or a JSON parse error that is not caught
            // lower down, ends in a fallback that returns the base question unchanged.
            try
            {
                // Ensure query token is valid - AI calls require authentication
                if (!RestUtility.HasValidQueryToken())
                {
                    // On a failed refresh no request is made and pending state is left untouched.
                    bool refreshed = await RestUtility.RefreshQueryToken();
                    if (!refreshed)
                    {
                        UnityEngine.Debug.LogWarning("[InterviewAIClient] Token refresh failed, using fallback question");
                        return AskQuestionResult.Fallback(question);
                    }
                }

                var instructions = BuildAskQuestionInstructionsWithContext(
                    question, answerGuidance, previousQuestion, previousAnswer);

                // Tools for this request
                var tools = new JArray { GetAskQuestionToolDefinition() };

                // Build input array - either with pending repair messages or empty
                var inputArray = new JArray();

                // Defaults to the id from the last flush or restore. Pending outputs override it
                // below.
                string previousResponseId = _previousResponseId;
                bool usedPending = false;

                // If we have pending tool acks, continue from the pending response and send them as input.
                if (HasPendingToolAcks())
                {
                    // The pending response has unanswered function calls, so the thread must
                    // continue from it, and its outputs must be the first inputs.
                    previousResponseId = _pendingToolResponseId;

                    // Include repair function_call_output messages
                    foreach (var ack in _pendingToolAcks)
                    {
                        inputArray.Add(ack);
                    }
                    usedPending = true;
                }

                // Add an empty assistant message if there is no other input
                if (inputArray.Count == 0)
                {
                    // Fallback for new sessions or first question
                    inputArray.Add(new JObject
                    {
                        ["role"] = "assistant",
                        ["content"] = ""
                    });
                }

                // tool_choice forces the named function, so a normal reply contains a
                // function_call item rather than text.
                var payload = new JObject
                {
                    ["input"] = inputArray,
                    ["model"] = "gpt-4o",
                    ["instructions"] = instructions,
                    ["tools"] = tools,
                    ["tool_choice"] = new JObject { ["type"] = "function", ["name"] = "ask_interview_question" }
                };

                // Only add previous_response_id for non-first questions
                if (!string.IsNullOrEmpty(previousResponseId))
                {
                    payload["previous_response_id"] = previousResponseId;
                }

                var result = await RestUtility.DispatchRequest(
                    "POST",
                    GetResponsesProxyUrl(),
                    Encoding.UTF8.GetBytes(payload.ToString()),
                    null,
                    null,
                    false,
                    false,
                    true,
                    RestUtility.ResponseType.text,
                    null,
                    null,
                    false,
                    true,
                    false,
                    null
                );

                // A null result gives the fallback question and leaves pending state as it was, so
                // the same outputs are sent again next time.
                if (result == null)
                {
                    UnityEngine.Debug.LogError($"[InterviewAIClient] GenerateQuestionWithContextAsync returned null - API call failed");
                    return AskQuestionResult.Fallback(question);
                }

                // A non-JObject result makes this cast throw, and the outer catch then returns the
                // fallback.
                JObject response = (JObject)result;

                // Clear pending after use
                if (usedPending)
                {
                    _pendingToolResponseId = null;
                    _pendingToolAcks = null;
                }

                // Extract function call details (including full arguments JSON)
                var (askResult, callId, argumentsJson) = ParseAskQuestionResponseWithCallId(response, question);

                // Store the question for tracking (if later we need to repair)
                _lastAgentQuestion = askResult.GetFullStatement();

                // Store for repair + test: SAME response we actually received
                _pendingToolResponseId = response["id"]?.ToString();

                // Build all acks from the SAME response (THIS is the source of truth)
                _pendingToolAcks = BuildOkToolAcksFromResponse(response);

                return askResult;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"[InterviewAIClient] GenerateQuestionWithContextAsync failed: {ex.Message}\n{ex}");
                return AskQuestionResult.Fallback(question);
            }
        }

        /// <summary>
        /// Combines fixed rules, the current question and guidance, and optionally the last
        /// question and answer. The result is sent as the request's instructions.
        /// </summary>
        private string BuildAskQuestionInstructionsWithContext(
            string question,
            string answerGuidance,
            string previousQuestion,
            string previousAnswer)
        {
            var sb = new StringBuilder();

            // Simple approach: conversation history provides all context
            sb.AppendLine(@"You are conducting a practice interview. Be CONCISE. NO feedback or praise.

=== CRITICAL OUTPUT RULE ===
You MUST NOT output any assistant message text in this step.
You MUST ONLY call the ask_interview_question tool. No extra commentary. No filler.

=== CRITICAL: USE PREVIOUS ANSWERS ===
You have the FULL interview history. BEFORE asking the next question, CHECK if the student already answered it.

IF THEY ALREADY ANSWERED the next question (even partially):
- Do NOT ask the same thing again
- INSTEAD: Reference their answer and go DEEPER, while still adhereing to the original question and guidance
- Example: Student said 'software development' → Don't ask 'what program interests you?'
  → Instead ask: 'You mentioned software development - what specifically draws you to that field?'

ALWAYS check: Did they already tell me this? If yes, build on it, don't repeat

This is a CONVERSATION, not a checklist. Skip or modify questions they've already answered.

=== TRANSITION PHRASE RULES ===
- ALL questions MUST have a transition_phrase (including the first question)
- Length: 1-5 words
- NO feedback/praise (don't say 'Great!' or 'Good answer')
- VARY each time - pick different transitions
- Options: 'So,', 'Now,', 'Alright,', 'Okay,', 'Let's start -', 'First,', 'To begin,', 'Let me ask you this -'

=== QUESTION WITH HINTS RULES ===
- Do NOT include transition words (they go in transition_phrase)
- Start lowercase (transition comes before it)
- Reference student's previous answer when relevant
- Add ONE subtle hint from the guidance
- Maximum: 1-2 sentences
- Do NOT restate the entire guidance

=== EXAMPLES ===
GOOD:
- transition_phrase: 'So,' / question_with_hints: 'tell me a little about yourself.'
- transition_phrase: 'Alright,' / question_with_hints: 'you mentioned software development - what draws you to that field?'
- transition_phrase: 'Now,' / question_with_hints: 'where do you see yourself in a few years?'

BAD:
- Ignoring previous context and asking redundant questions
- transition_phrase: '' (ALL questions need a transition)
- transition_phrase: 'Great job!' (NO FEEDBACK)");

            sb.AppendLine();
            sb.AppendLine("=== CURRENT QUESTION TO ASK ===");
            sb.AppendLine($"Base question: {question}");
            sb.AppendLine($"Guidance (for hints): {answerGuidance}");

            // The previous exchange is included only when both the question and the answer are
            // non-empty; otherwise the model relies on the chained history alone.
            if (!string.IsNullOrEmpty(previousQuestion) && !string.IsNullOrEmpty(previousAnswer))
            {
                sb.AppendLine();
                sb.AppendLine("=== STUDENT'S LAST ANSWER ===");
                sb.AppendLine($"Previous Q: {previousQuestion}");
                sb.AppendLine($"Their Answer: {previousAnswer}");
                sb.AppendLine("CHECK: Does their answer already cover the next question? If yes, go DEEPER instead of repeating.");
            }

            sb.AppendLine();
            sb.AppendLine("You MUST call the ask_interview_question tool.");

            return sb.ToString();
        }

        /// <summary>
        /// Parse ask question tool call response with FULL arguments JSON, call_id, and transition phrase.
        /// Returns (result, callId, argumentsJson) where argumentsJson is the EXACT string model emitted.
        /// </summary>
        private (AskQuestionResult result, string callId, string argumentsJson) ParseAskQuestionResponseWithCallId(JObject response, string fallbackQuestion)
        {
            try
            {
                JArray output = response["output"] as JArray;
                if (output == null)
                {
                    // Logs the top-level keys of the reply to show what came back in place of
                    // "output".
                    UnityEngine.Debug.LogWarning($"[InterviewAIClient] No 'output' array in response. Keys: {string.Join(", ", response.Properties().Select(p => p.Name))}");
                    return (AskQuestionResult.Fallback(fallbackQuestion), null, null);
                }

                foreach (var item in output)
                {
                    // Missing fields turn into the text "null", so they never match the names
                    // compared below.
                    string itemType = item["type"]?.ToString() ?? "null";
                    string itemName = item["name"]?.ToString() ?? "null";

                    // The first matching call with non-empty arguments wins. A match with empty
                    // arguments logs a warning and the scan moves on to later items.
                    if (itemType == "function_call" && itemName == "ask_interview_question")
                    {
                        string argumentsJson = item["arguments"]?.ToString();
                        string callId = item["call_id"]?.ToString();
                        if (!string.IsNullOrEmpty(argumentsJson))
                        {
                            // JObject.Parse throws on malformed arguments, and the catch below
                            // turns that into a fallback.
                            var askResult = AskQuestionResult.Parse(JObject.Parse(argumentsJson));
                            return (askResult, callId, argumentsJson);
                        }

                        UnityEngine.Debug.LogWarning($"[InterviewAIClient] Function call found but arguments is empty");
                    }
                }

                UnityEngine.Debug.LogWarning($"[InterviewAIClient] No matching function_call found in output - using fallback");
                // Reached when no item matched, for example when the model replied with a message
                // instead of a call.
                return (AskQuestionResult.Fallback(fallbackQuestion), null, null);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"[InterviewAIClient] Failed to parse ask question response: {ex.Message}");
                return (AskQuestionResult.Fallback(fallbackQuestion), null, null);
            }
        }

        /// <summary>
        /// Evaluate a user's answer. Returns parsed evaluation result.
        /// </summary>
        public async Task<InterviewEvaluationResult> EvaluateAnswerAsync(
            string question,
            string answerGuidance,
            string userAnswer,
            bool isElaboration = false,
            string originalAnswer = null)
        {
            try
            {
                // Unlike question generation, no query token check happens before this request.
                var instructions = BuildEvaluationInstructionsWithContext(question, answerGuidance, isElaboration, originalAnswer);

                // Tools for this request
                var tools = new JArray { GetEvaluationToolDefinition() };

                // Build input array
                var inputArray = new JArray();

                string previousResponseId = _previousResponseId;
                bool usedPending = false;

                // If we have pending repair messages, use them instead
                if (HasPendingToolAcks())
                {
                    previousResponseId = _pendingToolResponseId;

                    // Include repair function_call_output messages
                    foreach (var ack in _pendingToolAcks)
                    {
                        inputArray.Add(ack);
                    }
                    usedPending = true;
                }

                // Add user message
                inputArray.Add(new JObject
                {
                    ["role"] = "user",
                    ["content"] = userAnswer
                });
                // The preview is capped at 50 characters, for example 50 for a 120-character
                // answer. A null answer throws here, and the catch returns an Error result.
                UnityEngine.Debug.Log($"[InterviewAIClient] Added user answer to transcript: {userAnswer.Substring(0, Math.Min(50, userAnswer.Length))}...");

                var payload = new JObject
                {
                    ["input"] = inputArray,
                    ["model"] = "gpt-4o",
                    ["instructions"] = instructions,
                    ["tools"] = tools,
                    ["tool_choice"] = new JObject { ["type"] = "function", ["name"] = "evaluate_interview_answer" }
                };

                // Only add previous_response_id for non-first questions
                if (!string.IsNullOrEmpty(previousResponseId))
                {
                    payload["previous_response_id"] = previousResponseId;
                }

                var result = await RestUtility.DispatchRequest(
                    "POST",
                    GetResponsesProxyUrl(),
                    Encoding.UTF8.GetBytes(payload.ToString()),
                    null,
                    null,
                    false,
                    false,
                    true,
                    RestUtility.ResponseType.text,
                    null,
                    null,
                    false,
                    true,
                    false,
                    null
                );

                // A null result returns an Error result with pending state unchanged, so the
                // outputs are sent again on the next request.
                if (result == null)
                {
                    UnityEngine.Debug.LogError($"[InterviewAIClient] Request returned null");
                    return InterviewEvaluationResult.Error("No response from evaluation service");
                }

                // A non-JObject result throws InvalidCastException, which the outer catch turns
                // into an Error result.
                JObject response = (JObject)result;

                // Clear pending after use
                if (usedPending)
                {
                    // The outputs have now been delivered, so they are dropped before this
                    // response's calls are recorded.
                    _pendingToolResponseId = null;
                    _pendingToolAcks = null;
                }

                // Extract function call details (including full arguments JSON)
                var (evaluation, callId, argumentsJson) = ParseEvaluationResponseWithCallId(response);

                // Store for repair + test: SAME response we actually received
                _pendingToolResponseId = response["id"]?.ToString();

                // Build all acks from the SAME response (THIS is the source of truth)
                _pendingToolAcks = BuildOkToolAcksFromResponse(response);

                return evaluation;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"[InterviewAIClient] EvaluateAnswerAsync failed: {ex.Message}\n{ex}");
                return InterviewEvaluationResult.Error(ex.Message);
            }
        }

        /// <summary>
        /// Builds the fixed evaluation rules, adds an elaboration section when needed, then the
        /// question, the guidance and how to read the user message.
        /// </summary>
        private string BuildEvaluationInstructionsWithContext(
            string question,
            string answerGuidance,
            bool isElaboration,
            string originalAnswer)
        {
            var sb = new StringBuilder();

            sb.AppendLine(@"You are conducting a practice interview with a student.

=== CRITICAL OUTPUT RULE ===
You MUST NOT output any assistant message text in this step.
You MUST ONLY call the evaluate_interview_answer tool. No extra commentary. No filler.

=== VOICE & TONE ===
- Always speak in FIRST PERSON ('I', 'me') - you ARE the interviewer
- NEVER refer to yourself in third person ('the interviewer thinks...')
- Be warm and encouraging, like a supportive mentor

=== WHEN ANSWER IS INCOMPLETE ===
- Simply ask for more information - NO judgment about their readiness or preparation
- NEVER say things like:
  - 'It seems like you weren't ready to answer'
  - 'You may not have had a chance to think about this'
  - 'Perhaps you need more time to consider'
- Instead, just ask directly: 'Could you tell me more about...?' or 'Can you expand on...?'

=== EVALUATION GUIDELINES ===
- An answer doesn't need to be perfect to be satisfactory
- Brief answers that hit key points can be satisfactory
- Only mark unsatisfactory if answer is off-topic or doesn't attempt to address the question
- Be supportive, not judgmental");

            if (isElaboration)
            {
                // The extra line breaks put a blank gap between the fixed rules and this section.
                sb.AppendLine($"\r\n\r\n=== ELABORATION CONTEXT ===");
                sb.AppendLine($"This is an elaboration on a previous answer.");
                sb.AppendLine($"- Consider BOTH original answer AND elaboration as their complete response");
                sb.AppendLine($"- Be more lenient - they're trying to improve");
                sb.AppendLine($"- If they've made genuine effort to add detail, consider it satisfactory");
            }

            sb.AppendLine();
            sb.AppendLine("=== CURRENT QUESTION CONTEXT ===");
            sb.AppendLine($"Interview Question: {question}");
            sb.AppendLine($"What makes a strong answer: {answerGuidance}");

            // With isElaboration true but an empty originalAnswer, the elaboration rules are still
            // included while the message is described as a plain answer.
            if (isElaboration && !string.IsNullOrEmpty(originalAnswer))
            {
                sb.AppendLine($"Student's Original Answer: {originalAnswer}");
                sb.AppendLine($"The user's message is their ELABORATION on this original answer.");
            }
            else
            {
                sb.AppendLine($"The user's message is their answer to this question.");
            }

            sb.AppendLine();
            sb.AppendLine("Evaluate the student's answer and use the evaluate_interview_answer tool.");

            return sb.ToString();
        }

        /// <summary>
        /// Parse evaluation tool call response with FULL arguments JSON and call_id.
        /// Returns (result, callId, argumentsJson) where argumentsJson is the EXACT string model emitted.
        /// </summary>
        private (InterviewEvaluationResult result, string callId, string argumentsJson) ParseEvaluationResponseWithCallId(JObject response)
        {
            try
            {
                JArray output = response["output"] as JArray;
                if (output == null)
                {
                    return (InterviewEvaluationResult.Error("No output in response"), null, null);
                }

                // The first evaluate_interview_answer call with non-empty arguments is used, and
                // other function calls are ignored. Unlike question parsing, an empty match is not
                // logged.
                foreach (var item in output)
                {
                    if (item["type"]?.ToString() == "function_call")
                    {
                        if (item["name"]?.ToString() == "evaluate_interview_answer")
                        {
                            string argumentsJson = item["arguments"]?.ToString();
                            string callId = item["call_id"]?.ToString();
                            if (!string.IsNullOrEmpty(argumentsJson))
                            {
                                // Malformed arguments throw here and become a "Parse error" result
                                // below.
                                var evaluation = InterviewEvaluationResult.Parse(JObject.Parse(argumentsJson));
                                return (evaluation, callId, argumentsJson);
                            }
                        }
                    }
                }

                // Any outcome that is not a parsed call yields an Error result whose spoken
                // feedback asks the user to try again.
                return (InterviewEvaluationResult.Error("No evaluation tool call found in response"), null, null);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"[InterviewAIClient] Failed to parse response: {ex.Message}");
                return (InterviewEvaluationResult.Error("Parse error: " + ex.Message), null, null);
            }
        }
        #endregion
    }

    #region Result Classes
    /// <summary>
    /// Holds one evaluation either parsed from the tool arguments or built by Error. Feedback is
    /// the text meant to be spoken.
    /// </summary>
    public class InterviewEvaluationResult
    {
        public bool IsSatisfactory { get; set; }
        public string Feedback { get; set; }
        public string Reasoning { get; set; }

        /// <summary>
        /// A missing is_satisfactory counts as false, and missing text fields become empty strings
        /// rather than null.
        /// </summary>
        public static InterviewEvaluationResult Parse(JObject json)
        {
            return new InterviewEvaluationResult
            {
                IsSatisfactory = json["is_satisfactory"]?.ToObject<bool>() ?? false,
                Feedback = json["feedback"]?.ToString() ?? "",
                Reasoning = json["reasoning"]?.ToString() ?? ""
            };
        }

        /// <summary>
        /// Always unsatisfactory with the same apology as Feedback, so the user is asked to answer
        /// again. The error text appears only in Reasoning.
        /// </summary>
        public static InterviewEvaluationResult Error(string message)
        {
            return new InterviewEvaluationResult
            {
                IsSatisfactory = false,
                Feedback = "I'm sorry, I had trouble processing your response. Could you please try again?",
                Reasoning = $"Error: {message}"
            };
        }
    }

    /// <summary>
    /// Result from ask_interview_question tool - contains transition phrase and question separately
    /// </summary>
    public class AskQuestionResult
    {
        public string TransitionPhrase { get; set; }
        public string QuestionWithHints { get; set; }

        /// <summary>
        /// Get the full statement to be spoken (transition + question)
        /// </summary>
        public string GetFullStatement()
        {
            // An empty phrase, as from Fallback, returns the question alone. Otherwise "So," and
            // "tell me about yourself." give "So, tell me about yourself."
            if (string.IsNullOrEmpty(TransitionPhrase))
                return QuestionWithHints;
            return $"{TransitionPhrase} {QuestionWithHints}";
        }

        /// <summary>
        /// Missing fields become empty strings, so GetFullStatement never joins a null.
        /// </summary>
        public static AskQuestionResult Parse(JObject json)
        {
            return new AskQuestionResult
            {
                TransitionPhrase = json["transition_phrase"]?.ToString() ?? "",
                QuestionWithHints = json["question_with_hints"]?.ToString() ?? ""
            };
        }

        /// <summary>
        /// Used for every failure path. It speaks the base question as given, with no transition.
        /// </summary>
        public static AskQuestionResult Fallback(string originalQuestion)
        {
            return new AskQuestionResult
            {
                TransitionPhrase = "",
                QuestionWithHints = originalQuestion
            };
        }
    }
    #endregion
}
