// Stands in for outside libraries' namespaces that callers import without naming a type from them: MPUIKit (MPUIKIT),
// Lean GUI (Lean.Gui), Easy Buttons (EasyButtons), VR Interaction Framework (BNG), Easy Character Movement 2
// (ECM2.Essentials.Physics), Graces Games' file browser (GracesGames).
namespace MPUIKIT { internal static class NamespaceMarker { } }
namespace Lean.Gui { internal static class NamespaceMarker { } }
namespace EasyButtons { internal static class NamespaceMarker { } }
namespace BNG { internal static class NamespaceMarker { } }
namespace ECM2.Essentials.Physics { internal static class NamespaceMarker { } }
namespace GracesGames { internal static class NamespaceMarker { } }
