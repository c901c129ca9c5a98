// Stands in for the engine's 2D namespace (UnityEngine.U2D), which the psychology room layout manager imports without
// naming a type from it; a marker type makes it exist in this assembly.
namespace UnityEngine.U2D { internal static class NamespaceMarkerE2 { } }
