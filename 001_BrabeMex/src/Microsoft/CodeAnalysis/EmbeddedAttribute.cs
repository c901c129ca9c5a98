/*
 * Declares an empty, sealed, internal attribute class under Microsoft.CodeAnalysis.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute { }
}
