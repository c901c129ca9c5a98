/*
 * Drives agents through the engine loop from the inherited AgentRun helpers and checks how their
 * avatars are set up. One test writes a bundle file under DataRoot, selects a preset and waits for
 * initialization, then inspects the avatar root and the asset cache. The other builds a model by
 * hand inside the setup callback, holds back initialization, and starts it on the loop so the
 * lip-sync and level-of-detail behaviours run before the assertions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRATAREL;
using UnityEngine;
using Xunit;

namespace Program.Tests.P002
{
    public class AvatarTests : AgentRun
    {
        [Fact]
        public void TheAgentsPresetAvatarIsLoadedFromItsBundleUnderTheAvatarRoot()
        {
            string bundle = Path.Combine(DataRoot, "avatar-bundles", "Bundles", "Standalone", "Avatars", "avatar_hasan");
            // The parent folders are created first because File.WriteAllText throws when the
            // directory does not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(bundle));
            File.WriteAllText(bundle, "hasan\n");
            // The callback configures the new agent's GameObject, switching it to the preset named
            // by AvatarVariantNames.Hasan.
            Agent agent = MakeAgent("Hasan", default(Vector3), go =>
            {
                var a = go.GetComponent<Agent>();
                a.useAvatarPreset = true;
                a.avatarPresetId = AvatarVariantNames.Hasan;
            });

            Assert.True(Until(() => agent.IsInitialized));

            // Cast<Transform> enumerates the root's direct children, so Single fails the test if
            // the preset produced no avatar or more than one.
            Transform avatar = agent.avatarRoot.Cast<Transform>().Single();
            Assert.Equal("Hasan", avatar.name);
            Assert.True(avatar.gameObject.activeSelf);
            // Exactly one cached version under the bundle name shows the bundle was loaded through
            // the cache once.
            var versions = new List<Hash128>();
            Caching.GetCachedVersions("avatar_hasan", versions);
            Assert.Single(versions);
        }

        [Fact]
        public void AvatarBehavioursWireLipSyncToTheVoiceAndKeepOnlyTheFirstLevelOfDetail()
        {
            // These are assigned inside the setup callback so the assertions can reach the LOD
            // group and its renderers after setup returns.
            LODGroup lods = null;
            Renderer near = null, far = null;
            Agent agent = MakeAgent("Ana", default(Vector3), go =>
            {
                var model = new GameObject("Model");
                model.transform.SetParent(go.GetComponent<Agent>().avatarRoot, false);
                model.AddComponent<uLipSync.uLipSync>();
                lods = model.AddComponent<LODGroup>();
                near = new GameObject("LOD0").AddComponent<SkinnedMeshRenderer>();
                far = new GameObject("LOD1").AddComponent<SkinnedMeshRenderer>();
                near.transform.SetParent(model.transform);
                far.transform.SetParent(model.transform);
                // Two levels, LOD0 from 60% of screen height and LOD1 from 20%, each holding one
                // renderer.
                lods.SetLODs(new[] { new LOD(0.6f, new[] { near }), new LOD(0.2f, new[] { far }) });
                var behaviours = new GameObject("Behaviours");
                behaviours.transform.SetParent(go.transform);
                behaviours.AddComponent<AvatarLipSyncInitialization>();
                // Set writes the named field; removeLODAtStart is the option under test, which
                // should leave only the first level.
                Set(behaviours.AddComponent<AvatarLODBehavior>(), "removeLODAtStart", true);
                Set(go.AddComponent<AgentBehaviorsManager>(), "target", go.GetComponent<Agent>());
                // With initializeOnAwake off, the test starts initialization itself, after every
                // component above exists.
                go.GetComponent<Agent>().initializeOnAwake = false;
            });

            OnLoop(agent.InitializeAgent);
            Assert.True(Until(() => agent.GetComponentInChildren<AvatarLODBehavior>().IsInitialized));
            // Five more frames let deferred work finish, including Unity's end-of-frame
            // destruction of removed objects.
            EngineLoop.Run(5);

            var lipSync = agent.GetComponentInChildren<uLipSync.uLipSync>();
            Assert.NotNull(lipSync.audioSourceProxy);
            Assert.Same(agent.GetAudioSource.gameObject, lipSync.audioSourceProxy.gameObject);
            Assert.Single(lods.GetLODs());
            Assert.Same(near, lods.GetLODs()[0].renderers.Single());
            // A destroyed Unity object converts to false, so these lines check that LOD0 survives
            // and LOD1 was destroyed.
            Assert.True(near);
            Assert.False(far);
        }
    }
}
