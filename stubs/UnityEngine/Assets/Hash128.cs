// Stands in for UnityEngine.Hash128: a 128-bit version hash written as 32 hex digits.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        ulong u64_0, u64_1;

        public Hash128(ulong u64_0, ulong u64_1) { this.u64_0 = u64_0; this.u64_1 = u64_1; }


        // Folds a string into the hash: the same strings appended in the same order give the same hash.
        public void Append(string data)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data ?? "");
            byte[] input = new byte[16 + bytes.Length];
            BitConverter.GetBytes(u64_0).CopyTo(input, 0);
            BitConverter.GetBytes(u64_1).CopyTo(input, 8);
            bytes.CopyTo(input, 16);
            // Hashes the previous value together with the UTF-8 bytes using MD5. Results are
            // stable from run to run but do not match the values Unity's Hash128.Append gives for
            // the same strings.
            byte[] digest = System.Security.Cryptography.MD5.HashData(input);
            u64_0 = BitConverter.ToUInt64(digest, 0);
            u64_1 = BitConverter.ToUInt64(digest, 8);
        }

        public static Hash128 Parse(string hashString)
        {
            string hex = (hashString ?? "").Trim();
            if (hex.Length > 32) hex = hex.Substring(0, 32);
            hex = hex.PadRight(32, '0');
            ulong a, b;
            if (!ulong.TryParse(hex.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out a) ||
                !ulong.TryParse(hex.Substring(16, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) return default(Hash128);
            return new Hash128(a, b);
        }

        public override string ToString() { return u64_0.ToString("x16") + u64_1.ToString("x16"); }
        public bool Equals(Hash128 other) { return u64_0 == other.u64_0 && u64_1 == other.u64_1; }
        public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
        public override int GetHashCode() { return (u64_0 ^ u64_1).GetHashCode(); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
    }
}
