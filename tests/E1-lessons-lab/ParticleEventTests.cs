/*
 * Exercises ParticleEventDispatcher and the dashboard that watches dispatchers. Emit places
 * particles on a system with SetParticles, and the engine loop is then stepped frame by frame so
 * the dispatcher can compare each frame's particles and raise birth, time-lived and death events.
 * Dashboard builds a UI hierarchy whose controls carry the names DashboardManager looks them up
 * by. The last test binds a dropdown to the dispatchers, picks one, and drives pause through the
 * button's click event.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ValriFen.Participle;
using ValriFen.Participle.Examples;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: particle events. The stand-in simulates no particles; the test puts on the system the
    // particles the engine would have emitted, and the dispatcher reads them each frame.
    public class ParticleEventTests : EngineRun
    {
        /// <summary>
        /// Each call replaces the whole particle set with count particles, each with 5 of lifetime
        /// left and spaced along x. A later call with fewer particles drops the rest, and the
        /// dispatcher sees that as deaths.
        /// </summary>
        static void Emit(ParticleSystem system, int count)
        {
            var particles = new ParticleSystem.Particle[count];
            for (int i = 0; i < count; i++) particles[i] = new ParticleSystem.Particle { position = new Vector3(i, 0f, 0f), remainingLifetime = 5f };
            system.SetParticles(particles, count);
        }

        [Fact]
        public void DispatcherRaisesBirthTimeLivedAndDeathEventsForEachParticle()
        {
            var go = new GameObject("Bubbles");
            var system = go.AddComponent<ParticleSystem>();
            var dispatcher = go.AddComponent<ParticleEventDispatcher>();
            var seen = new List<string>();
            // Particle IDs start at 1 in birth order, as the expected strings show.
            dispatcher.birthEvent.AddListener(info => seen.Add("born " + info.particleID));
            dispatcher.deathEvent.AddListener(info => seen.Add("died " + info.particleID));
            dispatcher.AddGlobalTimeLivedOneShot(0.05f, 0.5f, info => seen.Add("half a second " + info.particleID), "pop", false);

            Emit(system, 2);
            EngineLoop.Run(1);
            // One frame is enough for both births to be raised, in index order.
            Assert.Equal(new[] { "born 1", "born 2" }, seen);
            Assert.Equal(2, dispatcher.GetNumParticlesAlive());

            EngineLoop.Run(40);
            // After 40 more frames both particles have lived past 0.5, and each one-shot fires
            // once.
            Assert.Equal(new[] { "born 1", "born 2", "half a second 1", "half a second 2" }, seen);

            // Replacing the set with a single particle keeps the one at index 0, so only particle
            // 2 dies.
            Emit(system, 1);
            EngineLoop.Run(1);
            Assert.Equal("died 2", seen[seen.Count - 1]);
            Assert.Equal(1, dispatcher.GetNumParticlesAlive());
            Assert.Equal(1, dispatcher.GetNumParticlesDeceased());
        }

        // An EH_ handler edits the particle it is raised for; the dispatcher pushes the edit back
        // to the system unless the array update is off.
        [Theory]
        [InlineData(true, 0f)]
        [InlineData(false, 5f)]
        public void KillHandlerEndsTheParticleOnlyWhenTheArrayIsWrittenBack(bool writeBack, float lifetimeLeft)
        {
            var go = new GameObject("Sparks");
            var system = go.AddComponent<ParticleSystem>();
            var dispatcher = go.AddComponent<ParticleEventDispatcher>();
            var killer = go.AddComponent<EH_KillParticle>();
            // Write-back is set before the handler is added and before any particle exists.
            dispatcher.SetParticleArrayUpdate(writeBack);
            // Fires once at 0.2 of life, and KillParticle edits the particle the event is raised
            // for.
            dispatcher.AddGlobalTimeLivedOneShot(0.05f, 0.2f, killer.KillParticle, "burn out", false);

            Emit(system, 1);
            EngineLoop.Run(20);
            var particles = new ParticleSystem.Particle[1];
            Assert.Equal(1, system.GetParticles(particles));
            // With write-back on, the edit reaches the system and the lifetime left is 0; with it
            // off, the system still holds the 5 that Emit set.
            Assert.Equal(lifetimeLeft, particles[0].remainingLifetime);
        }
    
        // The dashboard canvas as the scene holds it: its controls are found by name.
        static void Dashboard()
        {
            var panel = new GameObject("Participle Dashboard");
            // Each control sits under its own "<name> row" object, and a button's Text sits under
            // a row inside that button.
            GameObject Control(string name, GameObject parent = null)
            {
                var row = new GameObject(name + " row");
                row.transform.SetParent((parent ?? panel).transform);
                var go = new GameObject(name);
                go.transform.SetParent(row.transform);
                return go;
            }
            foreach (var name in new[] { "Pause", "Play" })
            {
                var button = Control("Button - " + name);
                button.AddComponent<Button>();
                button.AddComponent<Animator>();
                Control("Text - " + name, button).AddComponent<Text>();
            }
            foreach (var name in new[] { "Num Living Value", "Num Deceased Value", "Num Dispatch Disabled Value", "Time Lived Value", "Distance Traveled Value",
                         "Trigger Type Value", "Trigger Mode Value", "Target Label", "Target Value", "Target Transform Label", "Target Transform Value", "Delta Label",
                         "Delta Value", "Trigger Limit Value", "Tolerance Value", "Num Times Triggered Value", "Next Trigger Label", "Next Trigger Value",
                         "Num Event Handlers Value", "Ticks In Handlers Value" })
                Control("Text - " + name).AddComponent<Text>();
            Control("Toggle - Dispatch Events").AddComponent<Toggle>();
            Control("Dropdown - Particle ID").AddComponent<DashboardDropdown>();
            Control("Dropdown - Trigger Monitor").AddComponent<DashboardDropdown>();
            Control("Content - Trigger Monitor");
        }

        [Fact]
        public void TheDashboardListsTheDispatchersAndShowsThePickedOnesCountsAndPauseState()
        {
            Dashboard();
            var systems = new[] { "Bubbles", "Sparks" }.Select(n => new GameObject(n).AddComponent<ParticleSystem>()).ToArray();
            foreach (var system in systems) system.gameObject.AddComponent<ParticleEventDispatcher>();
            var manager = new GameObject("Dashboard manager");
            // The manager stays inactive until the dropdown and the data panel are its children,
            // so DashboardManager can find them once it is activated.
            manager.SetActive(false);
            var dropdown = new GameObject("Dropdown - Dispatcher").AddComponent<DashboardDropdown>();
            dropdown.transform.SetParent(manager.transform);
            var data = new GameObject("Panel - Dashboard Data");
            data.transform.SetParent(manager.transform);
            manager.AddComponent<DashboardManager>();
            manager.SetActive(true);
            EngineLoop.Run(1);
            // "none" comes first, then each dispatcher as a three-digit index followed by its
            // object's name, in creation order.
            Assert.Equal(new[] { "none", "000 Bubbles", "001 Sparks" }, dropdown.options.Select(o => o.text));
            // The data panel stays hidden while "none" is picked.
            Assert.False(data.activeSelf);

            // Index 2 picks "Sparks", whose three particles the count field shows after two
            // frames.
            dropdown.value = 2;
            Emit(systems[1], 3);
            EngineLoop.Run(2);
            Assert.True(data.activeSelf);
            Text Field(string name) => GameObject.Find(name).GetComponent<Text>();
            Assert.Equal("3", Field("Text - Num Living Value").text);
            Assert.Equal("Playing", Field("Text - Play").text);

            // Invoking onClick directly runs the pause handler without any UI input.
            GameObject.Find("Button - Pause").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Paused", Field("Text - Pause").text);
            Assert.False(systems[1].isPlaying);

            // Going back to "none" hides the panel at once, without stepping a frame.
            dropdown.value = 0;
            Assert.False(data.activeSelf);
        }
}
}
