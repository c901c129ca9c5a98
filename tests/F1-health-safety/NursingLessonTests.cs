using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The suture removal lesson: the dressing comes off and the removal mode buttons (continuous,
    // intermittent) show once the lesson reaches the nurse's step, and go for good at the
    // "complete" step.
    public class SutureRemovalTests : HealthSafetyRun
    {
        [Fact]
        public void TheRemovalModeButtonsShowFromTheNurseStepUntilTheCompleteStep()
        {
            var lessonGo = Inactive("Lesson");
            var lesson = lessonGo.AddComponent<LessonSystem>();
            var steps = new LessonStep[6];
            for (int i = 0; i < steps.Length; i++)
                steps[i] = new LessonStep { stepTriggerID = i, grabbableObjects = new List<GameObject>(), ungrabbableObjects = new List<GameObject>(), unityEvent = new UnityEvent() };
            lesson.lessonSteps = steps;
            Set(lesson, "lessonText", Child<TextMeshProUGUI>(lessonGo, "Text"));
            Set(lesson, "helpArrow", new GameObject("Arrow"));
            Set(lesson, "NextButton", new GameObject("Next"));
            lessonGo.SetActive(true);

            var go = Inactive("Suture Removal");
            var skit = go.AddComponent<SutureRemovalLesson>();
            var dressing = new GameObject("Gauze");
            var continuous = new GameObject("Continuous");
            var intermittent = new GameObject("Intermittent");
            Set(skit, "dressing", dressing);
            Set(skit, "ContinuousButton", continuous);
            Set(skit, "IntermittentButton", intermittent);
            Set(skit, "lessonSystem", lesson);
            go.SetActive(true);
            EngineLoop.Run(1);
            Assert.False(continuous.activeSelf || intermittent.activeSelf);

            lesson.IncrementLessonStep(0);
            Assert.False(lesson.IncrementLessonStep(5));
            EngineLoop.Run(1);
            Assert.True(dressing.activeSelf);
            lesson.IncrementLessonStep(1);
            EngineLoop.Run(1);
            Assert.False(dressing.activeSelf);
            Assert.True(continuous.activeSelf && intermittent.activeSelf);

            lesson.IncrementLessonStep(2);
            lesson.IncrementLessonStep(3);
            EngineLoop.Run(1);
            Assert.False(continuous.activeSelf || intermittent.activeSelf);
            lesson.ChangeLessonStep(2);
            EngineLoop.Run(1);
            Assert.False(continuous.activeSelf || intermittent.activeSelf);
        }
    }
}
