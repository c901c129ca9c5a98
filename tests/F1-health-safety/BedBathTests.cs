/*
 * Two tests of the bed bath, with triggers fired directly through SendMessage. The first ties a
 * basin, a cloth and three wash points to one WashCheck and checks the soap-then-rinse order and
 * its events. The second wires the whole BedBathLesson with sink, towels, hamper and seven wash
 * checks, walks it in order and counts its report lines. The touching objects differ only by name,
 * "Water Trigger", "Bubbles" or "Running Water", so Touch only makes a named trigger collider.
 */
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The bed bath: fill the basin, wet the cloth, soap it, wash every point of the body, then
    // rinse them all with a plain wet cloth; the lesson hears once that all are soaped, then that
    // all are rinsed.
    public class BedBathTests : HealthSafetyRun
    {
        /// <summary>
        /// Each call makes a new object, so repeated touches are separate colliders.
        /// </summary>
        static Collider Touch(string name)
        {
            var c = new GameObject(name).AddComponent<BoxCollider>();
            c.isTrigger = true;
            return c;
        }

        [Fact]
        public void EveryPointIsSoapedThenRinsed()
        {
            var basinGo = Inactive("Basin");
            var basin = basinGo.AddComponent<BathBasinWaterTrigger>();
            var water = new GameObject("Water");
            water.SetActive(false);
            // The water starts hidden and appears once running water reaches the basin.
            Set(basin, "water", water);
            basinGo.SetActive(true);

            var clothGo = Inactive("WashCloth");
            clothGo.AddComponent<MeshRenderer>();
            var clothCollider = clothGo.AddComponent<BoxCollider>();
            var cloth = clothGo.AddComponent<WashClothTrigger>();
            cloth.wetMaterial = new Material((Shader)null) { name = "Wet" };
            cloth.soapMaterial = new Material((Shader)null) { name = "Soap" };
            cloth.dripping = clothGo.AddComponent<AudioSource>();
            Set(cloth, "bathBasinWaterTrigger", basin);
            clothGo.SetActive(true);

            var points = new GameObject[3];
            var soaps = new CheckSoap[3];
            var clean = new Material((Shader)null) { name = "Clean" };
            var washed = new Material((Shader)null) { name = "Washed" };
            string[] names = { "Eyes", "Left Arm", "Chest" };
            for (int i = 0; i < 3; i++)
            {
                points[i] = Inactive(names[i]);
                points[i].AddComponent<MeshRenderer>();
                soaps[i] = points[i].AddComponent<CheckSoap>();
                soaps[i].cleanMaterial = clean;
                soaps[i].washedMaterial = washed;
                Set(soaps[i], "rubWashCloth", points[i].AddComponent<AudioSource>());
                points[i].SetActive(true);
            }
            int eyeWashes = 0;
            // Only the Eyes point has this event; it fires on both the soaping and the rinsing
            // pass, hence 2 at the end.
            soaps[0].onTriggerEyesWashed += (s, e) => eyeWashes++;

            var go = Inactive("Wash Check");
            var check = go.AddComponent<WashCheck>();
            Set(check, "WashPoints", points);
            int soaped = 0, rinsed = 0;
            check.onTriggerHasSoap += (s, e) => soaped++;
            check.onTriggerHasNoSoap += (s, e) => rinsed++;
            go.SetActive(true);
            EngineLoop.Run(1);

            // Soap before water does nothing; the basin must be full to wet the cloth.
            clothGo.SendMessage("OnTriggerEnter", Touch("Bubbles"));
            clothGo.SendMessage("OnTriggerEnter", Touch("Water Trigger"));
            Assert.False(cloth.isWet || cloth.hasSoap);
            // Running water fills the basin; only then does a dip wet the cloth, and bubbles soap
            // it.
            basinGo.SendMessage("OnTriggerEnter", Touch("Running Water"));
            Assert.True(water.activeSelf);
            clothGo.SendMessage("OnTriggerEnter", Touch("Water Trigger"));
            clothGo.SendMessage("OnTriggerEnter", Touch("Bubbles"));
            Assert.True(cloth.hasSoap);

            // The soap event waits for all three points: two touched leave it at 0, the third
            // brings it to 1 and that point shows the clean material.
            points[0].SendMessage("OnTriggerEnter", clothCollider);
            points[1].SendMessage("OnTriggerEnter", clothCollider);
            EngineLoop.Run(2);
            Assert.Equal(0, soaped);
            points[2].SendMessage("OnTriggerEnter", clothCollider);
            EngineLoop.Run(3);
            Assert.Equal(1, soaped);
            Assert.Equal(clean, soaps[2].meshRenderer.sharedMaterial);

            // A dip in the water rinses the soap out of the cloth.
            clothGo.SendMessage("OnTriggerEnter", Touch("Water Trigger"));
            Assert.False(cloth.hasSoap);
            // The rinse pass repeats the count with a soap-free cloth: 0 after two points, 1 after
            // the third, which shows the washed material, while the soap count stays 1.
            points[0].SendMessage("OnTriggerEnter", clothCollider);
            points[1].SendMessage("OnTriggerEnter", clothCollider);
            EngineLoop.Run(2);
            Assert.Equal(0, rinsed);
            points[2].SendMessage("OnTriggerEnter", clothCollider);
            EngineLoop.Run(1);
            Assert.Equal(1, rinsed);
            Assert.Equal(washed, soaps[2].meshRenderer.sharedMaterial);
            Assert.Equal(1, soaped);
            Assert.Equal(2, eyeWashes);
        }

        [Fact]
        public void TheLessonWalksTheBathInOrderAndCompletesOnce()
        {
            // The start count is taken after set-up, so only the walk-through's entries are
            // counted.
            var report = Report();
            var go = Inactive("Bed Bath Lesson");
            var lesson = go.AddComponent<BedBathLesson>();
            var sink = Child<SinkHapticsOld>(go, "Sink");
            Set(sink, "timerText", Child<TMPro.TextMeshProUGUI>(go, "Sink Timer"));
            var towels = Child<PaperTowels_TriggerEvent>(go, "Paper Towels");
            var basin = Child<BathBasinWaterTrigger>(go, "Basin Water");
            Set(basin, "water", new GameObject("Water"));
            var hamper = Child<HamperTrigger>(go, "Hamper");
            Set(hamper, "Spawntransform", new GameObject("Pan").transform);
            Set(lesson, "sinkHaptics", sink);
            Set(lesson, "paperTowelsTrigger", towels);
            Set(lesson, "bathFilledTrigger", basin);
            Set(lesson, "hamperTrigger", hamper);
            Set(lesson, "lessonText", Child<TMPro.TextMeshProUGUI>(go, "Lesson Text"));
            Set(lesson, "successAudioClip", go.AddComponent<AudioSource>());
            // The patient is expected at this height 1 once the right leg is done, before the
            // back.
            Set(lesson, "flippedTransform", new GameObject("Flipped") { transform = { position = new Vector3(0, 1, 0) } }.transform);
            foreach (var name in new[] { "eyesClosed", "eyesOpen", "basin", "blanketUnfolded", "blanketShowTorso", "blanketShowLeftArm", "blanketShowRightArm", "blanketShowLeftLeg", "blanketShowRightLeg", "patient" })
                Set(lesson, name, new GameObject(name));
            CheckSoap Point(string name)
            {
                var point = Inactive(name);
                point.AddComponent<MeshRenderer>();
                var soap = point.AddComponent<CheckSoap>();
                Set(soap, "rubWashCloth", point.AddComponent<AudioSource>());
                return soap;
            }
            var eyes = Point("Eyes");
            Set(lesson, "eyesWashedTrigger", eyes);
            // Seven wash checks, each covering one point of its own.
            string[] parts = { "washFaceCheck", "washLeftArmCheck", "washRightArmCheck", "washTorsoCheck", "washLeftLegCheck", "washRightLegCheck", "washBackCheck" };
            var points = new CheckSoap[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                var check = Child<WashCheck>(go, parts[i]);
                points[i] = Point(parts[i] + " Point");
                Set(check, "WashPoints", new[] { points[i].gameObject });
                Set(lesson, parts[i], check);
            }
            int completed = 0;
            lesson.complete = new UnityEngine.Events.UnityEvent();
            lesson.complete.AddListener(() => completed++);
            var clothGo = new GameObject("WashCloth");
            clothGo.AddComponent<MeshRenderer>();
            var cloth = clothGo.AddComponent<BoxCollider>();
            var clothTrigger = clothGo.AddComponent<WashClothTrigger>();
            clothTrigger.dripping = clothGo.AddComponent<AudioSource>();
            Set(clothTrigger, "bathBasinWaterTrigger", basin);
            go.SetActive(true);
            EngineLoop.Run(1);
            var log = Get<System.Collections.Generic.List<string>>(report, "actionLog");
            int start = log.Count;

            // Hands are washed with soap for 20 seconds, then dried.
            var hands = new GameObject("Hand") { tag = "Hand" }.AddComponent<SphereCollider>();
            sink.SetHasSoap();
            sink.SendMessage("OnTriggerStay", hands);
            // 20 * 60 + 2 steps keep the soaped hands in the sink just past 20 seconds, at 60
            // steps a second.
            EngineLoop.Run(20 * 60 + 2);
            towels.SendMessage("OnTriggerEnter", hands);
            towels.SendMessage("OnTriggerEnter", hands);
            // Filling the basin after drying shows the basin and the eyes point; wiping the eyes
            // then hides that point.
            basin.SendMessage("OnTriggerEnter", Touch("Running Water"));
            Assert.True(Get<GameObject>(lesson, "basin").activeSelf);
            Assert.True(eyes.gameObject.activeSelf);
            EngineLoop.Run(1);
            eyes.SendMessage("OnTriggerEnter", cloth);
            Assert.False(eyes.gameObject.activeSelf);

            // The dip comes first because bubbles soap only a wet cloth.
            void Dip(bool soap)
            {
                clothGo.SendMessage("OnTriggerEnter", Touch("Water Trigger"));
                if (soap) clothGo.SendMessage("OnTriggerEnter", Touch("Bubbles"));
            }
            // The cloth goes to the hamper after face, right arm, torso, right leg and back, but
            // not after the left arm or left leg.
            bool[] disposeAfter = { true, false, true, true, false, true, true };
            for (int i = 0; i < parts.Length; i++)
            {
                // Each part's point must already be active when its turn comes.
                Assert.True(points[i].gameObject.activeSelf);
                EngineLoop.Run(1);
                Dip(true);
                points[i].SendMessage("OnTriggerEnter", cloth);
                EngineLoop.Run(3);
                // Soaped: the lesson waits for this part to be rinsed.
                Assert.StartsWith("Student successfully applied soap", log[log.Count - 1]);
                Dip(false);
                points[i].SendMessage("OnTriggerEnter", cloth);
                EngineLoop.Run(3);
                if (disposeAfter[i]) hamper.SendMessage("OnTriggerEnter", cloth);
                if (i == parts.Length - 2) Assert.Equal(new Vector3(0, 1, 0), Get<GameObject>(lesson, "patient").transform.position);
            }
            Assert.Equal(1, completed);
            // 4 + 2 × 7 + 5 = 23 entries since the start: two per part, plus the entries before
            // and after the wash points.
            Assert.Equal(4 + 2 * parts.Length + 5, log.Count - start);
        }
    }
}
