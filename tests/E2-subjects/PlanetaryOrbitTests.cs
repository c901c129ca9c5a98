using UnityEngine;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: orbiting planets. A planet goes round its star once per orbital period, at the same
    // distance, while it spins on its own axis.
    public class PlanetaryOrbitTests : EngineRun
    {
        [Fact]
        public void PlanetGoesRoundItsStarOncePerPeriod()
        {
            var star = new GameObject("Star").transform;
            var go = new GameObject("Planet");
            go.SetActive(false);
            go.AddComponent<TrailRenderer>();
            go.transform.position = new Vector3(2f, 0f, 0f);
            go.AddComponent<PlanetaryOrbit>()
                .With("orbitalPeriod", 4f).With("solarDayTime", 1f).With("objectToOrbitAround", star);
            go.SetActive(true);

            // A quarter of the period: a quarter turn round the star.
            EngineLoop.Run(60);
            Assert.Equal(2f, Vector3.Distance(go.transform.position, star.position), 3);
            Assert.Equal(90f, Vector3.Angle(Vector3.right, go.transform.position), 0);

            EngineLoop.Run(180);
            Assert.Equal(0f, Vector3.Distance(new Vector3(2f, 0f, 0f), go.transform.position), 1);
        }
    }
}
