/*
 * Builds the starting scene's services by hand: callbacks, audio, settings, and a
 * HandTrackingInitializer holding a prefab whose linker starts disabled. It then flips the user
 * setting and reads the linker found under the initializer. Every check after a setting change
 * runs with no frame in between, so the initializer reacts at once.
 */
using BrabeMex.Startup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: hand-tracking start-up (HandTrackingInitializer): switching hand tracking on in the user settings spawns the
    // hand-tracking rig once under the initializer and turns it on; switching it off turns the same rig off.
    public class HandTrackingStartTests : EngineRun
    {
        [Fact]
        public void TheSettingSpawnsTheHandTrackingRigOnceAndSwitchesIt()
        {
            // The scene load completes on the next frame, so the services are created only after
            // that frame has run.
            SceneManager.LoadScene(VXRLJoinState.StartingSceneName);
            EngineLoop.Run(1);
            var persistent = new GameObject("Persistent");
            new GameObject("Callbacks").AddComponent<VXRLCallbackDispatch>().transform.SetParent(persistent.transform);
            var audio = new GameObject("Audio").AddComponent<VXRLAudioManager>();
            audio.audioMixer = new UnityEngine.Audio.AudioMixer();
            audio.masterGroup = audio.musicGroup = audio.aiGroup = audio.mediaTabletGroup = audio.playerGroup = audio.otherGroup = new UnityEngine.Audio.AudioMixerGroup();
            new GameObject("Settings").AddComponent<VXRSettingsManager>();
            var prefab = new GameObject("Hand tracking prefab");
            // The prefab's linker starts disabled, so a true value later shows that the
            // initializer turned it on.
            prefab.AddComponent<HandTrackingLinker>().With("handTrackingEnabled", false);
            var initializer = new GameObject("Hand tracking").AddComponent<HandTrackingInitializer>().With("handTrackingPrefab", prefab);
            // Two frames let the settings manager and the initializer start before the setting is
            // changed.
            EngineLoop.Run(2);

            VXRSettingsManager.Instance.HandTrackingEnabled = true;
            // The spawned rig is looked up among the initializer's children.
            var linker = initializer.GetComponentInChildren<HandTrackingLinker>();
            Assert.NotNull(linker);
            Assert.True(linker.HandTrackingEnabled);

            VXRSettingsManager.Instance.HandTrackingEnabled = false;
            Assert.False(linker.HandTrackingEnabled);
            VXRSettingsManager.Instance.HandTrackingEnabled = true;
            // Turning the setting back on does not spawn again: there is still exactly one linker,
            // the same one as before, and it is enabled.
            Assert.Single(initializer.GetComponentsInChildren<HandTrackingLinker>());
            Assert.True(linker.HandTrackingEnabled);
        }
    }
}
