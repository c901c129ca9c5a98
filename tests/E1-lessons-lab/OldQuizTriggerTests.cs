using System.Collections.Generic;
using OldQuiz;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: the older quizzes, where an answer card is put into a drop zone (QuizTrigger). The
    // stand-in physics reports no overlaps, so the test delivers the trigger calls as the engine would.
    public class OldQuizTriggerTests : EngineRun
    {
        static Collider Card(string name, string answer)
        {
            var card = new GameObject(name);
            if (answer != null) card.AddComponent<QuizAnswer>().answer = answer;
            return card.AddComponent<BoxCollider>();
        }

        [Fact]
        public void ACardInTheZoneIsReportedAndOnlyTheCurrentCardsExitCounts()
        {
            var zone = new GameObject("Drop zone").AddComponent<QuizTrigger>();
            var seen = new List<string>();
            zone.OnAnswerEnter = new UnityEngine.Events.UnityEvent<QuizAnswer>();
            zone.OnAnswerExit = new UnityEngine.Events.UnityEvent<QuizAnswer>();
            zone.OnAnswerEnter.AddListener(a => seen.Add("in " + a.answer));
            zone.OnAnswerExit.AddListener(a => seen.Add("out " + a.answer));
            var acid = Card("Card 1", "Vinegar is an acid");
            var soap = Card("Card 2", "Soap is an acid");
            var pen = Card("Pen", null);

            zone.gameObject.SendMessage("OnTriggerEnter", acid);
            zone.gameObject.SendMessage("OnTriggerEnter", soap);
            zone.gameObject.SendMessage("OnTriggerExit", acid);
            zone.gameObject.SendMessage("OnTriggerExit", soap);
            Assert.Equal(new[] { "in Vinegar is an acid", "in Soap is an acid", "out Soap is an acid" }, seen);

            // Anything else entering keeps the card, so its exit is still reported.
            zone.gameObject.SendMessage("OnTriggerEnter", acid);
            zone.gameObject.SendMessage("OnTriggerEnter", pen);
            zone.gameObject.SendMessage("OnTriggerExit", acid);
            Assert.Equal("out Vinegar is an acid", seen[seen.Count - 1]);
            Assert.Equal(5, seen.Count);
        }
    }
}
