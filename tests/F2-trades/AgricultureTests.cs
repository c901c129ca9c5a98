/*
 * Tests of the agriculture lessons: the hub turning its lesson portals on or off for the demo or
 * full edition, the tractor's accident tips, the accident table where a person figure is placed at
 * stations, and the hand tools wall. Scene.Make and Scene.Object create the objects, chained Set
 * calls fill members by name, and EngineLoop.Run lets frames pass. The accident table and the tool
 * wall are each built by a helper that returns a small holder class, so each test starts from a
 * fresh copy and reads its parts through that holder.
 */
using Autohand;
using UnityEngine;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: the agriculture hub's lesson portals, prepared for the demo or the full edition.
    public class AgricultureTests : EngineRun
    {
        /// <summary>
        /// Each portal has three objects: the portal itself, which starts shown, and the
        /// coming-soon and available-in-full signs, which start hidden.
        /// </summary>
        static AgriculturePortal Portal(string name)
        {
            var portal = Scene.Make<AgriculturePortal>(name);
            portal.portalBehavior = Scene.Object(name + " portal");
            portal.comingSoon = Scene.Object(name + " coming soon", false);
            portal.availableInFull = Scene.Object(name + " available in full", false);
            return portal;
        }

        /// <summary>
        /// The order of names fixes each portal's index, which the tests rely on: PPE is 0, Tractor
        /// is 3 and Soil is 5.
        /// </summary>
        static AgricultureToggleLessons Hub(out AgriculturePortal[] portals)
        {
            string[] names = { "PPE", "HandTools", "Livestock", "Tractor", "SimpleMachines", "Soil", "Hazards" };
            portals = new AgriculturePortal[names.Length];
            var hub = Scene.Make<AgricultureToggleLessons>("Agriculture hub");
            for (int i = 0; i < names.Length; i++)
            {
                portals[i] = Portal(names[i]);
                // The hub member name is built from the lesson, for example portalPPE for the
                // first one.
                hub.Set("portal" + names[i], portals[i]);
            }
            // As the scene sets them: the demo opens PPE only; the full edition opens all but Soil.
            hub.Set("demoPPEIsActive", true);
            // For example fullTractorIsActive is set; no fullSoilIsActive is set, so Soil stays
            // off in the full edition.
            foreach (var n in names) if (n != "Soil") hub.Set("full" + n + "IsActive", true);
            return hub;
        }

        [Fact]
        public void DemoEditionOpensOnlyItsLessonsAndShowsTheRestAsAvailableInTheFullEdition()
        {
            var hub = Hub(out var portals);
            // Only the demo preparation is run here.
            hub.PrepareDemoVersion();

            // PPE, the one lesson the demo opens, keeps its portal and hides the available-in-full
            // sign.
            Assert.True(portals[0].portalBehavior.activeSelf);
            Assert.False(portals[0].availableInFull.activeSelf);
            // Every other lesson loses its portal and shows the available-in-full sign, never
            // coming soon.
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
            // Running the demo preparation first checks that the full preparation undoes the
            // demo's signs.
            hub.PrepareDemoVersion();
            hub.PrepareFullVersion();

            // Index 5 is Soil, the only lesson without a full flag.
            var soil = portals[5];
            Assert.False(soil.portalBehavior.activeSelf);
            Assert.True(soil.comingSoon.activeSelf);
            Assert.False(soil.availableInFull.activeSelf);
            // Index 3 is Tractor, which the demo had closed and the full edition reopens with its
            // sign hidden.
            Assert.True(portals[3].portalBehavior.activeSelf);
            Assert.False(portals[3].availableInFull.activeSelf);
        }

        [Fact]
        public void TractorAccidentsShowTheTipOfTheAccidentThatHappened()
        {
            var ditchTip = Scene.Object("Ditch tip", false);
            var bridgeTip = Scene.Object("Bridge tip", false);
            // Set returns the component, so both tips are filled in one chain.
            var tractor = Scene.Make<AgricultureTractorAnimator>("Tractor").Set("tipDitch", ditchTip).Set("tipBridge", bridgeTip);

            // Hitting the ditch shows only the ditch tip.
            tractor.OnHitDitch();
            Assert.True(ditchTip.activeSelf);
            Assert.False(bridgeTip.activeSelf);
            // The test hides the ditch tip by hand so the next step shows whether the bridge fall
            // turns it back on.
            ditchTip.SetActive(false);
            tractor.OnFallOffBridge();
            Assert.True(bridgeTip.activeSelf);
            Assert.False(ditchTip.activeSelf);
        }
        // The accidents table: a figure of the person is put down at one of the stations around
        // the tractor; each station's place point starts the accident by the station's name.
        class AccidentTable
        {
            /// <summary>
            /// Holder for the table's parts so tests can reach the accident, its stations, the
            /// figure, the five materials and the event counts.
            /// </summary>
            public AgroAccident accident;
            public AgroAccidentSituationStation[] stations;
            public GameObject figure;
            public Material placeholder, normal, wrong, correct, highlight;
            public int corrects, wrongs;
        }

        static AccidentTable BuildAccidentTable()
        {
            var t = new AccidentTable();
            // Materials are made with a null shader and only a name; the tests compare them by
            // identity with Assert.Same.
            Material Mat(string n) => new Material((Shader)null) { name = n };
            t.placeholder = Mat("placeholder"); t.normal = Mat("normal"); t.wrong = Mat("wrong");
            t.correct = Mat("correct"); t.highlight = Mat("highlight");

            // The table root starts inactive so the AgroAccident below gets every member before it
            // wakes.
            var root = Scene.Object("Accident table", false);
            root.AddComponent<Animator>();
            // The third station, named correct, is the one passed as correctStation.
            string[] names = { "behind_wheel", "on_hitch", "correct" };
            t.stations = new AgroAccidentSituationStation[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                var person = new GameObject(names[i] + " person");
                person.AddComponent<Animator>();
                // Each person has one child Body with a SkinnedMeshRenderer; Look reads that
                // renderer's material to see how the station is marked.
                new GameObject("Body").transform.SetParent(person.transform);
                person.transform.GetChild(0).gameObject.AddComponent<SkinnedMeshRenderer>();
                var stationObject = new GameObject(names[i]);
                stationObject.transform.SetParent(root.transform);
                var station = stationObject.AddComponent<AgroAccidentSituationStation>();
                station.internalName = names[i];
                station.person = person;
                // The place point sits on the station's own object.
                station.placePoint = stationObject.AddComponent<DalmebexPlacePoint>();
                t.stations[i] = station;
            }
            t.figure = new GameObject("Person figure");
            t.figure.AddComponent<Rigidbody>();
            t.figure.AddComponent<BoxCollider>();
            t.figure.AddComponent<Grabbable>();
            // The figure, the safe station, the station list and the five materials are all given
            // to the accident by member name.
            t.accident = root.AddComponent<AgroAccident>()
                .Set("grabbablePerson", t.figure).Set("correctStation", t.stations[2])
                .Set("stations", new System.Collections.Generic.List<AgroAccidentSituationStation>(t.stations))
                .Set("placeholderMat", t.placeholder).Set("normalMat", t.normal).Set("wrongMat", t.wrong)
                .Set("correctMat", t.correct).Set("highlightMat", t.highlight);
            t.accident.onCorrect = new UnityEngine.Events.UnityEvent();
            t.accident.onWrong = new UnityEngine.Events.UnityEvent();
            t.accident.onCorrect.AddListener(() => t.corrects++);
            t.accident.onWrong.AddListener(() => t.wrongs++);
            // Each station's place point triggers the accident with that station's internal name,
            // so a placement names where it happened.
            foreach (var station in t.stations)
            {
                var s = station;
                s.placePoint.onPlace.AddListener(() => t.accident.Trigger(s.internalName));
            }
            root.SetActive(true);
            // One frame after switching on lets the accident start before the helper returns.
            EngineLoop.Run(1);
            return t;
        }

        /// <summary>
        /// The material on the station's person shows its mark: placeholder, normal, highlight,
        /// wrong or correct.
        /// </summary>
        static Material Look(AgroAccidentSituationStation s) => s.person.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial;

        [Fact]
        public void PersonPutDownAtAWrongStationPlaysTheAccidentThenComesBackForAnotherTry()
        {
            var t = BuildAccidentTable();
            var hand = Scene.Make<Hand>("Hand");
            // The figure is held so that entering a station's trigger counts as hovering with it.
            hand.TryGrab(t.figure.GetComponent<Grabbable>());
            var wheel = t.stations[0];
            // The trigger message is sent by hand, as if the figure's collider had entered the
            // behind_wheel station.
            wheel.gameObject.SendMessage("OnTriggerEnter", t.figure.GetComponent<Collider>());
            Assert.Same(t.highlight, Look(wheel));

            // Letting go over the station hides the figure and sets the station back to the normal
            // material.
            hand.Release();
            Assert.False(t.figure.activeSelf);
            Assert.Same(t.normal, Look(wheel));

            // The accident's animation ends in the failure and then the attempt.
            t.accident.FailureAnimation("behind_wheel");
            // The failure marks the station wrong and raises onWrong once.
            Assert.Same(t.wrong, Look(wheel));
            Assert.Equal(1, t.wrongs);
            // Ending the attempt sets the station back to placeholder, shows the figure again and
            // leaves the other stations up.
            t.accident.EndAttempt();
            Assert.Same(t.placeholder, Look(wheel));
            Assert.True(t.figure.activeSelf);
            Assert.True(t.stations[1].gameObject.activeSelf);
            Assert.Equal(0, t.corrects);
        }

        [Fact]
        public void PersonPutDownAtTheSafeStationIsMarkedCorrectAndTheOtherStationsGoAway()
        {
            var t = BuildAccidentTable();
            // Here the figure is placed straight on the safe station's point, without a hand.
            t.stations[2].placePoint.Place(t.figure.GetComponent<Grabbable>());

            // The safe station is marked correct and onCorrect fires once.
            Assert.Same(t.correct, Look(t.stations[2]));
            Assert.Equal(1, t.corrects);
            // The two other stations are switched off while the safe one stays.
            Assert.False(t.stations[0].gameObject.activeSelf);
            Assert.False(t.stations[1].gameObject.activeSelf);
            Assert.True(t.stations[2].gameObject.activeSelf);
            Assert.Equal(0, t.wrongs);
        }

        // The hand tools wall: each tool hangs on its own hook; a ghost of the tool shows where it
        // would hang, and the tool glows green (right hook) or red (wrong hook) for five seconds.
        class ToolWall
        {
            /// <summary>
            /// Holder for the wall's parts so tests can reach the lesson, the hooks, the tools,
            /// their ghosts and the two glow materials.
            /// </summary>
            public AgricultureHandToolsLesson lesson;
            public DalmebexPlacePoint[] hooks;
            public GameObject[] tools, ghosts;
            public Material right, wrong;
        }

        static ToolWall BuildToolWall()
        {
            // The two materials have a null shader and are told apart only by identity.
            var w = new ToolWall { right = new Material((Shader)null) { name = "right" }, wrong = new Material((Shader)null) { name = "wrong" } };
            string[] names = { "Shovel", "Pitchfork" };
            w.hooks = new DalmebexPlacePoint[names.Length];
            w.tools = new GameObject[names.Length];
            w.ghosts = new GameObject[names.Length];
            // Each pair ties a tool to its ghost; the lesson gets these pairs by member name
            // below.
            var pairs = new AgricultureHandToolsLesson.PlacedAndPlaceholder[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                var tool = new GameObject(names[i]);
                tool.AddComponent<Rigidbody>();
                tool.AddComponent<BoxCollider>();
                tool.AddComponent<Grabbable>();
                tool.AddComponent<MeshRenderer>();
                var flag = tool.AddComponent<MonoFlag>();
                // All four flag events are given empty UnityEvents rather than left null.
                flag.onSetTrue = new UnityEngine.Events.UnityEvent(); flag.onSetFalse = new UnityEngine.Events.UnityEvent();
                flag.onCheckTrue = new UnityEngine.Events.UnityEvent(); flag.onCheckFalse = new UnityEngine.Events.UnityEvent();
                var ghost = Scene.Object(names[i] + " ghost", false);
                // Ghost i sits at x i, height 1.5 and z 0; hook i sits at the same x, height 1.4
                // and z 2.
                ghost.transform.position = new Vector3(i, 1.5f, 0);
                var hook = Scene.Make<DalmebexPlacePoint>(names[i] + " hook");
                hook.transform.position = new Vector3(i, 1.4f, 2);
                // Each hook's seek component lists only its own tool.
                hook.gameObject.AddComponent<DalmebexPlacePointSeek>().acceptedObjects.Add(tool);
                w.tools[i] = tool; w.ghosts[i] = ghost; w.hooks[i] = hook;
                pairs[i] = new AgricultureHandToolsLesson.PlacedAndPlaceholder { placed = tool, placeholder = ghost };
            }
            // One highlight manager per glow, each holding its own material.
            var right = Scene.Make<HighlightManager>("Right highlight").Set("highlightMaterial", w.right);
            var wrong = Scene.Make<HighlightManager>("Wrong highlight").Set("highlightMaterial", w.wrong);
            // The hooks, both highlight managers and the tool-ghost pairs are given to the lesson
            // by member name.
            w.lesson = Scene.Make<AgricultureHandToolsLesson>("Hand tools lesson")
                .Set("toolPlaces", new System.Collections.Generic.List<DalmebexPlacePoint>(w.hooks))
                .Set("correctHighlight", right).Set("wrongHighlight", wrong)
                .Set("placedAndPlaceholders", pairs);
            // One frame lets the lesson start before the helper returns.
            EngineLoop.Run(1);
            return w;
        }

        /// <summary>
        /// The tool's materials show its glow: one entry while it glows, none once it stops.
        /// </summary>
        static Material[] Glow(GameObject tool) => tool.GetComponent<MeshRenderer>().sharedMaterials;

        [Fact]
        public void ToolHungOnItsOwnHookSnapsToItsGhostIsMarkedRightAndGlowsForFiveSeconds()
        {
            var w = BuildToolWall();
            w.hooks[0].Place(w.tools[0].GetComponent<Grabbable>());
            // One frame after placing lets the lesson react before the checks.
            EngineLoop.Run(1);

            Assert.True(w.tools[0].GetComponent<MonoFlag>().Get());
            // The shovel ends at (0, 1.5, 2): the ghost's x and height with the hook's z, not the
            // hook's own height of 1.4.
            Assert.Equal(new Vector3(0, 1.5f, 2), w.tools[0].transform.position);
            Assert.False(w.ghosts[0].activeSelf);
            Assert.Equal(new[] { w.right }, Glow(w.tools[0]));

            // 5 × 60 + 2 = 302 frames pass, two frames past 300; the glow is then gone.
            EngineLoop.Run(5 * 60 + 2);
            Assert.Empty(Glow(w.tools[0]));
        }

        [Fact]
        public void ToolHeldOverAnEmptyHookShowsItsGhostAndLetGoOnTheWrongHookGlowsRed()
        {
            var w = BuildToolWall();
            var hand = Scene.Make<Hand>("Hand");
            var shovel = w.tools[0];
            hand.TryGrab(shovel.GetComponent<Grabbable>());
            // The shovel is sent into the pitchfork's hook, which is empty.
            w.hooks[1].gameObject.SendMessage("OnTriggerEnter", shovel.GetComponent<Collider>());
            Assert.True(w.ghosts[0].activeSelf);
            // The shovel's ghost shows and is moved to the hook's z of 2.
            Assert.Equal(2f, w.ghosts[0].transform.position.z);

            hand.Release();
            EngineLoop.Run(1);
            // The wrong hook still takes the shovel, but its flag is false and it glows with the
            // wrong material.
            Assert.True(w.hooks[1].GetIsPlaced);
            Assert.False(shovel.GetComponent<MonoFlag>().Get());
            Assert.Equal(new[] { w.wrong }, Glow(shovel));

            // A hook that holds a tool shows no other tool's ghost.
            var fork = w.tools[1];
            hand.TryGrab(fork.GetComponent<Grabbable>());
            // The pitchfork's own hook now holds the shovel, so the pitchfork's ghost stays
            // hidden.
            w.hooks[1].gameObject.SendMessage("OnTriggerEnter", fork.GetComponent<Collider>());
            Assert.False(w.ghosts[1].activeSelf);
        }
    }
}
