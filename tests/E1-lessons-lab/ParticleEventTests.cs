using System.Collections.Generic;
using UnityEngine;
using ValriFen.Participle;
using ValriFen.Participle.Examples;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: particle events. The stand-in simulates no particles; the test puts on the system the
    // particles the engine would have emitted, and the dispatcher reads them each frame.
    public class ParticleEventTests : EngineRun
    {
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
            dispatcher.birthEvent.AddListener(info => seen.Add("born " + info.particleID));
            dispatcher.deathEvent.AddListener(info => seen.Add("died " + info.particleID));
            dispatcher.AddGlobalTimeLivedOneShot(0.05f, 0.5f, info => seen.Add("half a second " + info.particleID), "pop", false);

            Emit(system, 2);
            EngineLoop.Run(1);
            Assert.Equal(new[] { "born 1", "born 2" }, seen);
            Assert.Equal(2, dispatcher.GetNumParticlesAlive());

            EngineLoop.Run(40);
            Assert.Equal(new[] { "born 1", "born 2", "half a second 1", "half a second 2" }, seen);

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
            dispatcher.SetParticleArrayUpdate(writeBack);
            dispatcher.AddGlobalTimeLivedOneShot(0.05f, 0.2f, killer.KillParticle, "burn out", false);

            Emit(system, 1);
            EngineLoop.Run(20);
            var particles = new ParticleSystem.Particle[1];
            Assert.Equal(1, system.GetParticles(particles));
            Assert.Equal(lifetimeLeft, particles[0].remainingLifetime);
        }
    }
}
