/*
 * Connects the static QuizManager events to a UnityEvent set up in the inspector. While the
 * component is enabled, each QuizManager event reaches a small handler, which tags it with its
 * EventType and passes it to HandleEvent along with the sending manager. HandleEvent checks the
 * type mask, then the quiz id, then the question index, then the answer filter. It invokes onEvent
 * only if every check passes. Subscriptions are added in OnEnable and removed in OnDisable, so the
 * two lists must stay in step.
 */
using System;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.QuizSystem
{
    public sealed class QuizEvents : MonoBehaviour
    {
        /// <summary>
        /// Each value is its own bit, so the inspector can select several at once in eventTypes.
        /// The values labelled Global are exactly the six that IsGlobal tests.
        /// </summary>
        [Flags]
        public enum EventType
        {
            [InspectorName("Quiz Ready (Global)")] QUIZ_MANAGER_READY = 1 << 0,
            [InspectorName("Quiz Start (Global)")] QUIZ_START = 1 << 1,
            [InspectorName("New Question (Question)")] NEW_QUESTION = 1 << 2,
            [InspectorName("Answer Submitted (Question)")] ANSWER_SUBMITTED = 1 << 3,
            [InspectorName("Correct Answer (Question)")] CORRECT_ANSWER = 1 << 4,
            [InspectorName("Incorrect Answer (Question)")] INCORRECT_ANSWER = 1 << 5,
            [InspectorName("Quiz Complete (Global)")] QUIZ_COMPLETE = 1 << 6,
            [InspectorName("Quiz Reset (Global)")] QUIZ_RESET = 1 << 7,
            [InspectorName("Attempts Exceeded (Question)")] ATTEMPTS_EXCEEDED = 1 << 8,
            [InspectorName("Quiz File Set (Global)")] FILE_SET = 1 << 9,
            [InspectorName("Late Start (Global)")] LATE_START = 1 << 10,
            [InspectorName("Redo Question (Question)")] REDO_QUESTION = 1 << 11,
            [InspectorName("Last Attempt Correct (Question)")] LAST_ATTEMPT_CORRECT = 1 << 12,
        }

        /// <summary>
        /// Null or empty matches every QuizManager; otherwise the sender's quizId must be equal to
        /// this value.
        /// </summary>
        public string quizId;

        /// <summary>
        /// Any value below zero, not only -1, turns the check off, and the check never applies to
        /// global events. The field is hidden whenever eventTypes includes a global type.
        /// </summary>
        [Space]
        [Header(
            "Filters events by question index. Certain events cannot be filtered, selecting these disables the filter.")]
        [Tooltip("Set to -1 to trigger on all questions")]
        [ShowIf("ShowFilter")]
        public int question = -1;

        /// <summary>
        /// Null or empty turns answer filtering off; otherwise every listed value must appear in
        /// the manager's LastAnswers, in any order.
        /// </summary>
        [Space]
        public int[] lastAnswers;

        public EventType eventTypes;

        public UnityEvent onEvent;

        /// <summary>
        /// Read by the ShowIf attribute on question. It tests the whole mask, so adding one global
        /// type to a mixed mask hides the field.
        /// </summary>
        private bool ShowFilter => !eventTypes.IsGlobal();

        private void HandleEvent(EventType type, QuizManager quizManager)
        {
            // ignore event type if it doesn't match
            if (!eventTypes.HasFlag(type))
            {
                return;
            }

            // ignore event if quiz id doesn't match
            if (!string.IsNullOrEmpty(quizId) && quizManager.quizId != quizId)
            {
                return;
            }

            // ignore event if question index isn't -1 and doesn't equal the last answered question index
            if (!type.IsGlobal() && question > -1 && quizManager.LastQuestionIndex != question)
            {
                // Reached for a question-scoped event when question is 0 or more and differs from
                // LastQuestionIndex. For example, question 2 with LastQuestionIndex 1 drops the
                // event.
                return;
            }

            // filter by answers
            bool matchesAnswerFilter;
            // When the array is null, lastAnswers?.Length is null and null > 0 is false, so a null
            // array and an empty array both mean no filter.
            var hasAnswerFilter = lastAnswers?.Length > 0;
            // With lastAnswers {1, 3}, a LastAnswers of {0, 1, 3} passes, while {1} fails because
            // 3 is missing. Duplicates in lastAnswers change nothing.
            matchesAnswerFilter = hasAnswerFilter && lastAnswers.All(lastAnswer => quizManager.LastAnswers.Contains(lastAnswer));

            // Only a filter that is present and fails stops the event; with no filter,
            // matchesAnswerFilter is false but the event still goes through.
            if (hasAnswerFilter && !matchesAnswerFilter)
            {
                return;
            }

            // invoke event
            onEvent.Invoke();
        }

        /// <summary>
        /// Each handler below forwards one QuizManager event under a fixed EventType. For example,
        /// NewQuestionEvent maps to NEW_QUESTION and QuizSetEvent maps to FILE_SET.
        /// </summary>
        private void QuizStartEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.QUIZ_START, quizManager);
        }

        private void QuestionAnsweredEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.ANSWER_SUBMITTED, quizManager);
        }

        private void CorrectAnswerEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.CORRECT_ANSWER, quizManager);
        }

        private void IncorrectAnswerEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.INCORRECT_ANSWER, quizManager);
        }

        private void QuizEndEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.QUIZ_COMPLETE, quizManager);
        }

        private void QuizResetEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.QUIZ_RESET, quizManager);
        }

        private void QuizAdvanceEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.NEW_QUESTION, quizManager);
        }

        private void QuizManagerReadyEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.QUIZ_MANAGER_READY, quizManager);
        }

        private void QuizAttemptsExceededEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.ATTEMPTS_EXCEEDED, quizManager);
        }

        private void QuizManagerFileSetEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.FILE_SET, quizManager);
        }

        private void QuizManagerLateStartEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.LATE_START, quizManager);
        }

        private void QuizManagerRedoQuestionEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.REDO_QUESTION, quizManager);
        }

        private void QuizLastAttemptCorrectEventHandler(QuizManager quizManager)
        {
            HandleEvent(EventType.LAST_ATTEMPT_CORRECT, quizManager);
        }

        /// <summary>
        /// The events are static, so this component hears every manager, which is why HandleEvent
        /// compares quizId.
        /// </summary>
        private void OnEnable()
        {
            // register events with event manager
            QuizManager.QuizStartEvent += QuizStartEventHandler;
            QuizManager.AnswerSubmitEvent += QuestionAnsweredEventHandler;
            QuizManager.CorrectAnswerEvent += CorrectAnswerEventHandler;
            QuizManager.IncorrectAnswerEvent += IncorrectAnswerEventHandler;
            QuizManager.QuizCompleteEvent += QuizEndEventHandler;
            QuizManager.QuizResetEvent += QuizResetEventHandler;
            QuizManager.NewQuestionEvent += QuizAdvanceEventHandler;
            QuizManager.QuizManagerReadyEvent += QuizManagerReadyEventHandler;
            QuizManager.AttemptsExceededEvent += QuizAttemptsExceededEventHandler;
            QuizManager.QuizSetEvent += QuizManagerFileSetEventHandler;
            QuizManager.QuizLateStartEvent += QuizManagerLateStartEventHandler;
            QuizManager.RedoQuestionEvent += QuizManagerRedoQuestionEventHandler;
            QuizManager.LastAttemptCorrectEvent += QuizLastAttemptCorrectEventHandler;
        }

        /// <summary>
        /// Removes the same method groups added in OnEnable. Without this, the static events would
        /// keep calling handlers on a disabled or destroyed component.
        /// </summary>
        private void OnDisable()
        {
            QuizManager.QuizStartEvent -= QuizStartEventHandler;
            QuizManager.AnswerSubmitEvent -= QuestionAnsweredEventHandler;
            QuizManager.CorrectAnswerEvent -= CorrectAnswerEventHandler;
            QuizManager.IncorrectAnswerEvent -= IncorrectAnswerEventHandler;
            QuizManager.QuizCompleteEvent -= QuizEndEventHandler;
            QuizManager.QuizResetEvent -= QuizResetEventHandler;
            QuizManager.NewQuestionEvent -= QuizAdvanceEventHandler;
            QuizManager.QuizManagerReadyEvent -= QuizManagerReadyEventHandler;
            QuizManager.AttemptsExceededEvent -= QuizAttemptsExceededEventHandler;
            QuizManager.QuizSetEvent -= QuizManagerFileSetEventHandler;
            QuizManager.QuizLateStartEvent -= QuizManagerLateStartEventHandler;
            QuizManager.RedoQuestionEvent -= QuizManagerRedoQuestionEventHandler;
            QuizManager.LastAttemptCorrectEvent -= QuizLastAttemptCorrectEventHandler;
        }
    }
}
