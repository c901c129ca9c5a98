/*
 * Builds a spirometer whose piston, indicator and marker each move among point objects placed at
 * given heights. It presses the spirometer three times through SpirometryTesting, and samples the
 * piston every frame to record its highest point. With three piston points the tests are numbered
 * "Test 1/2" and "Test 2/2". Test n peaks at the height of piston point n, so test 1 reaches 0.1
 * and test 2 reaches 0.2. A third press wraps back to test 1 and resets the marker.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The respiratory lesson's spirometer: each press runs the next test (the patient breathes in,
    // then after two seconds out), the piston rises to that test's peak and falls back, and after
    // the last test it starts again from the first; the guided breath plays on the first test only.
    public class SpirometryTests : HealthSafetyRun
    {
        [Fact]
        public void EachPressRunsTheNextTestUpToItsPeakAndBack()
        {
            var go = Inactive("Spirometer");
            var spirometer = go.AddComponent<SpirometryTest>();
            // Each point is an empty object placed only along y, so every check reads y positions.
            List<GameObject> Points(string name, params float[] heights)
            {
                var points = new List<GameObject>();
                foreach (var h in heights)
                {
                    var p = new GameObject(name + " " + h);
                    p.transform.position = new Vector3(0, h, 0);
                    points.Add(p);
                }
                return points;
            }
            spirometer.piston = new GameObject("Piston");
            spirometer.indicator = new GameObject("Indicator");
            spirometer.marker = new GameObject("Marker");
            spirometer.pistonPoints = Points("Piston Point", 0f, 0.1f, 0.2f);
            spirometer.indicatorPoints = Points("Meter Point", 0f, 0.5f, 1f);
            spirometer.markerPoints = Points("Marker Point", 0f, 0.3f);
            spirometer.inhaleSource = go.AddComponent<AudioSource>();
            spirometer.exhaleSource = go.AddComponent<AudioSource>();
            spirometer.testText = Child<TextMeshProUGUI>(go, "Count");
            spirometer.speed = 0.1f;
            spirometer.indicatorSpeed = 1f;
            // firstTest set to true is what lets the guided inhale and exhale events fire. The
            // guided list records the order in which they fire.
            spirometer.firstTest = true;
            var guided = new List<string>();
            spirometer.firstInhale = new UnityEvent();
            spirometer.firstInhale.AddListener(() => guided.Add("inhale"));
            spirometer.firstExhale = new UnityEvent();
            spirometer.firstExhale.AddListener(() => guided.Add("exhale"));
            go.SetActive(true);
            EngineLoop.Run(1);

            float peak = 0;
            // Watch keeps the largest piston height seen so far, and peak is reset before each
            // test.
            void Watch() => peak = Mathf.Max(peak, spirometer.piston.transform.position.y);
            // The press runs on the engine loop. The guided inhale fires at once, and the exhale
            // follows two seconds, 120 frames, later.
            OnLoop(spirometer.SpirometryTesting);
            Assert.Equal("Test 1/2", spirometer.testText.text);
            Assert.Equal(new[] { "inhale" }, guided);
            EngineLoop.Run(60 * 2);
            Assert.Equal(new[] { "inhale", "exhale" }, guided);
            // 180 more frames let the piston rise to 0.1 and fall back to 0. The marker must then
            // sit between 0.15 and 0.25, partway toward its 0.3 point.
            for (int i = 0; i < 60 * 3; i++) { EngineLoop.Tick(); Watch(); }
            Assert.Equal(0.1f, peak, 3);
            Assert.Equal(0f, spirometer.piston.transform.position.y, 3);
            Assert.InRange(spirometer.marker.transform.position.y, 0.15f, 0.25f);

            OnLoop(spirometer.SpirometryTesting);
            Assert.Equal("Test 2/2", spirometer.testText.text);
            peak = 0;
            // 480 frames cover the second test's rise to 0.2 and its return to 0.
            for (int i = 0; i < 60 * 8; i++) { EngineLoop.Tick(); Watch(); }
            Assert.Equal(0.2f, peak, 3);
            Assert.Equal(0f, spirometer.piston.transform.position.y, 3);
            // The marker carried on from where the first test left it.
            Assert.Equal(0.3f, spirometer.marker.transform.position.y, 3);

            // The third press wraps to test 1 and puts the marker back at 0. The guided list is
            // unchanged, so no guided breath plays on this press.
            OnLoop(spirometer.SpirometryTesting);
            Assert.Equal("Test 1/2", spirometer.testText.text);
            Assert.Equal(0f, spirometer.marker.transform.position.y, 3);
            Assert.Equal(new[] { "inhale", "exhale" }, guided);
        }
    }
}
