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
            Assert.Equal("2 Joules", screen.text);
            EngineLoop.Run(1);

            knob.rotation = Quaternion.Euler(0, 12, 0);
            EngineLoop.Run(1);
            Assert.Equal("5 Joules", screen.text);
            Assert.Equal("5 Joules", label.text);

            knob.rotation = Quaternion.Euler(0, 66, 0);
            EngineLoop.Run(1);
            Assert.Equal("360 Joules", screen.text);
            knob.rotation = Quaternion.Euler(0, 150, 0);
            EngineLoop.Run(1);
            Assert.Equal("360 Joules", label.text);
        }
    }
}
