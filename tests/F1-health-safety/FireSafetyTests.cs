/*
 * Exercises the fire-safety module through its scene components: an extinguisher and fires built
 * by helpers, scenarios with a phone and door handle, the scenario manager with its report card,
 * and the tutorial. MakeExtinguisher keeps the extinguisher, its spray and its pin in fields, so
 * Hit and the tests can reach them. Hit stands in for particle collisions by sending the spray one
 * collision message per particle. Times are counted in engine frames at 60 to a second, and
 * simulated hands grab, squeeze and release.
 */
using System.Collections.Generic;
using System.Linq;
using Autohand;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The extinguisher tutorial: grab the extinguisher, pull its pin, squeeze, and sweep the spray
    // over the fire until it goes out; how fast it goes out depends on extinguisher and fire class.
    public class FireSafetyTests : HealthSafetyRun
    {
        /// <summary>
        /// Set by MakeExtinguisher and overwritten by each call, so a test always works with the
        /// last extinguisher it made.
        /// </summary>
        FireExtinguisher extinguisher;
        ExtinguisherParticles spray;
        ExtinguisherPin pin;

        /// <summary>
        /// Each part is built inactive and the whole extinguisher is activated last, so its
        /// components start with every reference already wired. The spray component points back at
        /// the extinguisher it belongs to.
        /// </summary>
        void MakeExtinguisher(ExtinguisherType type)
        {
            var go = Inactive("Extinguisher");
            go.AddComponent<Rigidbody>();
            go.AddComponent<Grabbable>();
            extinguisher = go.AddComponent<FireExtinguisher>();
            extinguisher.ExtinguisherType = type;

            var pinGo = Inactive("Pin", go.transform);
            pinGo.AddComponent<BoxCollider>();
            pinGo.AddComponent<Grabbable>();
            pin = pinGo.AddComponent<ExtinguisherPin>();
            Set(pin, "pinPullAudio", pinGo.AddComponent<AudioSource>());
            Set(pin, "pinMaterial", new Material((Shader)null));
            pinGo.SetActive(true);

            var foamGo = Inactive("Foam", go.transform);
            var particles = foamGo.AddComponent<ParticleSystem>();
            var main = particles.main;
            // Play on awake is off so the foam runs only when the extinguisher starts it, which
            // the pin test relies on.
            main.playOnAwake = false;
            foamGo.SetActive(true);
            spray = particles.gameObject.AddComponent<ExtinguisherParticles>();
            Set(spray, "extinguisher", extinguisher);
            Set(extinguisher, "pin", pin);
            Set(extinguisher, "foamParticle", particles);
            Set(extinguisher, "handleTop", Child<Transform>(go, "Handle"));
            Set(extinguisher, "nozzleHead", Child<Transform>(go, "Nozzle"));
            Set(extinguisher, "extinguisherAudio", go.AddComponent<AudioSource>());
            go.SetActive(true);
        }

        /// <summary>
        /// A fire is a 2-unit box collider with one flame system, one sound and a hidden smoke
        /// parent for when it goes out, and StartFire lights it before it is returned.
        /// </summary>
        static Fire MakeFire(FireType type)
        {
            var go = Inactive("Fire");
            go.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
            var fire = go.AddComponent<Fire>();
            Set(fire, "FireType", type);
            Set(fire, "particleSystems", new[] { Child<ParticleSystem>(go, "Flames") });
            Set(fire, "soundEffects", new[] { go.AddComponent<AudioSource>() });
            var smoke = new GameObject("Smoke");
            smoke.SetActive(false);
            Set(fire, "extinguishSmokeParticleParent", smoke);
            go.SetActive(true);
            fire.StartFire();
            return fire;
        }

        // Spray particles striking the fire, as the particle system reports its collisions.
        int Hit(Fire fire, int particles)
        {
            // SendMessage runs synchronously, so the fire's state can be checked straight after
            // the call with no frames run.
            for (int i = 0; i < particles; i++) spray.SendMessage("OnParticleCollision", fire.gameObject);
            return particles;
        }

        [Fact]
        public void ThePinMustBePulledBeforeTheSprayPutsOutTheFire()
        {
            MakeExtinguisher(ExtinguisherType.Foam);
            var fire = MakeFire(FireType.ClassA);
            ExtinguisherType? putOutWith = null;
            fire.OnFireExtinguished += type => putOutWith = type;
            // Two frames let the extinguisher and fire finish starting up before any hand acts.
            EngineLoop.Run(2);

            var right = MakeHand();
            var left = MakeHand(left: true);
            var foam = Get<ParticleSystem>(extinguisher, "foamParticle");
            right.TryGrab(extinguisher.grabComponent);
            // Squeezing with the pin still in must not start the foam.
            right.Squeeze();
            EngineLoop.Run(2);
            Assert.False(foam.isPlaying);

            right.Unsqueeze();
            // The trigger is released first so the next squeeze is a fresh press, and grabbing the
            // pin with the other hand pulls it at once.
            left.TryGrab(pin.GetComponent<Grabbable>());
            Assert.True(pin.IsPinPulled);
            right.Squeeze();
            EngineLoop.Run(2);
            Assert.True(foam.isPlaying);

            // Aimed at the fire for 60 frames and swept over it in 30 of them: half the spraying
            // is sweeping.
            extinguisher.currentTargetFire = fire;
            var nozzle = Get<Transform>(extinguisher, "nozzleHead");
            EngineLoop.Run(30);
            // Each of the last 30 frames moves the nozzle 0.01 sideways, the movement that the
            // sweep score counts.
            for (int i = 0; i < 30; i++) { nozzle.localPosition += new Vector3(0.01f, 0f, 0f); EngineLoop.Run(1); }
            Assert.InRange(fire.GetSweepingScore(), 45f, 55f);

            // Foam is worth 1.7 a particle: 100 are needed, so the 59th puts it out.
            Hit(fire, 58);
            // 58 × 1.7 = 98.6 falls short of 100, and the fire has shrunk from its 1.2 scale
            // without vanishing. The 59th hit brings the total to 100.3.
            Assert.Null(putOutWith);
            Assert.True(fire.transform.localScale.x > 0f && fire.transform.localScale.x < 1.2f);
            Hit(fire, 1);
            Assert.Equal(ExtinguisherType.Foam, putOutWith);
            // Going out reports the extinguisher type, disables the fire's collider and shows its
            // smoke.
            Assert.False(fire.GetComponent<BoxCollider>().enabled);
            Assert.True(Get<GameObject>(fire, "extinguishSmokeParticleParent").activeSelf);

            right.Unsqueeze();
            Assert.False(foam.isPlaying);
        }

        [Fact]
        public void WaterOnAClassBFireNeverPutsItOut()
        {
            MakeExtinguisher(ExtinguisherType.Water);
            var fire = MakeFire(FireType.ClassB);
            bool putOut = false;
            fire.OnFireExtinguished += type => putOut = true;
            EngineLoop.Run(2);

            // A thousand hits leave the fire at its full 1.2 scale to four places, so water does
            // nothing at all to a class B fire rather than working slowly.
            Hit(fire, 1000);

            Assert.False(putOut);
            Assert.Equal(1.2f, fire.transform.localScale.x, 4);
        }

        [Fact]
        public void CarbonDioxideOnAClassAFireWorksAtFourFifths()
        {
            MakeExtinguisher(ExtinguisherType.C02);
            var fire = MakeFire(FireType.ClassA);
            bool putOut = false;
            fire.OnFireExtinguished += type => putOut = true;
            EngineLoop.Run(2);

            // 1.2 a particle times 0.8: 105 particles are needed where 84 would do at full efficacy.
            Hit(fire, 104);
            Assert.False(putOut);
            Hit(fire, 1);
            Assert.True(putOut);
        }
            // A scenario as the scene holds it: the room's phone and the door handle to leave by.
        static FireScenario MakeScenario(bool extinguishable, Fire[] fires, ParticleSystem[] flames)
        {
            // The phone is built on its own inactive object with a grabbable, the door handle is a
            // child of the scenario, and the scenario is activated with its fires and flames
            // already set.
            var phoneGo = Inactive("Phone");
            phoneGo.AddComponent<Grabbable>();
            var go = Inactive("Scenario");
            var scenario = go.AddComponent<FireScenario>();
            scenario.isExtinguishable = extinguishable;
            scenario.phone = phoneGo.AddComponent<FSPhone>();
            Set(scenario, "firesToExtinguish", fires);
            Set(scenario, "fireParticles", flames);
            Set(scenario, "doorHandleGrabbable", Child<Grabbable>(go, "Door Handle"));
            go.SetActive(true);
            return scenario;
        }

        [Fact]
        public void AnEvacuationMustReachTheDoorWithinFortySeconds()
        {
            var flames = Child<ParticleSystem>(new GameObject("Kitchen"), "Flames");
            // A scenario that cannot be extinguished and has no fires, so the run is decided by
            // the call and the door alone.
            var scenario = MakeScenario(false, new Fire[0], new[] { flames });
            FireScenario left = null;
            scenario.OnEvacuateDelegate += s => left = s;
            scenario.StartScenario();
            flames.Play();

            scenario.phone.On911CallMade();
            Assert.True(scenario.CallMade);
            // At 30 s the evacuation is still on time and at 41 s it is late, yet evacuateTime has
            // stopped within a frame or two of 40 rather than running on to 41.
            EngineLoop.Run(60 * 30);
            Assert.True(scenario.EvacuatedOnTime);
            EngineLoop.Run(60 * 11);
            Assert.False(scenario.EvacuatedOnTime);
            Assert.InRange(scenario.evacuateTime, 40f, 40.03f);

            // Grabbing the door handle is the evacuation: it raises the evacuate delegate with
            // this scenario and stops the flames.
            MakeHand().TryGrab(Get<Grabbable>(scenario, "doorHandleGrabbable"));
            Assert.True(scenario.Evacuated);
            Assert.Same(scenario, left);
            Assert.False(flames.isPlaying);

            // A fresh start clears the run: the call and the timer count again.
            scenario.StartScenario();
            Assert.False(scenario.CallMade || scenario.Evacuated);
            Assert.True(scenario.EvacuatedOnTime);

            // Out of the door a second before the limit: still on time once the limit has passed.
            EngineLoop.Run(60 * 39);
            MakeHand().TryGrab(Get<Grabbable>(scenario, "doorHandleGrabbable"));
            Assert.True(scenario.Evacuated);
            EngineLoop.Run(60 * 2);
            Assert.True(scenario.EvacuatedOnTime);
        }

        [Fact]
        public void AnExtinguishingScenarioEndsWhenEveryFireIsOut()
        {
            MakeExtinguisher(ExtinguisherType.Foam);
            var stove = MakeFire(FireType.ClassA);
            var bin = MakeFire(FireType.ClassA);
            // Two class A fires under foam, each needing the 59 hits traced in the pin test.
            var scenario = MakeScenario(true, new[] { stove, bin }, new ParticleSystem[0]);
            int completions = 0;
            scenario.OnFireExtinguishedDelegate += s => completions++;
            scenario.StartScenario();
            EngineLoop.Run(60);

            // One fire out is not enough. The second completes the scenario exactly once and
            // records foam as the last extinguisher.
            Hit(stove, 59);
            Assert.False(scenario.WasFireExtinguished);
            Hit(bin, 59);
            Assert.Equal(1, completions);
            Assert.True(scenario.WasFireExtinguished);
            Assert.Equal(ExtinguisherType.Foam, scenario.LastExtinguisherUsed);
            // An extinguishTime of about 1 s matches the 60 frames run before the hits, which
            // themselves take no frames.
            Assert.InRange(scenario.extinguishTime, 0.9f, 1.1f);
            Assert.Equal(HandType.none, Get<Grabbable>(scenario, "doorHandleGrabbable").handType);
            Assert.Equal(stove.GetSweepingScore() + bin.GetSweepingScore(), scenario.ScenarioSweepScore);

            // Run again, each fire still counts once: with one fire out the other still burns.
            scenario.StartScenario();
            // After the restart only the stove is hit again, and the scenario stays unfinished
            // with the completion count still at 1.
            Hit(stove, 59);
            Assert.False(scenario.WasFireExtinguished);
            Assert.Equal(1, completions);
        }

        // The local player's rig, which the scenarios move with its teleporter.
        static void PlayerRig()
        {
            // The rig is built inactive with the watch, teleport source and indicator set before
            // LocalPlayerManager starts.
            var rig = Inactive("Player");
            rig.AddComponent<AutohandTeleporter>();
            var player = rig.AddComponent<LocalPlayerManager>();
            Set(player, "watchParent", Child<Transform>(rig, "Watch"));
            Set(player, "teleportSource", Child<VXRLTeleportSource>(rig, "Teleport Source"));
            Set(player, "watchSelectionIndicator", Child<Transform>(rig, "Indicator"));
            rig.SetActive(true);
        }

        // A called but late evacuation is headed as failed, as its description and grade say.
        [Fact]
        public void ACalledButLateEvacuationIsHeadedAsFailed()
        {
            Report();
            // A translation handler exists in the scene before the report card fills its text from
            // translation keys.
            new GameObject("Translation").AddComponent<VXRLTranslationHandler>();
            var scenario = MakeScenario(false, new Fire[0], new ParticleSystem[0]);
            var report = new GameObject("Report Card").AddComponent<ActivityTwoCompletePage>();
            // Every private TextMeshProUGUI field on the report card gets a child object named
            // exactly after the field, so new text fields are wired without editing the test.
            foreach (var f in typeof(ActivityTwoCompletePage).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (f.FieldType == typeof(TextMeshProUGUI)) f.SetValue(report, Child<TextMeshProUGUI>(report.gameObject, f.Name));
            scenario.StartScenario();
            scenario.phone.On911CallMade();
            // Called at once but out of the door only after 41 s, past the 40 s limit.
            EngineLoop.Run(60 * 41);
            MakeHand().TryGrab(Get<Grabbable>(scenario, "doorHandleGrabbable"));
            Assert.True(scenario.Evacuated && !scenario.EvacuatedOnTime);

            report.SetEndUI(scenario);
            // The header is compared with the translation of the failed key, so the check holds
            // whatever language the handler returns.
            Assert.Equal(VXRLTranslationHandler.Translate("fire_safety_failed"), Get<TextMeshProUGUI>(report, "leftSideHeaderText").text);
        }

        [Fact]
        public void ScenariosComeAtRandomWithoutRepeatsAndACalledTimelyEvacuationGradesAPlus()
        {
            Report();
            PlayerRig();
            // Three interchangeable scenarios start hidden, and the manager is expected to show
            // only the one it starts.
            var scenarios = new FireScenario[3];
            for (int i = 0; i < 3; i++)
            {
                scenarios[i] = MakeScenario(false, new Fire[0], new ParticleSystem[0]);
                scenarios[i].gameObject.SetActive(false);
            }
            var report = new GameObject("Report Card").AddComponent<ActivityTwoCompletePage>();
            foreach (var f in typeof(ActivityTwoCompletePage).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (f.FieldType == typeof(TextMeshProUGUI)) f.SetValue(report, Child<TextMeshProUGUI>(report.gameObject, f.Name));
            var go = Inactive("Fire Scenario Manager");
            var manager = go.AddComponent<FireScenarioManager>();
            Set(manager, "extinguisherStation", Inactive("Extinguisher Station").AddComponent<FireExtinguisherStation>());
            Set(manager, "evacuateParentObj", new GameObject("Evacuate"));
            Set(manager, "fireScenarios", scenarios);
            Set(manager, "dramaticSoundEffectAudioSource", go.AddComponent<AudioSource>());
            Set(manager, "doorOpenAudioSource", go.AddComponent<AudioSource>());
            Set(manager, "songsToPlayRandom", new[] { go.AddComponent<AudioSource>(), go.AddComponent<AudioSource>() });
            Set(manager, "startTransform", Child<Transform>(go, "Start"));
            Set(manager, "tutorialStartTransform", Child<Transform>(go, "Tutorial Start"));
            Set(manager, "activityTwoUI", report);
            Set(manager, "newScenarioButton", Child<Button>(go, "New Scenario"));
            go.SetActive(true);
            EngineLoop.Run(1);
            var started = new List<FireScenario>();
            manager.OnStartFireScenario += s => started.Add(s);

            // Three selections from three scenarios must start each one once. The two frames
            // between selections let each start settle, and only the last scenario stays visible.
            for (int i = 0; i < 3; i++)
            {
                manager.SelectRandomFireScenarioAndStart();
                EngineLoop.Run(2);
            }
            Assert.Equal(3, started.Distinct().Count());
            Assert.Single(scenarios, s => s.gameObject.activeSelf);
            Assert.True(started[2].gameObject.activeSelf);

            var last = started[2];
            last.phone.On911CallMade();
            MakeHand().TryGrab(Get<Grabbable>(last, "doorHandleGrabbable"));
            // Three seconds after a called and timely evacuation, the scenario is hidden and the
            // report card grades it A+.
            EngineLoop.Run(60 * 3);
            Assert.False(last.gameObject.activeSelf);
            Assert.Equal("A+", Get<TextMeshProUGUI>(report, "gradeText").text);

            // Once all have been played, any may come again.
            manager.SelectRandomFireScenarioAndStart();
            EngineLoop.Run(2);
            Assert.Equal(4, started.Count);
        }

        [Fact]
        public void TheTutorialGoesFromCallToEvacuationToGrabPinAndPuttingOutThePracticeFire()
        {
            PlayerRig();
            MakeExtinguisher(ExtinguisherType.DryPowder);
            var practiceFire = MakeFire(FireType.ClassA);
            practiceFire.ResetFire();
            var phoneGo = Inactive("Phone");
            var phone = phoneGo.AddComponent<FSPhone>();
            // The phone's dial button sits on a hidden call panel, so the check at slide two shows
            // the tutorial opening that panel.
            Set(phone, "grabComponent", phoneGo.AddComponent<Grabbable>());
            var callPanel = new GameObject("Call Panel");
            callPanel.SetActive(false);
            Set(phone, "dial911Button", Child<Button>(callPanel, "Dial 911"));
            var scenariosGo = Inactive("Fire Scenario Manager");
            var scenarios = scenariosGo.AddComponent<FireScenarioManager>();
            Set(scenarios, "doorOpenAudioSource", scenariosGo.AddComponent<AudioSource>());
            Set(scenarios, "tutorialStartTransform", Child<Transform>(scenariosGo, "Tutorial Start"));

            var go = Inactive("Extinguisher Tutorial");
            var tutorial = go.AddComponent<FireExtinguisherTutorial>();
            tutorial.dryPowderExtinguisher = extinguisher;
            tutorial.phone = phone;
            Set(tutorial, "fireScenarioManager", scenarios);
            Set(tutorial, "practiceFire", practiceFire);
            var door = Child<Grabbable>(go, "Evacuate Door");
            Set(tutorial, "evacuateGrabbable", door);
            foreach (var name in new[] { "dryPowderBobArrow", "phoneBobArrow", "evacuateBobArrow", "evacuateParentObj" })
                Set(tutorial, name, new GameObject(name));
            var slides = new GameObject[7];
            var names = new[] { "One", "Two", "Three", "Four", "Five", "Six", "Seven" };
            // Slides One to Seven are stored in order, so slides[i] is slide i + 1.
            for (int i = 0; i < 7; i++) Set(tutorial, "slide" + names[i], slides[i] = Child<Transform>(go, "Slide " + names[i]).gameObject);
            var next = Child<Button>(go, "Next");
            Set(tutorial, "nextButtonSlideOne", next);
            Set(tutorial, "resetButton", Child<Button>(go, "Reset"));
            Set(tutorial, "slideCompleteAudioSource", go.AddComponent<AudioSource>());
            go.SetActive(true);
            EngineLoop.Run(1);
            // Gives the one-based number of the first active slide, or 0 when none is active,
            // since FindIndex returns -1.
            System.Func<int> shown = () => System.Array.FindIndex(slides, g => g.activeSelf) + 1;
            Assert.Equal(1, shown());

            // Each action advances exactly one slide: Next, the 911 call, grabbing the door,
            // releasing it and grabbing the extinguisher, then pulling the pin with the left hand.
            next.onClick.Invoke();
            Assert.Equal(2, shown());
            Assert.True(callPanel.activeSelf);
            phone.On911CallMade();
            Assert.Equal(3, shown());
            var right = MakeHand();
            right.TryGrab(door);
            Assert.Equal(4, shown());
            right.Release();
            right.TryGrab(extinguisher.grabComponent);
            Assert.Equal(5, shown());
            MakeHand(left: true).TryGrab(pin.GetComponent<Grabbable>());
            Assert.Equal(6, shown());
            right.Squeeze();
            EngineLoop.Run(2);
            // With the pin out and the trigger squeezed, 200 dry-powder hits put out the practice
            // fire and the seventh slide shows. No exact count is checked, only that 200 suffice.
            Hit(practiceFire, 200);
            Assert.True(slides[6].activeSelf);
        }
    }
}
