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
        static T Child<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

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
            var heard = new List<string>();
            quiz.OnAnswerCorrect += (title, label) => heard.Add("right " + label);
            quiz.OnAnswerIncorrect += (subtitle, so, title, label) => heard.Add("wrong " + label);
            EngineLoop.Run(1);

            Assert.False(quizParent.activeSelf);
            var labels = new[] { first.entry.assignedAnswer.label, second.entry.assignedAnswer.label };
            Assert.Equal(new[] { "Cervix", "Oviduct" }, labels.OrderBy(l => l));

            quiz.OpenQuiz();
            EngineLoop.Run(60);
            Assert.True(quizParent.activeSelf);
            Assert.Equal(1f, quizParent.GetComponent<CanvasGroup>().alpha, 3);
            Assert.Equal(Vector3.one, quizParent.transform.localScale);

            var wrong = first.entry.assignedAnswer.isCorrect ? second : first;
            var right = first.entry.assignedAnswer.isCorrect ? first : second;
            wrong.button.OnPointerDown(null);
            right.button.OnPointerDown(null);
            wrong.button.OnPointerDown(null);
            Assert.Equal(new[] { "wrong Cervix", "right Oviduct" }, heard);

            EngineLoop.Run(60 * 4);
            Assert.True(funFacts.activeSelf);
            Assert.False(quizPage.activeSelf);
        }
    }
}
