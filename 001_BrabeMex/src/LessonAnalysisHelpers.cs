/*
 * Fills every null in a lesson analysis with an empty string, an empty list or a new object, then
 * renders the analysis as plain text. ToHumanReadable calls EnsureStrictCompliance first, so the
 * rendering code can reach each nested section, rating and list without its own null checks. The
 * fill changes the passed object in place. Sections that carry action steps reuse the basic
 * section fill and then add their own list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Extension methods for LessonAnalysis class.
/// Ensures strict compliance.
/// </summary>
public static class LessonAnalysisExtensions
{
    /// <summary>Ensure no nulls exist in required structure.</summary>
    public static void EnsureStrictCompliance(this LessonAnalysis la)
    {
        // A null analysis is left as it is; nothing is created for it.
        if (la == null) return;

        la.Meta ??= new Meta();
        la.Meta.Subject ??= "";
        la.Meta.Grade ??= "";
        la.Meta.NotesOnLimits ??= "";
        la.Meta.TranscriptSpan ??= new TranscriptSpan();
        la.Meta.TranscriptSpan.StartTime = la.Meta.TranscriptSpan.StartTime;
        la.Meta.TranscriptSpan.EndTime = la.Meta.TranscriptSpan.EndTime;

        la.OverallSummary ??= "";

        // The new SectionFull is passed to EnsureSectionWithActions, so only the fields a
        // SectionWithActions has are filled here.
        la.EducationalObjectives ??= new SectionFull();
        EnsureSectionWithActions(la.EducationalObjectives);

        la.AssessmentOnLearning ??= new SectionWithActions();
        EnsureSectionWithActions(la.AssessmentOnLearning);

        la.CentralFocus ??= new SectionBasic();
        EnsureSectionBasic(la.CentralFocus);

        la.AcademicLanguage ??= new SectionWithActions();
        EnsureSectionWithActions(la.AcademicLanguage);

        la.SetOrAttentionGetter ??= new SectionBasic();
        EnsureSectionBasic(la.SetOrAttentionGetter);

        la.SequenceOfActivities ??= new SectionBasic();
        EnsureSectionBasic(la.SequenceOfActivities);

        la.QuestionsToAsk ??= new SectionWithActions();
        EnsureSectionWithActions(la.QuestionsToAsk);

        la.ConclusionAndSummary ??= new SectionBasic();
        EnsureSectionBasic(la.ConclusionAndSummary);

        la.AnswerResponseAssessment ??= new AnswerResponseAssessment();
        la.AnswerResponseAssessment.AccuracyAndContentKnowledge ??= "";
        la.AnswerResponseAssessment.ClarityAndExplanation ??= "";
        la.AnswerResponseAssessment.EngagementAndEncouragement ??= "";
        la.AnswerResponseAssessment.AdaptabilityAndDifferentiation ??= "";
        la.AnswerResponseAssessment.InquiryAndHigherOrderThinking ??= "";
        la.AnswerResponseAssessment.ClassroomManagementAndPresence ??= "";
        la.AnswerResponseAssessment.Evidence ??= new List<string>();

        la.PresenceMetrics ??= new PresenceMetrics();
        la.PresenceMetrics.EyeContactInterpretation ??= "";
        la.PresenceMetrics.Recommendations ??= new List<string>();

        la.PrioritizedNextSteps ??= new List<string>();
    }

    /// <summary>
    /// Does not check s for null, so each caller assigns the section before passing it in.
    /// </summary>
    private static void EnsureSectionBasic(SectionBasic s)
    {
        s.Observations ??= "";
        s.Strengths ??= new List<string>();
        s.AreasForGrowth ??= new List<string>();
        s.Evidence ??= new List<string>();
    }

    /// <summary>
    /// The basic fields are filled first, and the action list is then added on top of them.
    /// </summary>
    private static void EnsureSectionWithActions(SectionWithActions s)
    {
        EnsureSectionBasic(s);
        s.ActionSteps ??= new List<string>();
    }
}

/// <summary>
/// Produces plain text from a lesson analysis.
/// </summary>
public static class LessonAnalysisHumanizer
{
    public static string ToHumanReadable(LessonAnalysis la)
    {
        // Mutates the caller's object, so after rendering it no longer holds any of the nulls that
        // the fill replaces.
        la.EnsureStrictCompliance();
        // The starting capacity is 2048 characters, and the builder grows beyond that when needed.
        var sb = new StringBuilder(2048);

        // Meta
        sb.AppendLine($"Subject: {la.Meta.Subject} • Grade: {la.Meta.Grade} • Duration: {la.Meta.LessonDurationMinutes} min");
        // A blank or whitespace-only note is skipped, so no empty "Notes:" line appears.
        if (!string.IsNullOrWhiteSpace(la.Meta.NotesOnLimits))
            sb.AppendLine("Notes: " + la.Meta.NotesOnLimits);
        sb.AppendLine();

        // Overall Summary
        sb.AppendLine("Overall Summary");
        // The summary line is always written, so an empty summary shows as a blank line under its
        // heading.
        sb.AppendLine(la.OverallSummary);
        sb.AppendLine();

        // Sections
        void WriteSection(string title, SectionBasic s)
        {
            sb.AppendLine(title);
            if (!string.IsNullOrWhiteSpace(s.Observations)) sb.AppendLine(s.Observations);
            if (s.Strengths?.Any() == true) sb.AppendLine("Strengths: " + string.Join(" | ", s.Strengths));
            if (s.AreasForGrowth?.Any() == true) sb.AppendLine("Areas for Growth: " + string.Join(" | ", s.AreasForGrowth));
            if (s.Evidence?.Any() == true) sb.AppendLine("Evidence: " + string.Join(" | ", s.Evidence));
            // The type pattern means action steps are printed only for sections whose runtime type
            // is SectionWithActions.
            if (s is SectionWithActions swa && swa.ActionSteps?.Any() == true)
                sb.AppendLine("Action Steps: " + string.Join(" | ", swa.ActionSteps));
            sb.AppendLine();
        }

        WriteSection("Educational Objectives", la.EducationalObjectives);
        WriteSection("Assessment on Learning", la.AssessmentOnLearning);
        WriteSection("Central Focus", la.CentralFocus);
        WriteSection("Academic Language", la.AcademicLanguage);
        WriteSection("Set / Attention Getter", la.SetOrAttentionGetter);
        WriteSection("Sequence of Activities", la.SequenceOfActivities);
        WriteSection("Questions to Ask", la.QuestionsToAsk);
        WriteSection("Conclusion & Summary", la.ConclusionAndSummary);

        // Answer Response Assessment
        sb.AppendLine("Answer Response Assessment");
        // All six ratings are printed even when empty, leaving a bare label.
        sb.AppendLine($"• Accuracy & Content Knowledge: {la.AnswerResponseAssessment.AccuracyAndContentKnowledge}");
        sb.AppendLine($"• Clarity & Explanation: {la.AnswerResponseAssessment.ClarityAndExplanation}");
        sb.AppendLine($"• Engagement & Encouragement: {la.AnswerResponseAssessment.EngagementAndEncouragement}");
        sb.AppendLine($"• Adaptability & Differentiation: {la.AnswerResponseAssessment.AdaptabilityAndDifferentiation}");
        sb.AppendLine($"• Inquiry & Higher-Order Thinking: {la.AnswerResponseAssessment.InquiryAndHigherOrderThinking}");
        sb.AppendLine($"• Classroom Management & Presence: {la.AnswerResponseAssessment.ClassroomManagementAndPresence}");
        if (la.AnswerResponseAssessment.Evidence?.Any() == true)
            sb.AppendLine("  Evidence: " + string.Join(" | ", la.AnswerResponseAssessment.Evidence));
        sb.AppendLine();

        // Presence Metrics
        sb.AppendLine("Presence & Classroom Metrics");
        // The percentage comes from Meta, while the interpretation below comes from
        // PresenceMetrics.
        sb.AppendLine($"Eye Contact: {la.Meta.EyeContactPercent}%");
        sb.AppendLine(la.PresenceMetrics.EyeContactInterpretation);
        if (la.PresenceMetrics.Recommendations?.Any() == true)
            sb.AppendLine("Recommendations: " + string.Join(" | ", la.PresenceMetrics.Recommendations));
        sb.AppendLine();

        // Prioritized Next Steps
        if (la.PrioritizedNextSteps?.Any() == true)
        {
            sb.AppendLine("Prioritized Next Steps");
            // Numbering starts at 1, so ["x","y"] prints "1. x" and then "2. y".
            int i = 1;
            foreach (var step in la.PrioritizedNextSteps)
                sb.AppendLine($"{i++}. {step}");
            sb.AppendLine();
        }

        // Continuity / metadata
        if (la.Meta.TranscriptSpan != null)
            sb.AppendLine($"Transcript Span: {la.Meta.TranscriptSpan.StartTime ?? "n/a"} → {la.Meta.TranscriptSpan.EndTime ?? "n/a"}");
        // This last line has no blank line after it.
        sb.AppendLine($"Word Count Estimate: {la.WordCountEstimate}");

        return sb.ToString();
    }
}
