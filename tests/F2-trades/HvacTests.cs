using Autohand;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: HVAC diagnostics with a clamp meter, a voltmeter and a clogged condenser fan.
    public class HvacTests : EngineRun
    {
        static T WithTexts<T>(T c, params string[] fields) where T : Component
        {
            foreach (var f in fields) c.Set(f, Scene.Make<TextMeshProUGUI>(f));
            return c;
        }

        [Fact]
        public void ClampMeterReadsTheCurrentOfTheIndoorUnitsThatRunOnlyWhileItIsPlaced()
        {
            var meter = WithTexts(Scene.Make<HVACAmperageManager>("Clamp meter"), "IndoorUnit1", "IndoorUnit2", "AmpmeterConnected", "CurrentAmperage")
                .Set("AmperageTextComponent", Scene.Make<Text>("Amperage"))
                .Set("IndoorUnit1Indicator", Scene.Make<RawImage>("Unit 1 light"))
                .Set("IndoorUnit2Indicator", Scene.Make<RawImage>("Unit 2 light"));
            var current = meter.Get<TextMeshProUGUI>("CurrentAmperage");

            EngineLoop.Run(1);
            Assert.Equal("0.0 A", current.text);

            meter.SetPlacedTrue();
            EngineLoop.Run(1);
            Assert.Equal("0.2 A", current.text);

            meter.SetMachine2(true);
            EngineLoop.Run(1);
            Assert.Equal("2.5 A", current.text);
            Assert.Equal("On", meter.Get<TextMeshProUGUI>("IndoorUnit2").text);

            meter.SetMachine1(true);
            EngineLoop.Run(1);
            Assert.Equal("4.2 A", current.text);

            meter.SetPlacedFalse();
            EngineLoop.Run(1);
            Assert.Equal("0.0 A", current.text);
            Assert.Equal("NO", meter.Get<TextMeshProUGUI>("AmpmeterConnected").text);
        }

        [Fact]
        public void VoltmeterReadsLineVoltageOnlyWithBothProbesAndMovesOnWhenBothAreTakenOffAfterTheTest()
        {
            var meter = Scene.Make<HVACVoltmeterManager>("Voltmeter")
                .Set("voltageReading", Scene.Make<Text>("Reading"))
                .Set("UIvoltageReading", Scene.Make<TextMeshProUGUI>("UI reading"))
                .Set("step4", Scene.Object("Step 4"))
                .Set("step5", Scene.Object("Step 5", false))
                .Set("step6", Scene.Object("Step 6", false))
                .Set("RedProbe", Scene.Object("Red probe", false))
                .Set("BlackProbe", Scene.Object("Black probe", false))
                .Set("NonGrabbableVoltmeter", Scene.Object("Fixed meter"));
            var loose = Scene.Make<Grabbable>("Loose meter");
            loose.gameObject.SetActive(false);
            meter.Set("GrabbableVoltmeter", loose.gameObject);
            var reading = meter.Get<TextMeshProUGUI>("UIvoltageReading");
            EngineLoop.Run(1);

            // Taking both probes off before the test changes nothing.
            meter.RedWireConnect();
            meter.RedWireDisconnected();
            Assert.False(meter.Get<GameObject>("step6").activeSelf);

            meter.RedWireConnect();
            Assert.Equal("0.0", reading.text);
            meter.BlackWireConnect();
            Assert.Equal("242.6", reading.text);
            Assert.False(meter.Get<GameObject>("step4").activeSelf);
            Assert.True(meter.Get<GameObject>("step5").activeSelf);

            meter.BlackWireDisconnected();
            Assert.Equal("0.0", reading.text);
            Assert.False(meter.Get<GameObject>("step6").activeSelf);
            meter.RedWireDisconnected();
            Assert.True(meter.Get<GameObject>("step6").activeSelf);
            Assert.False(meter.Get<GameObject>("step5").activeSelf);
            Assert.True(loose.gameObject.activeSelf);
        }

        [Fact]
        public void CloggedFanDrawsMoreCurrentUntilTheLastDebrisLeavesItsHousing()
        {
            var fan = Scene.Make<HVACFanSpinner>("Fan");
            var ps = Scene.Make<ParticleSystem>("Dust");
            ps.gameObject.AddComponent<AudioSource>();
            var debris = new System.Collections.Generic.List<Grabbable>
            {
                Scene.Make<Grabbable>("Leaf"),
                Scene.Make<Grabbable>("Twig"),
            };
            foreach (var d in debris) d.gameObject.AddComponent<BoxCollider>();
            var quiz = Scene.Object("Quiz", false);
            var housing = WithTexts(Scene.Make<FanClogDetector>("Housing"), "AmpmeterConnected", "CurrentAmperage")
                .Set("fanSpinner", fan).Set("debrisObjects", debris).Set("ps", ps).Set("quiz", quiz)
                .Set("AmperageText", Scene.Make<Text>("Amperage"));
            var current = housing.Get<TextMeshProUGUI>("CurrentAmperage");
            EngineLoop.Run(1);
            Assert.False(debris[0].enabled);

            housing.SetPlacedTrue();
            EngineLoop.Run(1);
            Assert.True(debris[0].enabled);
            Assert.Equal("13.0 A", current.text);

            housing.gameObject.SendMessage("OnTriggerExit", debris[0].GetComponent<Collider>());
            housing.gameObject.SendMessage("OnTriggerExit", debris[0].GetComponent<Collider>());
            EngineLoop.Run(1);
            Assert.Equal("13.0 A", current.text);
            Assert.False(quiz.activeSelf);

            housing.gameObject.SendMessage("OnTriggerExit", debris[1].GetComponent<Collider>());
            EngineLoop.Run(1);
            Assert.Equal("10.0 A", current.text);
            Assert.True(quiz.activeSelf);
            Assert.True(ps.isPlaying);
        }

        [Fact]
        public void InstructorMovesOnToTheReturnVentsOnlyOnceAllFourSupplyVentsAreIdentified()
        {
            var canvas = Scene.Object("Instructor canvas").transform;
            var atSupply = Scene.Object("By the supply vents").transform;
            atSupply.position = new Vector3(3, 1.6f, 0);
            var atReturn = Scene.Object("By the return vents").transform;
            atReturn.position = new Vector3(-3, 1.6f, 2);
            var mover = Scene.Make<MoveInstructorCanvas>("Canvas mover")
                .Set("instructorCanvas", canvas).Set("canvasPos1", atSupply).Set("canvasPos2", atReturn);
            var vents = Scene.Make<CYSAVO_HVAC.IdentifyVents>("Vents").Set("moveInstructorCanvas", mover);
            vents.OnAllSupplyVentsIdentified = new UnityEngine.Events.UnityEvent();
            vents.OnAllReturnVentsIdentified = new UnityEngine.Events.UnityEvent();
            int supplyDone = 0;
            vents.OnAllSupplyVentsIdentified.AddListener(() => supplyDone++);

            for (int i = 0; i < 3; i++) vents.IncrementSupplyVentCount();
            Assert.Equal(0, supplyDone);
            Assert.Equal(Vector3.zero, canvas.position);

            vents.IncrementSupplyVentCount();
            Assert.Equal(1, supplyDone);
            Assert.Equal(atReturn.position, canvas.position);
        }
    }
}
