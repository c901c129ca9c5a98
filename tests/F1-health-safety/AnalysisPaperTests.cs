/*
 * Builds a fingerprint analysis paper by hand, with one print on each half, a timer, a spray
 * progress bar and fields assigned through Set. It sprays one print with a mix of liquids while
 * counting the fully-sprayed and second-timer events. It then takes the paper through grab, second
 * timer and third timer until the ReadyToBeSteamed tag appears. The paper starts white, so the
 * darkening after one counted spray can be read from the material's red channel.
 */
using Autohand;
using TMPro;
using UnityEngine;
using Xunit;
using Tags = BrabeMex.Misc.Tags.Tags;

namespace Program.Tests.F1HealthSafety
{
    // Developing prints on paper: ninhydrin or DFO sprays fill the progress bar and darken the
    // paper, other liquids don't count; a fully sprayed paper gives its unsprayed prints the
    // paper's chemical (DFO if any hit was DFO). After the hood's second timer, picking the paper
    // up starts the third timer, and when that runs out the paper is ready to be steamed.
    public class AnalysisPaperTests : HealthSafetyRun
    {
        [Fact]
        public void SprayingDevelopsThePrintsAndTheTimedPaperIsReadyToSteam()
        {
            var go = Inactive("Analysis Paper");
            go.AddComponent<Rigidbody>();
            var grab = go.AddComponent<Grabbable>();
            var tags = go.AddComponent<Tags>();
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.material = new Material((Shader)null) { color = Color.white };
            var paper = go.AddComponent<FingerprintAnalysisPaper>();
            var top = Child<Transform>(go, "Top Half").gameObject;
            var bottom = Child<Transform>(go, "Bottom Half").gameObject;
            var prints = new SprayableSurface[2];
            // Print 0 goes on the top half and print 1 on the bottom half. Print 1 is never
            // sprayed directly.
            for (int i = 0; i < 2; i++)
            {
                var print = Inactive("Print " + i, (i == 0 ? top : bottom).transform);
                print.AddComponent<Tags>();
                prints[i] = print.AddComponent<SprayableSurface>();
                print.AddComponent<SprayableFingerprintSurface>();
            }
            var timerGo = Inactive("Timer", go.transform);
            var timer = timerGo.AddComponent<FastTimeUI>();
            Set(timer, "timerHand", new GameObject("Hand"));
            Set(timer, "imagesParent", new GameObject("Images"));
            Set(timer, "displayText", Child<TextMeshProUGUI>(timerGo, "Display"));
            Set(timer, "timerTickAudioSource", timerGo.AddComponent<AudioSource>());
            Set(timer, "timerDingAudioSource", Child<AudioSource>(timerGo, "Ding"));
            var progress = new GameObject("Spray Progress");
            // Three counted sprays fill the bar, so each counted spray is a third, shown as 33%.
            Set(paper, "totalSprayRequiredCount", 3f);
            Set(paper, "sprayParticle", Child<ParticleSystem>(go, "Mist"));
            Set(paper, "sprayProgressParentObject", progress);
            Set(paper, "sprayProgressBackgroundTransform", Child<Transform>(progress, "Bar"));
            Set(paper, "sprayProgressText", Child<TextMeshProUGUI>(progress, "Progress"));
            Set(paper, "timeUI", timer);
            // Both timers last one second, so each 70-frame wait at 60 frames a second outlasts
            // them.
            Set(paper, "secondTimerDurationInSeconds", 1f);
            Set(paper, "thirdTimerDurationInSeconds", 1f);
            Set(paper, "paperMeshRenderer", renderer);
            Set(paper, "fingerprintsTopHalf", top);
            Set(paper, "fingerprintsBottomHalf", bottom);
            Set(paper, "waxyPrintPad", Inactive("Wax Pad").AddComponent<WaxyPrintPad>());
            Set(paper, "clothespinsTrigger", Child<TriggerDelegateObject>(go, "Pins"));
            Set(paper, "tagsComponent", tags);
            Set(paper, "paperLerpSpeed", 5f);
            Set(paper, "taskCompleteAudioSource", go.AddComponent<AudioSource>());
            int fullySprayed = 0, secondTimerDone = 0;
            paper.onFullySprayed += () => fullySprayed++;
            paper.onSecondTimerComplete += () => secondTimerDone++;
            go.SetActive(true);
            EngineLoop.Run(1);
            // Before any spray, the progress bar and the timer are both hidden.
            Assert.False(progress.activeSelf);
            Assert.False(timerGo.activeSelf);

            // Ninhydrin counts and isopropanol does not, so the bar shows 1 of 3 and the paper
            // dims to 0.95 red.
            prints[0].RecieveSpray(SpritzerLiquidType.Ninhydrin);
            prints[0].RecieveSpray(SpritzerLiquidType.Isopropanol_Alcohol);
            EngineLoop.Run(60);
            Assert.True(progress.activeSelf);
            Assert.Equal("Spray Progress: 33%", Get<TextMeshProUGUI>(paper, "sprayProgressText").text);
            Assert.Equal(0.95f, renderer.material.color.r, 2);
            // The DFO spray is the second counted spray, so the paper is still not full. The
            // ninhydrin after it completes the three.
            prints[0].RecieveSpray(SpritzerLiquidType.DFO);
            Assert.False(paper.isFullySprayed);
            prints[0].RecieveSpray(SpritzerLiquidType.Ninhydrin);
            Assert.True(paper.isFullySprayed);
            Assert.Equal(1, fullySprayed);
            Assert.False(progress.activeSelf);
            // Print 1 was never sprayed but receives DFO, because one of the paper's counted hits
            // was DFO.
            Assert.Equal(SpritzerLiquidType.DFO, prints[1].currentRecievedLiquid);

            // Picked up before the hood's timer has run: not ready yet.
            var hand = MakeHand();
            // Picking the paper up and putting it down before the second timer starts does not
            // start the third timer.
            hand.TryGrab(grab);
            hand.Release();
            paper.StartSecondTimer();
            EngineLoop.Run(70);
            Assert.Equal(1, secondTimerDone);
            Assert.False(tags.IsTaggedAs("ReadyToBeSteamed"));
            // A grab after the second timer has finished starts the third timer. The tag appears
            // only once that timer runs out, 70 frames later.
            hand.TryGrab(grab);
            Assert.False(tags.IsTaggedAs("ReadyToBeSteamed"));
            EngineLoop.Run(70);
            Assert.True(tags.IsTaggedAs("ReadyToBeSteamed"));
        }
    }
}
