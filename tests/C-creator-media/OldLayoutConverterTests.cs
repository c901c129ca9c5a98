/*
 * Writes a version 4 layout by hand with BinaryWriter, upgrades it, and reads the result back
 * field by field in the version 8 order. Any shift in either layout's field order therefore shows
 * up as a failed read or a wrong value. The second test checks that data already at the current
 * version comes back as the very same array.
 */
using System;
using System.IO;
using BrabeMex.Misc;
using CreatorSpace;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: converting an old layout (OldLayoutConverter): a version 4 file becomes a version 8
    // one: its strings obfuscated, the old master ids dropped, the device and user filled in from
    // this machine (version 4 did not store them), and the trailing status block added.
    public class OldLayoutConverterTests : EngineRun
    {
        [Fact]
        public void AVersion4LayoutBecomesVersion8()
        {
            // The fingerprint is set before upgrading because the upgraded layout is expected to
            // carry "device-1" in its device field.
            VXRLDeviceManager.DeviceFingerprint = "device-1";
            var id = Guid.NewGuid();
            byte[] old;
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                // Old order: 16-byte id, version byte, layout name, three floats, the int 1, then
                // one record with "old-master", the combined id, the display name, position,
                // rotation, a float and a length-prefixed settings blob.
                w.Write(id.ToByteArray());
                w.Write((byte)4);
                w.Write("Lab");
                w.Write(1f); w.Write(2f); w.Write(3f);
                w.Write(1);
                w.Write("old-master");
                w.Write("Bench:bench_1");
                w.Write("My bench");
                w.Write(4f); w.Write(5f); w.Write(6f);
                // An identity rotation as four floats. The reader skips these same 16 bytes with
                // ReadBytes(16).
                w.Write(0f); w.Write(0f); w.Write(0f); w.Write(1f);
                w.Write(2f);
                // Settings are an empty string array serialized by Photon and written as an int
                // length followed by the bytes, the same shape the reader reads back.
                byte[] settings = PhotonSerialization.PhotonSerialize(new string[0]);
                w.Write(settings.Length);
                w.Write(settings);
                w.Flush();
                old = ms.ToArray();
            }

            // UpgradeLayout returns a task, and GetResult blocks until the upgraded bytes are
            // ready.
            byte[] upgraded = OldLayoutConverter.UpgradeLayout(4, old).GetAwaiter().GetResult();

            using var r = new BinaryReader(new MemoryStream(upgraded));
            Assert.Equal(id, new Guid(r.ReadBytes(16)));
            Assert.Equal(LayoutManager.ProtocolVersion, r.ReadByte());
            // A new boolean, false here, follows the version byte in the upgraded layout.
            Assert.False(r.ReadBoolean());
            Assert.Equal("Lab", r.ReadString().ApplyXor());
            Assert.Equal(new[] { 1f, 2f, 3f }, new[] { r.ReadSingle(), r.ReadSingle(), r.ReadSingle() });
            Assert.Equal("device-1", r.ReadString().ApplyXor());
            // The user field follows the device field. It is read without ApplyXor and expected to
            // be empty.
            Assert.Equal("", r.ReadString());
            Assert.Equal(1, r.ReadInt32());
            Assert.Equal("Bench:bench_1", r.ReadString().ApplyXor());
            Assert.Equal("My bench", r.ReadString().ApplyXor());
            // Each upgraded record gains a boolean, false here, between its display name and its
            // position.
            Assert.False(r.ReadBoolean());
            Assert.Equal(new[] { 4f, 5f, 6f }, new[] { r.ReadSingle(), r.ReadSingle(), r.ReadSingle() });
            r.ReadBytes(16);
            Assert.Equal(2f, r.ReadSingle());
            Assert.Empty((string[])PhotonSerialization.PhotonDeserialize(r.ReadBytes(r.ReadInt32())));
            // The trailing block is the int 4 followed by four zero bytes. The final position
            // check proves that nothing follows it.
            Assert.Equal(4, r.ReadInt32());
            Assert.Equal(new byte[4], r.ReadBytes(4));
            Assert.Equal(upgraded.Length, r.BaseStream.Position);
        }

        [Fact]
        public void ACurrentLayoutIsLeftAsItIs()
        {
            var data = new byte[] { 1, 2, 3 };
            Assert.Same(data, OldLayoutConverter.UpgradeLayout(8, data).GetAwaiter().GetResult());
        }
    }
}
