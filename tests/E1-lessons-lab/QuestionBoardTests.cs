/*
 * Checks that QuestionManager puts a question on each board and, for each answer letter, shows
 * either that letter's correct object or its incorrect object. Display builds a board with a text,
 * an image and a correct/incorrect pair for each letter. The test supplies two boards, two
 * questions and totalQuestions 2, then calls SetQuestionDisplays once.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: single-answer questions laid out on the boards of a room (QuestionManager).
    public class QuestionBoardTests : EngineRun
    {
        static QuestionDisplays Display(string name)
        {
            var display = new QuestionDisplays { name = name };
            display.displayUI = new GameObject(name + " text").AddComponent<TextMeshProUGUI>();
            display.image = new GameObject(name + " image").AddComponent<Image>();
            GameObject Answer(string n) => new GameObject(name + " " + n);
            display.correctAnswerInputA = Answer("A ok"); display.incorrectAnswerInputA = Answer("A wrong");
            display.correctAnswerInputB = Answer("B ok"); display.incorrectAnswerInputB = Answer("B wrong");
            display.correctAnswerInputC = Answer("C ok"); display.incorrectAnswerInputC = Answer("C wrong");
            display.correctAnswerInputD = Answer("D ok"); display.incorrectAnswerInputD = Answer("D wrong");
            return display;
        }

        [Fact]
        public void EachBoardGetsADifferentQuestionWithOnlyItsRightAnswerMarkedCorrect()
        {
            var displays = new[] { Display("Board 1"), Display("Board 2") };
            var manager = new GameObject("Questions").AddComponent<QuestionManager>().Set("totalQuestions", 2);
            manager.questionDisplays = displays;
            manager.questions = new[]
            {
                new QuestionInformation { name = "pH", question = "Which is acidic?", answers = "A) soap B) lemon C) water D) bleach", bCorrect = true },
                new QuestionInformation { name = "Boil", question = "Water boils at?", answers = "A) 100 C B) 50 C C) 0 C D) 10 C", aCorrect = true },
            };

            manager.SetQuestionDisplays();

            // The texts are sorted so the check does not depend on which board got which question.
            // Each text is the question, then a line holding a single space, then the answers.
            var texts = displays.Select(d => d.displayUI.text).OrderBy(t => t).ToArray();
            Assert.Equal(new[] { "Water boils at?\n \nA) 100 C B) 50 C C) 0 C D) 10 C", "Which is acidic?\n \nA) soap B) lemon C) water D) bleach" }, texts);
            foreach (var d in displays)
            {
                // The lemon question has B correct and the boiling question has A correct, so A
                // and B flip with the question. Neither question marks C or D correct, so those
                // letters show their incorrect objects. Neither question sets an image, and the
                // image stays hidden.
                bool lemon = d.displayUI.text.StartsWith("Which");
                Assert.Equal(!lemon, d.correctAnswerInputA.activeSelf);
                Assert.Equal(lemon, d.incorrectAnswerInputA.activeSelf);
                Assert.Equal(lemon, d.correctAnswerInputB.activeSelf);
                Assert.False(d.correctAnswerInputC.activeSelf);
                Assert.True(d.incorrectAnswerInputD.activeSelf);
                Assert.False(d.image.gameObject.activeSelf);
            }
        }
    }
}
