/*
 * Two defibrillator tests. The first turns the energy knob to set angles and reads the energy text
 * on both readouts a frame later. The second puts a patient at heart rate 72 on the AED and
 * attaches both paddles. It then checks the shockable rhythm, runs the analysis and gives the
 * advised shocks until the readouts show a normal rhythm. The frame waits give the components an
 * update to react to each change of rotation or state.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The defibrillator's energy dial: each step of the dial's turn from where it started selects
    // the next energy, shown on every readout; the dial stops at the last energy.
    public class DefibrillatorTests : HealthSafetyRun
    {
        [Fact]
        public void TurningTheDialSelectsTheEnergyStepByStep()
        {
            // Offline mode lets Photon calls from the dial's view run without a server connection.
            PhotonNetwork.OfflineMode = true;
            var go = Inactive("AED");
            go.AddComponent<PhotonView>();
            var dial = go.AddComponent<AEDDialModifier>();
            var knob = Child<Transform>(go, "Energy Knob");
            var screen = Child<TextMeshProUGUI>(go, "Screen");
            var label = Child<TextMeshProUGUI>(go, "Knob Label");
            dial.targetTransform = knob;
            dial.EnergyOutput = new TMP_Text[] { screen, label };
            go.SetActive(true);
            // Before any turn, the readout shows the first energy, 2 Joules.
            Assert.Equal("2 Joules", screen.text);
            EngineLoop.Run(1);

            // A 12 degree turn about Y from the start selects the next step, 5 Joules, on both
            // readouts.
            knob.rotation = Quaternion.Euler(0, 12, 0);
            EngineLoop.Run(1);
            Assert.Equal("5 Joules", screen.text);
            Assert.Equal("5 Joules", label.text);

            // By 66 degrees the dial is at the last energy, 360 Joules. Turning on to 150 degrees
            // keeps it there.
            knob.rotation = Quaternion.Euler(0, 66, 0);
            EngineLoop.Run(1);
            Assert.Equal("360 Joules", screen.text);
            knob.rotation = Quaternion.Euler(0, 150, 0);
            EngineLoop.Run(1);
            Assert.Equal("360 Joules", label.text);
        }

        [Fact]
        public void AfterTheAnalysisTheAdvisedShocksBringThePatientBackToASinusRhythm()
        {
            Room();
            Report();
            var data = ScriptableObject.CreateInstance<HealthData>();
            data.HeartRate = 72;
            var patient = Inactive("Patient").AddComponent<PatientHealth>();
            // Reset on start is turned off, so the heart rate set on the data stays at 72.
            patient.resetValuesOnStart = false;
            patient.data = data;
            var go = Inactive("AED");
            go.AddComponent<PhotonView>().ViewID = 970;
            var aed = go.AddComponent<AEDController>();
            aed.patientHealth = patient;
            var rate = Child<TextMeshProUGUI>(go, "Rate");
            var rhythm = Child<TextMeshProUGUI>(go, "Rhythm");
            var status = Child<TextMeshProUGUI>(go, "Status");
            var shocks = Child<TextMeshProUGUI>(go, "Shocks");
            aed.HeartRateReading = new TMP_Text[] { rate };
            aed.HeartConditionText = new TMP_Text[] { rhythm };
            aed.AEDMachineStatus = new TMP_Text[] { status };
            aed.ShockCounterText = new TMP_Text[] { shocks };
            // An empty array gives the controller no energy readout to write to.
            aed.EnergyOutputText = new TMP_Text[0];
            var vtach = new GameObject("VT Trace");
            var sinus = new GameObject("NSR Trace");
            aed.VentricularTachycardia = new[] { vtach };
            aed.NormalSinusRhythm = new[] { sinus };
            go.SetActive(true);

            // With both paddles on, a second later the rate reads between 250 and 300 and only the
            // VTach trace is shown.
            aed.ActivateLeftPaddle(true);
            aed.ActivateRightPaddle(true);
            EngineLoop.Run(60);
            Assert.InRange(int.Parse(rate.text), 250, 300);
            Assert.Equal("VTach/VFib", rhythm.text);
            Assert.True(vtach.activeSelf && !sinus.activeSelf);
            // A shock before the analysis does nothing.
            aed.ProvideShock();
            EngineLoop.Run(1);
            // The shock counter stays empty because no count exists before the analysis.
            Assert.Equal("", shocks.text);

            aed.ActivateCoroutine();
            // Twenty seconds and two frames let the analysis finish. The status then advises a
            // shock, and the counter holds the advised number, one or two.
            EngineLoop.Run(60 * 20 + 2);
            Assert.StartsWith("Proceed with a shock of ", status.text);
            int advised = int.Parse(shocks.text);
            Assert.InRange(advised, 1, 2);
            // Each shock gets its own frame. After the advised number, the counter reads 0, and a
            // second later the rate is between 72 and 80 with NSR and a stable status.
            for (int i = 0; i < advised; i++)
            {
                aed.ProvideShock();
                EngineLoop.Run(1);
            }
            EngineLoop.Run(60);
            Assert.Equal("0", shocks.text);
            Assert.InRange(int.Parse(rate.text), 72, 80);
            Assert.Equal("NSR", rhythm.text);
            Assert.Equal("Patient is in stable condition", status.text);
        }
    }
}
