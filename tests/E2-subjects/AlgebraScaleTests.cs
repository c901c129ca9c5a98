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

        [Fact]
        public void BeamLevelsOnlyWhenBothArmsWeighTheSame()
        {
            var managerGo = new GameObject("Scales manager");
            managerGo.SetActive(false);
            var collection = ScriptableObject.CreateInstance<ObjectCollection>();
            collection.collection = new ObjectCollection.Collection { prefabs = new List<GameObject>() };
            managerGo.AddComponent<AlgebraScalesManager>()
                .With("tmpSigFig", new GameObject("Sig figs").AddComponent<TextMeshProUGUI>())
                .collection = collection;
            managerGo.SetActive(true);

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
    }
}
