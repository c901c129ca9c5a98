/*
 * Runs the host terminal's two reset actions against one networked flask. The prefab carries a
 * RespawnableExpObj that points at a Spawnable and is registered in Photon's prefab pool. An
 * instance is made at a start point, moved and marked fallen, then gathered back. It is then
 * destroyed and respawned, and finally a copy flagged as created is destroyed to show it is not
 * brought back. The frame counts between terminal calls decide whether a call is too soon to act.
 */
using Autohand;
using BrabeMex.Experiments;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: the host resets the experiment from its terminal: fallen objects go back to where they
    // started, destroyed originals are made again there; clicks are a second apart.
    public class HostResetTests : EngineRun
    {
        [Fact]
        public void FallenObjectsReturnToTheirStartAndDestroyedOnesAreRespawnedThere()
        {
            Scene.Room();
            var terminalObject = new GameObject("Host terminal");
            terminalObject.AddComponent<PhotonView>();
            var terminal = terminalObject.AddComponent<ExperimentHostTerminal>()
                .Set("select", AudioClip.Create("select", 10, 1, 44100, false)).Set("error", AudioClip.Create("error", 10, 1, 44100, false))
                .Set("text", terminalObject.AddComponent<TextMeshProUGUI>()).Set("grid", new GameObject("Buttons"));
            var prefab = new GameObject("Flask");
            // The prefab stays inactive, so only instances made from it run their components.
            prefab.SetActive(false);
            prefab.AddComponent<PhotonView>();
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<GrabbableNetworkController>();
            var spawnable = ScriptableObject.CreateInstance<Spawnable>();
            spawnable.directory = "Experiments/"; spawnable.toCreate = prefab; spawnable.replicationData = new string[0];
            prefab.AddComponent<RespawnableExpObj>().Set("spawnable", spawnable);
            // The pool path is the Spawnable's directory followed by the prefab's name.
            PhotonNetwork.PrefabPool.RegisterPrefab("Experiments/Flask", prefab);
            var start = new Vector3(1f, 1f, 0f);
            var flask = PhotonNetwork.Instantiate("Experiments/Flask", start, Quaternion.identity);
            // 61 frames pass before the first terminal call.
            EngineLoop.Run(61);

            flask.transform.position = new Vector3(1f, 0f, 3f);
            // The flask is moved away from its start and reported fallen; gathering puts it back
            // at the start position.
            flask.GetComponent<RespawnableExpObj>().FellOnGround();
            EngineLoop.Run(1);
            terminal.GatherFallenObjects();
            Assert.Equal(start, flask.transform.position);

            PhotonNetwork.Destroy(flask);
            EngineLoop.Run(1);
            // This call comes right after the gather, and nothing is respawned.
            terminal.RespawnDestroyedObjects();
            Assert.Empty(Object.FindObjectsOfType<RespawnableExpObj>());
            EngineLoop.Run(60);
            // After 60 more frames the call works: one flask reappears at the original start.
            terminal.RespawnDestroyedObjects();
            var respawned = Object.FindObjectsOfType<RespawnableExpObj>();
            Assert.Single(respawned);
            Assert.Equal(start, respawned[0].transform.position);

            // A copy made at run time is not an original: destroying it records nothing.
            respawned[0].WasCreated = true;
            PhotonNetwork.Destroy(respawned[0].gameObject);
            EngineLoop.Run(61);
            terminal.RespawnDestroyedObjects();
            Assert.Empty(Object.FindObjectsOfType<RespawnableExpObj>());
        }
    }
}
