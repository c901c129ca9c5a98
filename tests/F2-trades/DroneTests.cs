/*
 * Exercises the drone pieces on the test engine loop: ring courses that light one ring at a time
 * and end after the last, the photobook that places snapshots on plots of one atlas, the shared
 * drone camera after a scene reload, and the drone remote that hands stick actions to whichever
 * hand holds it. Each test builds objects with the Scene helpers, fills serialized fields by name
 * through Set, wires UnityEvents to counters or lists, and advances time with EngineLoop before
 * asserting on active flags, counts and positions. Field names are passed as strings, so the
 * compiler does not catch a renamed field.
 */
using System.Collections.Generic;
using System.Linq;
using CYSAVO.Drones;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: fly a drone through a course of rings.
    public class DroneTests : EngineRun
    {
        /// <summary>
        /// Builds a ring whose on and burst objects are created inactive while its off object is
        /// active, and gives it a fresh triggered event before any course runs.
        /// </summary>
        static ObstacleRing Ring(string name)
        {
            var ring = Scene.Make<ObstacleRing>(name)
                .Set("_offRing", Scene.Object(name + " off"))
                .Set("_onRing", Scene.Object(name + " on", false))
                .Set("_activationPrefab", Scene.Object(name + " burst", false));
            ring.OnRingTriggeredUEvent = new UnityEvent();
            return ring;
        }

        /// <summary>
        /// Stands in for the drone passing through by sending OnTriggerEnter with a null collider,
        /// so these tests expect a ring to react without reading the collider.
        /// </summary>
        static void FlyThrough(ObstacleRing ring) => ring.gameObject.SendMessage("OnTriggerEnter", (Collider)null);

        [Fact]
        public void RingsLightUpOneAtATimeInOrderAndTheCourseEndsAfterTheLast()
        {
            var rings = new List<ObstacleRing> { Ring("Ring 1"), Ring("Ring 2"), Ring("Ring 3") };
            var course = Scene.Make<RingCourse>("Course");
            course.ObstacleRings = rings;
            course.NextRingActivate = new UnityEvent<Transform>();
            course.endCourse = new UnityEvent();
            var shown = new List<string>();
            // Records the name of each transform the course announces, so the list shows both the
            // order and how many times the event fired.
            course.NextRingActivate.AddListener(t => shown.Add(t.name));
            int ended = 0;
            course.endCourse.AddListener(() => ended++);
            // One frame lets the course start, with StartDisabled left at whatever the component
            // defaults to.
            EngineLoop.Run(1);

            // After start-up only the first ring's object is active.
            Assert.Equal(new[] { true, false, false }, rings.ConvertAll(r => r.gameObject.activeSelf).ToArray());

            FlyThrough(rings[0]);
            Assert.False(rings[0].gameObject.activeSelf);
            Assert.True(rings[1].gameObject.activeSelf);
            // The passed ring reports IsActivated even though its object has just been hidden.
            Assert.True(rings[0].IsActivated);

            FlyThrough(rings[1]);
            FlyThrough(rings[2]);
            // Three names for three rings means the first ring is announced at start-up and each
            // later one when the ring before it is flown through.
            Assert.Equal(new[] { "Ring 1", "Ring 2", "Ring 3" }, shown);
            // The end event fires exactly once, after the last ring.
            Assert.Equal(1, ended);
        }

        [Fact]
        public void ARingFlownThroughOutOfTurnDoesNotMoveTheCourseOnAndIsSpentUntilReset()
        {
            var rings = new List<ObstacleRing> { Ring("Ring 1"), Ring("Ring 2") };
            var course = Scene.Make<RingCourse>("Course");
            course.ObstacleRings = rings;
            course.StartDisabled = false;
            course.NextRingActivate = new UnityEvent<Transform>();
            course.endCourse = new UnityEvent();
            int ended = 0;
            course.endCourse.AddListener(() => ended++);
            EngineLoop.Run(1);

            // Ring 2 is flown through while ring 1 is current: ring 1 stays lit and the course
            // does not end.
            FlyThrough(rings[1]);
            Assert.True(rings[0].gameObject.activeSelf);
            Assert.Equal(0, ended);

            // The ring flown early is lit and spent: in its turn it counts only after a reset.
            FlyThrough(rings[0]);
            // In its turn ring 2 no longer counts because it was already spent out of turn.
            FlyThrough(rings[1]);
            Assert.Equal(0, ended);
            // RingReset clears the spent state, so the next pass completes the course.
            rings[1].RingReset();
            FlyThrough(rings[1]);
            Assert.Equal(1, ended);
        }

        // The photobook packs the drone's snapshots into square shells of plots on one atlas.
        [Fact]
        public void SnapshotsFillTheAtlasShellByShellAndNeverShareAPlot()
        {
            // Plots fill square shells: shell n holds indices n² to (n+1)²−1. For shell 2 (indices
            // 4 to 8), the row y=2 comes first for x below 2, giving (0,2) and (1,2), then the
            // column x=2 from y=0 up, giving (2,0), (2,1) and (2,2).
            Assert.Equal(new[] { new Vector2Int(0, 2), new Vector2Int(1, 2), new Vector2Int(2, 0), new Vector2Int(2, 1), new Vector2Int(2, 2) },
                new[] { 4, 5, 6, 7, 8 }.Select(Photobook.GetCoordinateByIndex));

            // The first sixteen indices fill shells 0 to 3, all distinct and inside a 4×4 grid.
            var plots = Enumerable.Range(0, 16).Select(Photobook.GetCoordinateByIndex).ToList();
            Assert.Equal(16, plots.Distinct().Count());
            Assert.All(plots, p => Assert.True(p.x < 4 && p.y < 4));

            // A 512 atlas holds four 256 plots; four snapshots fill it and each lands on its own.
            var book = Scene.Object("Photobook", false);
            // The book is inactive while its atlas and blit material are set, so it only wakes
            // after both are in place.
            book.AddComponent<Photobook>().Set("_defaultAtlasTexture", new RenderTexture(512, 512, 0)).Set("_defaultBlitMaterial", new Material((Shader)null));
            book.SetActive(true);
            var shots = Enumerable.Range(0, 4).Select(_ =>
            {
                var photo = Scene.Make<MeshFilter>("Photo");
                // A single UV at zero gives a known start, so the UV read back after adding shows
                // where the photo was placed.
                photo.sharedMesh = new Mesh { uv = new[] { Vector2.zero } };
                photo.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                Photobook.AddObjectToPhotobook(photo.gameObject, new RenderTexture(256, 256, 0));
                return photo.mesh.uv[0];
            }).ToList();
            // Four distinct first UVs mean no two snapshots share a plot.
            Assert.Equal(4, shots.Distinct().Count());
            Assert.All(shots, p => Assert.True(p.x < 2 && p.y < 2));
        }

        [Fact]
        public void ADroneCameraWakingAfterASceneReloadBecomesTheSharedOne()
        {
            // A camera exists before the reload, so the test checks that the one waking afterwards
            // replaces it as MainDroneCamera.
            Scene.Make<DroneCamera>("Drone camera");
            UnityEngine.SceneManagement.SceneManager.LoadScene("Drones");
            EngineLoop.Run(1);

            var next = Scene.Make<DroneCamera>("Drone camera");
            Assert.Same(next, DroneCamera.MainDroneCamera);
        }

        [Fact]
        public void RemoteInTheLeftHandFliesWithTheLeftStickAndGivesTheHandItsOwnActionsBackOnRelease()
        {
            var asset = ScriptableObject.CreateInstance<UnityEngine.InputSystem.InputActionAsset>();
            var map = asset.AddActionMap("Drone");
            // The remote is given these four actions in one map; the assertions check which of
            // them it enables.
            foreach (var n in new[] { "Drone Left Stick", "Drone Right Stick", "Camera Left Stick", "Camera Right Stick" }) map.AddAction(n);
            var input = Scene.Make<UnityEngine.InputSystem.PlayerInput>("Player input");
            input.actions = asset;
            // Teleport plays the left hand's own action and starts enabled.
            var teleport = new UnityEngine.InputSystem.InputAction("Teleport (L)");
            teleport.Enable();

            var remote = Scene.Object("Drone remote", false);
            remote.AddComponent<Rigidbody>();
            var grab = remote.AddComponent<Autohand.Grabbable>();
            var controls = remote.AddComponent<DroneRemote>().Set("_playerInput", input)
                .Set("_leftHandActionRefs", new List<UnityEngine.InputSystem.InputActionReference> { UnityEngine.InputSystem.InputActionReference.Create(teleport) })
                .Set("_rightHandActionRefs", new List<UnityEngine.InputSystem.InputActionReference>());
            // The remote is activated only after its input and hand action lists are set; the map
            // is then disabled so any enabled action below was enabled by the remote.
            remote.SetActive(true);
            map.Disable();

            // The hand carries a left-hand name; the assertions expect HoldingLeft and not
            // HoldingRight.
            var left = Scene.Make<Autohand.Hand>("RPM Hand (L)");
            left.TryGrab(grab);
            controls.CheckHeldHands();
            Assert.True(controls.HoldingLeft);
            Assert.False(controls.HoldingRight);
            // Holding in the left hand enables only the drone's left stick; the camera stick and
            // the right stick stay off.
            Assert.True(map.FindAction("Drone Left Stick").enabled);
            Assert.False(map.FindAction("Camera Left Stick").enabled);
            Assert.False(map.FindAction("Drone Right Stick").enabled);

            // While flying, the left hand's own teleport is switched off by its control scheme.
            teleport.Disable();
            left.Release();
            controls.CheckHeldHands();
            // After release nothing is held, the drone stick is off again and teleport, listed in
            // _leftHandActionRefs, is enabled again.
            Assert.False(controls.HoldingLeft);
            Assert.False(map.FindAction("Drone Left Stick").enabled);
            Assert.True(teleport.enabled);
        }
    }
}
