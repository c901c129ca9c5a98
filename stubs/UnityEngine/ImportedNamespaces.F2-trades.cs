// Stands in for the engine's object pool namespace (UnityEngine.Pool), which the tractor reset button imports without
// naming a type from it; a marker type makes it exist in this assembly.
namespace UnityEngine.Pool { internal static class NamespaceMarkerF2 { } }
