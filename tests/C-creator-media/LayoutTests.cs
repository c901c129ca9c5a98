/*
 * Tests LayoutManager's files and loaders. Manager sets up what it needs: a main camera, the
 * layout list holder, full logging and the device fingerprint, then runs one frame. A saved .vxrl
 * file begins with a 16-byte layout id followed by the protocol version byte, and the tests read
 * and edit those bytes directly. LibraryLayoutTests runs a whole round trip through the local
 * server: log in, save, upload, delete the object, and load it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BrabeMex.Startup;
using CreatorSpace;
using ProgramServer;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: save, copy and delete room layouts as .vxrl files in the data folder (LayoutManager).
    public class LayoutTests : EngineRun
    {
        internal static LayoutManager Manager()
        {
            // Tagged MainCamera so that Camera.main finds it.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(1, 1.6f, 2);
            new GameObject("Layouts").AddComponent<OfficialLayoutListHolder>();
            var manager = new GameObject("Layout manager").AddComponent<LayoutManager>();
            // Every log kind on, errors included.
            var settings = typeof(LayoutManager).GetField("logSettings", BindingFlags.Instance | BindingFlags.NonPublic);
            // Enum.ToObject turns the combined int into the field's own enum type, which the test
            // never names.
            settings.SetValue(manager, Enum.ToObject(settings.FieldType, 1 | 2 | 8 | 16));
            VXRLDeviceManager.DeviceFingerprint = "device-1";
            EngineLoop.Run(1);
            return manager;
        }

        static string PathOf(string file) => Path.Combine(OfficialLayoutListHolder.DirectoryPath, file);

        [Fact]
        public void ASavedRoomIsCopiedUnderTheNextFreeNameAndDeletedByFileName()
        {
            var manager = Manager();
            manager.SaveLayout("Room");
            byte[] saved = File.ReadAllBytes(PathOf("Room.vxrl"));
            // Bytes 0 to 15 are the layout's Guid and byte 16 is its protocol version.
            Assert.Equal(LayoutManager.ProtocolVersion, saved[16]);

            var id = new Guid(saved[..16]);
            // The list is filled by hand: "Room" is the saved file and "Room (1)" is already
            // taken, so the copy must go to "Room (2)".
            OfficialLayoutListHolder.Layouts[id] = new VXRLLayoutInfo { LayoutID = id, FileName = "Room", LocatedOnDevice = true, Data = saved };
            var taken = Guid.NewGuid();
            OfficialLayoutListHolder.Layouts[taken] = new VXRLLayoutInfo { LayoutID = taken, FileName = "Room (1)", LocatedOnDevice = true, Data = saved };

            manager.DuplicateLayout(id);
            byte[] copy = File.ReadAllBytes(PathOf("Room (2).vxrl"));
            // The copy has its own identity and the same contents.
            Assert.NotEqual(saved[..16], copy[..16]);
            Assert.Equal(saved[16..], copy[16..]);

            // The name to delete carries its extension.
            manager.DeleteLayout("Room (2)");
            Assert.True(File.Exists(PathOf("Room (2).vxrl")));
            manager.DeleteLayout("Room (2).vxrl");
            Assert.False(File.Exists(PathOf("Room (2).vxrl")));
        }

        [Fact]
        public void ALayoutOfAnotherVersionIsRefusedOnLoad()
        {
            var manager = Manager();
            manager.SaveLayout("Old");
            byte[] data = File.ReadAllBytes(PathOf("Old.vxrl"));
            // Changing only the version byte to 7 makes the load fail with a version error, which
            // reaches the log because Manager turns error logging on.
            data[16] = 7;
            var errors = new List<string>();
            Application.logMessageReceived += (message, _, type) => { if (type == LogType.Error) errors.Add(message); };

            manager.LoadLayout(data);

            Assert.Contains(errors, e => e.Contains("version mismatch (expected version 8, got 7)"));
        }

        [Fact]
        public void AFileTooShortToBeALayoutDoesNotBlockTheNextLoad()
        {
            var spawner = SpawnerTests.Spawner();
            spawner.SpawnLockedToggle(false);
            new GameObject("Assignments").AddComponent<NexusAssignmentManager>();
            var manager = Manager();
            manager.captureShared = true;
            // The save waits until the registry knows the bubble, so the layout holds one object;
            // deleting it and running three frames empties the room again.
            var bubble = spawner.CreateSpawnable(CreatorRoom.Unknown, default,
                new CreatorRoomObjectSpawner.SpawnParams { overridePosition = Vector3.one, overrideRotation = Quaternion.identity });
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(bubble), 20));
            manager.SaveLayout("Room");
            CreatorRoomObjectSpawner.DeleteSpawnable(bubble);
            EngineLoop.Run(3);
            // Three bytes are shorter than the 17-byte id and version header.
            File.WriteAllBytes(PathOf("Short.vxrl"), new byte[] { 1, 2, 3 });

            // Both loads go through file URLs; the second must still spawn the saved object within
            // the wait, so the failed first load must not leave the loader stuck.
            EngineLoop.Post(() => manager.LoadInstancedLayout("file://" + PathOf("Short.vxrl")));
            EngineLoop.Run(10);
            EngineLoop.Post(() => manager.LoadInstancedLayout("file://" + PathOf("Room.vxrl")));

            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.GetBubbles().Any(), 300));
        }
    }

    // Job: a layout shared through the user's online files is loaded back into the room by its id
    // (LayoutManager.LoadInstancedLibraryLayout), from the labs API of the stand-in server.
    public class LibraryLayoutTests : EngineRun
    {
        readonly StandInServer server;

        public LibraryLayoutTests()
        {
            RoutesStart.Reset();
            server = StandInServer.Start(0, DataRoot);
            UnityWebRequest.ServerOverride = server.BaseUrl;
        }

        public override void Dispose()
        {
            UnityWebRequest.ServerOverride = null;
            server.Stop();
            base.Dispose();
        }

        [Fact]
        public void AnUploadedLayoutIsLoadedBackByItsId()
        {
            var spawner = SpawnerTests.Spawner();
            spawner.SpawnLockedToggle(false);
            var account = new GameObject("Account").AddComponent<VXRAccount>();
            new GameObject("Assignments").AddComponent<NexusAssignmentManager>();
            var manager = LayoutTests.Manager();
            manager.captureShared = true;
            Task<(bool, bool)> login = null;
            // Login runs on the loop, and the test waits up to 3000 for its task to finish.
            EngineLoop.Post(() => login = account.Login("ada@example.org", "pw", "", false));
            Assert.True(EngineLoop.RunUntil(() => login != null && login.IsCompleted, 3000));

            var at = new Vector3(1, 0, 3);
            var bubble = spawner.CreateSpawnable(CreatorRoom.Unknown, default,
                new CreatorRoomObjectSpawner.SpawnParams { overridePosition = at, overrideRotation = Quaternion.identity });
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(bubble), 20));
            manager.SaveLayout("Room");
            Task<bool> upload = null;
            // The list is loaded before uploading so that Layouts holds the one saved file; Single
            // throws unless there is exactly one.
            EngineLoop.Post(async () =>
            {
                await OfficialLayoutListHolder.Instance.LoadLayoutList();
                upload = OfficialLayoutListHolder.Instance.UploadToNexusFromDevice(OfficialLayoutListHolder.Layouts.Keys.Single());
            });
            Assert.True(EngineLoop.RunUntil(() => upload != null && upload.IsCompleted, 3000));
            Assert.True(upload.Result);
            CreatorRoomObjectSpawner.DeleteSpawnable(bubble);
            EngineLoop.Run(3);
            // With the registry empty, any bubble that appears afterwards can only come from the
            // loaded layout.
            Assert.Empty(SelectionBubble.Registry.GetBubbles());

            EngineLoop.Post(() => manager.LoadInstancedLibraryLayout("Room"));
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.GetBubbles().Any(), 3000));
            // The restored bubble must sit exactly at (1, 0, 3), where it was saved.
            Assert.Equal(at, SelectionBubble.Registry.GetBubbles().Single().transform.position);
        }
    }
}
