/*
 * Spawns copies of an apple prefab through UserObjectSpawner and removes them with TrashObject,
 * counting the spawner's events. Room builds the prefab under an inactive parent and puts it in an
 * ObjectCollection. That collection is shared by an AlgebraScalesManager and the spawner, which
 * sit on PhotonViews with fixed view IDs 901 and 902. The destroy and limit events increment
 * counters kept in fields. The trash zone and the remote count sync are driven by SendMessage
 * rather than by physics or the network.
 */
using System.Collections.Generic;
using Autohand;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: spawn the user's objects (UserObjectSpawner) and delete them in a trash zone (TrashObject).
    public class TrashTests : EngineRun
    {
        UserObjectSpawner spawner;
        GameObject apple;
        /// <summary>
        /// Incremented by the spawner's onDestroySpawned and onReachLimit listeners.
        /// </summary>
        int destroyedEvents, limitEvents;

        /// <summary>
        /// The limit is the number of spawned objects allowed at once.
        /// </summary>
        void Room(int limit)
        {
            CreatorRoom.Enter();
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            apple = new GameObject("apple");
            apple.transform.SetParent(prefabs.transform);
            apple.AddComponent<PhotonView>();
            apple.AddComponent<Rigidbody>();
            apple.AddComponent<BoxCollider>();
            apple.AddComponent<MeshRenderer>();
            apple.AddComponent<Grabbable>();
            apple.AddComponent<XRUserTransformable>();
            // The object name given here matches the prefab's name, apple.
            apple.AddComponent<AlgebraScaleObject>().objectName = "apple";
            var collection = ScriptableObject.CreateInstance<ObjectCollection>();
            collection.collection = new ObjectCollection.Collection { prefabs = new List<GameObject> { apple } };

            var manager = new GameObject("Scales");
            manager.SetActive(false);
            manager.AddComponent<PhotonView>().ViewID = 901;
            manager.AddComponent<AlgebraScalesManager>().collection = collection;
            manager.SetActive(true);

            var go = new GameObject("User objects");
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = 902;
            // objectCollections is set by name to the same collection that the scales manager
            // holds.
            spawner = go.AddComponent<UserObjectSpawner>().With("objectCollections", new[] { collection });
            spawner.spawnLimit = limit;
            spawner.hoverHighlight = go.AddComponent<HighlightManager>();
            // The same highlight manager is used for both hover and possession.
            spawner.possessedHighlight = spawner.hoverHighlight;
            spawner.trashHighlight = new GameObject("Trash highlight").AddComponent<HighlightManager>();
            spawner.onDestroySpawned = new UnityEngine.Events.UnityEvent();
            spawner.onDestroySpawned.AddListener(() => destroyedEvents++);
            spawner.onReachLimit = new UnityEngine.Events.UnityEvent();
            spawner.onReachLimit.AddListener(() => limitEvents++);
            go.SetActive(true);
            EngineLoop.Run(2);
        }

        void Spawn()
        {
            spawner.Spawn(apple, spawner.transform, false, 0, false, 0);
            EngineLoop.Run(2);
        }

        /// <summary>
        /// FindObjectsOfType skips inactive objects, so the prefab under its inactive parent is not
        /// counted; only spawned copies are.
        /// </summary>
        static XRUserTransformable[] Spawned() => Object.FindObjectsOfType<XRUserTransformable>();

        [Fact]
        public void AnObjectDroppedInTheTrashIsDestroyedAndUncounted()
        {
            Room(32);
            Spawn();
            var spawned = Assert.Single(Spawned());
            Assert.Equal(1, spawner.GetSpawnedCount);

            var trash = new GameObject("Trash").AddComponent<TrashObject>()
                .With("destroyParticle", new GameObject("Poof").AddComponent<ParticleSystem>());
            // Calls the trigger handler directly with the spawned collider, so no physics contact
            // is needed.
            trash.SendMessage("OnTriggerEnter", spawned.GetComponent<Collider>());
            EngineLoop.Run(2);

            Assert.Empty(Spawned());
            Assert.Equal(0, spawner.GetSpawnedCount);
            // Removal through the trash must raise the spawner's destroy event and lower its count
            // from 1 to 0.
            Assert.True(destroyedEvents > 0);
        }

        [Fact]
        public void ASpawnPastTheLimitIsRefused()
        {
            Room(1);
            Spawn();
            // With a limit of 1, this second spawn is refused.
            Spawn();

            Assert.Single(Spawned());
            Assert.Equal(1, spawner.GetSpawnedCount);
            // The refusal raises onReachLimit exactly once.
            Assert.Equal(1, limitEvents);
        }

        [Fact]
        public void ARemoteCountSyncSignalsASpawnOnlyWhenTheCountRises()
        {
            Room(32);
            int spawnEvents = 0;
            // onSpawn is assigned after Room, so only the synced counts below can raise it.
            spawner.onSpawn = new UnityEngine.Events.UnityEvent();
            spawner.onSpawn.AddListener(() => spawnEvents++);

            spawner.SendMessage("SyncSpawnLimitRPC", 1);
            spawner.SendMessage("SyncSpawnLimitRPC", 1);
            // The counts go 0 → 1 (a rise, so one spawn event), then 1 → 1 (no change, no event),
            // then 1 → 0 (a fall, reported as one destroy event).
            spawner.SendMessage("SyncSpawnLimitRPC", 0);

            Assert.Equal(1, spawnEvents);
            Assert.Equal(1, destroyedEvents);
        }
    }
}
