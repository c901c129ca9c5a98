/*
 * Builds a gas dial and a burner by hand, wires the dial's angle-changed event to the burner's
 * SetFlame, and turns the held dial through three angles. At each angle it checks the burner's
 * value, whether the flame particles and the looping audio play, which clip is looping and at what
 * volume. The dial's 0–180 range with no snapping makes the expected value the angle over 180.
 */
using Autohand;
using BrabeMex.Experiments;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: heat over a Bunsen burner. Turning the gas dial lights the flame; a low setting hisses
    // gas, a high one roars louder with the dial; back at zero the flame goes out.
    public class BunsenBurnerTests : EngineRun
    {
        [Fact]
        public void TheDialSetsTheFlameAndItsSoundAndZeroPutsItOut()
        {
            var dialObject = new GameObject("Gas dial");
            dialObject.AddComponent<Rigidbody>();
            var grabbable = dialObject.AddComponent<Grabbable>();
            var dial = dialObject.AddComponent<NewGrabbableDial>();
            dial.MinimumAngle = 0f;
            dial.MaximumAngle = 180f;
            // With no snap step the reported angle is the one set, so 54 degrees gives 54 / 180 =
            // 0.3, the BurnerValue checked after the first turn.
            dial.snapAngleAmount = 0;

            var burnerObject = new GameObject("Bunsen burner");
            var flame = burnerObject.AddComponent<ParticleSystem>();
            var loop = burnerObject.AddComponent<AudioSource>();
            var gas = AudioClip.Create("gas", 4410, 1, 44100, false);
            var roar = AudioClip.Create("flame", 4410, 1, 44100, false);
            var burner = burnerObject.AddComponent<BunsenBurner>()
                .Set("burnerDial", dial).Set("flameParticles", flame).Set("loopSource", loop)
                .Set("gasSFX", gas).Set("flameSFX", roar);
            dial.AngleChangedEvent.AddListener(burner.SetFlame);

            EngineLoop.Run(1);
            // The dial is grabbed only after a frame has run, and every turn below happens while
            // the hand holds it.
            new GameObject("Hand").AddComponent<Hand>().TryGrab(grabbable);

            // Sets the dial's local Y rotation and runs one frame so the dial can report the new
            // angle before the checks.
            void Turn(float angle) { dialObject.transform.localEulerAngles = new Vector3(0f, angle, 0f); EngineLoop.Run(1); }

            Turn(54f);
            Assert.Equal(0.3f, burner.BurnerValue, 3);
            Assert.True(flame.isPlaying);
            Assert.True(loop.isPlaying);
            Assert.Same(gas, loop.clip);
            Assert.Equal(1f, loop.volume);
            // At a value of 0.3 the gas clip plays at full volume and the flame's start lifetime
            // reads 0.165.
            Assert.Equal(0.165f, flame.main.startLifetime.constant, 3);

            // 126 / 180 = 0.7, a high setting, so the loop switches to the roar clip at volume
            // 0.35.
            Turn(126f);
            Assert.Same(roar, loop.clip);
            Assert.Equal(0.35f, loop.volume, 3);

            Turn(0f);
            Assert.Equal(0f, burner.BurnerValue);
            Assert.False(flame.isPlaying);
            Assert.False(loop.isPlaying);
        }
    }
}
