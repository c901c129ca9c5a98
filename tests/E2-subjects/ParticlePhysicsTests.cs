/*
 * Covers Feynman diagram boards, quark mixing and the dark energy activity, all in an offline
 * Photon room where one is needed. The board test places two started, claimed diagrams, has the
 * manager reset them, and checks that the old objects are destroyed while fresh, unclaimed ones
 * stand in the same poses. The mixer test builds a particle database, a factory and a mixer whose
 * bowl trigger is fired by hand; it drops quarks in and reads the factory's latest particle after
 * each mix. The last two tests turn dark energy to full and read the universe scale and the HUD's
 * lambda readout.
 */
using System.Collections.Generic;
using System.Linq;
using BrabeMex.Misc.Tags;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Jobs: Feynman diagram boards (the host's reset replaces every board with a fresh one in
    // place) and quark combining (the mixer turns the quarks in its bowl into a proton, a neutron
    // or an unstable particle).
    public class ParticlePhysicsTests : EngineRun
    {
        /// <summary>
        /// Counter for PhotonView ids in this class. Ids start at 81 and keep rising across its
        /// tests, because the field is static.
        /// </summary>
        static int viewId = 80;

        /// <summary>
        /// Puts the test in an offline room, waiting up to 10 frames for InRoom. It then adds a
        /// LabReport and a TelegramSystem object carrying a PhotonView.
        /// </summary>
        static void JoinRoom()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            new GameObject("Lab Report").AddComponent<LabReport>();
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();
        }

        /// <summary>
        /// Returns an inactive object that already has a unique view id, so callers can add
        /// components before activating it.
        /// </summary>
        static GameObject Networked(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = ++viewId;
            return go;
        }

        [Fact]
        public void ResetReplacesEveryBoardWithAFreshOneInPlace()
        {
            JoinRoom();
            var prefab = new GameObject("Board prefab");
            prefab.SetActive(false);
            // The prefab stays inactive and carries the same PhotonView and FeynmanDiagram pair
            // that the fresh boards are checked on.
            prefab.AddComponent<PhotonView>();
            prefab.AddComponent<FeynmanDiagram>();
            var boards = new List<FeynmanDiagram>();
            for (int i = 0; i < 2; i++)
            {
                var go = Networked("Board " + i);
                // Board i sits at x = 2i, yawed 30i degrees. Board 0 is at (0,1,0) with no yaw and
                // board 1 is at (2,1,0) yawed 30, so each fresh board can be matched to its old
                // place.
                go.transform.SetPositionAndRotation(new Vector3(i * 2f, 1f, 0f), Quaternion.Euler(0f, 30f * i, 0f));
                var board = go.AddComponent<FeynmanDiagram>();
                // Both boards are marked started and claimed, so the reset has flags to clear.
                board.isStarted = board.isClaimed = true;
                go.SetActive(true);
                boards.Add(board);
            }
            var managerGo = Networked("Feynman manager");
            managerGo.AddComponent<FeynmanDiagramManager>()
                .With("activeDiagrams", new List<FeynmanDiagram>(boards)).With("diagramPrefab", prefab);
            managerGo.SetActive(true);
            EngineLoop.Run(2);
            managerGo.GetComponent<FeynmanDiagramManager>().ResetAllDiagramsNetworked();
            EngineLoop.Run(2);

            // FindObjectsByType skips inactive objects by default, so the inactive prefab is not
            // counted. Sorting by x lines the fresh boards up with boards 0 and 1.
            var fresh = Object.FindObjectsByType<FeynmanDiagram>(FindObjectsSortMode.None).OrderBy(d => d.transform.position.x).ToArray();
            Assert.Equal(2, fresh.Length);
            // The check b == null uses Unity's overloaded equality, which is true once an object
            // is destroyed. This proves the old boards were removed rather than reused.
            Assert.All(boards, b => Assert.True(b == null));
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(new Vector3(i * 2f, 1f, 0f), fresh[i].transform.position);
                // The yaw is compared to three decimals, since it is read back through
                // eulerAngles.
                Assert.Equal(30f * i, fresh[i].transform.eulerAngles.y, 3);
                Assert.False(fresh[i].isStarted || fresh[i].isClaimed);
            }
        }

        /// <summary>
        /// Builds one database entry whose display name is the enum name of its id.
        /// </summary>
        static PhysicsParticleData Data(ParticleIdentity id, ParticleFamily family, GameObject prefab)
        {
            var d = ScriptableObject.CreateInstance<PhysicsParticleData>();
            d.particleID = id;
            d.family = family;
            d.displayName = id.ToString();
            d.prefab = prefab;
            return d;
        }

        /// <summary>
        /// Builds an inactive particle template with a rigidbody, a sphere collider, a grabbable,
        /// the "Particle" tag and tooltip texts for mass, charge and spin.
        /// </summary>
        static GameObject ParticlePrefab(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<PhotonView>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<SphereCollider>();
            go.AddComponent<Autohand.Grabbable>();
            go.AddComponent<Tags>().With("tags", new[] { "Particle" });
            // The renderer gets two empty material slots. The proton check later reads the slot at
            // index ColorMaterialType.Red.
            go.AddComponent<MeshRenderer>().sharedMaterials = new Material[2];
            var tooltip = new GameObject(name + " tooltip");
            tooltip.transform.SetParent(go.transform);
            go.AddComponent<PhysicsParticle>().With("tooltip", tooltip)
                .With("massText", tooltip.AddComponent<TextMeshProUGUI>())
                .With("chargeText", new GameObject("Charge").AddComponent<TextMeshProUGUI>())
                .With("spinText", new GameObject("Spin").AddComponent<TextMeshProUGUI>());
            return go;
        }

        [Fact]
        public void MixerTurnsTheQuarksInItsBowlIntoAHadron()
        {
            JoinRoom();
            // This camera is tagged "MainCamera", so anything that looks up the main camera finds
            // one.
            new GameObject("Camera").AddComponent<Camera>().tag = "MainCamera";
            var database = ScriptableObject.CreateInstance<PhysicsParticleDatabase>();
            database.particles = new List<PhysicsParticleData>
            {
                Data(ParticleIdentity.Up_Quark, ParticleFamily.Quarks, ParticlePrefab("Up prefab")),
                Data(ParticleIdentity.Down_Quark, ParticleFamily.Quarks, ParticlePrefab("Down prefab")),
                Data(ParticleIdentity.Proton, ParticleFamily.Quarks, ParticlePrefab("Proton prefab")),
                Data(ParticleIdentity.Neutron, ParticleFamily.Quarks, ParticlePrefab("Neutron prefab")),
                Data(ParticleIdentity.UnstableParticle, ParticleFamily.Quarks, ParticlePrefab("Unstable prefab")),
            };
            var factoryGo = Networked("Factory");
            var factory = factoryGo.AddComponent<PhysicsParticleFactory>();
            factory.particleDatabase = database;
            factoryGo.SetActive(true);
            // A bare material with a null shader, checked by reference through Assert.Same on the
            // created proton.
            var rim = new Material((Shader)null);
            var attributes = new GameObject("Attributes").AddComponent<ExtraParticleAttributes>()
                .With("shinyParticlePrefab", new GameObject("Shiny")).With("physicsParticleRimMaterial", rim);
            var bowl = new GameObject("Bowl").AddComponent<TriggerDelegateObject>();
            var spawn = new GameObject("Spawn point").transform;
            spawn.position = new Vector3(0f, 1.5f, 0f);
            var mixerGo = Networked("Mixer");
            var mixer = mixerGo.AddComponent<ParticlePhysicsMixer>()
                .With("metalBladesTransform", new GameObject("Blades").transform)
                .With("mixerParticles", new GameObject("Mixer particles").AddComponent<ParticleSystem>())
                .With("mixingAudioSource", new GameObject("Mixing").AddComponent<AudioSource>())
                .With("crushAudioSource", new GameObject("Crush").AddComponent<AudioSource>())
                .With("ballRollingSound", new GameObject("Rolling").AddComponent<AudioSource>())
                .With("mixerTrigger", bowl).With("respawnHeldParticleTransform", new GameObject("Respawn").transform)
                .With("createdParticleSpawnPoint", spawn).With("factory", factory).With("particleAttributes", attributes);
            mixerGo.SetActive(true);
            EngineLoop.Run(2);

            // Creates a quark through the factory at the origin and lets two frames pass. It takes
            // the factory's latest particle and fires the bowl's trigger-enter with that
            // particle's collider.
            PhysicsParticle Quark(ParticleIdentity id)
            {
                factory.CreateParticleNetworked(id, Vector3.zero, 0);
                EngineLoop.Run(2);
                var p = factory.GetLatestCreatedParticle().GetComponent<PhysicsParticle>();
                bowl.OnTriggerEnterEvent(p.GetComponent<Collider>());
                return p;
            }
            // Presses the button and runs six seconds plus two frames at 60 frames a second. It
            // returns the factory's latest particle, which is still the last quark added if the
            // mix produced nothing.
            PhysicsParticle Mix()
            {
                mixer.PressMixButton();
                EngineLoop.Run(60 * 6 + 2);
                return factory.GetLatestCreatedParticle().GetComponent<PhysicsParticle>();
            }

            // Two ups and one down make a proton.
            var quarks = new[] { Quark(ParticleIdentity.Up_Quark), Quark(ParticleIdentity.Down_Quark), Quark(ParticleIdentity.Up_Quark) };
            var proton = Mix();
            Assert.Equal(ParticleIdentity.Proton, proton.GetParticleID);
            // The proton is scaled to 0.6 on every axis and carries the rim material in its Red
            // slot. Each consumed quark is shrunk to a scale magnitude below 0.1.
            Assert.Equal(new Vector3(0.6f, 0.6f, 0.6f), proton.transform.localScale);
            Assert.Same(rim, proton.GetComponent<MeshRenderer>().sharedMaterials[ColorMaterialType.Red]);
            Assert.All(quarks, q => Assert.True(q.transform.localScale.magnitude < 0.1f));

            // The bowl empties after each mix: one up and two downs make a neutron.
            Quark(ParticleIdentity.Down_Quark);
            Quark(ParticleIdentity.Up_Quark);
            Quark(ParticleIdentity.Down_Quark);
            Assert.Equal(ParticleIdentity.Neutron, Mix().GetParticleID);

            Quark(ParticleIdentity.Up_Quark);
            Quark(ParticleIdentity.Up_Quark);
            // Two ups with no down make an unstable particle.
            Assert.Equal(ParticleIdentity.UnstableParticle, Mix().GetParticleID);

            // A proton's quarks with anything else in the bowl make the mix unstable.
            Quark(ParticleIdentity.Up_Quark);
            Quark(ParticleIdentity.Down_Quark);
            Quark(ParticleIdentity.Up_Quark);
            Quark(ParticleIdentity.Proton);
            Assert.Equal(ParticleIdentity.UnstableParticle, Mix().GetParticleID);

            // A lone quark makes nothing.
            var lone = Quark(ParticleIdentity.Down_Quark);
            // The lone quark produces no new particle, so the factory's latest particle is still
            // that quark.
            Assert.Same(lone, Mix());
        }

        [Fact]
        public void AskingForFullDarkEnergyTurnsItsSliderUpAndTheUniverseFollows()
        {
            var go = new GameObject("Dark energy activity");
            go.SetActive(false);
            var activity = go.AddComponent<DarkMatterActivity>().Wire()
                .With("doorTrigger", new GameObject("Door").AddComponent<TriggerDelegateObject>())
                .With("insideSphereTrigger", new GameObject("Sphere").AddComponent<TriggerDelegateObject>())
                .With("galaxyColorShift", new Gradient())
                .With("isRunningUniverseLogic", true); // the simulation runs for a player inside the sphere
            // The time slider is set to 1 before activation, which the assertion comment below
            // treats as the end of time.
            go.transform.Find("timeSlider").GetComponent<UnityEngine.UI.Slider>().value = 1f;
            go.SetActive(true);
            EngineLoop.Run(2);

            activity.SetDarkEnergy(1f);
            // Four seconds of frames give the slider time to reach 1 and the universe scale time
            // to settle.
            EngineLoop.Run(60 * 4);

            // Full dark energy at the end of time: the strong curve's 1.2, which it keeps.
            Assert.Equal(1f, go.transform.Find("darkEnergySlider").GetComponent<UnityEngine.UI.Slider>().value);
            // The expected 1.2 is checked to three decimals.
            Assert.Equal(1.2f, activity.GetUniverseScale(), 3);
        }

        [Fact]
        public void TheUniverseReadoutShowsTheCosmologicalConstantAtItsPhysicalSize()
        {
            var go = new GameObject("Dark energy activity");
            go.SetActive(false);
            var activity = go.AddComponent<DarkMatterActivity>().Wire()
                .With("doorTrigger", new GameObject("Door").AddComponent<TriggerDelegateObject>())
                .With("insideSphereTrigger", new GameObject("Sphere").AddComponent<TriggerDelegateObject>())
                .With("galaxyColorShift", new Gradient())
                .With("isRunningUniverseLogic", true);
            // Same setup as the previous test: time slider at 1 and the universe logic running.
            go.transform.Find("timeSlider").GetComponent<UnityEngine.UI.Slider>().value = 1f;
            go.SetActive(true);
            // The HUD reads from this activity. Its maxLambda is overwritten from JSON on the next
            // line, before the HUD's first frame.
            var hud = new GameObject("Universe HUD").AddComponent<UniverseHUD>().Wire().With("darkMatterActivity", activity);
            // The largest constant as the scene holds it: its physical size, about 2e-52 per square metre.
            JsonUtility.FromJsonOverwrite("{\"maxLambda\": 2.2e-52}", hud);
            EngineLoop.Run(2);

            activity.SetDarkEnergy(1f);
            // Four seconds of frames let dark energy reach full before the lambda text is read.
            EngineLoop.Run(60 * 4);

            // Full dark energy reads the largest constant.
            Assert.Equal("Λ = 2.20e-52 1/m²", hud.transform.Find("lambdaText").GetComponent<TMP_Text>().text);
        }
    }
}
