/// <summary>
/// The toolkit namespace that the timer and rep counter import; its helpers (ActionExtension's
/// Scrub) are declared without a namespace, so the namespace only has to exist.
/// </summary>
namespace BrareVioToolkit
{
    internal static class NamespaceMarker { }
}
