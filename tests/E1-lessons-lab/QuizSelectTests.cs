/*
 * Runs a quiz end to end against a local StandInServer serving DataRoot. The constructor routes
 * UnityWebRequest to that server, and Dispose undoes this before stopping it. Publish writes
 * serialized quizzes and their list file. The test then joins an offline Photon room, lets
 * QuizSelect load the list and build a button per quiz, and picks one. It answers through
 * QuizManager, checking score, attempts and the lab report's action log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrabeMex.QuizSystem;
using BrabeMex.Startup;
using Photon.Pun;
using ProgramServer;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: pick a quiz from the list file on the blob storage (QuizSelect), then run it on the
    // synced QuizManager: answer, redo, advance, score.
    public class QuizSelectTests : EngineRun
    {
        readonly StandInServer server;

        public QuizSelectTests()
        {
            server = StandInServer.Start(0, DataRoot);
            UnityWebRequest.ServerOverride = server.BaseUrl;
        }

        public override void Dispose()
        {
            // Cleared before the server stops, so no later request is sent to the stopped server.
            UnityWebRequest.ServerOverride = null;
            server.Stop();
            base.Dispose();
        }

        /// <summary>
        /// Answers are named answer 0, answer 1 and so on, each marked correct where its flag is
        /// true, with empty explanations.
        /// </summary>
        static Quiz.MultiChoiceQuestion Question(string text, int score, int attempts, params bool[] correct) => new Quiz.MultiChoiceQuestion
        {
            questionText = text, questionScore = score, attempts = attempts,
            answers = correct.Select((c, i) => new Quiz.MultiChoiceQuestion.Answer { isCorrect = c, answer = "answer " + i, explanation = "" }).ToArray()
        };

        void Publish(string name, params Quiz.MultiChoiceQuestion[] questions)
        {
            var quiz = ScriptableObject.CreateInstance<Quiz>();
            quiz.name = name; quiz.description = ""; quiz.endMessage = "Well done";
            quiz.questions = questions;
            var folder = Path.Combine(DataRoot, "brabemex", "quizzes");
            Directory.CreateDirectory(folder);
            // Each quiz goes in its own file, and that file's name is appended to list.txt
            // followed by a blank line.
            File.WriteAllBytes(Path.Combine(folder, name + Quiz.FileType), Quiz.Serialize(quiz));
            File.AppendAllText(Path.Combine(folder, "list.txt"), name + Quiz.FileType + "\n\n");
        }

        [Fact]
        public void TheStudentPicksACompatibleQuizAndRunsItToTheScore()
        {
            Publish("Acids", Question("Which is an acid?", 2, 2, false, true), Question("pH of water?", 1, 1, true, false));
            // Acids has two questions: the first is worth 2 with 2 attempts and answer 1 correct;
            // the second is worth 1 with 1 attempt and answer 0 correct. Too long has three
            // questions.
            Publish("Too long", Question("1", 1, 1, true), Question("2", 1, 1, true), Question("3", 1, 1, true));
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E1");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            new GameObject("Account").AddComponent<VXRAccount>();
            var log = (List<string>)new GameObject("Lab report").AddComponent<LabReport>().Get("actionLog");
            // A fresh id for each run, shared by QuizSelect and QuizManager. The static
            // CacheAnswers below is keyed by this id.
            var id = "quiz-" + Guid.NewGuid().ToString("N");
            var managerObject = new GameObject("Quiz");
            managerObject.AddComponent<PhotonView>();
            var manager = managerObject.AddComponent<QuizManager>();
            manager.quizId = id;

            var buttonPrefab = new GameObject("Quiz button");
            buttonPrefab.AddComponent<Button>();
            new GameObject("Label").AddComponent<TextMeshProUGUI>().transform.SetParent(buttonPrefab.transform);
            var list = new GameObject("List").transform;
            var select = new GameObject("Quiz select");
            select.SetActive(false);
            var picker = select.AddComponent<QuizSelect>();
            picker.listSource = QuizSelect.ListSource.SourceFile;
            picker.sourceFileUrl = "quizzes/list.txt";
            picker.quizId = id;
            picker.autoStart = true;
            // With this filter, the two-question quiz counts as compatible and the three-question
            // quiz does not, as the button labels below show.
            picker.filter = new QuizFilter(3, QuizFilter.FilterMode.LESS_THAN, 5, QuizFilter.FilterMode.LESS_THAN);
            picker.listRoot = list;
            picker.buttonPrefab = buttonPrefab;
            picker.loadingText = select.AddComponent<TextMeshProUGUI>();
            select.SetActive(true);

            // Waits up to 600 frames for the list to download and for both buttons to appear.
            Assert.True(EngineLoop.RunUntil(() => list.childCount == 2, 600));
            var buttons = list.GetComponentsInChildren<Button>();
            Assert.Equal(new[] { "Select: \"Acids\"", "(incompatible): \"Too long\"" }, buttons.Select(b => b.GetComponentInChildren<TMP_Text>().text));
            Assert.False(buttons[1].interactable);
            // Submitting the greyed-out button must not start a quiz.
            buttons[1].OnSubmit(null);
            Assert.False(manager.HasStarted);

            buttons[0].OnSubmit(null);
            Assert.Equal("Selected: \"Acids\"", picker.loadingText.text);
            Assert.False(list.gameObject.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => manager.HasStarted, 10));

            // Question 1: answer 0 is wrong, so the score stays 0 and attempts fall from 2 to 1.
            // After RedoQuestion, the next submit leaves attempts at 1. Caching answer 1 and
            // submitting then scores the question's 2 points.
            QuizManager.CacheAnswers(id, new[] { 0 });
            manager.SubmitCurrent(null);
            Assert.Equal(0, manager.Score);
            Assert.Equal(1, manager.CurrentAttemptsRemaining);
            QuizManager.CacheAnswers(id, new[] { 1 });
            manager.RedoQuestion();
            manager.SubmitCurrent(null);
            Assert.Equal(1, manager.CurrentAttemptsRemaining);
            QuizManager.CacheAnswers(id, new[] { 1 });
            manager.SubmitCurrent(null);
            Assert.Equal(2, manager.Score);

            manager.AdvanceCurrentQuestion();
            Assert.Equal(1, manager.CurrentQuestionIndex);
            // Question 2 allows one attempt, and the wrong answer 1 uses it up. That ends the quiz
            // with the score still 2 and logs both the attempts limit and the completion.
            manager.SubmitCurrent(new[] { 1 });
            Assert.True(manager.IsComplete);
            Assert.Equal(2, manager.Score);
            Assert.Contains(log, l => l.Contains("reached the attempts limit for question 2 for quiz Acids"));
            Assert.Contains(log, l => l.Contains("completed quiz Acids with a score of 2"));
        }
    }
}
