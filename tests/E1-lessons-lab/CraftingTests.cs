/*
 * Drives a CraftingStation with recipes built in code. Station creates the report log, an inactive
 * indicator object and an inactive station, sets the station's private recipe, indicator and
 * receiver lists, and only then activates it and runs two frames. Add feeds tags through
 * TryRecipeViaCode and runs one frame. onStep and onRecipe calls are recorded in order, which
 * shows the step each call advanced, when a recipe completed and what the DISABLE, RESET and
 * REVERT completion actions leave behind.
 */
using System.Collections.Generic;
using BrabeMex.Crafting;
using BrabeMex.Misc.Tags;
using BrabeMex.Startup;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: crafting on a station. Each step of a recipe is done by what is added (tags), toggles
    // its indicators and logs; the last step completes the recipe and its completion action runs.
    public class CraftingTests : EngineRun
    {
        /// <summary>
        /// A step is done by the given tags, toggles the indicator keys it lists, creates nothing,
        /// and logs its report message. Passing null leaves indicators and message unset.
        /// </summary>
        static CraftingRecipe.CraftingStep Step(string report, string[] indicators, params string[] tags) => new CraftingRecipe.CraftingStep
        {
            tags = tags, indicatorList = indicators, thingsToCreate = new GameObject[0], labReportMessageOnStep = report
        };

        static CraftingRecipe Recipe(string name, CraftingRecipe.CompletionActions action, params CraftingRecipe.CraftingStep[] steps)
        {
            var recipe = ScriptableObject.CreateInstance<CraftingRecipe>();
            recipe.name = name; recipe.completionAction = action; recipe.steps = steps;
            return recipe;
        }

        (CraftingStation station, GameObject bubbles, List<string> log, List<string> events) Station(params CraftingRecipe[] recipes)
        {
            Scene.Room();
            new GameObject("Account").AddComponent<VXRAccount>();
            var log = (List<string>)new GameObject("Lab report").AddComponent<LabReport>().Get("actionLog");
            var bubbles = new GameObject("Bubbles");
            bubbles.SetActive(false);
            var go = new GameObject("Beaker station");
            // The station stays inactive until its private lists are set, so it starts with them
            // in place.
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = 12;
            go.AddComponent<Tags>();
            // One indicator keyed "bubbles" drives the bubbles object, which starts inactive.
            var indicator = new CraftingStation.Indicator
            {
                key = "bubbles", value = bubbles,
                onIndicatorToggle = new UnityEvent<GameObject>(), onIndicatorToggleOff = new UnityEvent<GameObject>()
            };
            var station = go.AddComponent<CraftingStation>()
                .Set("globalRecipes", new List<CraftingRecipe>()).Set("craftableRecipes", new List<CraftingRecipe>(recipes))
                .Set("indicators", new List<CraftingStation.Indicator> { indicator }).Set("customReceivers", new GameObject[0]);
            var events = new List<string>();
            station.onStep.AddListener(() => events.Add("step"));
            station.onRecipe.AddListener(() => events.Add("recipe"));
            go.SetActive(true);
            EngineLoop.Run(2);
            return (station, bubbles, log, events);
        }

        void Add(CraftingStation station, params string[] tags) { station.TryRecipeViaCode(tags); EngineLoop.Run(1); }

        [Fact]
        public void StepsFollowTheRecipeAndTheLastOneCompletesItAndDisablesTheStation()
        {
            var (station, bubbles, log, events) = Station(Recipe("Boil", CraftingRecipe.CompletionActions.DISABLE,
                Step("Added the acid", new[] { "bubbles" }, "acid"), Step("Heated the acid", new string[0], "heat")));

            // Heat first does not match the first step of "Boil", so no event is recorded.
            Add(station, "heat");
            Assert.Empty(events);
            // Acid matches step one, which toggles the bubbles indicator on.
            Add(station, "acid");
            Assert.True(bubbles.activeSelf);
            // Heat now completes "Boil". DISABLE turns the station off, so the acid added after it
            // produces no further event.
            Add(station, "heat");
            Add(station, "acid");

            Assert.Equal(new[] { "step", "recipe" }, events);
            Assert.False(station.enabled);
            Assert.Contains(log, l => l.Contains("Added the acid"));
            Assert.Contains(log, l => l.Contains("Heated the acid"));

            // Reset turns the station back on and the bubbles indicator off.
            station.Reset();
            Assert.True(station.enabled);
            Assert.False(bubbles.activeSelf);
        }

        [Fact]
        public void AMatchDropsTheRecipesThatDidNotMatchAndANotTagNeedsTheTagAbsent()
        {
            var (station, _, _, events) = Station(
                Recipe("Dissolve", CraftingRecipe.CompletionActions.RESET, Step(null, null, "salt"), Step(null, null, "!stirred")),
                Recipe("Neutralise", CraftingRecipe.CompletionActions.RESET, Step(null, null, "base"), Step(null, null, "acid")));

            // Salt advances "Dissolve" and drops "Neutralise", whose first step it did not match.
            Add(station, "salt");
            // "Neutralise" is already dropped, and "stirred" fails the "!stirred" step, so this
            // add records nothing.
            Add(station, "base", "stirred");
            Assert.Equal(new[] { "step" }, events);

            // Water has no "stirred" tag, so "Dissolve" completes.
            Add(station, "water");
            Assert.Equal(new[] { "step", "recipe" }, events);
            // RESET puts every recipe back, so the dropped one can start again.
            Add(station, "base");
            Assert.Equal(new[] { "step", "recipe", "step" }, events);
        }

        [Fact]
        public void ARecipeThatCompletedBesideAnotherDoesNotStopTheStationsNextUse()
        {
            var (station, _, _, events) = Station(
                Recipe("Swirl", CraftingRecipe.CompletionActions.REVERT, Step(null, null, "acid")),
                Recipe("Fizz", CraftingRecipe.CompletionActions.RESET, Step(null, null, "acid")));

            // Both recipes complete on the acid; only the first one's completion action runs.
            Add(station, "acid");
            Add(station, "acid");
            // Each acid records a step and no recipe event, and the second acid is still taken
            // after the first completion.
            Assert.Equal(new[] { "step", "step" }, events);
        }
    }
}
