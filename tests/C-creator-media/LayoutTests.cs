using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BrabeMex.Startup;
using CreatorSpace;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: save, copy and delete room layouts as .vxrl files in the data folder (LayoutManager).
    public class LayoutTests : EngineRun
    {
        static LayoutManager Manager()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(1, 1.6f, 2);
            new GameObject("Layouts").AddComponent<OfficialLayoutListHolder>();
            var manager = new GameObject("Layout manager").AddComponent<LayoutManager>();
            // Every log kind on, errors included.
            var settings = typeof(LayoutManager).GetField("logSettings", BindingFlags.Instance | BindingFlags.NonPublic);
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
            Assert.Equal(LayoutManager.ProtocolVersion, saved[16]);

            var id = new Guid(saved[..16]);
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
            data[16] = 7;
            var errors = new List<string>();
            Application.logMessageReceived += (message, _, type) => { if (type == LogType.Error) errors.Add(message); };

            manager.LoadLayout(data);

            Assert.Contains(errors, e => e.Contains("version mismatch (expected version 8, got 7)"));
        }
    }
}
