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
        public void ARouteGuideSwitchedOffAndOnStillRestartsTheOffRouteTimeOfTheNextTask()
        {
            var walk = Task("Walk to the fume hood");
            var light = Task("Light the burner");
            var assignment = ScriptableObject.CreateInstance<Assignment>();
            assignment.Name = "Burner";
            assignment.tasks.AddRange(new[] { walk, light });
            var scene = new GameObject("Assignments");
            scene.SetActive(false);
            var manager = scene.AddComponent<AssigmentManager>();
            manager.assignments.Add(assignment);
            manager.Set("displays", new List<AssignmentDisplay>());
            manager.Set("audioSrc", scene.AddComponent<AudioSource>());
            // The route: two waypoints 10 apart, with the player 5 to the side of it.
            var route = new GameObject("Route").AddComponent<PathGenerator>();
            var a = new GameObject("A").AddComponent<Waypoint>();
            var b = new GameObject("B").AddComponent<Waypoint>();
            a.transform.SetParent(route.transform);
            b.transform.SetParent(route.transform);
            b.transform.position = new Vector3(10, 0, 0);
            a.EastOut = b;
            b.WestOut = a;
            var player = new GameObject("Player").transform;
            player.position = new Vector3(5, 0, 5);
            var line = new GameObject("Line");
            line.SetActive(false);
            line.AddComponent<LineRenderer>();
            var drawn = line.AddComponent<DrawnLine>();
            drawn.points = new List<Transform> { player };
            line.SetActive(true);
            var hood = new GameObject("Hood");
            hood.SetActive(false);
            hood.transform.position = new Vector3(10, 0, 0);
            var tracer = hood.AddComponent<PathTracer>();
            tracer.pathGenerator = route;
            tracer.From = player;
            tracer.drawnLine = drawn;
            tracer.Set("assigmentManager", manager);
            var resumed = new List<string>();
            walk.ResumeIncorrectTime += t => resumed.Add(t.data.Title);
            light.ResumeIncorrectTime += t => resumed.Add(t.data.Title);
            scene.SetActive(true);
            hood.SetActive(true);

            Assert.True(EngineLoop.RunUntil(() => walk.Available && resumed.Count == 1, 10));
            tracer.enabled = false;
            EngineLoop.Tick();
            tracer.enabled = true;
            EngineLoop.Tick();

            // Still off the route when the task is done: the next task's off-route time runs.
            walk.CompleteTask();
            Assert.Equal(new[] { "Walk to the fume hood", "Light the burner" }, resumed);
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
