/*
 * Builds a GameTask that carries one Answers field and a QuestionSettings component, then checks
 * grading and answer order. Question fills the task data's Attributes, Keys and Values, adds the
 * settings, and calls Init and then Prime, which orders the answers and shuffles them when
 * randomize is set. IndexOf finds answers by text, since shuffling makes their positions
 * unpredictable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: answer a multi-answer question and have it graded (QuestionSettings on the task).
    public class MultiAnswerTests : EngineRun
    {
        static (GameTask task, QuestionSettings settings) Question(bool randomize, bool allOfTheAbove, params (string text, bool correct)[] answers)
        {
            var task = ScriptableObject.CreateInstance<GameTask>();
            task.data = ScriptableObject.CreateInstance<TaskData>();
            task.data.Title = "Which of these are acids?";
            var field = new AnswersField { value = new Answers { includesAllOfTheAbove = allOfTheAbove } };
            field.value.values.AddRange(answers.Select(a => new Answer { text = a.text, isCorrectAnswer = a.correct }));
            task.data.Attributes = Field.Attribute.Answers;
            task.data.Keys = new List<Field.Attribute> { Field.Attribute.Answers };
            task.data.Values = new List<Field> { field };
            var settings = new QuestionSettings { randomize = randomize };
            task.components.Add(settings);
            task.Init();
            task.Prime();
            return (task, settings);
        }

        static int IndexOf(QuestionSettings settings, string text) => settings.Answers.FindIndex(a => a.text == text);

        [Fact]
        public void PassesOnlyWhenEveryCorrectAnswerAndNoWrongOneIsTicked()
        {
            var (task, q) = Question(true, false, ("Vinegar", true), ("Water", false), ("Lemon juice", true), ("Salt", false));
            Assert.Equal(2, q.NumberOfCorrectAnswers);
            Assert.False(q.IsAnswered);

            // One correct tick out of two is not a pass.
            q.AddToUserAnswers(IndexOf(q, "Lemon juice"), true);
            Assert.False(q.UserPassed);
            // A wrong tick fails the question even after both correct answers are ticked.
            q.AddToUserAnswers(IndexOf(q, "Water"), true);
            q.AddToUserAnswers(IndexOf(q, "Vinegar"), true);
            Assert.False(q.UserPassed);
            // Passing false removes the tick, and UserAnswers keeps the order in which answers
            // were ticked.
            q.AddToUserAnswers(IndexOf(q, "Water"), false);
            Assert.True(q.UserPassed);
            Assert.Equal(new[] { "Lemon juice", "Vinegar" }, q.UserAnswers.Select(a => a.text));

            // Priming the task again (redo) clears the ticks.
            task.Prime();
            Assert.False(q.IsAnswered);
            Assert.False(q.UserPassed);
        }

        [Fact]
        public void ShuffleKeepsAllOfTheAboveLastAndIgnoresOutOfRangeTicks()
        {
            var (task, q) = Question(true, true, ("Goggles", true), ("Gloves", true), ("Apron", true), ("All of the above", true));
            // Five reshuffles give the last answer several chances to move.
            for (int i = 0; i < 5; i++)
            {
                task.Prime();
                Assert.Equal("All of the above", q.GetAnswerText(3));
            }

            // An index past the end and one below zero add nothing.
            q.AddToUserAnswers(7, true);
            q.AddToUserAnswers(-1, true);
            Assert.False(q.IsAnswered);
            // An out-of-range index gives an empty string rather than throwing.
            Assert.Equal(string.Empty, q.GetAnswerText(7));

            var (_, fixedOrder) = Question(false, false, ("A", false), ("B", true), ("C", false));
            // Without randomize the answers keep their insertion order.
            Assert.Equal(new[] { "A", "B", "C" }, fixedOrder.Answers.Select(a => a.text));
        }
    }
}
