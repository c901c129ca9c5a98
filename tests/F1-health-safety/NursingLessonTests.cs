/*
 * Tests two nursing lessons that run on a LessonSystem of six steps whose trigger IDs equal their
 * indices. The suture removal lesson reacts to step changes by hiding the dressing and by showing
 * and then hiding the two mode buttons. In the wound care test, each step's event sets the wound's
 * mode, and the lesson is driven only by items touching the wound. A trigger ID given out of turn
 * is refused, so out-of-order actions leave the step unchanged.
 */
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
        /// <summary>
        /// Trace: startup hides both buttons, and step 0 leaves the dressing on. Trigger 1 removes
        /// the dressing and shows the buttons, triggers 2 and 3 hide them, and going back to step 2
        /// does not bring them back.
        /// </summary>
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
            // Trigger 5 is not the next step's ID, so the call returns false and the lesson stays
            // where it is.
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

    // The abrasion: cleaned with a soapy wet cloth, then gauze, antiseptic and a dressing, each
    // counted only in its turn; the dressing brings in the next patient.
    public class WoundCareTests : HealthSafetyRun
    {
        /// <summary>
        /// Trace: a wet cloth without soap leaves the lesson at step 1, and with soap it moves to
        /// 2. Antiseptic or a dressing before the gauze changes nothing. Gauze, antiseptic and the
        /// dressing then take the step to 5, and the dressing swaps the patients.
        /// </summary>
        [Fact]
        public void TheWoundIsTreatedOnlyInOrderAndTheDressingBringsTheNextPatient()
        {
            var lessonGo = Inactive("Lesson");
            var lesson = lessonGo.AddComponent<LessonSystem>();
            var woundGo = Inactive("Abrasion Wound");
            var wound = woundGo.AddComponent<Abrasion_InjuryTrigger>();
            var steps = new LessonStep[6];
            for (int i = 0; i < steps.Length; i++)
            {
                steps[i] = new LessonStep { stepTriggerID = i, grabbableObjects = new List<GameObject>(), ungrabbableObjects = new List<GameObject>(), unityEvent = new UnityEvent() };
                // Copies the loop index so each listener sets its own mode; otherwise the lambda
                // would capture the shared loop variable and see 6.
                int mode = i;
                steps[i].unityEvent.AddListener(() => wound.SetMode(mode));
            }
            lesson.lessonSteps = steps;
            Set(lesson, "lessonText", Child<TextMeshProUGUI>(lessonGo, "Text"));
            Set(lesson, "helpArrow", new GameObject("Arrow"));
            Set(lesson, "NextButton", new GameObject("Next"));
            var change = new GameObject("Patients").AddComponent<ChangeInjury>();
            var abrasionPatient = new GameObject("Abrasion Patient");
            var contusionPatient = new GameObject("Contusion Patient");
            // The contusion patient starts hidden; the dressing step shows it and hides the
            // abrasion patient.
            contusionPatient.SetActive(false);
            Set(change, "abrasionPatient", abrasionPatient);
            Set(change, "contusionPatient", contusionPatient);
            Set(wound, "lessonSystem", lesson);
            Set(wound, "changeInjury", change);
            // StepTrigger1 to StepTrigger4 get the values 1 to 4, the same numbers as the
            // stepTriggerIDs of steps 1 to 4.
            for (int i = 1; i <= 4; i++) Set(wound, "StepTrigger" + i, i);
            lessonGo.SetActive(true);
            woundGo.SetActive(true);
            EngineLoop.Run(1);
            lesson.IncrementLessonStep(0);

            var cloth = new GameObject("WashCloth").AddComponent<WashClothTrigger>();
            var clothCollider = cloth.gameObject.AddComponent<BoxCollider>();
            // The wash cloth touches the wound with its own collider, which carries the
            // WashClothTrigger; every other item is a new object whose name alone tells the wound
            // what it is.
            System.Action<string> touch = item => wound.SendMessage("OnTriggerEnter", item == "WashCloth" ? clothCollider : new GameObject(item).AddComponent<BoxCollider>());
            EngineLoop.Run(1);
            cloth.isWet = true;
            touch("WashCloth");
            Assert.Equal(1, lesson.step);
            cloth.hasSoap = true;
            touch("Antiseptic");
            touch("WashCloth");
            Assert.Equal(2, lesson.step);
            touch("Antiseptic");
            touch("Sterile Dressing");
            Assert.Equal(2, lesson.step);
            touch("Sterile Gauze");
            touch("Antiseptic");
            Assert.True(abrasionPatient.activeSelf);
            touch("Sterile Dressing");
            Assert.Equal(5, lesson.step);
            Assert.False(abrasionPatient.activeSelf);
            Assert.True(contusionPatient.activeSelf);
        }
    }
}
