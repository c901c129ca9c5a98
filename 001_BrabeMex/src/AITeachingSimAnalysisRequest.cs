/*
 * Defines the JSON shape of a lesson-analysis request and a builder that checks input and produces
 * it as a JObject. Property names come from the JsonProperty attributes, so the wire keys are
 * snake_case, such as "teacher_name", under a top-level "analysis_request" key. The builder
 * validates the context and each transcript entry, then warns when no teacher entry matches the
 * given name. It derives a start/end span from the earliest and latest parseable timestamps, fills
 * the envelope, serializes it and parses the text back into a JObject.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// One transcript turn; role and speakerName are checked by the builder, and timestamp feeds the
/// derived span.
/// </summary>
public class AITranscriptEntryJson
{
    // Speaker name must be included.
    [JsonProperty("speaker_name")]
    public string speakerName { get; set; }

    // Timestamp of the utterance
    [JsonProperty("t")]
    public string timestamp { get; set; } = "";

    // "teacher" | "student"
    [JsonProperty("role")]
    public string role { get; set; } = "";

    // Utterance text
    [JsonProperty("text")]
    public string text { get; set; } = "";
}

[Serializable]
public class AnalysisInstructions
{
    /// <summary>
    /// Target length range for the requested analysis, 500 to 1200 words unless the caller passes
    /// its own instructions.
    /// </summary>
    [JsonProperty("target_word_count_min")] public int TargetWordCountMin { get; set; } = 500;
    [JsonProperty("target_word_count_max")] public int TargetWordCountMax { get; set; } = 1200;

    // Output expectations (let the model choose the structure)
    [JsonProperty("return_format")] public string ReturnFormat { get; set; } = "json"; // "json" | "markdown"
    [JsonProperty("require_evidence_citations")] public bool RequireEvidenceCitations { get; set; } = true;
    [JsonProperty("no_grades_or_scores")] public bool NoGradesOrScores { get; set; } = true;
}

[Serializable]
public class AnalysisRequestEnvelope
{
    /// <summary>
    /// Wraps the request so the serialized object has a single "analysis_request" property.
    /// </summary>
    [JsonProperty("analysis_request")]
    public AnalysisRequest AnalysisRequest { get; set; } = new AnalysisRequest();
}

[Serializable]
public class AnalysisRequest
{
    // Context
    [JsonProperty("teacher_name")] public string TeacherName { get; set; } = "";
    [JsonProperty("subject")] public string Subject { get; set; } = "";
    [JsonProperty("grade")] public string Grade { get; set; } = "";

    // Transcript mode
    [JsonProperty("transcript_mode")] public string TranscriptMode { get; set; } = "structured";
    /// <summary>
    /// Filled with the caller's list by the builder; entries keep their own property names such as
    /// "speaker_name" and "t".
    /// </summary>
    [JsonProperty("transcript")] public List<AITranscriptEntryJson> Transcript { get; set; } = new List<AITranscriptEntryJson>();

    /// <summary>
    /// Its times stay null when no timestamp parses, and null values are dropped during
    /// serialization.
    /// </summary>
    [JsonProperty("transcript_span")] public TranscriptSpan TranscriptSpan { get; set; } = new TranscriptSpan();
    [JsonProperty("lesson_duration_minutes")] public int LessonDurationMinutes { get; set; } = 0;
    [JsonProperty("eye_contact_percent")] public float EyeContactPercent { get; set; } = 0;

    // Tell the model details not provided above.
    [JsonProperty("assumptions")] public Dictionary<string, object> Assumptions { get; set; } = new Dictionary<string, object>();
    /// <summary>
    /// Defaults apply when the builder receives null instructions.
    /// </summary>
    [JsonProperty("instructions")] public AnalysisInstructions Instructions { get; set; } = new AnalysisInstructions();
}

public static class AnalysisRequestBuilder
{
    /// <summary>
    /// Throws ArgumentException on missing context, an empty transcript or any malformed entry. The
    /// check stops at the first bad entry, so nothing is built for a partly valid transcript.
    /// </summary>
    public static JObject CreateAnalysisRequestJson(
        string teacherName,
        string subject,
        string grade,
        int lessonDurationMinutes,
        float eyeContactPercent,
        List<AITranscriptEntryJson> transcript,
        Dictionary<string, object> assumptions = null,
        AnalysisInstructions instructions = null)
    {
        // ---- Basic validation
        if (string.IsNullOrWhiteSpace(teacherName)) throw new ArgumentException("teacherName is required.");
        if (string.IsNullOrWhiteSpace(subject)) throw new ArgumentException("subject is required.");
        if (string.IsNullOrWhiteSpace(grade)) throw new ArgumentException("grade is required.");
        if (transcript == null || transcript.Count == 0) throw new ArgumentException("transcript must have entries.");

        foreach (var s in transcript)
        {
            if (string.IsNullOrWhiteSpace(s.role)) throw new ArgumentException("Each transcript entry must have a role.");
            // Role is compared trimmed and lower-cased, so "Teacher" and " student " both pass.
            var r = s.role.Trim().ToLowerInvariant();
            if (r != "teacher" && r != "student") throw new ArgumentException($"Invalid role '{s.role}'. Must be 'teacher' or 'student'.");
            if (string.IsNullOrWhiteSpace(s.speakerName)) throw new ArgumentException("Each transcript entry must have speakerName.");
            if (string.IsNullOrWhiteSpace(s.text)) throw new ArgumentException("Each transcript entry must have text.");
        }

        // Looks for at least one teacher turn spoken by the given name, ignoring case. A missing
        // match only logs a warning and does not stop the build.
        if (!transcript.Any(e => e.role.Equals("teacher", StringComparison.OrdinalIgnoreCase) && string.Equals(e.speakerName, teacherName, StringComparison.OrdinalIgnoreCase)))
        {
            Debug.LogWarning($"AnalysisRequestBuilder: No teacher entry found for '{teacherName}'. Proceeding, but the analysis may reference the wrong teacher.");
        }

        // Optional: derive a span from min/max timestamps (null if none parseable).
        string startIso = null, endIso = null;
        {
            // Tracks the earliest and latest parsed timestamps across all entries.
            DateTimeOffset? minDt = null, maxDt = null;
            foreach (var e in transcript)
            {
                // Times without an offset are read as UTC and results are adjusted to UTC. Entries
                // whose timestamp fails to parse, including empty ones, are skipped.
                if (DateTimeOffset.TryParse(e.timestamp, CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var dto))
                {
                    if (minDt == null || dto < minDt) minDt = dto;
                    if (maxDt == null || dto > maxDt) maxDt = dto;
                }
            }
            // Both values are set together, so a single parseable timestamp gives a span whose
            // start equals its end.
            if (minDt.HasValue && maxDt.HasValue)
            {
                // The round-trip "o" format writes ISO 8601 with fractional seconds and the UTC
                // offset.
                startIso = minDt.Value.ToUniversalTime().ToString("o");
                endIso   = maxDt.Value.ToUniversalTime().ToString("o");
            }
        }

        // Null assumptions or instructions become empty or default objects, so those keys are
        // always present in the output.
        var request = new AnalysisRequestEnvelope
        {
            AnalysisRequest = new AnalysisRequest
            {
                TeacherName = teacherName,
                Subject = subject,
                Grade = grade,
                LessonDurationMinutes = lessonDurationMinutes,
                EyeContactPercent = eyeContactPercent,
                TranscriptMode = "structured",
                Transcript = transcript,
                TranscriptSpan = new TranscriptSpan
                {
                    StartTime = startIso,
                    EndTime = endIso
                },
                Assumptions = assumptions ?? new Dictionary<string, object>(),
                Instructions = instructions ?? new AnalysisInstructions()
            }
        };

        // Serialize -> Parse into JObject
        var jsonString = JsonConvert.SerializeObject(request, Formatting.None, new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        });

        // Serializing first and then parsing applies the JsonProperty names and the null-dropping
        // setting before the JObject is returned.
        return JObject.Parse(jsonString);
    }
}
