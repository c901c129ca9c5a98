/*
 * Steps the superconductivity cube's temperature with its two buttons in an offline Photon room
 * and reads every electron's speed after each change. The electrons point at one LatticeManager
 * and are handed to the cube as a group. The cube gets a PhotonView with a fixed ID and is
 * activated only once all its fields are set. Each click is followed by enough steps for the speed
 * to settle before it is read.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: the superconductivity cube. Its buttons step the temperature for everyone in the room;
    // the lattice's electrons speed up as it warms and outrun even the hottest step once it
    // superconducts at the bottom step.
    public class LatticeTemperatureTests : EngineRun
    {
        static AudioSource Sound(string name) => new GameObject(name).AddComponent<AudioSource>();

        [Fact]
        public void ElectronSpeedFollowsTheTemperatureAndPeaksWhenSuperconducting()
        {
            // Offline mode lets CreateRoom succeed without a server. The test fails if the room is
            // not joined within the given limit.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            new GameObject("Lab Report").AddComponent<LabReport>();
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();

            var lattice = new GameObject("Lattice").AddComponent<LatticeManager>();
            var electrons = new ElectronMovement[2];
            for (int i = 0; i < electrons.Length; i++)
            {
                var e = new GameObject("Electron " + i);
                e.AddComponent<MeshRenderer>();
                electrons[i] = e.AddComponent<ElectronMovement>().With("latticeManager", lattice);
                e.AddComponent<ElectronVisuals>();
            }
            var mesh = new GameObject("Cube mesh").AddComponent<MeshRenderer>();
            mesh.material = new Material((Shader)null);
            var up = new GameObject("Up").AddComponent<Button>();
            var down = new GameObject("Down").AddComponent<Button>();
            var go = new GameObject("Cube");
            // Inactive until wired, so the cube's Awake and OnEnable see the buttons, electrons
            // and sounds.
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = 7;
            var cube = go.AddComponent<ElectronCubeTemperatureControl>()
                .With("mercuryObject", new GameObject("Mercury"))
                .With("electrons", electrons)
                .With("cubeMeshRenderer", mesh)
                .With("increaseTemperatureButton", up).With("decreaseTemperatureButton", down)
                .With("droneNoise", Sound("Drone")).With("heavenlyNoise", Sound("Heavenly"))
                .With("buttonClickAudioSource", Sound("Click")).With("buttonInvalidClickAudioSource", Sound("Invalid"));
            go.SetActive(true);
            // Two steps let the cube settle at its neutral step before the first click.
            EngineLoop.Run(2);

            // From the neutral step 7 to 8: 0.08 + (1.0 - 0.08) * 0.8.
            up.onClick.Invoke();
            EngineLoop.Run(60);
            Assert.All(electrons, e => Assert.Equal(0.816f, e.ActualSpeed, 3));

            // Down to step 1: 0.08 + 0.92 * 0.1, the slowest normal speed reached here.
            for (int step = 8; step > 1; step--)
            {
                down.onClick.Invoke();
                EngineLoop.Run(60);
            }
            Assert.All(electrons, e => Assert.Equal(0.172f, e.ActualSpeed, 3));

            // Step 0 superconducts: faster than the hottest step's 1.0.
            down.onClick.Invoke();
            EngineLoop.Run(120);
            Assert.All(electrons, e => Assert.Equal(1.2f, e.ActualSpeed, 3));
        }
    }
}
