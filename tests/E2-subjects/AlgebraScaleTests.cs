using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: equations on the balance scale. The beam levels only when both arms weigh the same, and
    // tips toward the heavier arm; each change of side is announced once.
    public class AlgebraScaleTests : EngineRun
    {
        static AlgebraScaleArmNumberBlock Arm(string name, AlgebraScale scale, Transform pivot, bool isLeft)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var arm = go.AddComponent<AlgebraScaleArmNumberBlock>().With("algScale", scale);
            arm.pivotPoint = pivot;
            arm.blocker = new GameObject(name + " blocker");
            arm.tmp = new GameObject(name + " text").AddComponent<TextMeshPro>();
            arm.tmpEquation = new GameObject(name + " equation").AddComponent<TextMeshProUGUI>();
            arm.onValueChange = new UnityEvent<float>();
            arm.isLeftArm = isLeft;
            go.transform.position = pivot.position + (isLeft ? Vector3.left : Vector3.right) * 5f;
            return arm;
        }

        static void Manager()
        {
            var managerGo = new GameObject("Scales manager");
            managerGo.SetActive(false);
            var collection = ScriptableObject.CreateInstance<ObjectCollection>();
            collection.collection = new ObjectCollection.Collection { prefabs = new List<GameObject>() };
            managerGo.AddComponent<AlgebraScalesManager>()
                .With("tmpSigFig", new GameObject("Sig figs").AddComponent<TextMeshProUGUI>())
                .collection = collection;
            managerGo.SetActive(true);
        }

        [Fact]
        public void BeamLevelsOnlyWhenBothArmsWeighTheSame()
        {
            Manager();

            var go = new GameObject("Scale");
            go.SetActive(false);
            var pivot = new GameObject("Pivot").transform;
            var beam = new GameObject("Beam");
            var scale = go.AddComponent<AlgebraScale>();
            var left = Arm("Left", scale, pivot, true);
            var right = Arm("Right", scale, pivot, false);
            scale.With("pivotPoint", pivot).With("left", left).With("right", right).With("balancingBeam", beam)
                .With("tmpBalance", new GameObject("Balance").AddComponent<TextMeshPro>())
                .With("slerpVal", 1f);
            var said = new List<string>();
            scale.onBalanced += () => said.Add("balanced");
            scale.onLeftTakeover += () => said.Add("left");
            scale.onRightTakeover += () => said.Add("right");
            left.gameObject.SetActive(true);
            right.gameObject.SetActive(true);
            go.SetActive(true);
            EngineLoop.Run(2);
            Assert.Equal(new[] { "balanced" }, said);
            Assert.Equal(0f, Mathf.DeltaAngle(0f, beam.transform.eulerAngles.z), 2);

            // 3x + 2 with x = 4 on the left, 14 on the right: level.
            left.scaleValue = 3 * 4 + 2;
            right.scaleValue = 14;
            EngineLoop.Run(2);
            Assert.Equal(new[] { "balanced" }, said);
            Assert.Equal(0f, Mathf.DeltaAngle(0f, beam.transform.eulerAngles.z), 2);

            // x = 5 on the left: the left arm goes down, once.
            left.scaleValue = 3 * 5 + 2;
            EngineLoop.Run(3);
            Assert.Equal(new[] { "balanced", "left" }, said);
            Assert.True(Mathf.DeltaAngle(0f, beam.transform.eulerAngles.z) > 0f);

            right.scaleValue = 20;
            EngineLoop.Run(2);
            Assert.Equal(new[] { "balanced", "left", "right" }, said);
            Assert.True(Mathf.DeltaAngle(0f, beam.transform.eulerAngles.z) < 0f);
        }

        // The floor scale counts each object once, however many colliders touch it, and sinks its
        // platform along its line in proportion to the weight.
        [Fact]
        public void FloorScaleCountsEachObjectOnceAndSinksByWeight()
        {
            Manager();
            var go = new GameObject("Floor scale");
            go.SetActive(false);
            var platform = new GameObject("Platform").transform;
            var bottom = new GameObject("Bottom").transform;
            bottom.position = new Vector3(0f, -1f, 0f);
            go.AddComponent<PositionOnLine>().With("startPoint", new GameObject("Top").transform).With("endPoint", bottom).objectToMove = platform;
            var text = new GameObject("Reading").AddComponent<TextMeshPro>();
            var scale = go.AddComponent<AlgebraScalesFloorScale>().With("tmp", text).With("maximumWeight", 100f);
            go.SetActive(true);
            var crateGo = new GameObject("Crate");
            crateGo.SetActive(false);
            crateGo.AddComponent<Rigidbody>();
            var lid = crateGo.AddComponent<BoxCollider>();
            var box = crateGo.AddComponent<BoxCollider>();
            var crate = crateGo.AddComponent<AlgebraScaleObject>().With("unscaledMass", 30f);
            crate.objectName = "Crate";
            crate.equationSpawned = true;
            crateGo.SetActive(true);

            scale.EnterScale(lid);
            scale.EnterScale(box);
            EngineLoop.Run(60);
            Assert.Equal("30 kg", text.text);
            Assert.Equal(-0.3f, platform.position.y, 3);

            scale.ExitScale(box);
            scale.ExitScale(lid);
            EngineLoop.Run(60);
            Assert.Equal("0 kg", text.text);
            Assert.Equal(0f, platform.position.y, 3);
        }

        [Fact]
        public void AnEquationWhoseSidesCannotBalanceIsNotGenerated()
        {
            static GameObject Weight(string name, float mass)
            {
                var go = new GameObject(name);
                go.SetActive(false);
                go.AddComponent<AlgebraScaleObject>().With("unscaledMass", mass).objectName = name;
                return go;
            }
            // 20 on the left; the right takes one 15 and one filler for each 5 left over, but a
            // filler weighs 1, so the right reaches only 16.
            var collection = new EquationCollection { min = 20, max = 20, commonDenominator = 5, commonObject = Weight("Filler", 1f) };
            var equation = new GameObject("Equation").AddComponent<Equation>();
            equation.text = new GameObject("Terms").AddComponent<TextMeshPro>();
            equation.unitText = new GameObject("Unit").AddComponent<TextMeshPro>();

            Assert.False(equation.Generate(new List<GameObject> { Weight("Crate", 20f), Weight("Box", 20f) },
                new List<GameObject> { Weight("Sack", 15f) }, collection, false));
            Assert.Empty(equation.rightSide);
        }
    }
}
