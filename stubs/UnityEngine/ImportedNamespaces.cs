// Stands in for namespaces of the engine, its packages (Profiling, Addressables, UI Toolkit, 2D, object pool) and its .NET
// profile that the AI files, the psychology room layout manager and the tractor reset button import without naming a
// type from them; a marker type makes each one exist in this assembly.
namespace Unity.Profiling { internal static class NamespaceMarker { } }
namespace Unity.Profiling.LowLevel.Unsafe { internal static class NamespaceMarker { } }
namespace UnityEngine.Diagnostics { internal static class NamespaceMarker { } }
namespace UnityEngine.ResourceManagement.AsyncOperations { internal static class NamespaceMarker { } }
namespace UnityEngine.UIElements { internal static class NamespaceMarker { } }
namespace System.Runtime.InteropServices.WindowsRuntime { internal static class NamespaceMarker { } }
namespace UnityEngine.U2D { internal static class NamespaceMarker { } }
namespace UnityEngine.Pool { internal static class NamespaceMarker { } }
