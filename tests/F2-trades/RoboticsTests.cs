using UnityEngine;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: the robotics bench's motor puzzle: turning the wheel spins the motor and lights its LED.
    public class RoboticsTests : EngineRun
    {
        [Fact]
        public void MotorSpinsWithTheGreenLedLitAndStopsWithTheRedOne()
        {
            Material Mat(string n) => new Material((Shader)null) { name = n };
            Material green = Mat("green"), red = Mat("red"), clear = Mat("clear");
            var shaft = new GameObject("Shaft");
            var greenLed = Scene.Make<MeshRenderer>("Green LED");
            var redLed = Scene.Make<MeshRenderer>("Red LED");
            var motor = Scene.Make<MotorPuzzle>("Motor")
                .Set("motorShaft", shaft).Set("greenLED", greenLed).Set("redLED", redLed)
                .Set("green", green).Set("red", red).Set("clear", clear);
            motor.speed = 60f;

            motor.Toggle();
            EngineLoop.Run(30);
            Assert.True(motor.spinning);
            Assert.Same(green, greenLed.material);
            Assert.Same(clear, redLed.material);
            Assert.Equal(30f, shaft.transform.localEulerAngles.z, 1);

            motor.Toggle();
            EngineLoop.Run(30);
            Assert.Same(clear, greenLed.material);
            Assert.Same(red, redLed.material);
            Assert.Equal(30f, shaft.transform.localEulerAngles.z, 1);
        }

        [Fact]
        public void DialTurnedByHandSnapsToItsStepsAndRefusesATurnPastItsStop()
        {
            var dialObject = Scene.Object("Speed dial", false);
            dialObject.AddComponent<Rigidbody>();
            var grab = dialObject.AddComponent<Autohand.Grabbable>();
            dialObject.AddComponent<GrabbableController>().grabComponent = grab;
            var dial = dialObject.AddComponent<RoboticsDial>().Set("MinimumAngle", -90f).Set("MaximumAngle", 90f);
            dialObject.SetActive(true);
            EngineLoop.Run(1);
            int changes = 0;
            dial.AngleChangedEvent.AddListener(() => changes++);

            var hand = Scene.Make<Autohand.Hand>("Hand");
            hand.TryGrab(grab);
            dialObject.transform.localEulerAngles = new Vector3(0, 37, 0);
            EngineLoop.Run(1);
            Assert.Equal(25f, dial.GetCurrentAngle());
            Assert.Equal(115f / 180f, dial.GetCurrentValue(), 4);
            Assert.Equal(1, changes);

            dialObject.transform.localEulerAngles = new Vector3(0, 120, 0);
            EngineLoop.Run(1);
            Assert.Equal(37f, dialObject.transform.localEulerAngles.y, 3);
            Assert.Equal(25f, dial.GetCurrentAngle());
            Assert.Equal(1, changes);
        }
    }
}
