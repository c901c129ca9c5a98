/*
 * Runs a spoken interview over a list of questions loaded from JSON, one question at a time.
 * OnConversationStart starts generating the AI phrasing of the first question while the opening
 * statement plays, then asks it. Each HandleUserInput call evaluates the reply and then either
 * advances, which asks the next question or plays the closing statement, or asks once for
 * elaboration. The current index, the elaboration flags and the last question, answer and
 * evaluation are shared state: AdvanceToNextQuestion clears the elaboration flags,
 * AskCurrentQuestion clears the last evaluation, and OnConversationEnd resets everything.
 * Initialize must run first, since it supplies the interface and loads the questions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json.Linq;
using BRATAREL;

namespace AIPlayer
{
    public class InterviewConversationFlow : MonoBehaviour, IConversationFlow
    {
        private ConversationInterface conversationInterface;
        /// <summary>
        /// Filled by LoadQuestions; currentQuestionIndex indexes into it, and an index equal to
        /// Count means no question is current.
        /// </summary>
        private List<InterviewQuestion> questions = new List<InterviewQuestion>();
        private int currentQuestionIndex = 0;
        /// <summary>
        /// True between a first unsatisfactory answer and the reply to the elaboration prompt;
        /// while set, the evaluator also receives the original answer.
        /// </summary>
        private bool awaitingElaboration = false;
        /// <summary>
        /// Limits elaboration to one request per question: once set, the next unsatisfactory reply
        /// is accepted anyway. Only AdvanceToNextQuestion and OnConversationEnd clear it.
        /// </summary>
        private bool hasRequestedElaboration = false;
        private string originalAnswerForElaboration = null;
        /// <summary>
        /// The evaluation that let the previous question pass, or the synthetic one built after a
        /// second weak reply; together with the last question and answer it is passed to the
        /// generator for the next question.
        /// </summary>
        private InterviewEvaluationResult lastSatisfactoryEvaluation = null;
        private string lastQuestionAsked = null;
        private string lastUserAnswer = null;
        /// <summary>First question's AI prompt task; awaited in <see cref="AskCurrentQuestion"/> when index is 0.</summary>
        private Task<AskQuestionResult> firstQuestionPrefetchTask;

        public void Initialize(ConversationInterface conversationInterface)
        {
            this.conversationInterface = conversationInterface;

            LoadQuestions();
        }

        /// <summary>
        /// Reads each item's "question" and "answer_guidance" keys, turning missing keys into empty
        /// strings. A null array logs an error and leaves the list empty, so the flow then asks
        /// nothing. Each call appends to the existing list.
        /// </summary>
        private void LoadQuestions()
        {
            JArray questionsArray = ConversationDeserializer.Instance.GetInterviewQuestions();

            if (questionsArray == null)
            {
                Debug.LogError("[InterviewConversationFlow] No interview questions found");
                return;
            }

            foreach (var item in questionsArray)
            {
                questions.Add(new InterviewQuestion
                {
                    question = item["question"]?.ToString() ?? "",
                    answerGuidance = item["answer_guidance"]?.ToString() ?? ""
                });
            }
        }

        /// <summary>
        /// Returns true when the reply was handled, including when no question is left, and false
        /// only when an exception escapes, including one from the awaited follow-up speech. A
        /// satisfactory answer records context and advances. An unsatisfactory answer after an
        /// elaboration request is accepted and advances. A first unsatisfactory answer is kept and
        /// the evaluator's feedback is spoken as the prompt. All follow-up speech finishes before
        /// the task completes.
        /// </summary>
        public async Task<bool> HandleUserInput(string userText)
        {
            try
            {
                if (currentQuestionIndex >= questions.Count)
                {
                    Debug.LogWarning("[InterviewConversationFlow] No current question to evaluate");
                    return true;
                }

                // Save current session before processing
                ExperienceSessionManager.Instance.SaveSession(currentQuestionIndex, -1f, InterviewAIClient.Instance.LastSafeResponseId);

                // The session is saved before evaluation, so a failure during evaluation still
                // leaves the index of the question being answered saved.
                var currentQuestion = questions[currentQuestionIndex];

                // Evaluate the answer
                var evaluation = await InterviewAIClient.Instance.EvaluateAnswerAsync(
                    currentQuestion.question,
                    currentQuestion.answerGuidance,
                    userText,
                    awaitingElaboration,
                    awaitingElaboration ? originalAnswerForElaboration : null
                );

                if (evaluation.IsSatisfactory)
                {
                    // Store evaluation for context when generating next question
                    lastSatisfactoryEvaluation = evaluation;
                    lastQuestionAsked = currentQuestion.question;
                    lastUserAnswer = awaitingElaboration ? originalAnswerForElaboration + " " + userText : userText;

                    // Good answer - reset state and advance
                    await AdvanceToNextQuestion();
                    return true;
                }
                else
                {
                    // Not satisfactory
                    if (hasRequestedElaboration)
                    {
                        // Already asked once, accept whatever we got
                        // Store evaluation for context
                        lastSatisfactoryEvaluation = new InterviewEvaluationResult
                        {
                            IsSatisfactory = true,
                            Feedback = "Thank you for your response.",
                            Reasoning = "Moving on after elaboration attempt"
                        };
                        // The synthetic evaluation marks the question as passed so the next
                        // question is still generated with context, and the joined answer is kept
                        // the same way as for a satisfactory elaboration.
                        lastQuestionAsked = currentQuestion.question;
                        lastUserAnswer = originalAnswerForElaboration + " " + userText;

                        await AdvanceToNextQuestion();
                        return true;
                    }
                    else
                    {
                        // First time not satisfactory - request elaboration
                        originalAnswerForElaboration = userText;
                        // Keeping the first answer lets the next evaluation judge both parts
                        // together.
                        awaitingElaboration = true;
                        hasRequestedElaboration = true;

                        // The evaluator's feedback is the prompt; if it is empty nothing is
                        // spoken, but the flow still waits for the elaboration.
                        await AskForElaboration(evaluation.Feedback);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it and its exceptions do not reach them. The
        /// saved index is read, or 0 if the key is missing, and the last agent line in the
        /// transcript is replayed. The context fields stay null, so the next question is generated
        /// without previous-answer context.
        /// </summary>
        public async void OnConversationRestored(JObject experienceData)
        {
            // Restore interview progress
            currentQuestionIndex = experienceData["lastInterviewQuestionAnswered"]?.ToObject<int>() ?? 0;

            // Replay the last agent message to restore context
            var lastAgentMsg = conversationInterface.transcriptHandler.GetLastAgentMessage();
            if (!string.IsNullOrEmpty(lastAgentMsg))
            {
                conversationInterface.SetSkipButtonActive(true);
                await AgentManager.Instance.PlayTextAsSpeech(lastAgentMsg);
                conversationInterface.SetSkipButtonActive(false);
            }
        }

        /// <summary>
        /// The prefetch runs only at index 0; after a restore to a later index AskCurrentQuestion
        /// generates the question itself. WaitUntil polls the task each frame, so this coroutine
        /// ends only after the first question has been spoken.
        /// </summary>
        public IEnumerator OnConversationStart()
        {
            // Start generating the first question while the opening statement plays
            if (questions.Count > 0 && currentQuestionIndex == 0)
            {
                var firstQ = questions[0];
                firstQuestionPrefetchTask = InterviewAIClient.Instance.GenerateQuestionWithContextAsync(
                    firstQ.question, firstQ.answerGuidance, null, null, null);
            }

            // Play opening statement
            yield return conversationInterface.PlayOpeningStatement();

            // Wait for first question generation and ask it
            if (questions.Count > 0 && currentQuestionIndex < questions.Count)
            {
                var askTask = AskCurrentQuestion();
                yield return new WaitUntil(() => askTask.IsCompleted);
            }
        }

        /// <summary>
        /// Resets all per-interview state, including any pending prefetch, and the client's
        /// conversation context, so the next start begins at question 0. The loaded questions are
        /// kept.
        /// </summary>
        public void OnConversationEnd()
        {
            // Reset interview conversation state
            currentQuestionIndex = 0;
            awaitingElaboration = false;
            hasRequestedElaboration = false;
            originalAnswerForElaboration = null;
            // Clear context
            lastSatisfactoryEvaluation = null;
            lastQuestionAsked = null;
            lastUserAnswer = null;
            firstQuestionPrefetchTask = null;

            InterviewAIClient.Instance.ClearConversationContext();
        }

        /// <summary>
        /// Clears the elaboration state before moving on, so each question gets its own single
        /// elaboration request. Past the last question the index equals questions.Count, and later
        /// calls treat the interview as having no current question.
        /// </summary>
        private async Task AdvanceToNextQuestion()
        {
            awaitingElaboration = false;
            hasRequestedElaboration = false;
            originalAnswerForElaboration = null;

            currentQuestionIndex++;

            if (currentQuestionIndex < questions.Count)
            {
                // Small pause before next question
                await WaitForSecondsAsync(0.5f);
                await AskCurrentQuestion();
            }
            else
            {
                // Interview complete - play closing statement
                await OnInterviewComplete();
            }
        }

        /// <summary>
        /// Records the line with the AI client before showing and speaking it, whereas
        /// AskCurrentQuestion records after playback. The skip button is active only during speech.
        /// </summary>
        private async Task AskForElaboration(string elaborationPrompt)
        {
            if (!string.IsNullOrEmpty(elaborationPrompt))
            {
                await InterviewAIClient.Instance.RecordSpokenAssistantLineAsync(elaborationPrompt);
                conversationInterface.AddAgentTextToTranscript(elaborationPrompt);
                conversationInterface.SetSkipButtonActive(true);
                await AgentManager.Instance.PlayTextAsSpeech(elaborationPrompt);
                conversationInterface.SetSkipButtonActive(false);
            }
        }

        /// <summary>
        /// Question 0 takes its phrasing from the prefetched task; other questions are generated
        /// with the previous answer's context. If either fails, the raw question text is used and
        /// the prefetch reference is dropped. The spoken text falls back from the generated
        /// statement to the base question, then to a fixed opening line when both are blank.
        /// </summary>
        private async Task AskCurrentQuestion()
        {
            if (currentQuestionIndex >= questions.Count)
            {
                Debug.LogWarning("[InterviewConversationFlow] No more questions to ask");
                return;
            }

            var currentQuestion = questions[currentQuestionIndex];

            AskQuestionResult promptResult = null;
            try
            {
                // First question: use the task prefetched in OnConversationStart.
                if (currentQuestionIndex == 0 && firstQuestionPrefetchTask != null)
                {
                    promptResult = await firstQuestionPrefetchTask;
                    // Cleared so the finished task is not reused if question 0 is asked again.
                    firstQuestionPrefetchTask = null;
                }
                else
                {
                    promptResult = await InterviewAIClient.Instance.GenerateQuestionWithContextAsync(
                        currentQuestion.question,
                        currentQuestion.answerGuidance,
                        lastSatisfactoryEvaluation,
                        lastQuestionAsked,
                        lastUserAnswer);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[InterviewConversationFlow] Question generation failed, using base question: {ex.Message}");
                promptResult = AskQuestionResult.Fallback(currentQuestion.question);
                firstQuestionPrefetchTask = null;
            }

            string fullStatement = promptResult?.GetFullStatement();
            if (string.IsNullOrWhiteSpace(fullStatement))
                fullStatement = currentQuestion.question;
            if (string.IsNullOrWhiteSpace(fullStatement))
                fullStatement = "Let's begin. Tell me about yourself.";

            conversationInterface.AddAgentTextToTranscript(fullStatement);
            conversationInterface.SetSkipButtonActive(true);
            await AgentManager.Instance.PlayTextAsSpeech(fullStatement);
            conversationInterface.SetSkipButtonActive(false);
            // Recorded only after playback finishes, and the last evaluation is cleared afterwards
            // so it is not reused for a later question.
            await InterviewAIClient.Instance.RecordSpokenAssistantLineAsync(fullStatement);

            // Clear last evaluation after asking question (it will be set again if answer is satisfactory)
            lastSatisfactoryEvaluation = null;
        }

        /// <summary>
        /// Without a closing statement, completion is silent. The closing coroutine runs on the
        /// interface component and completes the TaskCompletionSource, which lets this method await
        /// it.
        /// </summary>
        private async Task OnInterviewComplete()
        {
            // Play closing statement
            if (conversationInterface.HasClosingStatement())
            {
                conversationInterface.SetSkipButtonActive(true);
                var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
                conversationInterface.StartCoroutine(PlayClosingStatementCoroutine(tcs));
                await tcs.Task;
                conversationInterface.SetSkipButtonActive(false);
            }
        }

        /// <summary>
        /// Bridges a Unity WaitForSeconds into a Task by completing a TaskCompletionSource from a
        /// coroutine on this component. WaitForSeconds counts scaled time.
        /// </summary>
        private async Task WaitForSecondsAsync(float seconds)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            StartCoroutine(WaitForSecondsCoroutine(seconds, tcs));
            await tcs.Task;
        }

        private IEnumerator WaitForSecondsCoroutine(float seconds, System.Threading.Tasks.TaskCompletionSource<bool> tcs)
        {
            yield return new WaitForSeconds(seconds);
            tcs.SetResult(true);
        }

        private IEnumerator PlayClosingStatementCoroutine(System.Threading.Tasks.TaskCompletionSource<bool> tcs)
        {
            yield return conversationInterface.PlayClosingStatement();
            tcs.SetResult(true);
        }

        /// <summary>
        /// Gets the current question index for session saving
        /// </summary>
        public int GetCurrentQuestionIndex()
        {
            return currentQuestionIndex;
        }

        /// <summary>
        /// Gets the total number of questions
        /// </summary>
        public int GetTotalQuestionCount()
        {
            return questions.Count;
        }

        /// <summary>
        /// Checks if currently awaiting elaboration
        /// </summary>
        public bool IsAwaitingElaboration()
        {
            return awaitingElaboration;
        }

        /// <summary>
        /// Gets the current question details
        /// </summary>
        public InterviewQuestion GetCurrentQuestion()
        {
            // Returns null once every question has been asked, or when none were loaded.
            if (currentQuestionIndex >= questions.Count)
            {
                return null;
            }
            return questions[currentQuestionIndex];
        }
    }

    /// <summary>
    /// Plain data for one question: the base text and the guidance passed to the AI client for
    /// generation and evaluation.
    /// </summary>
    public class InterviewQuestion
    {
        public string question;
        public string answerGuidance;
    }
}
