/*
 * Builds a module's step sequence by hand and checks how ModuleStepManager advances through it.
 * Step and Manager put together ScriptableObject steps and a manager that is wired to a
 * TriggerTask, a continue button and a LabReportEventUtility. Report creates the account and the
 * LabReport and returns the report's actionLog list, so log lines can be asserted after the
 * actions. A completion travels from an evaluator's OnTaskComplete through ModuleTaskInvoke and
 * ModuleTaskEvent to the manager, which accepts only the current step's id.
 */
using System.Collections.Generic;
using BrabeMex.Startup;
using CYSAVO_HVAC;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: a module's step sequence (ModuleStepManager). A step opens its task through the trigger
    // events; the task's evaluator completes it, which completes the step and the module objective.
    public class ModuleStepTests : EngineRun
    {
        /// <summary>
        /// The flags fill the step's fields in order: wait for the task to complete, fire the
        /// trigger events, and add to the lab report and objective completion, which defaults to
        /// off.
        /// </summary>
        static ModuleStep Step(string taskId, bool wait, bool trigger, bool report = false)
        {
            var step = ScriptableObject.CreateInstance<ModuleStep>();
            step.taskId = taskId; step.waitForCompletionOfTask = wait; step.triggerTask = trigger;
            step.addsToLabReportAndObjectiveCompletion = report;
            return step;
        }

        static ModuleStepManager Manager(GameObject continueButton, LabReportEventUtility util, UnityEvent[] events, params ModuleStep[] steps)
        {
            var go = new GameObject("Module steps");
            var trigger = go.AddComponent<TriggerTask>();
            trigger.events = new List<UnityEvent>(events);
            // Set writes the manager's non-public fields by name.
            var manager = go.AddComponent<ModuleStepManager>()
                .Set("triggerTask", trigger).Set("continueButton", continueButton).Set("labReportUtil", util);
            manager.currentSequence = ScriptableObject.CreateInstance<ModuleStepSequence>();
            manager.currentSequence.steps = steps;
            return manager;
        }

        static List<string> Report()
        {
            new GameObject("Account").AddComponent<VXRAccount>();
            // Get reads the report's actionLog field, and the tests read it only after acting, so
            // it must be the report's own list.
            return (List<string>)new GameObject("Lab report").AddComponent<LabReport>().Get("actionLog");
        }

        [Fact]
        public void AStepOpensItsTaskAndTheEvaluatorsCompletionFinishesTheStepAndTheModuleObjective()
        {
            var log = Report();
            var module = new GameObject("Module");
            // The component stays inactive while its objective names are set, so they are in place
            // when it activates; the evaluator below follows the same pattern for its task.
            module.SetActive(false);
            module.AddComponent<VXRLModuleCompletion>().objectiveNames = new[] { "Weigh the sample" };
            module.SetActive(true);

            var task = ScriptableObject.CreateInstance<GameTask>();
            task.data = ScriptableObject.CreateInstance<TaskData>();
            task.data.Title = "Weigh the sample";
            var teObject = new GameObject("Weigh evaluator");
            teObject.SetActive(false);
            var evaluator = teObject.AddComponent<SimpleTE>();
            evaluator.task = task;
            teObject.SetActive(true);
            var util = new GameObject("Report util").AddComponent<LabReportEventUtility>();
            var invoker = new GameObject("Task invoker").AddComponent<ModuleTaskInvoke>();
            evaluator.OnTaskComplete.AddListener(() => invoker.InvokeCompleteTask("weigh"));
            evaluator.OnTaskComplete.AddListener(() => util.CompleteObjective(0));

            var openTask = new UnityEvent();
            openTask.AddListener(() => task.MakeAvailable());
            var continueButton = new GameObject("Continue");
            // Step 0 has no task, step 1 waits for "weigh" and fires the trigger events, and step
            // 2 waits for "heat".
            var manager = Manager(continueButton, util, new[] { openTask },
                Step("", false, false), Step("weigh", true, true, true), Step("heat", true, false));
            EngineLoop.Run(1);

            manager.BeginModule();
            // The first step has no task, so the continue button shows and the task stays closed.
            Assert.True(continueButton.activeSelf);
            Assert.False(task.Available);
            // Moving to step 1 hides the button and fires the trigger events, whose one listener
            // opens the task.
            manager.NextStep();
            Assert.False(continueButton.activeSelf);
            Assert.True(task.Available);

            evaluator.EvaluateTask();
            Assert.True(task.Completed);
            Assert.Contains(log, l => l.Contains("Completed task with id of: weigh"));
            Assert.Contains(log, l => l.Contains("Weigh the sample has been COMPLETED"));
            // There is one objective, so completing it gives 100.
            Assert.Equal(100, VXRLModuleCompletion.Instance.AmountComplete());
            // The "weigh" completion moved the manager from index 1 to 2.
            Assert.Equal(2, (int)manager.Get("currentStepIndex"));
        }

        [Fact]
        public void OnlyTheCurrentStepsIdCountsOnceAFrameAndARepeatWithinTheCooldownIsDropped()
        {
            Report();
            var manager = Manager(null, null, new UnityEvent[0], Step("weigh", true, false), Step("heat", true, false), Step("cool", true, false));
            EngineLoop.Run(1);
            manager.BeginModule();
            int Current() => (int)manager.Get("currentStepIndex");

            // "cool" belongs to step 2, not to the current step 0, so it is ignored.
            ModuleTaskEvent.OnTaskCompleted("cool");
            EngineLoop.Run(2);
            Assert.Equal(0, Current());

            ModuleTaskEvent.OnTaskCompleted("weigh");
            // Within one frame only the first matching id counts: "weigh" moves to 1, and the
            // "heat" that matches the new step is dropped.
            ModuleTaskEvent.OnTaskCompleted("heat");
            Assert.Equal(1, Current());
            EngineLoop.Run(2);
            // Two frames later the repeat still falls inside the cooldown.
            ModuleTaskEvent.OnTaskCompleted("heat");
            Assert.Equal(1, Current());

            // Twelve frames after the last advance the cooldown has passed, and "heat" moves to 2.
            EngineLoop.Run(10);
            ModuleTaskEvent.OnTaskCompleted("heat");
            Assert.Equal(2, Current());
        }
    }
}
