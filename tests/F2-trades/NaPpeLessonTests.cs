using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: the NA PPE lesson: wash the hands 20 s with soap, dry them, dress the mannequin, then bin
    // each item in the removal order, goggles first, until the lesson is complete.
    public class NaPpeLessonTests : EngineRun
    {
        [Fact]
        public void LessonRunsFromWashingTheHandsToTheLastDisposal()
        {
            var text = Scene.Make<TextMeshProUGUI>("Lesson text");
            var sink = Scene.Make<SinkHapticsOld>("Sink").Set("timerText", Scene.Make<TextMeshProUGUI>("Timer"));
            var towels = Scene.Make<PaperTowels_TriggerEvent>("Paper towels");
            var hamper = Scene.Make<HamperTrigger>("Hamper");
            var lesson = Scene.Make<NA_PPE_Lesson>("Lesson").Set("lessonText", text)
                .Set("successAudioClip", Scene.Make<AudioSource>("Success")).Set("sinkHaptics", sink)
                .Set("paperTowelsTrigger", towels).Set("hamperTrigger", hamper);
            var hand = Scene.Make<BoxCollider>("Hand");
            hand.tag = "Hand";
            EngineLoop.Run(1);

            sink.SetHasSoap();
            sink.SendMessage("OnTriggerStay", hand);
            EngineLoop.Run(60 * 21);
            Assert.Equal("Dry your hands with a paper towel.", text.text);
            sink.SendMessage("OnTriggerExit", hand);
            towels.SendMessage("OnTriggerEnter", hand);

            lesson.ShirtTrigger();
            lesson.PantsTrigger();
            lesson.ShoesTrigger();
            lesson.GlovesTrigger();
            lesson.MaskTrigger();
            lesson.GogglesTrigger();
            foreach (var item in new[] { "Goggles", "Mask", "Bottoms", "T-shirt_and_cap", "Shoes", "Glove_LeftHand" })
                hamper.SendMessage("OnTriggerEnter", Scene.Make<BoxCollider>(item));
            Assert.Equal("Congratulations! You've completed the lesson.", text.text);
        }
    }
}
