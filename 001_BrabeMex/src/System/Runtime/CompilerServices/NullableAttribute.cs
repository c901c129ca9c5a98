/*
 * Declares internal nullable-annotation attributes whose constructors only record byte flags they
 * are given.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsageAttribute (AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple=false, Inherited=false)]
    internal sealed partial class NullableAttribute : Attribute {
        /// <summary>
        /// The single-byte form wraps its value in a one-element array, so NullableFlags is an
        /// array for both constructors.
        /// </summary>
        public NullableAttribute (byte a) { NullableFlags = new byte[] { a }; }
        /// <summary>
        /// The array reference is stored as passed, so a null argument leaves NullableFlags null.
        /// </summary>
        public NullableAttribute (byte[] a) { NullableFlags = a; }
    }

    [AttributeUsageAttribute (AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple=false, Inherited=false)]
    internal sealed partial class NullableContextAttribute : Attribute { 
        public NullableContextAttribute (byte a) { this.Flag = a; }
    }
}
