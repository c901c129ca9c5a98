// Stands in for Photon namespaces that files import and use nothing from (a namespace must hold a type to be imported): PUN's utility scripts and demos, Photon Voice's PUN utility scripts, and the Photon.VoiceBackup folder.
namespace Photon.Pun.UtilityScripts { internal static class NamespaceMarker { } }
namespace Photon.Pun.Demo.PunBasics { internal static class NamespaceMarker { } }
namespace Photon.Voice.PUN.UtilityScripts { internal static class NamespaceMarker { } }
namespace Photon.VoiceBackup { internal static class NamespaceMarker { } }
