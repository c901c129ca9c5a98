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
    }
}
