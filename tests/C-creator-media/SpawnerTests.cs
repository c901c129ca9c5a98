/*
 * Sets up a spawner with spawn points that are marked free or taken, using a bare bubble prefab as
 * both prefabs. The tests spawn catalogue objects and user image files through CreateSpawnable and
 * check where each lands, its creator, its lock and its removal. Spawned bubbles appear only after
 * their registration completes, so each test waits for that before checking.
 */
using System.Collections.Generic;
using System.IO;
using BrabeMex.Misc;
using CreatorSpace;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: spawn catalogue objects into a room and delete them (CreatorRoomObjectSpawner).
    public class SpawnerTests : EngineRun
    {
        /// <summary>
        /// A point counts as taken when its ListOfObjects holds a collider, here a mug's box
        /// collider.
        /// </summary>
        static ObjectSpawnPointDetection Point(Vector3 at, bool taken)
        {
            var point = new GameObject("Spawn point").AddComponent<ObjectSpawnPointDetection>();
            point.ThisSpawnPoint = point.transform;
            point.transform.position = at;
            point.thisRenderer = point.gameObject.AddComponent<MeshRenderer>();
            point.With("ListOfObjects", taken ? new List<Collider> { new GameObject("Mug").AddComponent<BoxCollider>() } : new List<Collider>());
            return point;
        }

        /// <summary>
        /// Internal so that other tests can build the same spawner.
        /// </summary>
        internal static CreatorRoomObjectSpawner Spawner(params ObjectSpawnPointDetection[] points)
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
            // Both prefab slots get the same bubble prefab, so plain and AI spawns yield the same
            // object.
            spawner.impostorPrefab = spawner.impostorPrefabAI = prefab;
            spawner.AvailableSpawnPoints = new List<ObjectSpawnPointDetection>(points);
            go.SetActive(true);
            EngineLoop.Run(2);
            return spawner;
        }

        /// <summary>
        /// A fixed rotation that every spawn call here passes in.
        /// </summary>
        static readonly CreatorRoomObjectSpawner.SpawnParams Facing = new CreatorRoomObjectSpawner.SpawnParams { overrideRotation = Quaternion.identity };

        [Fact]
        public void ACatalogueObjectLandsOnTheFirstFreePointAndIsDeleted()
        {
            var spawner = Spawner(Point(Vector3.zero, true), Point(new Vector3(2, 1, 0), false));

            // The first point is taken, so the bubble must land on the second, at (2, 1, 0). Even
            // with a default creator passed in, it is expected to carry "device-1" and to be
            // locked.
            var bubble = spawner.CreateSpawnable(CreatorRoom.Unknown, default, Facing);
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(bubble), 20));
            Assert.Equal(new Vector3(2, 1, 0), bubble.transform.position);
            Assert.Equal("device-1", bubble.OriginalCreator.DeviceFingerprint);
            Assert.True(bubble.IsLocked);

            CreatorRoomObjectSpawner.DeleteSpawnable(bubble);
            EngineLoop.Run(3);
            // Unity's overloaded == reports a destroyed object as null, which is how the deletion
            // is seen.
            Assert.True(bubble == null);
            Assert.Empty(SelectionBubble.Registry.GetBubbles());
        }

        [Fact]
        public void WithEveryPointTakenNothingIsSpawned()
        {
            var spawner = Spawner(Point(Vector3.zero, true));

            // With no free point, CreateSpawnable returns null and no SelectionBubble exists in
            // the scene.
            Assert.Null(spawner.CreateSpawnable(CreatorRoom.Unknown, default, Facing));
            Assert.Empty(Object.FindObjectsOfType<SelectionBubble>());
        }

        [Fact]
        public void AnUnknownIdSpawnsTheUnknownObjectUnlockedWhenAsked()
        {
            var spawner = Spawner(Point(Vector3.zero, false));
            // Turning the toggle off makes the spawned bubble come out unlocked.
            spawner.SpawnLockedToggle(false);

            // An id the catalogue does not know falls back to CreatorRoom.Unknown.
            var bubble = spawner.CreateSpawnable("somewhere:gone", default, Facing);
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(bubble), 20));
            Assert.Equal(CreatorRoom.Unknown, bubble.Info.CombinedID);
            Assert.False(bubble.IsLocked);
        }

        // A user's image file as the spawn menu's file button spawns it; the image spawnable is placed under the
        // bubble as its prefab would be.
        static SpawnableUserFileImage SpawnFile(CreatorRoomObjectSpawner spawner, string creatorId, out GameObject notYours)
        {
            // The file sits in a folder named after user-7. The creator id passed in decides
            // whether the spawn counts as that user's own file.
            string dir = Path.Combine(Application.persistentDataPath, "usercontent", "user-files", "f1", "user-7");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "photo.png"), new Texture2D(6, 3).EncodeToPNG());
            string url = new System.Uri(Path.Combine(dir, "photo.png")).AbsoluteUri;
            // The extra tuple names the component type and its arguments, the file URL and the
            // MIME type, each passed through ApplyXor(90).
            var bubble = spawner.CreateSpawnable("internal:internal_files_image", ("device-1", creatorId), Facing,
                (typeof(SpawnableUserFileImage), new object[] { url.ApplyXor(90), "image/png".ApplyXor(90) }));
            var file = CreatorRoom.Part<SpawnableUserFileImage>(bubble.gameObject, "Image file");
            file.xSpriteRenderer = CreatorRoom.Part<SpriteRenderer>(file.gameObject, "X");
            file.dlSpriteRenderer = CreatorRoom.Part<SpriteRenderer>(file.gameObject, "Picture");
            notYours = new GameObject("Not yours");
            notYours.SetActive(false);
            file.With("belongsToSomeoneElseObject", notYours);
            return file;
        }

        [Fact]
        public void TheUsersOwnImageFileSpawnsShowingItsPicture()
        {
            var spawner = Spawner(Point(Vector3.zero, false));

            var file = SpawnFile(spawner, "user-7", out var notYours);
            // The picture loads over several frames. Its 6x3 size shows that the sprite comes from
            // the written file.
            Assert.True(EngineLoop.RunUntil(() => file.dlSpriteRenderer.sprite != null, 60));
            Assert.Equal(new Vector2(6, 3), new Vector2(file.dlSpriteRenderer.sprite.texture.width, file.dlSpriteRenderer.sprite.texture.height));
            Assert.False(file.xSpriteRenderer.gameObject.activeSelf);
            Assert.False(notYours.activeSelf);
        }

        [Fact]
        public void AnotherUsersFileIsNotFetchedAndSaysSo()
        {
            var spawner = Spawner(Point(Vector3.zero, false));

            var file = SpawnFile(spawner, "user-9", out var notYours);
            // The 30 frames give a fetch time to finish. For another user's file, the "not yours"
            // object is shown and no sprite is ever set.
            EngineLoop.Run(30);
            Assert.True(notYours.activeSelf);
            Assert.Null(file.dlSpriteRenderer.sprite);
        }
    }
}
