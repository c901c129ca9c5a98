using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: the objectives of a module as an assignment of tasks that open one after another.
    public class TaskTests : EngineRun
    {
        static GameTask Task(string title)
        {
            var task = ScriptableObject.CreateInstance<GameTask>();
            task.data = ScriptableObject.CreateInstance<TaskData>();
            task.data.Title = title;
            return task;
        }

        static Assignment Assignment(bool nonLinear, params GameTask[] tasks)
        {
            var assignment = ScriptableObject.CreateInstance<Assignment>();
            assignment.Name = "Titration";
            assignment.NonLinear = nonLinear;
            assignment.tasks.AddRange(tasks);
            assignment.Init();
            assignment.Prime();
            return assignment;
        }

        [Fact]
        public void AssignmentOpensEachTaskWhenThePreviousIsCompleteAndThenCompletes()
        {
            var fill = Task("Fill the burette");
            var titrate = Task("Titrate to the end point");
            var assignment = Assignment(false, fill, titrate);
            var shown = new List<string>();
            bool complete = false;
            assignment.OnNextTask += t => shown.Add(t.data.Title);
            assignment.OnComplete += a => complete = true;

            assignment.Start();
            Assert.True(fill.Available);
            Assert.False(titrate.Available);

            titrate.CompleteTask();
            Assert.False(titrate.Completed);

            fill.CompleteTask();
            Assert.True(fill.Completed);
            Assert.True(titrate.Available);
            Assert.Equal(new[] { "Titrate to the end point" }, shown);
            Assert.False(complete);

            titrate.CompleteTask();
            Assert.True(complete);
            Assert.True(assignment.Completed);
        }

        [Fact]
        public void NonLinearTasksAreAllOpenAndCompleteInAnyOrder()
        {
            var a = Task("Weigh");
            var b = Task("Heat");
            var c = Task("Cool");
            var assignment = Assignment(true, a, b, c);
            bool complete = false;
            assignment.OnComplete += x => complete = true;

            assignment.Start();
            Assert.True(a.Available && b.Available && c.Available);

            b.CompleteTask();
            Assert.Equal(0, assignment.CurrentTaskIndex);
            a.CompleteTask();
            // The heating done first is counted: cooling is what is left.
            Assert.Equal(2, assignment.CurrentTaskIndex);
            Assert.False(complete);
            c.CompleteTask();
            Assert.True(complete);
            Assert.True(assignment.Completed);
        }

        [Fact]
        public void GoingBackReopensThePreviousTask()
        {
            var a = Task("Weigh");
            var b = Task("Heat");
            var assignment = Assignment(false, a, b);
            assignment.Start();
            a.CompleteTask();

            b.CallPreviousTask();

            Assert.Equal(0, assignment.CurrentTaskIndex);
            Assert.True(a.Available);
            Assert.False(a.Completed);
        }

        [Fact]
        public void GoingBackFromTheFirstTaskKeepsIt()
        {
            var a = Task("Weigh");
            var assignment = Assignment(false, a, Task("Heat"));
            assignment.Start();

            a.CallPreviousTask();

            Assert.Equal(0, assignment.CurrentTaskIndex);
            Assert.Same(a, assignment.CurrentTask);
        }
    }
}
