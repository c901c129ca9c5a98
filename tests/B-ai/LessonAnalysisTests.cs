/*
 * Checks AnalysisRequestBuilder and LessonAnalysisHumanizer without any scene. The builder turns
 * teacher, subject, grade, two numbers and transcript turns into an analysis_request object. It
 * throws ArgumentException when teacher, subject or grade is blank or null, when the list is
 * empty, or when a turn has a role other than teacher or student, a blank speaker or blank text.
 * The humanizer prints a report from a LessonAnalysis parsed from JSON: sections with no content
 * keep their headings, and a missing span prints as n/a.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.B_ai
{
    // The lesson analysis: the request a taught lesson is analysed from (the transcript is checked turn by turn before
    // anything is sent, and the lesson's span is read from the turns' times), and the report written from the answer.
    public class LessonAnalysisTests : EngineRun
    {
        /// <summary>
        /// Builds a turn; the time defaults to empty, which counts as having no time.
        /// </summary>
        static AITranscriptEntryJson Turn(string role, string speaker, string text, string time = "")
        {
            return new AITranscriptEntryJson { role = role, speakerName = speaker, text = text, timestamp = time };
        }

        [Fact]
        public void RequestCarriesTheTranscriptAndItsSpan()
        {
            // The turns are out of time order and the last has an unparseable time, so the span
            // must be the earliest and latest times that parse, not the first and last turns.
            var transcript = new List<AITranscriptEntryJson>
            {
                Turn("Teacher", "Ms Park", "Today we graph lines.", "2026-12-14T09:05:00Z"),
                Turn("student", "Sam", "Is the slope the steepness?", "2026-12-14T09:00:00Z"),
                Turn("teacher", "Ms Park", "Yes.", "not a time"),
            };

            var json = AnalysisRequestBuilder.CreateAnalysisRequestJson("Ms Park", "Algebra", "8", 20, 0.5f, transcript);

            var request = json["analysis_request"];
            Assert.Equal("Ms Park", (string)request["teacher_name"]);
            Assert.Equal("structured", (string)request["transcript_mode"]);
            // All three turns are sent, including the one with the bad time.
            Assert.Equal(3, ((JArray)request["transcript"]).Count);
            // The role keeps its original casing, and "Teacher" is accepted as a teacher role.
            Assert.Equal("Teacher", (string)request["transcript"][0]["role"]);
            Assert.Equal("Sam", (string)request["transcript"][1]["speaker_name"]);
            // The start is the student turn's time, five minutes before the opening teacher turn;
            // ToUniversalTime makes the check independent of the machine's time zone.
            Assert.Equal(new DateTime(2026, 12, 14, 9, 0, 0), ((DateTime)request["transcript_span"]["start_time"]).ToUniversalTime());
            Assert.Equal(new DateTime(2026, 12, 14, 9, 5, 0), ((DateTime)request["transcript_span"]["end_time"]).ToUniversalTime());
            // 500 is not among the arguments, so the builder sets this minimum itself.
            Assert.Equal(500, (int)request["instructions"]["target_word_count_min"]);
        }

        [Fact]
        public void SpanIsLeftOutWhenNoTurnHasATime()
        {
            var json = AnalysisRequestBuilder.CreateAnalysisRequestJson("Ms Park", "Algebra", "8", 20, 0f,
                new List<AITranscriptEntryJson> { Turn("teacher", "Ms Park", "Hello.") });

            // The span object is present but has no start or end keys; indexing a missing key
            // gives null.
            Assert.Null(json["analysis_request"]["transcript_span"]["start_time"]);
            Assert.Null(json["analysis_request"]["transcript_span"]["end_time"]);
        }

        /// <summary>
        /// Each case blanks one field: an empty string, whitespace and null all count as missing.
        /// </summary>
        [Theory]
        [InlineData("", "Algebra", "8")]
        [InlineData("Ms Park", " ", "8")]
        [InlineData("Ms Park", "Algebra", null)]
        public void RequestNeedsTeacherSubjectAndGrade(string teacher, string subject, string grade)
        {
            Assert.Throws<ArgumentException>(() => AnalysisRequestBuilder.CreateAnalysisRequestJson(teacher, subject, grade, 20, 0f,
                new List<AITranscriptEntryJson> { Turn("teacher", "Ms Park", "Hello.") }));
        }

        [Fact]
        public void EveryTurnNeedsATeacherOrStudentRoleASpeakerAndText()
        {
            // An empty list, an unknown role, an empty speaker and whitespace-only text each
            // throw.
            Assert.Throws<ArgumentException>(() => AnalysisRequestBuilder.CreateAnalysisRequestJson("Ms Park", "Algebra", "8", 20, 0f,
                new List<AITranscriptEntryJson>()));
            Assert.Throws<ArgumentException>(() => AnalysisRequestBuilder.CreateAnalysisRequestJson("Ms Park", "Algebra", "8", 20, 0f,
                new List<AITranscriptEntryJson> { Turn("parent", "Pat", "Hi.") }));
            Assert.Throws<ArgumentException>(() => AnalysisRequestBuilder.CreateAnalysisRequestJson("Ms Park", "Algebra", "8", 20, 0f,
                new List<AITranscriptEntryJson> { Turn("student", "", "Hi.") }));
            Assert.Throws<ArgumentException>(() => AnalysisRequestBuilder.CreateAnalysisRequestJson("Ms Park", "Algebra", "8", 20, 0f,
                new List<AITranscriptEntryJson> { Turn("student", "Sam", " ") }));
        }
    
        [Fact]
        public void ReportFromAnAnswerWithGapsPrintsWhatItHas()
        {
            // Several sections and fields are null, to check that the report prints around the
            // gaps.
            var analysis = Newtonsoft.Json.JsonConvert.DeserializeObject<LessonAnalysis>(@"{
                ""meta"": { ""subject"": ""Algebra"", ""grade"": ""8"", ""lesson_duration_minutes"": 20, ""eye_contact_percent"": 42.5,
                          ""notes_on_limits"": null, ""transcript_span"": null },
                ""overall_summary"": ""A clear start."",
                ""central_focus"": { ""observations"": ""Slope."", ""strengths"": [""pacing""], ""evidence"": null },
                ""questions_to_ask"": { ""observations"": null, ""action_steps"": [""ask why""] },
                ""academic_language"": null,
                ""answer_response_assessment"": null,
                ""prioritized_next_steps"": [""wait longer"", ""use names""],
                ""word_count_estimate"": 600 }");

            string report = LessonAnalysisHumanizer.ToHumanReadable(analysis);

            // The meta fields are joined by bullets on the first line.
            Assert.StartsWith("Subject: Algebra • Grade: 8 • Duration: 20 min", report);
            // A null notes_on_limits leaves out the Notes line.
            Assert.DoesNotContain("Notes:", report);
            // Carriage returns are removed so the check holds with either line ending; null
            // evidence adds no line.
            Assert.Contains("Central Focus\nSlope.\nStrengths: pacing\n\n", report.Replace("\r", ""));
            Assert.Contains("Questions to Ask\nAction Steps: ask why\n\n", report.Replace("\r", ""));
            // A null section still prints its heading followed by a blank line.
            Assert.Contains("Academic Language\n\n", report.Replace("\r", ""));
            // A null assessment still lists its items, with empty values.
            Assert.Contains("• Accuracy & Content Knowledge: \n", report.Replace("\r", ""));
            Assert.Contains("Eye Contact: 42.5%", report);
            // The next steps are numbered from 1 in their given order.
            Assert.Contains("1. wait longer\n2. use names\n", report.Replace("\r", ""));
            Assert.Contains("Transcript Span: n/a → n/a", report);
            // The report ends with Environment.NewLine, so this check keeps the platform's own
            // line ending.
            Assert.EndsWith("Word Count Estimate: 600" + Environment.NewLine, report);
        }
    }
}
