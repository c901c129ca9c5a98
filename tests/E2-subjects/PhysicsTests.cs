/*
 * Tests two quantum demos without networking. SuperpositionController starts a particle cloud.
 * Measuring stops the cloud, and shows the final particle at one of the cloud's particle places,
 * or shows nothing if the cloud is empty. Reintegrating hides the particle and plays the cloud
 * again. QuantumTunnelingEnergyManager shifts emission rate between two particle systems in fixed
 * steps when energy is raised or lowered.
 */
using UnityEngine;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: the quantum superposition demo. A cloud of particles collapses, on measurement, to one
    // particle at one of the cloud's places, and goes back into the cloud afterwards.
    public class PhysicsTests : EngineRun
    {
        [Fact]
        public void MeasuringCollapsesTheCloudToOneOfItsParticles()
        {
            var cloud = new GameObject("Cloud").AddComponent<ParticleSystem>();
            // The cloud sits at y = 2, so particle places read back relative to it.
            cloud.transform.position = new Vector3(0f, 2f, 0f);
            var final = new GameObject("Final");
            var controller = new GameObject("Demo").AddComponent<SuperpositionController>();
            controller.superpositionSystem = cloud;
            controller.finalParticle = final;
            EngineLoop.Run(1);
            // The final particle starts hidden after the first frame.
            Assert.False(final.activeSelf);

            controller.StartExperiment();
            Assert.True(cloud.isPlaying);
            var places = new[] { new Vector3(1f, 0f, 0f), new Vector3(0f, 0f, 3f), new Vector3(-2f, 1f, 0f) };
            var particles = new ParticleSystem.Particle[places.Length];
            // The long lifetime keeps the three hand-set particles alive through the measurement.
            for (int i = 0; i < places.Length; i++) particles[i] = new ParticleSystem.Particle { position = places[i], remainingLifetime = 5f };
            cloud.SetParticles(particles, particles.Length);

            controller.MeasureParticle();
            Assert.False(cloud.isPlaying);
            Assert.True(final.activeSelf);
            // Subtracting the cloud's position turns the final particle's world position back into
            // one of the local places, for example (1, 2, 0) into (1, 0, 0).
            Assert.Contains(final.transform.position - new Vector3(0f, 2f, 0f), places);
            // Measuring also leaves the cloud's start lifetime at 1.
            Assert.Equal(1f, cloud.main.startLifetime.constant);

            controller.ReintegrateFinalParticle();
            Assert.False(final.activeSelf);
            Assert.True(cloud.isPlaying);
        }

        [Fact]
        public void MeasuringAnEmptyCloudShowsNoParticle()
        {
            var cloud = new GameObject("Cloud").AddComponent<ParticleSystem>();
            var final = new GameObject("Final");
            var controller = new GameObject("Demo").AddComponent<SuperpositionController>();
            controller.superpositionSystem = cloud;
            controller.finalParticle = final;
            EngineLoop.Run(1);

            controller.StartExperiment();
            controller.MeasureParticle();

            // With no particles to pick from, the final particle stays hidden, yet the cloud still
            // stops.
            Assert.False(final.activeSelf);
            Assert.False(cloud.isPlaying);
        }
    

        // The tunneling demo: lowering the barrier moves energy from one stream to the other, and
        // each stream stops once it has passed its limit (the check comes before the step).
        [Fact]
        public void TunnelingMovesEmissionBetweenTheStreamsUpToTheLimits()
        {
            var through = new GameObject("Through").AddComponent<ParticleSystem>();
            var reflected = new GameObject("Reflected").AddComponent<ParticleSystem>();
            // Starting rates are 2.2 on the through stream and 0.15 on the reflected one.
            var e1 = through.emission; e1.rateOverTime = new ParticleSystem.MinMaxCurve(2.2f);
            var e2 = reflected.emission; e2.rateOverTime = new ParticleSystem.MinMaxCurve(0.15f);
            var manager = new GameObject("Tunnel").AddComponent<QuantumTunnelingEnergyManager>()
                .With("particleSystem1", through).With("particleSystem2", reflected);
            EngineLoop.Run(1);

            manager.IncreaseParticleEnergy();
            // One raise moves the through stream up by 0.5 and the reflected stream down by 0.1:
            // 2.7 and 0.05.
            Assert.Equal(2.7f, through.emission.rateOverTime.constant, 3);
            Assert.Equal(0.05f, reflected.emission.rateOverTime.constant, 3);

            manager.IncreaseParticleEnergy();
            manager.IncreaseParticleEnergy();
            // The second raise gives 3.2 and -0.05. The third changes nothing, because both
            // streams were already past their limits.
            Assert.Equal(3.2f, through.emission.rateOverTime.constant, 3);
            Assert.Equal(-0.05f, reflected.emission.rateOverTime.constant, 3);

            // One lowering undoes a step in both streams, back to 2.7 and 0.05.
            manager.DecreaseParticleEnergy();
            Assert.Equal(2.7f, through.emission.rateOverTime.constant, 3);
            Assert.Equal(0.05f, reflected.emission.rateOverTime.constant, 3);
        }
    }
}
