/*
 * Runs the task question panel. Build creates a GameTask whose data holds an Answers field and
 * wires a QuestionUI and a TaskQuestionDisplay to it inside an inactive root. It then switches the
 * root on, initialises the display and makes the task available. QuestionUI makes one answer entry
 * per answer from the inactive template. The tests drive the toggles, ConfirmSelectedAnswers and
 * the Continue button, and read the recorded answers from QuestionSettings and completion from the
 * task. One correct answer makes the panel single choice; several correct answers allow several
 * ticks.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: answer a question on its panel (TaskQuestionDisplay with a QuestionUI): tick answers,
    // confirm to have them graded, continue to complete the task.
    public class QuestionPanelTests : EngineRun
    {
        class Panel
        {
            public GameTask Task;
            public TaskQuestionDisplay Display;
            public QuestionUI Question;
            public HoldButton Confirm, Continue;
            public AudioSource Audio;
            /// <summary>
            /// Minimal mono clips, ten samples at 44100 Hz, to fill the display's correct and
            /// incorrect sound fields.
            /// </summary>
            public AudioClip Right = AudioClip.Create("right", 10, 1, 44100, false), Wrong = AudioClip.Create("wrong", 10, 1, 44100, false);
            public Toggle Answer(int i) => Question.answerUIs[i].toggle;
        }

        /// <summary>
        /// Built inactive so DrawnLine and HoldButton awake with their two line points, one unit
        /// apart, and the zero time threshold already set.
        /// </summary>
        static HoldButton Button(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<LineRenderer>();
            var line = go.AddComponent<DrawnLine>();
            line.points = new List<Transform> { new GameObject("from").transform, new GameObject("to").transform };
            line.points[1].position = Vector3.right;
            var button = go.AddComponent<HoldButton>();
            button.TimeThreshold = 0f;
            go.SetActive(true);
            return button;
        }

        // Built as the scene holds it: the question and its answer template set before they awake.
        static Panel Build(params (string text, bool correct)[] answers)
        {
            var p = new Panel();
            p.Task = ScriptableObject.CreateInstance<GameTask>();
            p.Task.data = ScriptableObject.CreateInstance<TaskData>();
            p.Task.data.Title = "Which of these is a base?";
            var field = new AnswersField { value = new Answers() };
            field.value.values.AddRange(answers.Select(a => new Answer { text = a.text, isCorrectAnswer = a.correct }));
            p.Task.data.Attributes = Field.Attribute.Answers;
            p.Task.data.Keys = new List<Field.Attribute> { Field.Attribute.Answers };
            p.Task.data.Values = new List<Field> { field };
            // With randomize false the answers keep the given order, so Answer(i) matches the i-th
            // tuple passed to Build.
            p.Task.components.Add(new QuestionSettings { randomize = false });
            p.Task.Init();
            p.Task.Prime();

            var root = new GameObject("Question panel");
            root.SetActive(false);
            var list = new GameObject("Answers");
            list.transform.SetParent(root.transform);
            var template = new GameObject("Answer template");
            template.transform.SetParent(list.transform);
            var toggle = template.AddComponent<Toggle>();
            toggle.graphic = template.AddComponent<Image>();
            template.AddComponent<AnswerUI>().toggle = toggle;
            // The template itself stays inactive; the three answerUIs checked below come from it.
            template.SetActive(false);
            var questionObject = new GameObject("Question");
            questionObject.transform.SetParent(root.transform);
            p.Question = questionObject.AddComponent<QuestionUI>()
                .Set("singleQuestion", true).Set("question", p.Task).Set("answerTemplate", template.GetComponent<AnswerUI>());
            var displayObject = new GameObject("Display");
            displayObject.transform.SetParent(root.transform);
            p.Audio = displayObject.AddComponent<AudioSource>();
            p.Confirm = Button("Confirm");
            p.Continue = Button("Continue");
            // Continue starts hidden; the tests expect it to appear only after grading.
            p.Continue.gameObject.SetActive(false);
            p.Display = displayObject.AddComponent<TaskQuestionDisplay>()
                .Set("questionText", displayObject.AddComponent<TextMeshProUGUI>()).Set("audioSrc", p.Audio)
                .Set("ConfirmButton", p.Confirm).Set("ContinueButton", p.Continue).Set("question", p.Question)
                .Set("CorrectSound", p.Right).Set("IncorrectSound", p.Wrong);
            root.SetActive(true);
            p.Display.Init(p.Task, null);
            p.Task.MakeAvailable();
            EngineLoop.Run(1);
            return p;
        }

        [Fact]
        public void OneTickAtATimeAWrongAnswerIsMarkedAndTheRightOneShownThenContinueCompletesTheTask()
        {
            var p = Build(("Lemon juice", false), ("Soap", true), ("Vinegar", false));
            var settings = p.Task.GetTaskComponent<QuestionSettings>();
            Assert.Equal(3, p.Question.answerUIs.Count);

            // With only one right answer, ticking Lemon juice unticks Soap and leaves Lemon juice
            // as the only recorded answer.
            p.Answer(1).isOn = true;
            p.Answer(0).isOn = true;
            Assert.False(p.Answer(1).isOn);
            Assert.Equal(new[] { "Lemon juice" }, settings.UserAnswers.Select(a => a.text));
            Assert.True(p.Confirm.interactable);

            p.Question.ConfirmSelectedAnswers();
            Assert.True(settings.IsConfirmed);
            Assert.Equal(new[] { "Lemon juice" }, settings.UserAnswers.Select(a => a.text));
            // After grading, the wrong pick stays ticked, the right answer is ticked as well, and
            // Vinegar stays clear. The wrong pick's graphic has no green and the right answer's
            // graphic has no red.
            Assert.True(p.Answer(0).isOn && p.Answer(1).isOn);
            Assert.False(p.Answer(2).isOn);
            Assert.Equal(0f, p.Answer(0).graphic.color.g);
            Assert.Equal(0f, p.Answer(1).graphic.color.r);
            // The toggles lock, Confirm hides and Continue appears, but the task stays incomplete
            // until Continue is pressed.
            Assert.All(p.Question.answerUIs, a => Assert.False(a.toggle.interactable));
            Assert.False(p.Confirm.gameObject.activeSelf);
            Assert.True(p.Continue.gameObject.activeSelf);
            Assert.False(p.Task.Completed);

            // Completion is checked one frame after the zero-threshold button begins its
            // confirmation.
            p.Continue.BeginConfirmation();
            EngineLoop.Run(1);
            Assert.True(p.Task.Completed);
        }

        [Fact]
        public void WithSeveralRightAnswersTicksStayAndShowingThePanelAgainClearsThem()
        {
            var p = Build(("Goggles", true), ("Gloves", true), ("Sandals", false));
            // Two right answers allow several ticks. Ticking both right ones sets UserPassed
            // without any confirm step.
            Assert.True(p.Question.MultiAnswerAllowed);

            p.Answer(0).isOn = true;
            p.Answer(1).isOn = true;
            Assert.True(p.Answer(0).isOn);
            Assert.True(p.Task.GetTaskComponent<QuestionSettings>().UserPassed);

            // Hiding and showing the display again clears every tick.
            p.Display.gameObject.SetActive(false);
            p.Display.gameObject.SetActive(true);
            Assert.False(p.Answer(0).isOn || p.Answer(1).isOn);
        }
    }
}
