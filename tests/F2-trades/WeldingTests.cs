using System.Collections.Generic;
using Autohand;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: the welding bench's gear: the hint over the gear's empty hook and the hood that snaps open or shut;
    // rule: a line weld passes only straight and slow enough.
    public class WeldingTests : EngineRun
    {
        [Fact]
        public void HintPlaysOverTheGearsEmptyHookOnlyWhileTheHookIsOnAndStopsOnceTheGearHangsThere()
        {
            var hook = Scene.Make<PlacePoint>("Gloves hook");
            hook.enabled = false;
            var hint = Scene.Make<ParticleSystem>("Hint sparkles");
            hint.Stop();
            var gloves = Scene.Object("Gloves");
            gloves.AddComponent<Rigidbody>();
            gloves.AddComponent<Grabbable>();
            var ppe = gloves.AddComponent<WeldingPPE>().Set("point", hook).Set("particle", hint);
            EngineLoop.Run(2);
            Assert.True(hint.isStopped);

            ppe.ForceConnect();
            EngineLoop.Run(1);
            Assert.True(hook.enabled);
            Assert.Same(gloves.GetComponent<Grabbable>(), hook.placedObject);
            Assert.True(hint.isStopped);

            hook.Remove();
            EngineLoop.Run(1);
            Assert.True(hint.isPlaying);
        }

        static WeldMaskSnap Hood(out int[] closes)
        {
            var helmet = Scene.Object("Welding helmet");
            var hood = Scene.Make<WeldMaskSnap>("Hood", helmet.transform);
            hood.gameObject.AddComponent<HingeJoint>();
            hood.newPosition = new Vector3(0, 0.05f, 0.02f);
            hood.onOpen = new UnityEvent();
            hood.onClose = new UnityEvent();
            var count = new int[1];
            hood.onClose.AddListener(() => count[0]++);
            closes = count;
            return hood;
        }

        [Fact]
        public void HoodLetGoPastFortyFiveDegreesSnapsFullyOpenAndShortOfItSnapsShut()
        {
            var hood = Hood(out var closes);
            hood.transform.localEulerAngles = new Vector3(300, 0, 0);
            hood.Snap();
            Assert.Equal(new Vector3(0, 0.18275f, 0.18275f), hood.transform.localPosition);
            Assert.Equal(270f, hood.transform.localEulerAngles.x, 3);
            Assert.Equal(0, closes[0]);

            hood.transform.localEulerAngles = new Vector3(330, 0, 0);
            hood.Snap();
            Assert.Equal(hood.newPosition, hood.transform.localPosition);
            Assert.Equal(Vector3.zero, hood.transform.localEulerAngles);
            Assert.Equal(1, closes[0]);
        }
            static LineController Cable(string name) =>
            Scene.Make<LineController>(name).Set("_linePointTransforms", new Transform[] { new GameObject(name + " start").transform, null });

        // The bench mid-lesson on a line step from (0,0,0) to (0.1,0,0) of the piece; returns the piece.
        static WeldableObject Bench(out int[] steps)
        {
            var step = new WeldingLesson.WeldingStep
            {
                tool = Weld.Tool.MIG, goal = WeldingLesson.Goal.Line, points = new[] { Vector3.zero, new Vector3(0.1f, 0, 0) },
                stepStartIndicator = new string[0], stepEndIndicator = new string[0]
            };
            var lesson = ScriptableObject.CreateInstance<WeldingLesson>();
            lesson.steps = new[] { step, step };
            var station = Scene.Make<WeldingWorkstation>("Bench");
            var piece = Scene.Make<WeldableObject>("Plate");
            piece.station = station;
            piece.SlagPoints = new List<Vector3>();
            var machine = Scene.Make<WeldMachine>("Machine").Set("clamp", new GameObject("Clamp").transform).Set("gunCable", Cable("Gun cable"));
            var tank = Scene.Make<WeldO2Tank>("Tank").Set("cable1", Cable("Hose 1")).Set("cable2", Cable("Hose 2"));
            foreach (var text in new[] { "instructionsText", "mainText", "tryAgainText", "warningText" })
                station.Set(text, Scene.Make<TextMeshProUGUI>(text));
            station.path = Scene.Make<LineRenderer>("Path");
            station.markers = Scene.Make<ParticleSystem>("Markers");
            station.slagSystem = Scene.Make<ParticleSystem>("Slag");
            station.Set("lessons", new[] { lesson }).Set("_lessonIndex", 0).Set("_stepIndex", 0).Set("_currentObject", piece)
                .Set("weldIndicators", new WeldingWorkstation.WeldIndicator[0]).Set("gunWeldComponents", new HashSet<Weld>())
                .Set("machine", machine).Set("tank", tank);
            station.onStep = new UnityEvent();
            var count = new int[1];
            station.onStep.AddListener(() => count[0]++);
            steps = count;
            return piece;
        }

        static void Pass(WeldableObject piece, Vector3 middle, float middleTime)
        {
            piece.StartNode = new WeldableObject.WeldNode { IsSet = true, Position = Vector3.zero };
            piece.EndNode = new WeldableObject.WeldNode { IsSet = true, Position = new Vector3(0.1f, 0, 0) };
            piece.InterNodes = new List<Vector3> { Vector3.zero, middle, new Vector3(0.1f, 0, 0) };
            piece.InterNodeTime = new List<float> { 0f, middleTime, middleTime + 0.1f };
            piece.TryLine();
        }

        [Theory]
        [InlineData(0.02f, 0.6f)]   // a bead bowed 2 cm is 7.7 mm longer than its ends' distance
        [InlineData(0f, 0.3f)]      // straight, but the first 5 cm took 0.3 s
        public void LineWeldBowedOrTooFastIsRetriedAndTheStepStays(float bow, float firstGap)
        {
            var piece = Bench(out var steps);
            Pass(piece, new Vector3(0.05f, bow, 0), firstGap);
            Assert.Equal(0, steps[0]);
            Assert.True(piece.Get<bool>("_retry"));
        }

        [Fact]
        public void StraightSteadyLineWeldBetweenTheMarksMovesTheLessonOn()
        {
            var piece = Bench(out var steps);
            Pass(piece, new Vector3(0.05f, 0, 0), 0.6f);
            Assert.Equal(1, steps[0]);
            Assert.False(piece.Get<bool>("_retry"));
        }
    }
}
