/*
 * Drives thermal machines, a scale, a microscope, a stopwatch, a ruler, a thermometer and a drying
 * mixture through their public methods and trigger messages, then checks displays, temperatures
 * and logs. Machine builds a ThermalModulator with its text and particle fields filled in. Sample
 * builds a beaker carrying a PhotonView and a NetworkedTempHandler at a given start temperature.
 * Several tests put a beaker on a machine by sending OnTriggerEnter and OnTriggerExit with
 * SendMessage. Tests that log create a VXRAccount and a LabReport first, read the report's
 * actionLog list directly, and check timing by stepping EngineLoop a set number of times.
 */
using System.Collections.Generic;
using Autohand;
using BrabeMex.Experiments;
using BrabeMex.Length;
using BrabeMex.Mass;
using BrabeMex.Microscope;
using BrabeMex.Startup;
using BrabeMex.Temperature;
using BrabeMex.Tickable;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Jobs: heat and cool on thermal machines, weigh on a scale, look through the microscope.
    // The stand-in physics reports no overlaps, so the tests deliver the trigger calls.
    public class LabInstrumentTests : EngineRun
    {
        /// <summary>
        /// Adds a component of the given type on its own new GameObject; used for the labels and
        /// displays.
        /// </summary>
        static T Text<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        static ThermalModulator Machine(string name, float min, float max)
        {
            var go = new GameObject(name);
            // Each machine starts switched on, with separate text objects for the idle,
            // temperature and unit labels and a particle system on the machine's own GameObject.
            var machine = go.AddComponent<ThermalModulator>()
                .Set("minTemp", min).Set("maxTemp", max).Set("startOn", true)
                .Set("idleText", Text<TextMeshProUGUI>("idle")).Set("tempText", Text<TextMeshProUGUI>("temp"))
                .Set("tempTextText", Text<TextMeshProUGUI>("temp label")).Set("unitText", Text<TextMeshProUGUI>("unit"))
                .Set("unitTextText", Text<TextMeshProUGUI>("unit label")).Set("heatParticles", go.AddComponent<ParticleSystem>());
            return machine;
        }

        static (NetworkedTempHandler handler, Collider collider) Sample(float start)
        {
            var go = new GameObject("Beaker");
            // The object stays inactive while the view ID and start temperature are set, so the
            // handler begins at that value.
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = 11;
            go.AddComponent<Rigidbody>();
            var collider = go.AddComponent<BoxCollider>();
            var handler = go.AddComponent<NetworkedTempHandler>().Set("temperature", start);
            go.SetActive(true);
            return (handler, collider);
        }

        [Fact]
        public void ABeakerWarmsOnTheHotPlateAtItsStepAndCoolsInTheIceBathToTheBathsTemperature()
        {
            var plate = Machine("Hot plate", 40f, 60f);
            var bath = Machine("Ice bath", -20f, 0f);
            var (beaker, collider) = Sample(20f);
            EngineLoop.Run(1);

            // Sixty steps on the plate raise the beaker five degrees, from 20 to 25, and make the
            // plate its current ThermalModulator.
            plate.SendMessage("OnTriggerEnter", collider);
            EngineLoop.Run(60);
            Assert.Equal(25f, beaker.GetTemperature(), 1);
            Assert.Same(plate, beaker.ThermalModulator);
            // 122°F is 50°C, the middle of the plate's 40–60 range.
            Assert.Equal("122<sup>o</sup>F", ((TMP_Text)plate.Get("tempText")).text);
            Assert.True(((ParticleSystem)plate.Get("heatParticles")).isPlaying);

            plate.SendMessage("OnTriggerExit", collider);
            // Leaving the plate first means only one machine acts on the beaker; sixty steps in
            // the bath take it back down five degrees to 20.
            bath.SendMessage("OnTriggerEnter", collider);
            EngineLoop.Run(60);
            Assert.Equal(20f, beaker.GetTemperature(), 1);
            EngineLoop.Run(400);
            // Four hundred more steps reach −10, the middle of the bath's −20 to 0 range, and the
            // beaker holds there exactly instead of cooling further.
            Assert.Equal(-10f, beaker.GetTemperature());
        }

        [Fact]
        public void ThePowerButtonSwitchesAMachineWithoutAUnitDialOffAndOnAgain()
        {
            var plate = Machine("Hot plate", 40f, 60f);
            EngineLoop.Run(1);
            var heat = (ParticleSystem)plate.Get("heatParticles");
            Assert.True(heat.isPlaying);

            // The first press switches the machine off, stopping the particles and showing the
            // idle text; the second press starts the particles again.
            plate.OnPowerButton();
            EngineLoop.Run(1);
            Assert.False(heat.isPlaying);
            Assert.True(((TMP_Text)plate.Get("idleText")).gameObject.activeSelf);
            plate.OnPowerButton();
            EngineLoop.Run(1);
            Assert.True(heat.isPlaying);
        }

        [Fact]
        public void CraftingBoundsStopTheChangeAndAResetReturnsToTheStartTemperature()
        {
            Scene.Room();
            var (beaker, _) = Sample(20f);
            EngineLoop.Run(1);

            // The completion data sets crafting bounds; with them in place, 120 hot readings leave
            // the beaker at 22 instead of warming further.
            beaker.AcceptData(null, new Dictionary<string, object> { ["completion_data"] = "TempMinMax:X,22" });
            EngineLoop.Run(1);
            for (int i = 0; i < 120; i++) beaker.ReceiveTemp(100f, false);
            Assert.Equal(22f, beaker.GetTemperature());

            // Other data leaves the bounds as they are; a reset clears them.
            beaker.AcceptData(null, new Dictionary<string, object> { ["completion_data"] = "Colour:red" });
            // A colour entry and an empty dictionary both leave the bound at 22.
            beaker.AcceptData(null, new Dictionary<string, object>());
            EngineLoop.Run(1);
            beaker.ReceiveTemp(100f, false);
            Assert.Equal(22f, beaker.GetTemperature());
            // Reset returns the beaker to its 20-degree start and drops the bound, so the same 120
            // readings now reach 30.
            beaker.Reset();
            Assert.Equal(20f, beaker.GetTemperature());
            for (int i = 0; i < 120; i++) beaker.ReceiveTemp(100f, false);
            Assert.Equal(30f, beaker.GetTemperature(), 2);
        }

        [Fact]
        public void TheScaleShowsTheMassOnItLessTheTareAndLogsEachPlacement()
        {
            new GameObject("Account").AddComponent<VXRAccount>();
            var log = (List<string>)new GameObject("Lab report").AddComponent<LabReport>().Get("actionLog");
            var display = Text<TextMeshPro>("Scale display");
            var scale = new GameObject("Scale").AddComponent<Scale>().Set("display", display);
            Collider Weight(string name, float mass)
            {
                var go = new GameObject(name);
                go.AddComponent<Rigidbody>();
                go.AddComponent<MassProvider>().value = mass;
                return go.AddComponent<BoxCollider>();
            }
            var dish = Weight("Dish", 50f);
            var salt = Weight("Salt", 12.5f);
            EngineLoop.Run(1);
            // The display shows the mass followed by " u" and starts at 0.
            Assert.Equal("0 u", display.text);

            scale.SendMessage("OnTriggerEnter", dish);
            EngineLoop.Run(1);
            Assert.Equal("50 u", display.text);
            // Taring with the 50 dish on the scale brings the reading to 0.
            scale.TareButton();
            EngineLoop.Run(1);
            Assert.Equal("0 u", display.text);

            scale.SendMessage("OnTriggerEnter", salt);
            EngineLoop.Run(1);
            Assert.Equal("12.5 u", display.text);
            scale.SendMessage("OnTriggerExit", dish);
            EngineLoop.Run(1);
            // Taking the dish off leaves 12.5 on the scale while the tare of 50 still applies:
            // 12.5 − 50 = −37.5.
            Assert.Equal("-37.5 u", display.text);
            Assert.Contains(log, l => l.Contains("Place object with mass of 50 onto scale"));
            Assert.Contains(log, l => l.Contains("Set scale's tare to 50"));
            Assert.Contains(log, l => l.Contains("Removed object with mass of 50 from scale"));
        }

        [Fact]
        public void ASlideUnderTheMicroscopeShowsTheImageOfTheLensTheZoomDialPicks()
        {
            new GameObject("Account").AddComponent<VXRAccount>();
            new GameObject("Lab report").AddComponent<LabReport>();
            Renderer Screen(string name) { var r = new GameObject(name).AddComponent<MeshRenderer>(); r.sharedMaterial = new Material((Shader)null); return r; }
            NewGrabbableDial Dial(string name)
            {
                var go = new GameObject(name);
                go.AddComponent<Rigidbody>();
                go.AddComponent<Grabbable>();
                var dial = go.AddComponent<NewGrabbableDial>();
                // Each dial turns over 0–180 degrees with no snapping, so the angle set below is
                // used exactly as given.
                dial.MinimumAngle = 0f; dial.MaximumAngle = 180f; dial.snapAngleAmount = 0;
                return dial;
            }
            var camera = new GameObject("Micro camera").AddComponent<Camera>();
            camera.targetTexture = new RenderTexture(64, 64, 0);
            var zoom = Dial("Zoom");
            var lenses = new GameObject("Lenses").transform;
            var microscope = new GameObject("Microscope").AddComponent<BrabeMex.Microscope.Microscope>()
                .Set("snapPos", new GameObject("Snap").transform).Set("snapPosCentered", new GameObject("Centre").transform)
                .Set("lenses", lenses).Set("screen", Screen("Screen")).Set("microCam", camera)
                .Set("bigVersion", Screen("Big")).Set("blurPlane", Screen("Blur"))
                .Set("zoomInfo", Text<TextMeshPro>("Zoom info")).Set("panInfo", Text<TextMeshPro>("Pan info"))
                .Set("camLight", new GameObject("Light").AddComponent<Light>())
                .Set("panXDial", Dial("Pan X")).Set("panYDial", Dial("Pan Y")).Set("zoomDial", zoom).Set("focusDial", Dial("Focus"));
            // The zoom dial's angle events reach the microscope only through this listener.
            zoom.AngleChangedEvent.AddListener(microscope.OnZoomKnob);
            var slide = new GameObject("Onion slide");
            slide.AddComponent<Rigidbody>();
            var snappable = slide.AddComponent<SnappableToMicroscope>();
            // The slide offers one texture per lens, and the asserts compare the image shown
            // against them by reference.
            snappable.x4 = new Texture2D(1, 1); snappable.x10 = new Texture2D(1, 1); snappable.x40 = new Texture2D(1, 1);
            bool inUse = false;
            microscope.startUsingMicroscope.AddListener(() => inUse = true);
            EngineLoop.Run(2);

            // Snapping the slide starts use of the microscope and shows the 4x image, with both
            // pan dials still at their starting angle.
            microscope.OnSnap(null, slide.GetComponent<Grabbable>());
            Assert.True(inUse);
            Assert.Equal("4.0x", ((TMP_Text)microscope.Get("zoomInfo")).text);
            Assert.Equal("x: -10.0mm\ny: -10.0mm", ((TMP_Text)microscope.Get("panInfo")).text);
            Assert.Same(snappable.x4, ((Renderer)microscope.Get("bigVersion")).sharedMaterial.mainTexture);

            new GameObject("Hand").AddComponent<Hand>().TryGrab(zoom.GetComponent<Grabbable>());
            // The zoom dial is grabbed before its angle is set to 100 of 180. Forty steps later
            // the 10x lens is picked, the lens holder stands at 120 degrees and the light
            // intensity is 6.5.
            zoom.transform.localEulerAngles = new Vector3(0f, 100f, 0f);
            EngineLoop.Run(40);
            Assert.Equal("10.0x", ((TMP_Text)microscope.Get("zoomInfo")).text);
            Assert.Same(snappable.x10, ((Renderer)microscope.Get("bigVersion")).sharedMaterial.mainTexture);
            Assert.Equal(120f, lenses.localEulerAngles.y, 2);
            Assert.Equal(6.5f, ((Light)microscope.Get("camLight")).intensity);
        }
    
        [Fact]
        public void TheStopwatchStartsAndStopsOnATapAndAHoldResetsItWithoutStartingAgain()
        {
            var go = new GameObject("Stopwatch");
            go.SetActive(false);
            var ticks = go.AddComponent<NetworkedTickHandler>();
            ticks.lifetime = 3600f;
            ticks.autoTick = true;
            // The tick handler starts disabled, and after the hold-reset below it must be disabled
            // again.
            ticks.enabled = false;
            var clip = AudioClip.Create("click", 10, 1, 44100, false);
            var watch = go.AddComponent<Stopwatch>().Set("textOutput", Text<TextMeshPro>("Face")).Set("hand", new GameObject("Hand").transform)
                .Set("ticker", go.AddComponent<AudioSource>()).Set("buttonSound", clip).Set("buttonBeep", clip);
            go.SetActive(true);
            var face = (TMP_Text)watch.Get("textOutput");
            // A tap is a press held for one step.
            void Tap() { watch.OnActivate(); EngineLoop.Run(1); watch.OnDeactivate(); }
            EngineLoop.Run(1);
            Assert.Equal("00:00:00", face.text);

            Tap();
            EngineLoop.Run(125);
            // The second tap stops the watch after about 125 steps; the face reads 2 seconds and
            // still does sixty steps later.
            Tap();
            EngineLoop.Run(60);
            Assert.Equal("00:00:02", face.text);

            // Holding for seventy steps resets the face to zero, and the tick handler ends
            // disabled, so releasing the button does not start the watch again.
            watch.OnActivate();
            EngineLoop.Run(70);
            watch.OnDeactivate();
            EngineLoop.Run(60);
            Assert.Equal("00:00:00", face.text);
            Assert.False(ticks.enabled);
        }

        [Fact]
        public void AHeldRulerMeasuresWhatItTouchesAtMostTwiceASecond()
        {
            Scene.Room();
            new GameObject("Account").AddComponent<VXRAccount>();
            var log = (List<string>)new GameObject("Lab report").AddComponent<LabReport>().Get("actionLog");
            var go = new GameObject("Ruler");
            go.AddComponent<PhotonView>().ViewID = 16;
            go.AddComponent<Rigidbody>();
            go.AddComponent<GrabbableNetworkController>();
            var display = Text<TextMeshProUGUI>("Reading");
            // The reading display starts off; the first reading must turn it on.
            display.enabled = false;
            var ruler = go.AddComponent<Ruler>().Set("display", display);
            int readings = 0;
            ruler.onRecieveLength.AddListener(() => readings++);
            var pencil = new GameObject("Pencil");
            pencil.AddComponent<Rigidbody>();
            var length = pencil.AddComponent<LengthProvider>();
            length.value = 12.5f;
            var collider = pencil.AddComponent<BoxCollider>();
            EngineLoop.Run(1);

            // A touch while the ruler is not held gives no reading.
            go.SendMessage("OnTriggerEnter", collider);
            EngineLoop.Run(1);
            Assert.Equal(0, readings);

            new GameObject("Hand").AddComponent<Hand>().TryGrab(go.GetComponent<Grabbable>());
            go.SendMessage("OnTriggerEnter", collider);
            EngineLoop.Run(1);
            // Once the ruler is held, two touches one step apart give a single reading and one log
            // line, because the second falls inside the half-second wait.
            go.SendMessage("OnTriggerEnter", collider);
            EngineLoop.Run(1);
            Assert.Equal(1, readings);
            Assert.True(display.enabled);
            Assert.Single(log, l => l.Contains("Recorded length of"));

            // After thirty more steps, a touch produces a second reading.
            EngineLoop.Run(30);
            go.SendMessage("OnTriggerEnter", collider);
            EngineLoop.Run(1);
            Assert.Equal(2, readings);
        }

        [Fact]
        public void AHeldThermometerInTheBeakerShowsItsTemperatureAndTheMercuryRisesToIt()
        {
            var (beaker, beakerCollider) = Sample(62f);
            var go = new GameObject("Thermometer");
            go.AddComponent<PhotonView>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<GrabbableNetworkController>();
            var display = Text<TextMeshProUGUI>("Reading");
            var mercury = new GameObject("Mercury").transform;
            var scale = Text<TextMeshPro>("Celsius scale");
            var thermometer = go.AddComponent<Thermometer>().Set("display", display).Set("mercury", mercury)
                .Set("cText", scale).Set("fText", Text<TextMeshPro>("Fahrenheit scale"));
            EngineLoop.Run(1);

            thermometer.SendMessage("OnTriggerEnter", beakerCollider);
            EngineLoop.Run(1);
            // While not held, the thermometer shows nothing for the 62° beaker.
            Assert.Equal("", display.text);

            new GameObject("Hand").AddComponent<Hand>().TryGrab(go.GetComponent<Grabbable>());
            thermometer.SendMessage("OnTriggerEnter", beakerCollider);
            EngineLoop.Run(1);
            // Once held, it shows the beaker's temperature at once. After 600 more steps the
            // Celsius scale text begins at 100 and steps down by tens, and the mercury's height
            // has risen to 72.486.
            Assert.Equal("62°C", display.text);
            EngineLoop.Run(600);
            Assert.StartsWith("100\n90\n", scale.text);
            Assert.Equal(72.486f, mercury.localScale.y, 2);
        }

        [Fact]
        public void AMixtureSwirledBeforeAPlayerJoinedDriesOnTheHeaterForThatPlayerToo()
        {
            Scene.Room();
            new GameObject("Account").AddComponent<VXRAccount>();
            new GameObject("Lab report").AddComponent<LabReport>();
            var heater = Machine("Heater", 110f, 130f);
            var (dish, collider) = Sample(20f);
            // Both copies of the mixture share the dish's PhotonView.
            var view = dish.GetComponent<PhotonView>();
            SaltSandDissolve Mixture(string name, Transform parent)
            {
                var go = new GameObject(name);
                go.SetActive(false);
                go.transform.SetParent(parent);
                go.AddComponent<MeshRenderer>();
                var mixture = go.AddComponent<SaltSandDissolve>().Set("numShakes", 1).Set("photonView", view);
                go.SetActive(true);
                return mixture;
            }
            // The master's copy was soaked and swirled; the joiner's copy sits in the dish and asks for its state.
            var master = Mixture("Master's mixture", null).Set("_amountWet", 10f);
            // The master's copy is soaked and swirled once, which matches numShakes of 1.
            master.Swirl();
            var joined = Mixture("Joiner's mixture", dish.transform);
            int dried = 0;
            joined.onDry = new UnityEngine.Events.UnityEvent();
            joined.onDry.AddListener(() => dried++);
            EngineLoop.Run(1);
            // ProcessSyncRequest is private, so it is called by reflection as if the local player
            // had asked the master for its state; afterwards the joiner's copy behaves as swirled.
            typeof(SaltSandDissolve).GetMethod("ProcessSyncRequest", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(master, new object[] { PhotonNetwork.LocalPlayer });

            // On the heater's 110–130 range, the joiner's copy sitting in the dish dries exactly
            // once within 700 steps.
            heater.SendMessage("OnTriggerEnter", collider);
            EngineLoop.Run(700);
            Assert.Equal(1, dried);
        }
}
}
