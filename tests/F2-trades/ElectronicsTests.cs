/*
 * Checks two bench devices without a full circuit. The ultrasonic sensor is tested for its readout
 * and LED materials as a collider enters and leaves. The multimeter is tested for the voltage and
 * ground text of the rail under its probe. A helper builds rails with one slot each, ties the slot
 * to a wire end and recomputes the rail. The multimeter's non-public trigger handlers are then
 * called by reflection with that slot's collider.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: the electronics bench's ultrasonic distance sensor, its LCD and its two LEDs; rule: the multimeter reads a breadboard rail.
    public class ElectronicsTests : EngineRun
    {
        [Fact]
        public void ArmedSensorShowsTheDistanceToWhatEntersInWholeMillimetresAndOffWhenItLeaves()
        {
            // Named materials without a shader are enough, since the test only compares which
            // material each LED holds.
            Material Mat(string n) => new Material((Shader)null) { name = n };
            Material green = Mat("green"), red = Mat("red"), clear = Mat("clear");
            var lcd = Scene.Make<Text>("LCD");
            var greenLed = Scene.Make<MeshRenderer>("Green LED");
            var redLed = Scene.Make<MeshRenderer>("Red LED");
            var sensor = Scene.Make<UltrasonicSensor>("Ultrasonic sensor")
                .Set("displayText", lcd).Set("greenLED", greenLed).Set("redLED", redLed)
                .Set("green", green).Set("red", red).Set("clear", clear);
            var hand = Scene.Make<BoxCollider>("Hand");
            hand.transform.position = new Vector3(0, 0, 0.12345f);

            // Not armed yet: nothing is read.
            sensor.OnTriggerEnter(hand);
            EngineLoop.Run(1);
            Assert.False(sensor.turnedOn);
            Assert.Null(greenLed.sharedMaterial);

            // Once toggled on, the sensor tracks the hand that entered. The hand moves to z
            // 0.25678 after entering, and the LCD reads 0.256: cut, not rounded, to whole
            // millimetres. Green is lit and red is clear.
            sensor.Toggle();
            sensor.OnTriggerEnter(hand);
            hand.transform.position = new Vector3(0, 0, 0.25678f);
            EngineLoop.Run(1);
            Assert.Equal(0.256f.ToString(), lcd.text);
            Assert.Same(green, greenLed.sharedMaterial);
            Assert.Same(clear, redLed.sharedMaterial);

            // Leaving shows OFF, clears green and lights red.
            sensor.OnTriggerExit();
            EngineLoop.Run(1);
            Assert.Equal("OFF", lcd.text);
            Assert.Same(clear, greenLed.sharedMaterial);
            Assert.Same(red, redLed.sharedMaterial);
        }
            /// <summary>
            /// Makes a rail of the given polarity with one slot whose wire end belongs to the given
            /// wire. It then recomputes the rail so its voltage and grounding follow that wire.
            /// </summary>
            static BreadboardSlot RailSlot(string name, bool positive, Wire wire)
        {
            var rail = Scene.Make<BreadboardRail>(name);
            rail.isPositive = positive;
            var slot = Scene.Make<BreadboardSlot>(name + " hole", rail.transform);
            slot.gameObject.AddComponent<BoxCollider>();
            slot.rail = rail;
            slot.connectedWireConnection = Scene.Make<WireConnection>(name + " wire end").Set("ownWire", wire);
            rail.slots = new[] { slot };
            rail.UpdateRailVoltageAndGrounding();
            return slot;
        }

        /// <summary>
        /// Looks up the multimeter's non-public handler by name and invokes it with the slot's box
        /// collider as the probe contact.
        /// </summary>
        static void Probe(Multimeter meter, string message, BreadboardSlot slot) =>
            typeof(Multimeter).GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(meter, new object[] { slot.GetComponent<Collider>() });

        [Fact]
        public void MultimeterReadsTheVoltageAndGroundOfTheRailTheMicrocontrollerFeedsAndZeroOffIt()
        {
            var power = Scene.Make<Wire>("5V wire");
            power.voltage = 5f;
            power.isConnectedToMicroController = true;
            var ground = Scene.Make<Wire>("GND wire");
            ground.isGround = true;
            ground.isConnectedToMicroController = true;
            var loose = Scene.Make<Wire>("Loose wire");
            loose.voltage = 5f;
            var meter = Scene.Make<Multimeter>("Multimeter");
            var texts = new[] { "voltageText", "groundText", "ioText" };
            foreach (var t in texts) meter.Set(t, Scene.Make<UnityEngine.UI.Text>(t));
            meter.Set("lightMesh", Scene.Make<MeshRenderer>("Light")).Set("audioSource", Scene.Make<AudioSource>("Beep"));
            string Read(string t) => meter.Get<UnityEngine.UI.Text>(t).text;

            // The microcontroller's 5 V wire feeds its rail, so the meter reads 5Volts and not
            // ground.
            Probe(meter, "OnTriggerEnter", RailSlot("Power rail", true, power));
            Assert.Equal(("5Volts", "No"), (Read("voltageText"), Read("groundText")));
            // The microcontroller's ground wire gives 0Volts and ground Yes.
            Probe(meter, "OnTriggerEnter", RailSlot("Ground rail", false, ground));
            Assert.Equal(("0Volts", "Yes"), (Read("voltageText"), Read("groundText")));
            var unfed = RailSlot("Unfed rail", true, loose);   // a wire not from the microcontroller feeds nothing
            Probe(meter, "OnTriggerEnter", unfed);
            Assert.Equal(("0Volts", "No"), (Read("voltageText"), Read("groundText")));
            // Taking the probe off shows 0V, a different text from the 0Volts of a reading.
            Probe(meter, "OnTriggerExit", unfed);
            Assert.Equal("0V", Read("voltageText"));
        }
    }
}
