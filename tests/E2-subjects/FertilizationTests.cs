/*
 * Plays the fertilization quiz and the highlight manager through the engine loop on hand-built
 * scene objects, then checks what a player would see and hear. Entry builds one answer card
 * together with the hover button whose pointer-down is that card's click. The quiz test wires two
 * cards to two answers, records the quiz's right and wrong events and clicks through a whole
 * round. The highlight test raises three scriptable events in turn and watches the arrows, the
 * uterus hand-off event and the alpha of the cervix material. Each test builds its own objects, so
 * nothing carries over between them.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: the fertilization journey's quiz. Each entry gets its own answer; a wrong answer may be
    // tried again, a right one locks the quiz and flies on to the fun facts.
    public class FertilizationTests : EngineRun
    {
        /// <summary>
        /// Every call makes a new GameObject, so each field gets its own component and no two
        /// fields share an object.
        /// </summary>
        static T Child<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        /// <summary>
        /// The button is returned with the entry because the test clicks the button, not the entry;
        /// it is also the entry's only hover element.
        /// </summary>
        static (FertilizationQuizEntry entry, HoverUIEvent button) Entry(string name)
        {
            var button = Child<HoverUIEvent>(name + " button");
            var entry = Child<FertilizationQuizEntry>(name)
                .With("dropShadowImage", Child<Image>(name + " shadow"))
                .With("entryBackgroundImage", Child<Image>(name + " background"))
                .With("hoverAudioSource", Child<AudioSource>(name + " hover"))
                .With("clickAudioSource", Child<AudioSource>(name + " click"))
                .With("label", Child<TextMeshProUGUI>(name + " label"))
                .With("hoverElements", new[] { button });
            return (entry, button);
        }

        [Fact]
        public void WrongAnswerMayBeRetriedAndTheRightOneLeadsToTheFunFacts()
        {
            var first = Entry("First");
            var second = Entry("Second");
            var quizParent = new GameObject("Quiz");
            var quizPage = new GameObject("Quiz page");
            var funFacts = new GameObject("Fun facts");
            // Starts hidden so that the check at the end shows the quiz itself switched the fun
            // facts page on.
            funFacts.SetActive(false);
            var quiz = Child<FertilizationQuiz>("Quiz logic")
                .With("quizParent", quizParent)
                .With("entries", new[] { first.entry, second.entry })
                .With("answers", new List<FertilizationQuizAnswer>
                {
                    new FertilizationQuizAnswer { label = "Oviduct", isCorrect = true },
                    new FertilizationQuizAnswer { label = "Cervix", isCorrect = false }
                })
                .With("quizTitle", "Where does fertilization happen?")
                .With("quizPage", quizPage)
                .With("funFactsPage", funFacts)
                .With("quizOutOfTheWayTransform", new GameObject("Aside").transform)
                .With("funFactHeaderText", Child<TextMeshProUGUI>("Header"))
                .With("funFactBodyText", Child<TextMeshProUGUI>("Body"))
                .With("incorrectAnswerSubtitleSO", ScriptableObject.CreateInstance<FertilizationSubtitleSO>())
                .With("correctAudioSource", Child<AudioSource>("Correct"))
                .With("incorrectAudioSource", Child<AudioSource>("Incorrect"));
            // Records events in the order they fire, so the check below also proves that order and
            // that no extra event was raised.
            var heard = new List<string>();
            quiz.OnAnswerCorrect += (title, label) => heard.Add("right " + label);
            quiz.OnAnswerIncorrect += (subtitle, so, title, label) => heard.Add("wrong " + label);
            // One step lets the quiz set itself up. The assertions below expect the quiz parent
            // hidden and each entry already holding an answer before anything is opened.
            EngineLoop.Run(1);

            Assert.False(quizParent.activeSelf);
            var labels = new[] { first.entry.assignedAnswer.label, second.entry.assignedAnswer.label };
            // The labels are sorted before comparing because the test does not fix which entry
            // gets which answer. It only checks that each answer lands on exactly one entry.
            Assert.Equal(new[] { "Cervix", "Oviduct" }, labels.OrderBy(l => l));

            // Sixty steps give the opening transition time to finish, ending at alpha 1 and unit
            // scale.
            quiz.OpenQuiz();
            EngineLoop.Run(60);
            Assert.True(quizParent.activeSelf);
            Assert.Equal(1f, quizParent.GetComponent<CanvasGroup>().alpha, 3);
            Assert.Equal(Vector3.one, quizParent.transform.localScale);

            // Right and wrong are picked from each entry's assigned answer, since the entry order
            // need not follow the answer list.
            var wrong = first.entry.assignedAnswer.isCorrect ? second : first;
            var right = first.entry.assignedAnswer.isCorrect ? first : second;
            // Wrong, right, wrong. The first click is heard as wrong, the second as right and
            // locks the quiz, and the third is ignored, so exactly two events are recorded.
            wrong.button.OnPointerDown(null);
            right.button.OnPointerDown(null);
            wrong.button.OnPointerDown(null);
            Assert.Equal(new[] { "wrong Cervix", "right Oviduct" }, heard);

            // Two hundred and forty steps let the quiz move aside and the fun facts page take over
            // from the quiz page.
            EngineLoop.Run(60 * 4);
            Assert.True(funFacts.activeSelf);
            Assert.False(quizPage.activeSelf);
        }
    

        // The journey's steps raise scriptable events; the highlight manager shows the oviduct
        // arrows, hands on to the uterus section and fades in the cervix highlight on them.
        [Fact]
        public void ScriptableEventsDriveTheHighlights()
        {
            var begin = ScriptableObject.CreateInstance<ScriptableEvent>();
            var end = ScriptableObject.CreateInstance<ScriptableEvent>();
            var cervix = ScriptableObject.CreateInstance<ScriptableEvent>();
            var arrows = new[] { new GameObject("Left arrow"), new GameObject("Right arrow") };
            var cervixHighlight = new GameObject("Cervix highlight");
            // White has alpha 1, so reading 0 after the first step shows that the manager itself
            // cleared the cervix material's alpha.
            var material = new Material((Shader)null) { color = Color.white };
            var renderer = Child<MeshRenderer>("Cervix mesh");
            renderer.sharedMaterial = material;
            var manager = Child<FertilizationObjectHighlightManager>("Highlights")
                .With("cervixHighlightObject", cervixHighlight)
                .With("cervixHighlightMeshRenderer", renderer)
                .With("cervixHighlightEvent", cervix)
                .With("uterusHighlightObject", new GameObject("Uterus highlight"))
                .With("oviductsBobArrows", arrows)
                .With("beginOviductsArrowEvent", begin)
                .With("endOviductsArrowEvent", end);
            var arrowsShownAtUterus = new List<bool>();
            // Records whether the arrows are still shown when the uterus section begins. The
            // single expected true means this event fires before the arrows are hidden on the end
            // event.
            manager.OnBeginUterusContractSection += () => arrowsShownAtUterus.Add(arrows[0].activeSelf);
            EngineLoop.Run(1);
            Assert.False(arrows[0].activeSelf);
            Assert.False(cervixHighlight.activeSelf);
            Assert.Equal(0f, material.color.a);

            begin.Raise();
            Assert.True(arrows[0].activeSelf && arrows[1].activeSelf);
            end.Raise();
            Assert.Equal(new[] { true }, arrowsShownAtUterus);
            Assert.False(arrows[0].activeSelf || arrows[1].activeSelf);

            // After thirty steps the alpha is between 0.3 and 0.7, so the fade is under way:
            // neither instant nor finished.
            cervix.Raise();
            Assert.True(cervixHighlight.activeSelf);
            EngineLoop.Run(30);
            Assert.InRange(material.color.a, 0.3f, 0.7f);
        }
    }
}
