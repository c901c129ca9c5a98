/*
 * JSON model for presence results with snake_case keys; both fields default to empty rather than
 * null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class PresenceMetrics
{
    [JsonProperty("eye_contact_interpretation")] public string EyeContactInterpretation { get; set; } = "";
    [JsonProperty("recommendations")] public List<string> Recommendations { get; set; } = new();
}
