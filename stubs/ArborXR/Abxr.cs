// Stands in for the ArborXR Insights SDK (Abxr and the AbxrLib.Runtime namespaces): there is no ArborXR service here,
// so authentication completes at once as not connected, and events are accepted and go nowhere.
using System;
using System.Collections.Generic;

public static class Abxr
{
    public enum EventStatus { Complete, COMPLETED, Incomplete, Browsed }

    public static event Action<bool, string> OnAuthCompleted;
    public static event Action<string> OnModuleTarget;

    public static void StartAuthentication() => OnAuthCompleted?.Invoke(false, "ArborXR is not available here");

    public static void Register(string key, string value, bool overwrite = true) { }

    public static void Event(string eventName, Dictionary<string, string> meta = null, bool sendTelemetry = true) { }

    public static void EventAssessmentStart(string assessmentName, Dictionary<string, string> meta = null) { }

    public static void EventAssessmentComplete(string assessmentName, int score, EventStatus status = EventStatus.Complete, Dictionary<string, string> meta = null) { }

    public static void EventObjectiveComplete(string objectiveName, int score = 100, EventStatus status = EventStatus.Complete, Dictionary<string, string> meta = null) { }
}

namespace AbxrLib.Runtime { internal static class NamespaceMarker { } }
namespace AbxrLib.Runtime.Core { internal static class NamespaceMarker { } }
namespace AbxrLib.Runtime.Services { internal static class NamespaceMarker { } }
namespace AbxrLib.Runtime.Services.Activity { internal static class NamespaceMarker { } }
namespace AbxrLib.Runtime.Interfaces { internal static class NamespaceMarker { } }
namespace AbxrLib.Runtime.Data.Serialization { internal static class NamespaceMarker { } }
