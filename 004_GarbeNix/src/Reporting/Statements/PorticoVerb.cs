/*
 * Immutable pair of a verb's display name and id; equality and hashing look only at Id, so verbs
 * with the same id but different names are equal.
 */
using System;

namespace GarbeNix.Reporting.Statements
{
	internal readonly struct PorticoVerb : IVerb, IEquatable<PorticoVerb>
	{
		internal PorticoVerb(string name, string id)
		{
			Name = name;
			Id = id;
		}

		public string Id { get; }

		public string Name { get; }

		public bool Equals(PorticoVerb other)
		{
			return Id == other.Id;
		}

		public override bool Equals(object obj)
		{
			return obj is PorticoVerb other && Equals(other);
		}

		public override int GetHashCode()
		{
			// A null Id hashes to 0, consistent with two null ids comparing equal.
			return Id != null ? Id.GetHashCode() : 0;
		}
	}
}
