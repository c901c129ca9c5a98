using UnityEngine;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: the agriculture hub's lesson portals, prepared for the demo or the full edition.
    public class AgricultureTests : EngineRun
    {
        static AgriculturePortal Portal(string name)
        {
            var portal = Scene.Make<AgriculturePortal>(name);
            portal.portalBehavior = Scene.Object(name + " portal");
            portal.comingSoon = Scene.Object(name + " coming soon", false);
            portal.availableInFull = Scene.Object(name + " available in full", false);
            return portal;
        }

        static AgricultureToggleLessons Hub(out AgriculturePortal[] portals)
        {
            string[] names = { "PPE", "HandTools", "Livestock", "Tractor", "SimpleMachines", "Soil", "Hazards" };
            portals = new AgriculturePortal[names.Length];
            var hub = Scene.Make<AgricultureToggleLessons>("Agriculture hub");
            for (int i = 0; i < names.Length; i++)
            {
                portals[i] = Portal(names[i]);
                hub.Set("portal" + names[i], portals[i]);
            }
            // As the scene sets them: the demo opens PPE only; the full edition opens all but Soil.
            hub.Set("demoPPEIsActive", true);
            foreach (var n in names) if (n != "Soil") hub.Set("full" + n + "IsActive", true);
            return hub;
        }

        [Fact]
        public void DemoEditionOpensOnlyItsLessonsAndShowsTheRestAsAvailableInTheFullEdition()
        {
            var hub = Hub(out var portals);
            hub.PrepareDemoVersion();

            Assert.True(portals[0].portalBehavior.activeSelf);
            Assert.False(portals[0].availableInFull.activeSelf);
            for (int i = 1; i < portals.Length; i++)
            {
                Assert.False(portals[i].portalBehavior.activeSelf);
                Assert.True(portals[i].availableInFull.activeSelf);
                Assert.False(portals[i].comingSoon.activeSelf);
            }
        }

        [Fact]
        public void FullEditionShowsALessonNotYetReleasedAsComingSoon()
        {
            var hub = Hub(out var portals);
            hub.PrepareDemoVersion();
            hub.PrepareFullVersion();

            var soil = portals[5];
            Assert.False(soil.portalBehavior.activeSelf);
            Assert.True(soil.comingSoon.activeSelf);
            Assert.False(soil.availableInFull.activeSelf);
            Assert.True(portals[3].portalBehavior.activeSelf);
            Assert.False(portals[3].availableInFull.activeSelf);
        }
    }
}
