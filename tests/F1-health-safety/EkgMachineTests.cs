/*
 * Tests the EKG machine. One graph entry of its non-public nested type is built by reflection,
 * named Sinus with a flat curve at 0.5, and one lead rigidbody is given to snap back. The test
 * reads pixels of the screen's texture before and after TurnOn, then moves the lead low and checks
 * it returns.
 */
using System;
using System.Reflection;
using BrabeMex.Data_Providers;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The computerized EKG: turned on with a rhythm, it sweeps that rhythm across its screen; a
    // lead that falls under the table goes back to where it started.
    public class EkgMachineTests : HealthSafetyRun
    {
        [Fact]
        public void TheChosenRhythmIsDrawnAndAFallenLeadGoesBack()
        {
            Room();
            var go = Inactive("EKG Machine");
            go.AddComponent<PhotonView>().ViewID = 960;
            var ekg = go.AddComponent<EkgMachine>();
            var screen = Child<MeshRenderer>(go, "Screen");
            screen.sharedMaterial = new Material((Shader)null);
            Set(ekg, "graphRenderer", screen);
            // EkgGraph is nested and non-public, so the array and its entry are created by
            // reflection and their private fields are set by name.
            var graphType = typeof(EkgMachine).GetNestedType("EkgGraph", BindingFlags.NonPublic);
            var graphs = Array.CreateInstance(graphType, 1);
            object sinus = Activator.CreateInstance(graphType);
            var asset = ScriptableObject.CreateInstance<GraphAsset>();
            // A flat curve at 0.5 draws a horizontal line, which the asserts expect on row 127.
            asset.curve = AnimationCurve.Linear(0f, 0.5f, 1f, 0.5f);
            graphType.GetField("name", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sinus, "Sinus");
            graphType.GetField("graphAsset", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sinus, asset);
            graphs.SetValue(sinus, 0);
            Set(ekg, "ekgGraphs", graphs);
            var leadGo = new GameObject("Lead");
            leadGo.AddComponent<PhotonView>().ViewID = 961;
            var lead = leadGo.AddComponent<Rigidbody>();
            lead.transform.position = new Vector3(0, 1, 0);
            Set(ekg, "objectsToSnapBack", new[] { lead });
            go.SetActive(true);
            EngineLoop.Run(2);
            var trace = (Texture2D)screen.material.mainTexture;
            // Before the machine is turned on, that row is black.
            Assert.Equal(Color.black, trace.GetPixel(255, 127));

            ekg.TurnOn("Sinus");
            // Half a second after TurnOn, row 127 is green at columns 255 and 240, while row 200,
            // off the line, stays black.
            EngineLoop.Run(30);
            Assert.Equal(Color.green, trace.GetPixel(255, 127));
            Assert.Equal(Color.green, trace.GetPixel(240, 127));
            Assert.Equal(Color.black, trace.GetPixel(255, 200));

            // Moving the lead down to y 0 counts as a fall. Two frames later it is back at its
            // start position and kinematic.
            lead.transform.position = new Vector3(0.3f, 0f, 0f);
            EngineLoop.Run(2);
            Assert.Equal(new Vector3(0, 1, 0), lead.transform.position);
            Assert.True(lead.isKinematic);
        }
    }
}
