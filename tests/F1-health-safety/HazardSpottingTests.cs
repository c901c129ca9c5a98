using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // Fire hazard spotting: each object picked in the room joins the list on the results page
    // (taking one off the list puts the object back), and submitting scores the picks.
    public class HazardSpottingTests : HealthSafetyRun
    {
        static FSRaycastable Hazard(string name, bool real)
        {
            var go = Inactive(name);
            go.AddComponent<BoxCollider>();
            var hazard = go.AddComponent<FSRaycastable>();
            Set(hazard, "particleSys", Child<ParticleSystem>(go, "Sparkle"));
            Set(hazard, "selectedAudioSource", Child<AudioSource>(go, "Ding"));
            hazard.scriptableObject = ScriptableObject.CreateInstance<FSRaycastableSO>();
            hazard.scriptableObject.name = name;
            hazard.scriptableObject.correctFireHazard = real;
            go.SetActive(true);
            return hazard;
        }

        [Fact]
        public void PickedHazardsAreListedAndFourRightOnesPass()
        {
            var hazards = new List<FSRaycastable>();
            foreach (var name in new[] { "Heater", "Candle", "Frayed Cord", "Overloaded Socket" }) hazards.Add(Hazard(name, true));
            var vase = Hazard("Vase", false);
            hazards.Add(vase);

            var uiGo = Inactive("Results Page");
            var ui = uiGo.AddComponent<FSActivityOneUI>();
            var entries = new List<FSRaycastableUIEntry>();
            for (int i = 0; i < 5; i++)
            {
                var entryGo = Inactive("Entry " + i, uiGo.transform);
                var entry = entryGo.AddComponent<FSRaycastableUIEntry>();
                Set(entry, "removeButton", Child<Button>(entryGo, "Remove"));
                Set(entry, "icon", Child<Image>(entryGo, "Icon"));
                Set(entry, "background", Child<Image>(entryGo, "Background"));
                Set(entry, "label", Child<TextMeshProUGUI>(entryGo, "Label"));
                entries.Add(entry);
            }
            Set(ui, "entries", entries);
            Set(ui, "entriesParent", uiGo.transform);
            var explainer = Child<TextMeshProUGUI>(uiGo, "Explainer");
            Set(ui, "scoreExplainer", explainer.gameObject);
            Set(ui, "scoreExplainerText", explainer);
            Set(ui, "score", Child<TextMeshProUGUI>(uiGo, "Score"));
            Set(ui, "entryDiscardAudioSource", uiGo.AddComponent<AudioSource>());
            var continueButton = Child<Button>(uiGo, "Continue");
            Set(ui, "submitButton", Child<Button>(uiGo, "Submit"));
            Set(ui, "continueButton", continueButton);
            Set(ui, "noEntriesYetText", new GameObject("No Entries Yet"));
            var go = Inactive("Hazards");
            var manager = go.AddComponent<FSRaycastablesManager>();
            var raycaster = Inactive("Raycaster").AddComponent<RaycastFireSafetyObj>();
            Set(raycaster, "rightRaycastSpriteObj", new GameObject("Ray Sprite"));
            Set(manager, "raycaster", raycaster);
            Set(manager, "activityUI", ui);
            Set(manager, "allFireHazards", hazards);
            Set(ui, "raycastablesManager", manager);
            go.SetActive(true);
            uiGo.SetActive(true);
            EngineLoop.Run(1);
            manager.StartActivity();
            Assert.All(hazards, h => Assert.True(h.GetComponent<Collider>().enabled));

            foreach (var hazard in hazards) hazard.SelectObject();
            EngineLoop.Run(1);
            Assert.All(hazards, h => Assert.False(h.gameObject.activeSelf));
            var vaseEntry = entries.Find(e => e.raycastableSO == vase.scriptableObject);
            vaseEntry.GetComponentInChildren<Button>().onClick.Invoke();
            Assert.True(vase.gameObject.activeSelf);
            Assert.False(vaseEntry.gameObject.activeSelf);

            ui.Submit();
            Assert.True(continueButton.gameObject.activeSelf);
            Assert.All(entries.FindAll(e => e.IsInitialized), e => Assert.Equal(85f / 255f, Get<Image>(e, "background").color.r, 3));
            Assert.Equal(4, entries.FindAll(e => e.IsInitialized).Count);
        }
    }
}
