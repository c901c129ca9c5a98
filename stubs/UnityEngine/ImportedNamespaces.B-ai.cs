// Stands in for namespaces of the engine, its packages (Profiling, Addressables, UI Toolkit) and its .NET profile that the AI files
// import without naming a type from them; a marker type makes each one exist in this assembly.
namespace Unity.Profiling { internal static class NamespaceMarkerBAi { } }
namespace Unity.Profiling.LowLevel.Unsafe { internal static class NamespaceMarkerBAi { } }
namespace UnityEngine.Diagnostics { internal static class NamespaceMarkerBAi { } }
namespace UnityEngine.ResourceManagement.AsyncOperations { internal static class NamespaceMarkerBAi { } }
namespace UnityEngine.UIElements { internal static class NamespaceMarkerBAi { } }
namespace System.Runtime.InteropServices.WindowsRuntime { internal static class NamespaceMarkerBAi { } }
