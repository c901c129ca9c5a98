// Stands in for UMA's namespaces that callers import without naming a type from them (UMA.Examples, UMA.Controls, UMA.Dynamics).
namespace UMA.Examples { internal static class NamespaceMarker { } }
namespace UMA.Controls { internal static class NamespaceMarker { } }
namespace UMA.Dynamics { internal static class NamespaceMarker { } }
