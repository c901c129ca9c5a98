using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: clipboards and checklists. Each checklist line of a task passes or fails as its state
    // and the task say; in a group of tasks exactly one line fails.
    public class ChecklistTests : EngineRun
    {
        static GameTask Task(string title, bool isTest, params TaskComponent[] components)
        {
            var task = ScriptableObject.CreateInstance<GameTask>();
            task.data = ScriptableObject.CreateInstance<TaskData>();
            task.data.Title = title;
            task.isTest = isTest;
            task.components.AddRange(components);
            return task;
        }

        [Fact]
        public void InAGroupOfInspectedPartsExactlyOneChecklistLineFails()
        {
            var head = Task("Inspect valve", true, new Checklist(), new GroupHead());
            var second = Task("Inspect hose", true, new Checklist(), new GroupNode().Set("headTask", head));
            var third = Task("Inspect gauge", true, new Checklist(), new GroupNode().Set("headTask", head));
            var tasks = new[] { head, second, third };
            foreach (var task in tasks) task.Init();
            EngineLoop.Run(1);

            var passes = tasks.Select(t => t.GetTaskComponent<Checklist>().Passes).ToArray();
            Assert.Equal(1, passes.Count(p => !p));
            Assert.Equal(3, head.GetTaskComponent<GroupHead>().groupTasks.Count);
            // The failing part is chosen once: reading again gives the same lines.
            Assert.Equal(passes, tasks.Select(t => t.GetTaskComponent<Checklist>().Passes).ToArray());
        }

        [Fact]
        public void AlwaysPassesWinsAndOnlyATestTaskCanPassByDefault()
        {
            Checklist Line(Checklist.State state, bool isTest)
            {
                var line = new Checklist { state = state };
                Task("Check " + state, isTest, line).Init();
                return line;
            }

            Assert.True(Line(Checklist.State.AlwaysPasses, false).Passes);
            Assert.False(Line(Checklist.State.Default, false).Passes);
            Assert.False(Line(Checklist.State.AlwaysFails, true).Passes);
        }
    }
}
