/*
 * Drives a networked quiz through an offline Photon room and checks its scoring, its lab report
 * lines and the events it raises. The Run helper builds the room, the account and lab report
 * objects, a Quiz asset and a QuizManager on a PhotonView. It then starts the quiz and waits until
 * it has started. Each test submits answers by question index and answer indices, then reads
 * Score, IsComplete, the report's action log or listener counts. The account and report exist
 * before the manager, and the engine runs three frames before StartQuiz is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrabeMex.QuizSystem;
using BrabeMex.Startup;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: run a quiz (start, answer, retry, score); each answer is written to the lab report.
    public class SyncedQuizTests : EngineRun
    {
        /// <summary>
        /// Answers follow the correct flags in order. For example, Question(3, 2, true, true, true,
        /// false) has three answers, the first two correct, and is worth 3 points with 2 attempts
        /// and partial credit allowed.
        /// </summary>
        static Quiz.MultiChoiceQuestion Question(int score, int attempts, bool partial, params bool[] correct) => new Quiz.MultiChoiceQuestion
        {
            questionText = "?", questionScore = score, attempts = attempts, allowPartialCredit = partial,
            answers = correct.Select(c => new Quiz.MultiChoiceQuestion.Answer { isCorrect = c, answer = c ? "yes" : "no" }).ToArray()
        };

        static QuizManager Run(string name, params Quiz.MultiChoiceQuestion[] questions)
        {
            // Offline mode lets CreateRoom work without a server; the assert below fails the test
            // if the room is not joined within RunUntil's limit of 10.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E1");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            new GameObject("Account").AddComponent<VXRAccount>();
            new GameObject("Lab report").AddComponent<LabReport>();
            var quiz = ScriptableObject.CreateInstance<Quiz>();
            quiz.name = name;
            quiz.questions = questions;
            var go = new GameObject("Quiz");
            go.AddComponent<PhotonView>();
            var manager = go.AddComponent<QuizManager>();
            manager.currentQuiz = quiz;
            // A new GUID on every run gives each test its own quiz id, so QuizEvents filters by id
            // only match this manager.
            manager.quizId = "quiz-" + Guid.NewGuid().ToString("N");
            EngineLoop.Run(3);
            manager.StartQuiz();
            // Answers go in only after HasStarted turns true; if it doesn't within the limit, the
            // test fails here.
            Assert.True(EngineLoop.RunUntil(() => manager.HasStarted, 10));
            return manager;
        }

        [Fact]
        public void WrongAnswerScoresNothingARetryEarnsPartialCreditAndTheReportLogsEachAnswer()
        {
            // Question 1 is worth 2 points and answer 0 is right, so submitting 0 scores 2.
            // Question 2 is worth 3 with two attempts, and answers 0 and 1 are right. Answer 2
            // earns nothing and leaves one attempt, so the quiz is not complete yet. The retry
            // picks one of the two right answers, and the test expects 2 partial points, for a
            // total of 4.
            var manager = Run("Acids", Question(2, 1, false, true, false), Question(3, 2, true, true, true, false));
            manager.SubmitAnswer(0, new[] { 0 });
            manager.SubmitAnswer(1, new[] { 2 });
            Assert.Equal(2, manager.Score);
            Assert.False(manager.IsComplete);
            manager.SubmitAnswer(1, new[] { 0 });
            Assert.Equal(4, manager.Score);
            Assert.True(manager.IsComplete);

            // The report's "actionLog" entry is cast to a list of strings; each submission is
            // expected to add a line with the 1-based question number, the outcome and the points.
            var log = (List<string>)LabReport.Instance.Get("actionLog");
            Assert.Contains(log, l => l.Contains("got question 1 correct and earned 2 points for quiz Acids"));
            Assert.Contains(log, l => l.Contains("got question 2 incorrect and earned 0 points"));
            Assert.Contains(log, l => l.Contains("got question 2 correct and earned 2 points"));
        }

        [Fact]
        public void QuizEventsReachOnlyTheListenersWhoseTypeQuizQuestionAndAnswersMatch()
        {
            var manager = Run("Bases", Question(1, 1, false, true, false), Question(1, 2, false, false, true));
            var counts = new Dictionary<string, int>();
            // Adds a QuizEvents listener with an event-type mask, a quiz id, a question index and
            // an answer filter, and counts its calls under name.
            void Listen(string name, QuizEvents.EventType types, string quizId, int question, params int[] answers)
            {
                var events = new GameObject(name).AddComponent<QuizEvents>();
                events.eventTypes = types; events.quizId = quizId; events.question = question; events.lastAnswers = answers;
                counts[name] = 0;
                events.onEvent.AddListener(() => counts[name]++);
            }
            Listen("second right", QuizEvents.EventType.CORRECT_ANSWER, manager.quizId, 1);
            // This listener has an empty quiz id, question -1 and answer filter 1, and is expected
            // to fire twice. Of the three submissions, only the first picks answer 1 and is wrong,
            // on a question that allows one attempt.
            Listen("picked B wrong", QuizEvents.EventType.INCORRECT_ANSWER | QuizEvents.EventType.ATTEMPTS_EXCEEDED, "", -1, 1);
            // "other quiz done" names a quiz id that doesn't exist and is expected to stay at 0;
            // "any quiz done" has an empty id and fires once when the quiz completes.
            Listen("other quiz done", QuizEvents.EventType.QUIZ_COMPLETE, "other", -1);
            Listen("any quiz done", QuizEvents.EventType.QUIZ_COMPLETE, "", 0);

            manager.SubmitAnswer(0, new[] { 1 });
            manager.SubmitAnswer(1, new[] { 0 });
            // Question 2 allows two attempts: answer 0 is wrong, answer 1 is right and completes
            // the quiz.
            manager.SubmitAnswer(1, new[] { 1 });

            // Dictionary equality compares the entries whatever their order.
            Assert.Equal(new Dictionary<string, int> { ["second right"] = 1, ["picked B wrong"] = 2, ["other quiz done"] = 0, ["any quiz done"] = 1 }, counts);
        }
    }
}
