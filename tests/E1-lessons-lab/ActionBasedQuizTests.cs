/*
 * Runs one ActionBasedQuizQuestion panel against a QuizManager through a full attempt cycle and a
 * restart. The panel is tied to the manager only through their shared quizId. Once the quiz starts
 * it fills its question, answer and attempt texts and keeps track of toggled picks. On Submit it
 * scores the picks, updates the attempts left and writes the explanations of the picked answers.
 * Each answer slot logs its correct, incorrect and off events, so the order of those calls can be
 * checked.
 */
using System;
using System.Collections.Generic;
using BrabeMex.QuizSystem;
using BrabeMex.Startup;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: an action-based question panel on the synced quiz: it shows its question when the quiz
    // starts, toggles picks, submits them and shows the attempts left and the picks' explanations.
    public class ActionBasedQuizTests : EngineRun
    {
        static TextMeshProUGUI Text(string name, string text = "") { var t = new GameObject(name).AddComponent<TextMeshProUGUI>(); t.text = text; return t; }

        [Fact]
        public void APanelShowsItsQuestionTogglesPicksAndReportsAttemptsAndExplanationsOnSubmit()
        {
            Scene.Room();
            new GameObject("Account").AddComponent<VXRAccount>();
            new GameObject("Lab report").AddComponent<LabReport>();
            var quiz = ScriptableObject.CreateInstance<Quiz>();
            quiz.name = "Plants";
            quiz.questions = new[] { new Quiz.MultiChoiceQuestion { questionText = "Which gas do plants give off?", questionScore = 2, attempts = 2, answers = new[]
            {
                new Quiz.MultiChoiceQuestion.Answer { answer = "Carbon dioxide", explanation = "Plants take it in." },
                new Quiz.MultiChoiceQuestion.Answer { answer = "Oxygen", isCorrect = true, explanation = "Made in photosynthesis." },
            } } };
            // A fresh id per run keeps this manager and panel from matching any other quiz.
            var id = "quiz-" + Guid.NewGuid().ToString("N");
            var managerObject = new GameObject("Quiz");
            managerObject.AddComponent<PhotonView>();
            var manager = managerObject.AddComponent<QuizManager>();
            manager.currentQuiz = quiz;
            manager.quizId = id;

            var seen = new List<string>();
            QuizAnswerSet Slot(string name)
            {
                var slot = new QuizAnswerSet { answerText2D = Text(name), stateTrue = new UnityEvent(), stateFalse = new UnityEvent(), stateCorrect = new UnityEvent(), stateIncorrect = new UnityEvent() };
                slot.stateCorrect.AddListener(() => seen.Add(name + " right"));
                slot.stateIncorrect.AddListener(() => seen.Add(name + " wrong"));
                slot.stateFalse.AddListener(() => seen.Add(name + " off"));
                return slot;
            }
            var panel = new GameObject("Question panel").AddComponent<ActionBasedQuizQuestion>();
            panel.quizId = id;
            panel.questionText2D = new[] { Text("Question") };
            panel.answerText2D = new[] { Text("Explanation") };
            // The attempts text is a template, and the panel replaces its token with the attempts
            // left, so 2 shows as "Tries left: 2".
            panel.attemptsText2D = new[] { Text("Attempts", "Tries left: [ATTEMPTS_REMAINING]") };
            panel.quizAnswers = new[] { Slot("A"), Slot("B") };
            panel.displayAnswersOnSubmit = panel.displayAttemptsOnSubmit = true;
            int complete = 0;
            panel.QuestionCompleteEvent.AddListener(() => complete++);
            EngineLoop.Run(3);

            manager.StartQuiz();
            Assert.True(EngineLoop.RunUntil(() => manager.HasStarted, 10));
            Assert.Equal("Which gas do plants give off?", panel.questionText2D[0].text);
            Assert.Equal("Oxygen", panel.quizAnswers[1].answerText2D.text);
            Assert.Equal("Tries left: 2", panel.attemptsText2D[0].text);

            panel.SelectAnswer(0);
            panel.Submit();
            // The wrong pick A costs one attempt and shows A's explanation, and the question is
            // not yet complete.
            Assert.Equal("Tries left: 1", panel.attemptsText2D[0].text);
            Assert.Equal("Plants take it in. \n", panel.answerText2D[0].text);
            Assert.Equal(0, complete);

            panel.SelectAnswer(0);
            panel.SelectAnswer(1);
            panel.Submit();
            // "A wrong" comes from the first submit, "A off" from unticking A and "B right" from
            // this submit; the correct pick scores the question's 2 points and completes it.
            Assert.Equal(new[] { "A wrong", "A off", "B right" }, seen);
            Assert.Equal(2, manager.Score);
            Assert.Equal("Made in photosynthesis. \n", panel.answerText2D[0].text);
            Assert.Equal(1, complete);

            // A restarted quiz starts with every answer unticked: a pick of the earlier run shows no explanation.
            manager.StartQuiz();
            EngineLoop.Run(3);
            // Three frames after the restart B's state is false, so submitting A alone shows only
            // A's explanation.
            Assert.False(panel.quizAnswers[1].state);
            panel.SelectAnswer(0);
            panel.Submit();
            Assert.Equal("Plants take it in. \n", panel.answerText2D[0].text);
        }
    }
}
