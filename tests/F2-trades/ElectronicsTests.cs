using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: the electronics bench's ultrasonic distance sensor, its LCD and its two LEDs.
    public class ElectronicsTests : EngineRun
    {
        [Fact]
        public void ArmedSensorShowsTheDistanceToWhatEntersInWholeMillimetresAndOffWhenItLeaves()
        {
            Material Mat(string n) => new Material((Shader)null) { name = n };
            Material green = Mat("green"), red = Mat("red"), clear = Mat("clear");
            var lcd = Scene.Make<Text>("LCD");
            var greenLed = Scene.Make<MeshRenderer>("Green LED");
            var redLed = Scene.Make<MeshRenderer>("Red LED");
            var sensor = Scene.Make<UltrasonicSensor>("Ultrasonic sensor")
                .Set("displayText", lcd).Set("greenLED", (Renderer)greenLed).Set("redLED", (Renderer)redLed)
                .Set("green", green).Set("red", red).Set("clear", clear);
            var hand = Scene.Make<BoxCollider>("Hand");
            hand.transform.position = new Vector3(0, 0, 0.12345f);

            // Not armed yet: nothing is read.
            sensor.OnTriggerEnter(hand);
            EngineLoop.Run(1);
            Assert.False(sensor.turnedOn);
            Assert.Null(greenLed.sharedMaterial);

            sensor.Toggle();
            sensor.OnTriggerEnter(hand);
            hand.transform.position = new Vector3(0, 0, 0.25678f);
            EngineLoop.Run(1);
            Assert.Equal(0.256f.ToString(), lcd.text);
            Assert.Same(green, greenLed.sharedMaterial);
            Assert.Same(clear, redLed.sharedMaterial);

            sensor.OnTriggerExit();
            EngineLoop.Run(1);
            Assert.Equal("OFF", lcd.text);
            Assert.Same(clear, greenLed.sharedMaterial);
            Assert.Same(red, redLed.sharedMaterial);
        }
    }
}
