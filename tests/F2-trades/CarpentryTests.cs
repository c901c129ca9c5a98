/*
 * Tests of the carpentry lessons: drilling a hole, moving pieces on a floor-plan grid, a tool
 * belt, a tape measure, a miter saw's angle, a task list checked on request, and a lab report of
 * the tool wall. Each test builds its objects with Scene.Make and Scene.Object, fills members by
 * name with chained Set calls, lets frames pass with EngineLoop.Run or RunUntil, and then checks
 * positions, events and text. The task list and tool wall tests also create a LabReport; the tool
 * wall test reads its log lines back by member name.
 */
using Autohand;
using Autohand.Demo;
using System.Collections.Generic;
using System.Linq;
using BrabeMex.CYSAVO.Carpentry;
using BrabeMex.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: carpentry with a power drill and a floor plan, the task list checked on request, and the tool wall's lab report.
    public class CarpentryTests : EngineRun
    {
        /// <summary>
        /// Wraps a fresh input action in a reference, the form the drill and bit menu members take.
        /// </summary>
        static InputActionReference Action(string name) => InputActionReference.Create(new InputAction(name));

        [Fact]
        public void DrillingAHoleRunsTheDepthLineToItsEndThenHandsTheDrillBack()
        {
            var particles = new GameObject("Drill particles");
            particles.AddComponent<ParticleSystem>();
            // The particle object is made before the zone and is not attached to it.
            particles.AddComponent<DrillZoneParticle>();

            var bitMenu = Scene.Make<DrillBitMenu>("Bit menu");
            bitMenu.rightHandToggleMenu = Action("Right menu");
            bitMenu.leftHandToggleMenu = Action("Left menu");
            // The trigger gauge is a separate line from the drill zone's depth line below.
            var triggerLine = Scene.Make<PositionOnLine>("Trigger gauge");

            var drillObject = new GameObject("Drill");
            drillObject.AddComponent<Rigidbody>();
            drillObject.AddComponent<MatchTransform>();
            drillObject.AddComponent<Grabbable>();
            // The drill gets its bit menu, audio source, trigger gauge and both trigger actions by
            // member name.
            var drill = drillObject.AddComponent<Powerdrill>()
                .Set("bitMenu", bitMenu)
                .Set("audioSource", drillObject.AddComponent<AudioSource>())
                .Set("triggerLine", triggerLine)
                .Set("leftHandTriggerRef", Action("Left trigger"))
                .Set("rightHandTriggerRef", Action("Right trigger"));
            drill.spinner = Scene.Make<Spinner>("Chuck");

            // The zone starts inactive so its line, audio source and points are in place before it
            // wakes.
            var zoneObject = Scene.Object("Drill zone", false);
            var depthStart = new GameObject("Surface").transform;
            var depthEnd = new GameObject("Through").transform;
            // The depth line runs from the origin to z 0.05, so the bit tip's full travel is 0.05
            // along z.
            depthEnd.position = new Vector3(0f, 0f, 0.05f);
            var bitTip = new GameObject("Bit tip").transform;
            var depth = zoneObject.AddComponent<PositionOnLine>()
                .Set("startPoint", depthStart).Set("endPoint", depthEnd);
            depth.objectToMove = bitTip;
            zoneObject.AddComponent<AudioSource>();
            var zone = zoneObject.AddComponent<DrillZone>()
                .Set("hole", new GameObject("Hole").transform)
                .Set("movingParts", new GameObject("Moving parts").transform)
                .Set("matchForDrill", new GameObject("Drill pose").transform)
                .Set("rayCastPoint", new GameObject("Ray point").transform);
            // Counts how often the zone hands the drill back.
            int returned = 0;
            zone.onReturnDrill.AddListener(() => returned++);
            zoneObject.SetActive(true);
            EngineLoop.Run(1);

            var hand = Scene.Make<Hand>("Right hand");
            hand.TryGrab(drill.grabbable);
            // While the zone holds the drill, its body is kinematic.
            zone.BorrowDrill(drill);
            Assert.True(drill.rb.isKinematic);

            // The right trigger is performed at full value 1.
            drill.Get<InputActionReference>("rightHandTriggerRef").action.Perform(1f);
            EngineLoop.Run(24);
            // After 24 frames the depth is between 0.45 and 0.55, about half way, with the zone's
            // sound at pitch 1 and the zone still on.
            Assert.InRange(depth.GetValue, 0.45f, 0.55f);
            Assert.Equal(1f, zoneObject.GetComponent<AudioSource>().pitch);
            Assert.True(zone.enabled);

            // Within 60 more frames the zone switches itself off.
            Assert.True(EngineLoop.RunUntil(() => !zone.enabled, 60));
            Assert.Equal(1f, depth.GetValue);
            // At depth 1 the bit tip sits at the line's end, z 0.05, to four decimals.
            Assert.Equal(0.05f, bitTip.position.z, 4);
            Assert.False(drill.rb.isKinematic);
            // The drill's body is no longer kinematic and the return event fired exactly once.
            Assert.Equal(1, returned);
        }

        [Fact]
        public void FloorPlanPieceMovesCellByCellAndIsRefusedACellAnotherPieceHolds()
        {
            var controller = Scene.Make<BlueprintController>("Pointer");
            // The pointer controller is switched off so only the calls below move pieces.
            controller.enabled = false;
            var planObject = Scene.Object("Floor plan", false);
            planObject.AddComponent<BoxCollider>();
            var plan = planObject.AddComponent<Blueprint>()
                .Set("controller", controller)
                .Set("absoluteBounds", Scene.Make<LineRenderer>("Plan bounds"));
            // The grid is added while the plan is still inactive, before it wakes.
            plan.grid = planObject.AddComponent<Grid>();
            planObject.SetActive(true);

            // Each piece is a child of the plan at local (x, 0, z) and is switched on only after
            // its blueprint member is set.
            BlueprintPiece Piece(string name, float x, float z)
            {
                var go = Scene.Object(name, false);
                go.transform.SetParent(planObject.transform);
                go.transform.localPosition = new Vector3(x, 0f, z);
                var piece = go.AddComponent<BlueprintPiece>().Set("blueprint", plan);
                go.SetActive(true);
                return piece;
            }
            var wall = Piece("Wall", 2f, 3f);
            var door = Piece("Door", 4f, 3f);
            // CheckSpotFree returns a nullable bool; the wall's local (2, 3) holds cell (2, 3), so
            // it gives false.
            Assert.Equal(false, plan.CheckSpotFree(2, 3));

            door.Left();
            // One step left moves the door from x 4 to x 3 and frees cell (4, 3).
            Assert.Equal(new Vector2Int(3, 3), new Vector2Int(door.x, door.y));
            Assert.Equal(true, plan.CheckSpotFree(4, 3));

            // The next step left would land on (2, 3), which the wall holds, so the door stays at
            // x 3.
            door.Left();
            Assert.Equal(3, door.x);
            Assert.Same(wall, plan.board[new Vector2Int(2, 3)]);

            // Enabling the plan again keeps the cells its pieces hold.
            planObject.SetActive(false);
            planObject.SetActive(true);
            Assert.Same(door, plan.board[new Vector2Int(3, 3)]);
            Assert.Equal(false, plan.CheckSpotFree(2, 3));

            // Cell (12, 0) lies off the plan, and the check gives null rather than true or false.
            Assert.Null(plan.CheckSpotFree(12, 0));
        }
        [Fact]
        public void ToolTakenOffTheBeltGoesBackToItsSlotOnlyWhenTheLastHandLetsGo()
        {
            var belt = new GameObject("Tool belt").transform;
            var toolObject = Scene.Object("Hammer", false);
            toolObject.transform.SetParent(belt);
            // The hammer starts on the belt at local x 0.1, the spot it must come back to.
            toolObject.transform.localPosition = new Vector3(0.1f, 0f, 0f);
            toolObject.AddComponent<Rigidbody>();
            toolObject.AddComponent<Grabbable>();
            toolObject.AddComponent<RememberTransform>();
            var tool = toolObject.AddComponent<ToolbeltObject>();
            int grabs = 0, releases = 0;
            tool.onGrab = new UnityEngine.Events.UnityEvent();
            tool.onRelease = new UnityEngine.Events.UnityEvent();
            tool.onGrab.AddListener(() => grabs++);
            tool.onRelease.AddListener(() => releases++);
            toolObject.SetActive(true);
            EngineLoop.Run(1);
            var body = toolObject.GetComponent<Rigidbody>();
            // After the first frame the hammer rests on the belt with a kinematic body.
            Assert.True(body.isKinematic);

            var right = Scene.Make<Hand>("Right hand");
            var left = Scene.Make<Hand>("Left hand");
            // The second hand is marked as the left one.
            left.left = true;
            right.TryGrab(toolObject.GetComponent<Grabbable>());
            left.TryGrab(toolObject.GetComponent<Grabbable>());
            Assert.False(body.isKinematic);
            // Both hands hold the hammer, but the grab event fires once, for the first grab.
            Assert.Equal(1, grabs);

            // The test moves the hammer off the belt to world (2, 1, 0) while it is held.
            toolObject.transform.SetParent(null);
            toolObject.transform.position = new Vector3(2f, 1f, 0f);
            // With the left hand still holding on, releasing the right hand fires no release and
            // leaves the hammer where it is.
            right.Release();
            Assert.Equal(0, releases);
            Assert.Equal(new Vector3(2f, 1f, 0f), toolObject.transform.position);

            // When the last hand lets go, the release fires once and the hammer goes back under
            // the belt at local x 0.1 with a kinematic body.
            left.Release();
            Assert.Equal(1, releases);
            Assert.True(body.isKinematic);
            Assert.Same(belt, toolObject.transform.parent);
            Assert.Equal(new Vector3(0.1f, 0f, 0f), toolObject.transform.localPosition);
        }

        [Fact]
        public void TapeMeasureReadsFeetAlongItsTrackAndItsEndCannotGoBackPastTheCase()
        {
            var tape = Scene.Object("Tape measure", false);
            // The case lip is the zero point, at the tape's local origin.
            var start = new GameObject("Case lip").transform;
            start.SetParent(tape.transform);
            var end = Scene.Object("Tape end");
            end.transform.SetParent(tape.transform);
            // The tape end starts 0.1 along z from the lip.
            end.transform.localPosition = new Vector3(0, 0, 0.1f);
            end.AddComponent<Rigidbody>();
            end.AddComponent<Grabbable>();
            var readout = Scene.Make<TMPro.TextMeshPro>("Readout");
            tape.AddComponent<CarpentryTapeMeasure>()
                .Set("tapeEndBody", end.GetComponent<Rigidbody>()).Set("tapeEndPoint", Scene.Object("End point"))
                .Set("root", tape).Set("startPoint", start).Set("tmpMeasurement", readout)
                .Set("audioSource", tape.AddComponent<AudioSource>());
            tape.SetActive(true);
            // The readout shows metres times 3.28084 in feet with up to two decimals: 0.1 m gives
            // 0.328084, shown as 0.33 ft.
            Assert.Equal($"{0.328084f:0.##} ft", readout.text);

            end.transform.localPosition = new Vector3(0.3f, 0.2f, 1.5f);
            EngineLoop.Run(1);
            // After a frame the end is pulled back onto its track: x and y go to 0 while z stays
            // 1.5.
            Assert.Equal(new Vector3(0, 0, 1.5f), end.transform.localPosition);
            // 1.5 × 3.28084 = 4.92126, shown as 4.92 ft.
            Assert.Equal($"{1.5f * 3.28084f:0.##} ft", readout.text);

            end.transform.localPosition = new Vector3(0, 0, -1f);
            EngineLoop.Run(1);
            // An end pushed behind the lip to z −1 is held at 0.1, where it started.
            Assert.Equal(0.1f, end.transform.localPosition.z);
        }

        [Fact]
        public void MiterSawShowsHowFarItsBaseIsTurnedInWholeDegreesAndSignalsOnlyAChange()
        {
            var sawBase = Scene.Object("Saw base").transform;
            // The base starts at 10° about y, before the saw is switched on.
            sawBase.rotation = Quaternion.Euler(0, 10, 0);
            var readout = Scene.Make<TMPro.TextMeshPro>("Angle readout");
            var saw = Scene.Object("Miter saw", false).AddComponent<MiterSaw>()
                .Set("tmp", readout).Set("baseTransform", sawBase);
            saw.onAngleChange = new UnityEngine.Events.UnityEvent();
            int changes = 0;
            saw.onAngleChange.AddListener(() => changes++);
            saw.gameObject.SetActive(true);

            // A turn to 55.7° is 45.7° past the start, and the readout shows it in whole degrees
            // as 45°.
            sawBase.rotation = Quaternion.Euler(0, 55.7f, 0);
            EngineLoop.Run(1);
            Assert.Equal("45°", readout.text);
            // The change to 45 raises onAngleChange once.
            Assert.Equal(1, changes);

            // At 55.9° the angle is 45.9°, still 45 in whole degrees, so no new event fires.
            sawBase.rotation = Quaternion.Euler(0, 55.9f, 0);
            EngineLoop.Run(1);
            Assert.Equal(1, changes);
        }
            [Fact]
        public void TaskListCheckedWithATaskLeftFlagsItAndCountsWhatRemainsAndCompletesOnceAllAreDone()
        {
            // A LabReport object is made before the task manager and is not referred to again.
            new GameObject("Lab report").AddComponent<LabReport>();
            var manager = Scene.Make<TaskManager>("Nailing tasks");
            manager.onTasksRemainingChange = new UnityEngine.Events.UnityEvent<string>();
            manager.onTaskListCompleteWhenChecked = new UnityEngine.Events.UnityEvent();
            manager.onTaskListIncompleteWhenChecked = new UnityEngine.Events.UnityEvent();
            string remaining = null;
            int complete = 0, incomplete = 0, flagged = 0;
            manager.onTasksRemainingChange.AddListener(r => remaining = r);
            manager.onTaskListCompleteWhenChecked.AddListener(() => complete++);
            manager.onTaskListIncompleteWhenChecked.AddListener(() => incomplete++);
            // Each nail's TaskedObject points at the manager and counts its onCheckFalse calls in
            // flagged.
            TaskedObject Nail(string name)
            {
                var nail = Scene.Object(name, false);
                var task = nail.AddComponent<TaskedObject>();
                task.taskManager = manager;
                task.onCheckFalse = new UnityEngine.Events.UnityEvent();
                task.onCheckFalse.AddListener(() => flagged++);
                nail.SetActive(true);
                return task;
            }
            var first = Nail("Nail 1");
            var second = Nail("Nail 2");
            // BeginActivity is called after both nails are switched on.
            manager.BeginActivity();

            manager.MarkTaskComplete(first.gameObject);
            // With one of two nails done, the check raises incomplete once, reports 1 remaining
            // and flags the second nail once; complete stays 0.
            manager.CheckTasks();
            Assert.Equal((1, "1", 1, 0), (incomplete, remaining, flagged, complete));

            manager.MarkTaskComplete(second.gameObject);
            // With both nails done the check raises complete once, leaves incomplete at 1, and the
            // manager is complete and no longer active.
            manager.CheckTasks();
            Assert.Equal((1, 1), (incomplete, complete));
            Assert.True(manager.isComplete);
            Assert.False(manager.isActive);
        }

        static MonoFlag Spot(string tool, Grabbable placed, bool correct)
        {
            // The spot is named after its tool plus (flag), and the expected log names the spot by
            // the part before (flag).
            var spot = Scene.Object(tool + "(flag)");
            var point = spot.AddComponent<PlacePoint>();
            var flag = spot.AddComponent<MonoFlag>();
            // A spot can be left empty by passing null.
            if (placed != null) point.Place(placed);
            // The flag holds whether the spot counts as right.
            flag.Set(correct);
            return flag;
        }

        static Grabbable Tool(string name)
        {
            var tool = Scene.Object(name);
            tool.AddComponent<Rigidbody>();
            return tool.AddComponent<Grabbable>();
        }

        [Fact]
        public void PegboardSubmissionReportsEachSpotAndPassesOnlyWithEverySpotRight()
        {
            // The report's actionLog list, read by member name, collects every line the tool wall
            // writes.
            var report = new GameObject("Lab report").AddComponent<LabReport>();
            var saw = Spot("Saw", Tool("Chisel"), false);
            var level = Spot("Level", null, false);
            var wall = Scene.Make<CarpentryLabReport>("Tool wall")
                .Set("lesson4Flags", new[] { Spot("Hammer", Tool("Hammer"), true), saw, level });
            var log = report.Get<List<string>>("actionLog");

            wall.ReportLesson4Submission();
            Assert.Equal(new[] { "Lesson 4 Submission Attempt #1:", "\t Hammer pegboard spot contains Hammer, correct!",
                "\t Saw pegboard spot contains Chisel, incorrect!", "\t Level pegboard spot is empty\n", "1/2, 1 spots left empty", "Result: failed." },
                log.Select(l => l.Split(" [")[0]));

            // The chisel is taken off the saw spot before the saw is placed there.
            saw.GetComponent<PlacePoint>().Remove(saw.GetComponent<PlacePoint>().GetPlacedObject());
            saw.GetComponent<PlacePoint>().Place(Tool("Saw"));
            saw.Set(true);
            level.GetComponent<PlacePoint>().Place(Tool("Level"));
            level.Set(true);
            // Clearing the log does not reset the attempt count, which goes on to #2.
            log.Clear();
            wall.ReportLesson4Submission();
            Assert.Equal("Lesson 4 Submission Attempt #2:", log[0].Split(" [")[0]);
            // Skip(4) passes the header and the three spot lines; with all three spots filled and
            // right the attempt passes.
            Assert.Equal(new[] { "3/3, 0 spots left empty", "Result: passed!" }, log.Skip(4).Select(l => l.Split(" [")[0]));
        }
    }
}
