// Stands in for UnityEngine.Hash128: a 128-bit version hash written as 32 hex digits.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        readonly ulong u64_0, u64_1;

        public Hash128(ulong u64_0, ulong u64_1) { this.u64_0 = u64_0; this.u64_1 = u64_1; }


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
