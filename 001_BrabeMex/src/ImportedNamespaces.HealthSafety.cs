// Namespaces that the health and safety files (forensics, medical, vet tech, home visit, fire safety) import and
// that no file of the parts or stand-ins declares; nothing of theirs is used by those files, so each is declared here,
// empty, for the imports to resolve.
namespace BrabeMex.CaseSystem { }
namespace BrabeMex.VRLab1 { }
namespace BrabeMex.VXRLTranslationSystem { }
namespace GARSATOR.StatSystem.Visuals.EVMENIA { }
namespace TMPro.Examples { }
namespace UnityEngine.PlayerLoop { }
namespace VXR.Hardware { }
namespace VXR.SDK.CaseManagement { }
namespace VXRL.Subtitles.Runtime { }
