/*
 * Maps the lesson analysis JSON from the rubric call onto typed classes; each JsonProperty ties a
 * property to a snake_case key, so renaming a C# property leaves the wire format unchanged but
 * editing a key string does not. Strings, lists and nested sections start with empty values, so a
 * key the model omits deserializes to an empty value instead of null. The manager deserializes the
 * assistant text into LessonAnalysis, then passes it to the compliance repair and the humanizer.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class LessonAnalysis
{
    [JsonProperty("meta")] public Meta Meta { get; set; } = new Meta();
    /// <summary>
    /// The manager's envelope extraction looks for the "overall_summary" key to recognize a reply
    /// that is already the bare analysis object, so changing this key string would stop that
    /// shortcut from matching.
    /// </summary>
    [JsonProperty("overall_summary")] public string OverallSummary { get; set; } = "";

    // Two higher-level sections
    [JsonProperty("educational_objectives")] public SectionFull EducationalObjectives { get; set; } = new SectionFull();
    /// <summary>
    /// Sections typed SectionWithActions also carry an action_steps list, while the SectionBasic
    /// sections do not.
    /// </summary>
    [JsonProperty("assessment_on_learning")] public SectionWithActions AssessmentOnLearning { get; set; } = new SectionWithActions();

    // Remaining lesson sections
    [JsonProperty("central_focus")] public SectionBasic CentralFocus { get; set; } = new SectionBasic();
    [JsonProperty("academic_language")] public SectionWithActions AcademicLanguage { get; set; } = new SectionWithActions();
    [JsonProperty("set_or_attention_getter")] public SectionBasic SetOrAttentionGetter { get; set; } = new SectionBasic();
    [JsonProperty("sequence_of_activities")] public SectionBasic SequenceOfActivities { get; set; } = new SectionBasic();
    [JsonProperty("questions_to_ask")] public SectionWithActions QuestionsToAsk { get; set; } = new SectionWithActions();
    [JsonProperty("conclusion_and_summary")] public SectionBasic ConclusionAndSummary { get; set; } = new SectionBasic();

    // Tailored to answer/question handling
    [JsonProperty("answer_response_assessment")] public AnswerResponseAssessment AnswerResponseAssessment { get; set; } = new AnswerResponseAssessment();
    [JsonProperty("presence_metrics")] public PresenceMetrics PresenceMetrics { get; set; } = new PresenceMetrics();

    /// <summary>
    /// A missing key leaves the empty list, but an explicit JSON null still replaces it because the
    /// manager deserializes with NullValueHandling.Include.
    /// </summary>
    [JsonProperty("prioritized_next_steps")] public List<string> PrioritizedNextSteps { get; set; } = new List<string>();

    /// <summary>
    /// With no initializer, an absent key leaves this at 0.
    /// </summary>
    [JsonProperty("word_count_estimate")]
    public int WordCountEstimate { get; set; }
}

public class Meta
{
    [JsonProperty("lesson_duration_minutes")] public int LessonDurationMinutes { get; set; }
    [JsonProperty("eye_contact_percent")] public float EyeContactPercent { get; set; }
    [JsonProperty("subject")] public string Subject { get; set; } = "";
    [JsonProperty("grade")] public string Grade { get; set; } = "";
    [JsonProperty("transcript_span")] public TranscriptSpan TranscriptSpan { get; set; } = new TranscriptSpan();
    [JsonProperty("notes_on_limits")] public string NotesOnLimits { get; set; } = "";
}

public class TranscriptSpan
{
    /// <summary>
    /// Unlike the other strings here, these have no default, so they stay null when the key is
    /// missing.
    /// </summary>
    [JsonProperty("start_time")] public string StartTime { get; set; }
    [JsonProperty("end_time")] public string EndTime { get; set; }
}

/// <summary>
/// Base: sections with Observations, Strengths, Growth, and Evidence.
/// </summary>
public class SectionBasic
{
    /// <summary>
    /// Every section type shares these four keys, and the subclasses below only add to them.
    /// </summary>
    [JsonProperty("observations")] public string Observations { get; set; } = "";
    [JsonProperty("strengths")] public List<string> Strengths { get; set; } = new List<string>();
    [JsonProperty("areas_for_growth")] public List<string> AreasForGrowth { get; set; } = new List<string>();
    [JsonProperty("evidence")] public List<string> Evidence { get; set; } = new List<string>();
}

/// <summary>
/// Variant that ALSO includes action_steps for sections that need them.
/// </summary>
public class SectionWithActions : SectionBasic
{
    /// <summary>
    /// SectionFull declares no members, so EducationalObjectives serializes with exactly the
    /// SectionWithActions keys.
    /// </summary>
    [JsonProperty("action_steps")] public List<string> ActionSteps { get; set; } = new List<string>();
}

/// <summary>
/// Variant specifically for the main sections.
/// </summary>
public class SectionFull : SectionWithActions
{
}

public class AnswerResponseAssessment
{
    /// <summary>
    /// Each criterion is one free-text string, with supporting quotes collected in the shared
    /// evidence list below.
    /// </summary>
    [JsonProperty("accuracy_and_content_knowledge")] public string AccuracyAndContentKnowledge { get; set; } = "";
    [JsonProperty("clarity_and_explanation")] public string ClarityAndExplanation { get; set; } = "";
    [JsonProperty("engagement_and_encouragement")] public string EngagementAndEncouragement { get; set; } = "";
    [JsonProperty("adaptability_and_differentiation")] public string AdaptabilityAndDifferentiation { get; set; } = "";
    [JsonProperty("inquiry_and_higher_order_thinking")] public string InquiryAndHigherOrderThinking { get; set; } = "";
    [JsonProperty("classroom_management_and_presence")] public string ClassroomManagementAndPresence { get; set; } = "";
    [JsonProperty("evidence")] public List<string> Evidence { get; set; } = new List<string>();
}
