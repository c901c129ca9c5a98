/*
 * Checks how TractorScoring counts deductions. Pre-operation checks give a point for each item
 * left wrong or unanswered, a wrong mount or dismount adds one, and each driving error adds its
 * own weight. The score is shown on the UI text, and driving errors are grouped in the log by
 * their translation key. The tests follow a mistake count through Mount, driving errors, Dismount,
 * ResetScore and a second Mount.
 */
using System.Collections.Generic;
using ElleNix.PelraTec;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Rule: the tractor score counts deductions: pre-operation checks and mounting mistakes, then driving errors.
    public class TractorScoringTests : EngineRun
    {
        /// <summary>
        /// Builds a checkbox with two answer keys and a tick image; with an empty question key it
        /// is the plain kind that OnClick ticks directly.
        /// </summary>
        static PreOpItemCheck Check(string nameKey, string questionKey)
        {
            var check = Scene.Make<PreOpItemCheck>(nameKey);
            check.nameKey = nameKey;
            check.questionKey = questionKey;
            check.answerKeys = new List<string> { "yes", "no" };
            return check.Set("checkImage", Scene.Make<Image>(nameKey + " tick"));
        }

        [Fact]
        public void MistakesAddUpAndResetClearsOnlyDrivingErrorsWhileMountRecountsThePreOpChecks()
        {
            new GameObject("Lab report").AddComponent<LabReport>();

            var tires = Check("tires", "");
            var oil = Check("oil", "oil_question");
            var belt = Check("belt", "belt_question");
            var walkAround = Scene.Object("Walk-around", false);
            walkAround.AddComponent<PreOpItem>().Set("checkboxes", new List<PreOpItemCheck> { tires, oil, belt });
            walkAround.SetActive(true);

            // The score board is inactive while its score text, log parent and row prefab are set.
            var uiObject = Scene.Object("Score board", false);
            var ui = uiObject.AddComponent<TractorScoringUI>();
            var score = Scene.Make<TextMeshProUGUI>("Score");
            var row = Scene.Make<TractorScoringLogItem>("Log row").Set("Text", Scene.Make<TextMeshProUGUI>("Row text"));
            ui.Set("ScoreText", score).Set("Log", Scene.Object("Log")).Set("LogItemPrefab", row);
            uiObject.SetActive(true);
            var scoring = Scene.Make<TractorScoring>("Scoring")
                .Set("preOpItems", new List<PreOpItem> { walkAround.GetComponent<PreOpItem>() }).Set("ui", ui);

            tires.OnClick();              // a plain check is ticked as right
            oil.UserSubmitAnswer(1);      // wrong answer; the belt question is skipped
            scoring.Mount(false);
            // Tires are right (0), oil is wrong (1), the belt is unanswered (1) and the mount is
            // wrong (1): 3.
            Assert.Equal("3", score.text);

            var cone = new VXRLTranslation("cysavo_tractor_hit_cone");
            // Two cone hits of weight 2 each bring 3 to 7; the two translations are separate
            // objects with the same key, yet they share one log row counted twice.
            scoring.AddDrivingError(2, cone);
            scoring.AddDrivingError(2, new VXRLTranslation("cysavo_tractor_hit_cone"));
            Assert.Equal("7", score.text);
            Assert.Equal(2, ui.GetItems()[cone]);

            scoring.Dismount(false);      // counted and shown at once
            // A wrong dismount adds 1 at once: 8.
            Assert.Equal("8", score.text);
            scoring.ResetScore();
            // Reset removes the 4 points of driving errors and keeps the pre-operation 2, the
            // mount 1 and the dismount 1: 4.
            Assert.Equal("4", score.text);

            scoring.Mount();              // the wrong dismount stays counted
            // Mount recounts the pre-operation checks (2) and, called with no argument, adds no
            // mount mistake; the dismount's 1 stays: 3.
            Assert.Equal("3", score.text);
        }

        [Fact]
        public void WalkAroundWithEveryCheckAnsweredHasNoPointsLeft()
        {
            var tires = Check("tires", "");
            var oil = Check("oil", "oil_question");
            var walkAround = Scene.Make<PreOpItem>("Walk-around").Set("checkboxes", new List<PreOpItemCheck> { tires, oil });

            tires.OnClick();
            // With tires ticked, only the unanswered oil check is left: 1 point.
            Assert.Equal(1, walkAround.getPoints());
            oil.UserSubmitAnswer(0);      // answered through the popup
            // The right answer, 0, clears the last point.
            Assert.Equal(0, walkAround.getPoints());
        }
    }
}
