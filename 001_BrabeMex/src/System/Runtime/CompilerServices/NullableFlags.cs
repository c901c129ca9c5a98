namespace System.Runtime.CompilerServices
{
    // The flags the nullable attributes' constructors (NullableAttribute.cs) record: one per type
    // position, and the context's default.
    internal sealed partial class NullableAttribute
    {
        public readonly byte[] NullableFlags;
    }

    internal sealed partial class NullableContextAttribute
    {
        public readonly byte Flag;
    }
}
