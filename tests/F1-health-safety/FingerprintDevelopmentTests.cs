/*
 * Checks two chemical-development props through a simulated hand and the engine loop. Each prop is
 * assembled inactive, its private references set, and then activated. The hand grabs or squeezes,
 * and the test advances fixed numbers of frames to bracket when each effect happens.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // Developing prints with chemicals: the iodine jar's lid twists off on the first grab and
    // only then can crystals be poured; a reagent spray bottle sprays when the squeezed trigger
    // reaches full tilt, and not at all while spraying is off.
    public class FingerprintDevelopmentTests : HealthSafetyRun
    {
        [Fact]
        public void TheIodineLidComesOffOnceAndThenTheJarPours()
        {
            var go = Inactive("Iodine Jar");
            go.AddComponent<Rigidbody>();
            var grab = go.AddComponent<Grabbable>();
            var jar = go.AddComponent<IodineContainer>();
            var lid = new GameObject("Lid");
            lid.transform.SetParent(go.transform, false);
            var pour = new GameObject("Pour Trigger");
            pour.SetActive(false);
            Set(jar, "lid", lid);
            Set(jar, "rotateAxis", Vector3.up);
            Set(jar, "pourTrigger", pour);
            Set(jar, "lidAudioSource", go.AddComponent<AudioSource>());
            go.SetActive(true);
            EngineLoop.Run(1);

            var hand = MakeHand();
            // The lid is still attached after 30 frames but free after 61, so the twist finishes
            // somewhere between those two frame counts.
            hand.TryGrab(grab);
            EngineLoop.Run(30);
            Assert.Same(go.transform, lid.transform.parent);
            Assert.False(pour.activeSelf);
            EngineLoop.Run(31);
            // Once off, the lid is unparented and becomes its own grabbable whose body is the
            // rigidbody added to it. Only then is the pour trigger switched on.
            Assert.Null(lid.transform.parent);
            Assert.NotNull(lid.GetComponent<Rigidbody>());
            Assert.Same(lid.GetComponent<Rigidbody>(), lid.GetComponent<Grabbable>().body);
            Assert.True(pour.activeSelf);

            // Grabbing the jar again twists no second lid.
            hand.Release();
            // Releasing, regrabbing and running 70 frames takes longer than the first twist did,
            // so a single Grabbable on the lid shows the twist did not run again.
            hand.TryGrab(grab);
            EngineLoop.Run(70);
            Assert.Single(lid.GetComponents<Grabbable>());
        }

        [Fact]
        public void TheSprayBottleSpraysAtFullTiltOnlyWhileSprayingIsOn()
        {
            var go = Inactive("Ninhydrin Spray");
            go.AddComponent<Rigidbody>();
            go.AddComponent<Grabbable>();
            var handle = new GameObject("Handle");
            handle.transform.SetParent(go.transform, false);
            var bottle = go.AddComponent<SprayBottle>();
            // Play on awake is turned off so the mist runs only when the bottle starts it.
            var mist = Child<ParticleSystem>(go, "Mist");
            var main = mist.main;
            main.playOnAwake = false;
            Set(bottle, "handle", handle);
            Set(bottle, "handleAnimTime", 0.5f);
            Set(bottle, "spraySound", go.AddComponent<AudioSource>());
            Set(bottle, "sprayParticle", mist);
            var heard = new System.Collections.Generic.List<string>();
            bottle.OnSprayStart = new UnityEvent();
            bottle.OnSprayStart.AddListener(() => heard.Add("start"));
            bottle.OnSprayEnd = new UnityEvent();
            bottle.OnSprayEnd.AddListener(() => heard.Add("end"));
            go.SetActive(true);
            EngineLoop.Run(1);

            var hand = MakeHand();
            // With the trigger held, nothing happens in the first 20 frames. By 32 frames, just
            // past the 0.5 handle time, spraying has started and the handle is tilted to about 45
            // degrees.
            hand.TryGrab(bottle.grabbable);
            hand.Squeeze();
            EngineLoop.Run(20);
            Assert.Empty(heard);
            Assert.False(mist.isPlaying);
            EngineLoop.Run(12);
            Assert.Equal(new[] { "start" }, heard);
            Assert.True(mist.isPlaying);
            Assert.InRange(handle.transform.localEulerAngles.x, 40f, 50.1f);
            // Another 32 frames bring the end event and return the handle to 0, checked to one
            // decimal place.
            EngineLoop.Run(32);
            Assert.Equal(new[] { "start", "end" }, heard);
            Assert.Equal(0f, handle.transform.localEulerAngles.x, 1);

            // Unsqueeze followed by Squeeze makes a fresh press, and with canSpray off, 70 frames
            // produce no further start or end.
            bottle.canSpray = false;
            hand.Unsqueeze();
            hand.Squeeze();
            EngineLoop.Run(70);
            Assert.Equal(new[] { "start", "end" }, heard);
        }
    }
}
