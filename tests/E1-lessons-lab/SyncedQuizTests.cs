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
        static Quiz.MultiChoiceQuestion Question(int score, int attempts, bool partial, params bool[] correct) => new Quiz.MultiChoiceQuestion
        {
            questionText = "?", questionScore = score, attempts = attempts, allowPartialCredit = partial,
            answers = correct.Select(c => new Quiz.MultiChoiceQuestion.Answer { isCorrect = c, answer = c ? "yes" : "no" }).ToArray()
        };

        [Fact]
        public void WrongAnswerScoresNothingARetryEarnsPartialCreditAndTheReportLogsEachAnswer()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E1");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            new GameObject("Account").AddComponent<VXRAccount>();
            var report = new GameObject("Lab report").AddComponent<LabReport>();
            var quiz = ScriptableObject.CreateInstance<Quiz>();
            quiz.name = "Acids";
            quiz.questions = new[] { Question(2, 1, false, true, false), Question(3, 2, true, true, true, false) };
            var go = new GameObject("Quiz");
            go.AddComponent<PhotonView>();
            var manager = go.AddComponent<QuizManager>();
            manager.currentQuiz = quiz;
            manager.quizId = "quiz-" + Guid.NewGuid().ToString("N");
            EngineLoop.Run(3);

            manager.StartQuiz();
            Assert.True(EngineLoop.RunUntil(() => manager.HasStarted, 10));
            manager.SubmitAnswer(0, new[] { 0 });
            manager.SubmitAnswer(1, new[] { 2 });
            Assert.Equal(2, manager.Score);
            Assert.False(manager.IsComplete);
            manager.SubmitAnswer(1, new[] { 0 });
            Assert.Equal(4, manager.Score);
            Assert.True(manager.IsComplete);

            var log = (List<string>)report.Get("actionLog");
            Assert.Contains(log, l => l.Contains("got question 1 correct and earned 2 points for quiz Acids"));
            Assert.Contains(log, l => l.Contains("got question 2 incorrect and earned 0 points"));
            Assert.Contains(log, l => l.Contains("got question 2 correct and earned 2 points"));
        }
    }
}
