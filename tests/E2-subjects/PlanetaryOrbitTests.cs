/*
 * Tests PlanetaryOrbit, which moves a planet round a star transform over its orbital period. A
 * first test times one planet against its period at the 60 frames a second the test counts. A
 * second test runs two matching planets side by side in an offline room. One is grabbed, moved and
 * released, and the other stays as a reference for where the first should end up back in its
 * orbit.
 */
using Photon.Pun;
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
            // The planet stays inactive until its period, day length and star are set, so it
            // starts with them.
            go.SetActive(false);
            go.AddComponent<TrailRenderer>();
            go.transform.position = new Vector3(2f, 0f, 0f);
            go.AddComponent<PlanetaryOrbit>()
                .With("orbitalPeriod", 4f).With("solarDayTime", 1f).With("objectToOrbitAround", star);
            go.SetActive(true);

            // A quarter of the period: a quarter turn round the star.
            EngineLoop.Run(60);
            // After 60 frames, a quarter of the 4-second period, the planet is still 2 from the
            // star and has turned 90 degrees away from +x.
            Assert.Equal(2f, Vector3.Distance(go.transform.position, star.position), 3);
            Assert.Equal(90f, Vector3.Angle(Vector3.right, go.transform.position), 0);

            // 180 more frames make 240, one full period, so the planet is back near (2, 0, 0).
            EngineLoop.Run(180);
            Assert.Equal(0f, Vector3.Distance(new Vector3(2f, 0f, 0f), go.transform.position), 1);
        }

        [Fact]
        public void AGrabbedPlanetFliesBackToItsPlaceInTheOrbitWhenLetGo()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();

            var star = new GameObject("Star").transform;
            // Both planets start at (2, 0, 0) with the same orbit, and each gets its own slot
            // transform at its starting place.
            PlanetaryOrbit Planet(string name, bool grabbable, int viewId)
            {
                var go = new GameObject(name);
                go.SetActive(false);
                go.AddComponent<PhotonView>().ViewID = viewId;
                go.AddComponent<TrailRenderer>();
                go.AddComponent<Autohand.Grabbable>();
                go.transform.position = new Vector3(2f, 0f, 0f);
                var slot = new GameObject(name + " Slot").transform;
                slot.position = go.transform.position;
                var planet = go.AddComponent<PlanetaryOrbit>()
                    .With("orbitalPeriod", 4f).With("solarDayTime", 1f).With("objectToOrbitAround", star)
                    .With("isGrabbable", grabbable).With("transformPlaceholder", slot);
                go.SetActive(true);
                return planet;
            }
            var held = Planet("Held", true, 7);
            // The free planet is never grabbed, so its position marks where the held planet would
            // be had it stayed in orbit.
            var free = Planet("Free", false, 8);
            EngineLoop.Run(1);

            var hand = new GameObject("Hand").AddComponent<Autohand.Hand>();
            hand.TryGrab(held.GetComponent<Autohand.Grabbable>());
            EngineLoop.Run(30);
            // Moving the planet while it is held puts it off its orbit before release.
            held.transform.position = new Vector3(0f, 1f, 0f);
            hand.Release();
            // 120 frames give the planet time to fly back and rejoin its orbit.
            EngineLoop.Run(120);

            // Back in orbit with its trail, where it would be had it never been taken.
            Assert.True(held.GetComponent<TrailRenderer>().enabled);
            Assert.Equal(0f, Vector3.Distance(free.transform.position, held.transform.position), 1);
        }
    }
}
