/*
 * Sets up the older true/false quiz with a trigger area and statement boards, puts boards into the
 * area by sending OnTriggerEnter directly, and grades twice. Each board carries a
 * TrueFalseStatement with its text and value. The test checks the grade strings passed to
 * onGradeUpdated, the pass count, the lines written to the lab report and the number of boards
 * answered.
 */
using System.Collections.Generic;
using OldQuiz;
using BrabeMex.Startup;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: the older true/false quiz. Statement boards put in the area are claimed true; grading
    // counts the right claims against the true statements and logs each attempt.
    public class TrueFalseQuizTests : EngineRun
    {
        [Fact]
        public void EachGradingCountsOnlyNewBoardsAndPassesOnceEnoughTrueStatementsAreIn()
        {
            new GameObject("Account").AddComponent<VXRAccount>();
            var log = (List<string>)new GameObject("Lab report").AddComponent<LabReport>().Get("actionLog");
            var area = new GameObject("Answer area").AddComponent<TriggerArea>();
            var go = new GameObject("True/false quiz");
            // The quiz object stays inactive while Set fills quizName and totalTrueStatements and
            // triggerArea is assigned, so all are in place when it activates.
            go.SetActive(false);
            var quiz = go.AddComponent<TrueFalseQuizManager>().Set("quizName", "Acids").Set("totalTrueStatements", 2);
            quiz.triggerArea = area;
            go.SetActive(true);
            var grades = new List<string>();
            int passed = 0;
            quiz.onGradeUpdated.AddListener(grades.Add);
            quiz.onQuizComplete.AddListener(() => passed++);
            // Each board gets a TriggerAreaMember, a response holding a new statement asset, and a
            // BoxCollider, which is returned because the area's trigger handler takes a collider.
            Collider Board(string text, bool value)
            {
                var board = new GameObject(text);
                board.AddComponent<TriggerAreaMember>();
                var response = board.AddComponent<TrueFalseUserResponse>();
                response.statement = ScriptableObject.CreateInstance<TrueFalseStatement>();
                response.statement.statement = text;
                response.statement.value = value;
                return board.AddComponent<BoxCollider>();
            }
            var litmus = Board("Acids turn litmus red", true);
            var boil = Board("Water boils at 50 C", false);
            var lemon = Board("Lemon juice is acidic", true);
            EngineLoop.Run(1);

            // SendMessage calls the area's OnTriggerEnter handler with the collider directly,
            // without any physics contact.
            area.SendMessage("OnTriggerEnter", litmus);
            area.SendMessage("OnTriggerEnter", boil);
            // The first grading sees litmus (true, claimed true, right) and boil (false, claimed
            // true, wrong): 1 of the 2 true statements is right, 50%. That is below the 70%
            // minimum, so the log reports a fail. The 70 frames give the quiz time before the
            // checks.
            quiz.UpdateGrade();
            EngineLoop.Run(70);
            Assert.Equal(new[] { "50%" }, grades);
            Assert.Contains(log, l => l.Contains("Statement \"Water boils at 50 C\" is false but player claimed it was true"));
            Assert.Contains(log, l => l.Contains("Acids Attempt #1 1/2 correct. (50%), Minimum Passing Grade: 70%, Result: Failed."));

            // Only lemon is added. Attempt #2 reports 2/2, litmus and lemon out of
            // totalTrueStatements 2, and onQuizComplete fires once. numberAnswered is 3 because
            // the wrong boil board still counts.
            area.SendMessage("OnTriggerEnter", lemon);
            quiz.UpdateGrade();
            EngineLoop.Run(70);
            Assert.Equal(new[] { "50%", "100%" }, grades);
            Assert.Equal(1, passed);
            Assert.Contains(log, l => l.Contains("Acids Attempt #2 2/2 correct. (100%)"));
            Assert.Equal(3, quiz.currentGrade.numberAnswered);
        }
    }
}
