/*
 * Checks the suspect confirmation app. The app is built with the same three names in both
 * dropdowns, the correct victim and killer given by name, and the pages, sounds and buttons it
 * switches. Each test picks dropdown indices, clicks confirm inside the loop and waits until the
 * explanation text is filled in. It then reads the two per-name result labels and checks which of
 * retry and lesson select was turned on.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The forensics case tablet's last app: the investigator names the victim and the killer from
    // the prints; only both right solves the case and opens the lesson select.
    public class ConfirmSuspectsTests : HealthSafetyRun
    {
        /// <summary>
        /// Kept as fields so that Confirm and the assertions reach the same objects MakeApp built.
        /// </summary>
        ConfirmSuspectsApp app;
        TMP_Dropdown victims, killers;
        Button confirm;
        GameObject retry, lessonSelect;
        TextMeshProUGUI explanation, victimLabel, killerLabel;

        void MakeApp()
        {
            var go = Inactive("Confirm Suspects App");
            app = go.AddComponent<ConfirmSuspectsApp>();
            // Option order fixes the indices the tests pass: 0 is Dana Reyes, 1 is Marcus Hill and
            // 2 is Lee Park.
            var names = new List<TMP_Dropdown.OptionData> { new("Dana Reyes"), new("Marcus Hill"), new("Lee Park") };
            victims = Child<TMP_Dropdown>(go, "Victim Dropdown");
            // Each dropdown gets its own list, so setting one's options cannot change the other's.
            victims.options = new List<TMP_Dropdown.OptionData>(names);
            killers = Child<TMP_Dropdown>(go, "Killer Dropdown");
            killers.options = new List<TMP_Dropdown.OptionData>(names);
            confirm = Child<Button>(go, "Confirm");
            // Retry and lesson select both start inactive, so activeSelf shows which one the app
            // turned on.
            retry = new GameObject("Retry");
            retry.SetActive(false);
            lessonSelect = new GameObject("Lesson Select Icon");
            lessonSelect.SetActive(false);
            explanation = Child<TextMeshProUGUI>(go, "Explanation");
            victimLabel = Child<TextMeshProUGUI>(go, "Victim Label");
            killerLabel = Child<TextMeshProUGUI>(go, "Killer Label");
            Set(app, "victimDropdown", victims);
            Set(app, "killerDropdown", killers);
            Set(app, "confirmButton", confirm);
            Set(app, "retryButton", retry);
            Set(app, "lessonSelectDesktopIcon", lessonSelect);
            Set(app, "explanationText", explanation);
            Set(app, "confirmationVictimLabel", victimLabel);
            Set(app, "confirmationKillerLabel", killerLabel);
            Set(app, "selectSuspectsPage", new GameObject("Select Suspects Page"));
            var confirmationPage = new GameObject("Confirmation Page");
            confirmationPage.SetActive(false);
            Set(app, "confirmationPage", confirmationPage);
            Set(app, "audioSource", go.AddComponent<AudioSource>());
            // Both sounds are silent clips of 4410 samples at 44100 Hz, a tenth of a second, so
            // they can play without any asset.
            Set(app, "correctSound", AudioClip.Create("correct", 4410, 1, 44100, false));
            Set(app, "incorrectSound", AudioClip.Create("incorrect", 4410, 1, 44100, false));
            // The correct answers are the first two names in the options.
            Set(app, "correctVictimName", "Dana Reyes");
            Set(app, "correctKillerName", "Marcus Hill");
            go.SetActive(true);
            EngineLoop.Run(1);
        }

        void Confirm(int victim, int killer)
        {
            victims.value = victim;
            killers.value = killer;
            // The click is delivered inside the loop. The wait is capped at 600 frames, ten
            // seconds, which covers the paced reveal of both names.
            OnLoop(() => confirm.OnPointerClick(new PointerEventData(null)));
            // Five dots and a result per name, 0.7 s apart.
            EngineLoop.RunUntil(() => explanation.text != "", 60 * 10);
        }

        [Fact]
        public void NamingTheVictimAndTheKillerSolvesTheCase()
        {
            MakeApp();
            // Indices 0 and 1 are the right victim and killer, so both labels read MATCH with
            // fixed certainties.
            Confirm(0, 1);

            Assert.Equal("Dana Reyes..... <color=green>MATCH (99.93% Certain)", victimLabel.text);
            Assert.Equal("Marcus Hill..... <color=green>MATCH (98.67% Certain)", killerLabel.text);
            Assert.True(lessonSelect.activeSelf);
            Assert.False(retry.activeSelf);
            Assert.StartsWith("<color=blue>Congratulations investigator!", explanation.text);
        }

        [Fact]
        public void OneWrongNameOffersARetryAndKeepsTheCaseOpen()
        {
            MakeApp();
            Confirm(0, 2);

            Assert.Contains("<color=green>MATCH", victimLabel.text);
            Assert.StartsWith("Lee Park..... <color=red>UNLIKELY MATCH (", killerLabel.text);
            // Takes the digits between "(" and "%". For "(27% Certain)" this gives 27; an unlikely
            // match's certainty is expected to fall between 20 and 36.
            var certainty = int.Parse(killerLabel.text.Split('(')[1].Split('%')[0]);
            Assert.InRange(certainty, 20, 36);
            Assert.True(retry.activeSelf);
            Assert.False(lessonSelect.activeSelf);
            Assert.StartsWith("<color=yellow>One of your selections is unlikely", explanation.text);
        }
    }
}
