// Stands in for ExitGames.Client.Photon.Protocol: turns the values Photon can send (and the custom types registered with PhotonPeer) into bytes and back, in a format of this stand-in's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Each value goes out as a one-byte tag followed by its fields, nesting the same way for maps,
    /// arrays and registered custom types, and Read rebuilds it by switching on that tag.
    /// </summary>
    public static class Protocol
    {
        public static byte[] Serialize(object obj)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms, Encoding.UTF8))
            {
                Write(w, obj);
                w.Flush();
                return ms.ToArray();
            }
        }

        public static object Deserialize(byte[] serializedData)
        {
            using (var r = new BinaryReader(new MemoryStream(serializedData), Encoding.UTF8))
                return Read(r);
        }

        static void Write(BinaryWriter w, object o)
        {
            switch (o)
            {
                case null: w.Write((byte)'*'); return;
                case bool v: w.Write((byte)'o'); w.Write(v); return;
                case byte v: w.Write((byte)'b'); w.Write(v); return;
                case short v: w.Write((byte)'k'); w.Write(v); return;
                case int v: w.Write((byte)'i'); w.Write(v); return;
                case long v: w.Write((byte)'l'); w.Write(v); return;
                case float v: w.Write((byte)'f'); w.Write(v); return;
                case double v: w.Write((byte)'d'); w.Write(v); return;
                case string v: w.Write((byte)'s'); w.Write(v); return;
                case Vector2 v: w.Write((byte)'W'); w.Write(v.x); w.Write(v.y); return;
                case Vector3 v: w.Write((byte)'V'); w.Write(v.x); w.Write(v.y); w.Write(v.z); return;
                case Quaternion v: w.Write((byte)'Q'); w.Write(v.w); w.Write(v.x); w.Write(v.y); w.Write(v.z); return;
                case Player v: w.Write((byte)'P'); w.Write(v.ActorNumber); return;
                case byte[] v: w.Write((byte)'x'); w.Write(v.Length); w.Write(v); return;
                case Hashtable v: w.Write((byte)'h'); WritePairs(w, v); return;
                // Only Hashtable and Dictionary<object, object> are written as maps here, so a
                // typed dictionary such as Dictionary<string, int> reaches the throw below,
                // whereas Photon's own protocol serializes typed dictionaries.
                case Dictionary<object, object> v: w.Write((byte)'D'); WritePairs(w, v); return;
            }
            Type t = o.GetType();
            PhotonPeer.CustomType custom;
            lock (PhotonPeer.TypeDict) PhotonPeer.TypeDict.TryGetValue(t, out custom);
            if (custom != null)
            {
                byte[] bytes = custom.Serialize(o) ?? new byte[0];
                w.Write((byte)'c'); w.Write(custom.Code); w.Write(bytes.Length); w.Write(bytes);
                return;
            }
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                var a = (Array)o;
                Type element = t.GetElementType();
                w.Write((byte)(element == typeof(object) ? 'z' : 'y'));
                if (element != typeof(object)) w.Write(element.AssemblyQualifiedName);
                w.Write(a.Length);
                foreach (var item in a) Write(w, item);
                return;
            }
            throw new InvalidDataException("cannot serialize(): " + t);
        }

        static void WritePairs(BinaryWriter w, Dictionary<object, object> d)
        {
            w.Write(d.Count);
            foreach (var pair in d) { Write(w, pair.Key); Write(w, pair.Value); }
        }

        static object Read(BinaryReader r)
        {
            char tag = (char)r.ReadByte();
            switch (tag)
            {
                case '*': return null;
                case 'o': return r.ReadBoolean();
                case 'b': return r.ReadByte();
                case 'k': return r.ReadInt16();
                case 'i': return r.ReadInt32();
                case 'l': return r.ReadInt64();
                case 'f': return r.ReadSingle();
                case 'd': return r.ReadDouble();
                case 's': return r.ReadString();
                case 'W': return new Vector2(r.ReadSingle(), r.ReadSingle());
                case 'V': return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 'Q': { float qw = r.ReadSingle(), qx = r.ReadSingle(), qy = r.ReadSingle(), qz = r.ReadSingle(); return new Quaternion(qx, qy, qz, qw); }
                case 'P':
                    {
                        int actor = r.ReadInt32();
                        return PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.GetPlayer(actor) : null;
                    }
                case 'x': return r.ReadBytes(r.ReadInt32());
                case 'h': { var h = new Hashtable(); ReadPairs(r, h); return h; }
                case 'D': { var d = new Dictionary<object, object>(); ReadPairs(r, d); return d; }
                case 'c':
                    {
                        byte code = r.ReadByte();
                        byte[] bytes = r.ReadBytes(r.ReadInt32());
                        PhotonPeer.CustomType custom;
                        lock (PhotonPeer.TypeDict) PhotonPeer.CodeDict.TryGetValue(code, out custom);
                        if (custom == null) throw new InvalidDataException("Read failed. Custom type not found: " + code);
                        return custom.Deserialize(bytes);
                    }
                case 'z':
                case 'y':
                    {
                        Type element = tag == 'z' ? typeof(object) : Type.GetType(r.ReadString(), true);
                        var a = Array.CreateInstance(element, r.ReadInt32());
                        for (int i = 0; i < a.Length; i++) a.SetValue(Read(r), i);
                        return a;
                    }
            }
            throw new InvalidDataException("Read failed: unknown type code " + (int)tag);
        }

        static void ReadPairs(BinaryReader r, Dictionary<object, object> d)
        {
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++) { object k = Read(r); d[k] = Read(r); }
        }
    }
}
