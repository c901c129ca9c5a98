using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: follow a step-by-step lesson; a step moves on when its condition is met.
    public class StepTests : EngineRun
    {
        // A lesson as a scene holds it: a StepsManager over step objects; each step has the flags
        // of its task under a MonoFlagGroup and moves on through OnConditionStepNext. Built
        // inactive and then switched on, so that every Awake sees the whole lesson as in a scene.
        static (StepsManager manager, GameObject[] steps, MonoFlag[][] flags) BuildLesson(int stepCount, int flagsPerStep)
        {
            var root = new GameObject("Lesson");
            root.SetActive(false);
            var steps = new GameObject[stepCount];
            var flags = new MonoFlag[stepCount][];
            for (int i = 0; i < stepCount; i++)
            {
                steps[i] = new GameObject("Step " + i);
                steps[i].transform.SetParent(root.transform);
                flags[i] = new MonoFlag[flagsPerStep];
                for (int j = 0; j < flagsPerStep; j++)
                {
                    var flagObject = new GameObject("Flag " + i + "." + j);
                    flagObject.transform.SetParent(steps[i].transform);
                    flags[i][j] = flagObject.AddComponent<MonoFlag>();
                }
                steps[i].AddComponent<MonoFlagGroup>();
                steps[i].AddComponent<OnConditionStepNext>();
            }
            var ignored = new GameObject("Hint board");
            ignored.transform.SetParent(root.transform);
            ignored.AddComponent<StepManagerIgnore>();
            var manager = root.AddComponent<StepsManager>();
            root.SetActive(true);
            return (manager, steps, flags);
        }

        [Fact]
        public void LessonShowsOneStepAtATimeAndMovesOnWhenTheStepsFlagsAreAllSet()
        {
            var (_, steps, flags) = BuildLesson(3, 2);
            EngineLoop.Run(1);
            Assert.Equal(new[] { true, false, false }, new[] { steps[0].activeSelf, steps[1].activeSelf, steps[2].activeSelf });

            flags[0][0].Set(true);
            Assert.True(steps[0].activeSelf);
            flags[0][1].Set(true);
            Assert.False(steps[0].activeSelf);
            Assert.True(steps[1].activeSelf);

            EngineLoop.Run(1);
            flags[1][1].Set(true);
            flags[1][0].Set(true);
            Assert.True(steps[2].activeSelf);
        }

        [Fact]
        public void HiddenStepsDoNotMoveTheLessonAndTheLastStepStays()
        {
            var (manager, steps, flags) = BuildLesson(2, 1);
            EngineLoop.Run(1);

            flags[1][0].Set(true);
            Assert.True(steps[0].activeSelf);

            flags[0][0].Set(true);
            EngineLoop.Run(1);
            manager.Next();
            Assert.True(steps[1].activeSelf);
        }

        [Fact]
        public void PuttingTheToolInTheStepsZoneSetsItsFlagThroughTheTriggerAndTheLessonMovesOn()
        {
            var (_, steps, flags) = BuildLesson(2, 1);
            var zone = flags[0][0].gameObject.AddComponent<ToggleMonoFlagOnEnter>();
            var tool = new GameObject("Pipette");
            tool.AddComponent<Rigidbody>();
            var collider = tool.AddComponent<BoxCollider>();
            EngineLoop.Run(1);

            zone.SendMessage("OnTriggerExit", collider);
            Assert.True(steps[0].activeSelf);
            zone.SendMessage("OnTriggerEnter", collider);
            Assert.False(steps[0].activeSelf);
            Assert.True(steps[1].activeSelf);
        }

        [Fact]
        public void ConditionFiresOnlyWhenAFlagTurnsTrueWithAllOthersTrue()
        {
            var go = new GameObject("Condition");
            var a = new GameObject("A").AddComponent<MonoFlag>();
            var b = new GameObject("B").AddComponent<MonoFlag>();
            var condition = go.AddComponent<MonoCondition>();
            condition.flags = new List<MonoFlag> { a, b };
            int met = 0;
            condition.onCondition.AddListener(() => met++);
            EngineLoop.Run(1);

            a.Set(true);
            Assert.Equal(0, met);
            b.Set(true);
            Assert.Equal(1, met);
            b.Set(true);
            Assert.Equal(1, met);
            a.Set(false);
            a.Set(true);
            Assert.Equal(2, met);

            condition.UnsubscribeFromFlags();
            a.Set(false);
            a.Set(true);
            Assert.Equal(2, met);
        }

        [Fact]
        public void FlagRaisesSetEventsOnChangeAndCheckEventsOnEverySetAndResetIsSilent()
        {
            var flag = new GameObject("Flag").AddComponent<MonoFlag>();
            var seen = new List<string>();
            flag.onSetTrue.AddListener(() => seen.Add("set true"));
            flag.onSetFalse.AddListener(() => seen.Add("set false"));
            flag.onCheckTrue.AddListener(() => seen.Add("check true"));
            flag.onCheckFalse.AddListener(() => seen.Add("check false"));

            flag.Set(false);
            flag.Set(true);
            flag.Set(true);
            flag.ResetFlag();

            Assert.Equal(new[] { "check false", "set true", "check true", "check true" }, seen);
            Assert.False(flag.Get());
        }

        [Fact]
        public void GoingBackRaisesThePreviousEventOfTheStepReturnedTo()
        {
            var root = new GameObject("Lesson");
            root.SetActive(false);
            var first = new GameObject("First");
            first.transform.SetParent(root.transform);
            var onBack = first.AddComponent<OnStepPrevious>();
            var second = new GameObject("Second");
            second.transform.SetParent(root.transform);
            var manager = root.AddComponent<StepsManager>();
            root.SetActive(true);
            int back = 0;
            onBack.onStepPrevious.AddListener(() => back++);
            EngineLoop.Run(1);

            manager.Previous();
            Assert.True(first.activeSelf);
            manager.Next();
            Assert.True(second.activeSelf);
            manager.Previous();

            Assert.Equal(1, back);
            Assert.True(first.activeSelf);
            Assert.False(second.activeSelf);
        }

        [Fact]
        public void StepManagerOpensTheFirstStepAndShowsEachIdOnceUntilReset()
        {
            var go = new GameObject("Steps");
            var manager = go.AddComponent<StepManager>();
            var a = new GameObject("A");
            var b = new GameObject("B");
            manager.steps.Add(new StepManager.StepEntry { stepID = "intro", stepObject = a });
            manager.steps.Add(new StepManager.StepEntry { stepID = "pour", stepObject = b });
            EngineLoop.Run(1);
            Assert.True(a.activeSelf);
            Assert.False(b.activeSelf);

            manager.TriggerStepOnce("pour");
            Assert.True(b.activeSelf);
            b.SetActive(false);
            manager.TriggerStepOnce("pour");
            Assert.False(b.activeSelf);

            manager.ResetSteps();
            Assert.False(a.activeSelf);
            manager.TriggerStepOnce("pour");
            Assert.True(b.activeSelf);
        }

        [Fact]
        public void StateMachinesHandOnToTheNextActivityWhenTheirLastStateExits()
        {
            var first = new GameObject("Activity 1");
            var second = new GameObject("Activity 2");
            var states = new List<MonoStateEvents>();
            foreach (var activity in new[] { first, second })
            {
                for (int i = 0; i < 2; i++)
                {
                    var state = new GameObject(activity.name + " state " + i);
                    state.transform.SetParent(activity.transform);
                    state.AddComponent<MonoState>();
                    states.Add(state.AddComponent<MonoStateEvents>());
                }
            }
            var controllers = new[] { first.AddComponent<MonoStateController>(), second.AddComponent<MonoStateController>() };
            second.SetActive(false);
            var activities = new GameObject("Activities").AddComponent<MonoStateActivity>();
            activities.activities.AddRange(controllers);
            activities.Begin();
            var entered = new List<int>();
            for (int i = 0; i < states.Count; i++) { int n = i; states[i].onEnter.AddListener(() => entered.Add(n)); }
            EngineLoop.Run(1);

            controllers[0].Next();
            controllers[0].Next();
            EngineLoop.Run(1);

            Assert.False(first.activeSelf);
            Assert.True(second.activeSelf);
            Assert.Equal(new[] { 0, 1, 2 }, entered);
            Assert.True(states[2].gameObject.activeSelf);
            Assert.False(states[3].gameObject.activeSelf);
        }

        [Fact]
        public void SequenceRunsItsEnabledEventsInOrderAfterTheirDelays()
        {
            var sequence = new GameObject("Sequence").AddComponent<MonoSequence>();
            var fired = new List<string>();
            MonoSequence.MonoEvent Event(string name, float begin, bool on = true)
            {
                var e = new MonoSequence.MonoEvent { onExecute = new UnityEngine.Events.UnityEvent(), beginDelay = begin, enabled = on };
                e.onExecute.AddListener(() => fired.Add(name));
                return e;
            }
            sequence.eventSequence.Add(Event("show beaker", 0f));
            sequence.eventSequence.Add(Event("skipped", 0f, false));
            sequence.eventSequence.Add(Event("pour", 1f));

            sequence.BeginSequence();
            Assert.Equal(new[] { "show beaker" }, fired);
            EngineLoop.Run(30);
            Assert.Equal(new[] { "show beaker" }, fired);
            EngineLoop.Run(40);
            Assert.Equal(new[] { "show beaker", "pour" }, fired);
        }
    }
}
