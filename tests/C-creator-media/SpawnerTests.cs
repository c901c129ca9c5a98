using System.Collections.Generic;
using CreatorSpace;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: spawn catalogue objects into a room and delete them (CreatorRoomObjectSpawner).
    public class SpawnerTests : EngineRun
    {
        static ObjectSpawnPointDetection Point(Vector3 at, bool taken)
        {
            var point = new GameObject("Spawn point").AddComponent<ObjectSpawnPointDetection>();
            point.ThisSpawnPoint = point.transform;
            point.transform.position = at;
            point.thisRenderer = point.gameObject.AddComponent<MeshRenderer>();
            point.With("ListOfObjects", taken ? new List<Collider> { new GameObject("Mug").AddComponent<BoxCollider>() } : new List<Collider>());
            return point;
        }

        static CreatorRoomObjectSpawner Spawner(params ObjectSpawnPointDetection[] points)
        {
            CreatorRoom.Enter();
            // The bubble prefab, kept out of the running scene as a prefab is.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var prefab = new GameObject("Spawnable Bubble");
            prefab.transform.SetParent(prefabs.transform);
            prefab.AddComponent<PhotonView>();
            prefab.AddComponent<SelectionBubble>();
            var go = new GameObject("Spawner");
            go.SetActive(false);
            var spawner = go.AddComponent<CreatorRoomObjectSpawner>();
            spawner.impostorPrefab = spawner.impostorPrefabAI = prefab;
            spawner.AvailableSpawnPoints = new List<ObjectSpawnPointDetection>(points);
            go.SetActive(true);
            EngineLoop.Run(2);
            return spawner;
        }

        static readonly CreatorRoomObjectSpawner.SpawnParams Facing = new CreatorRoomObjectSpawner.SpawnParams { overrideRotation = Quaternion.identity };

        [Fact]
        public void ACatalogueObjectLandsOnTheFirstFreePointAndIsDeleted()
        {
            var spawner = Spawner(Point(Vector3.zero, true), Point(new Vector3(2, 1, 0), false));

            var bubble = spawner.CreateSpawnable(CreatorRoom.Unknown, default, Facing);
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(bubble), 20));
            Assert.Equal(new Vector3(2, 1, 0), bubble.transform.position);
            Assert.Equal("device-1", bubble.OriginalCreator.DeviceFingerprint);
            Assert.True(bubble.IsLocked);

            CreatorRoomObjectSpawner.DeleteSpawnable(bubble);
            EngineLoop.Run(3);
            Assert.True(bubble == null);
            Assert.Empty(SelectionBubble.Registry.GetBubbles());
        }

        [Fact]
        public void WithEveryPointTakenNothingIsSpawned()
        {
            var spawner = Spawner(Point(Vector3.zero, true));

            Assert.Null(spawner.CreateSpawnable(CreatorRoom.Unknown, default, Facing));
            Assert.Empty(Object.FindObjectsOfType<SelectionBubble>());
        }

        [Fact]
        public void AnUnknownIdSpawnsTheUnknownObjectUnlockedWhenAsked()
        {
            var spawner = Spawner(Point(Vector3.zero, false));
            spawner.SpawnLockedToggle(false);

            var bubble = spawner.CreateSpawnable("somewhere:gone", default, Facing);
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(bubble), 20));
            Assert.Equal(CreatorRoom.Unknown, bubble.Info.CombinedID);
            Assert.False(bubble.IsLocked);
        }
    }
}
