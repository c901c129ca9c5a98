// Stands in for the MyBox namespace, which callers import without naming a type from it.
namespace MyBox { internal static class NamespaceMarker { } }
