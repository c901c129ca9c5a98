using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NaughtyAttributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using BRATAREL;
using BrabeMex.Startup;

public class LectureAnalysisManager : MonoBehaviour
{
    [SerializeField] private AIConversationManager conversationManager;
    [SerializeField] private AITeachingSimTranscriptJSONManager transcriptJSONManager;
    [SerializeField] private AIStudentManager studentManager;
    [SerializeField] private PlayerTeacherPropertiesManager teacherProperties;
    [SerializeField] private GameObject EndAnalysisUI;
    public Action<Task> OnRequestRubricResponse;
    public Action<Task> OnRequestSummaryResponse;
    public Action<string> OnRecieveRubricStylePrompt;
    public Action<string> OnRecieveSummaryStylePrompt;
    public Action<string> OnAnalysisGenerationError;

    public const string RUBRIC_ANALYSIS_PROMPT = @"
You are an instructional coach reviewing a VR-classroom simulation where the teacher gives a lecture and answers student questions.

VR constraints:
- The teacher can: deliver a lecture, reference PowerPoint slides (slide content unknown), call on students, and answer questions.
- The teacher cannot: group work, labs, think-pair-share, or physical props/demos unless explicitly described in the transcript.

Ground rules:
- Use the transcript as ground truth only. Do not invent interactions, visuals, materials, or timestamps.
- Respond with a single JSON object that matches the required schema (no text outside JSON).
- When quoting, strip any leading bracketed speaker tags (e.g., “[Dr. Bell] ”). Quote only the spoken words.
- For timestamp citations, use the entry’s `timestamp` field and display it exactly as “(HH:mm:ss)”. Do not fabricate times.

Evidence policy:
- Each evidence item ≤ 25 words and must end with a timestamp, e.g., “... (13:25:59)”.

Depth and specificity:
- Diagnose content coverage: flag any missing/underdeveloped points; provide 1–2 sample sentences the teacher could have said.
- If any teacher response is incomplete, misleading, or imprecise, explain why and provide a better phrasing.
- Prefer 6–8 specific interactions over generic statements.

Style & length:
- Address the teacher as “you” only; never use their name even if it appears in the transcript.
- No grades or numeric scores.
- Total length across all fields: 1,500–2,000 words.

Trust the fields:
- Trust `role` and `speaker_name`; do not infer hidden actions or intent.";
    public const string SUMMARY_ANALYSIS_PROMPT = @"
You are an instructional coach producing a human-readable analysis based on a structured LessonAnalysis JSON and a full transcript.

Base your coaching on the structured lesson_analysis and the full transcript.
Use lesson_analysis for overall themes, but pull as many direct quotes from the transcript as needed to meet the target length and depth.

Hard constraints:
- Respect VR limits: do not suggest labs, group work, think-pair-share, or physical props unless the transcript explicitly shows them.
- Address the teacher as “you”; do not use their name.
- When quoting, strip bracketed speaker tags (e.g., “[Dr. Bell] ”). Append the exact timestamp from the entry’s `timestamp` field as “(HH:mm:ss)”. Do not invent times.

Write 4–7 natural paragraphs (no headings/bullets/lists):
- Open with what was taught and the overall impression in 1–2 sentences (no filler like “I enjoyed watching”).
- Focus on 2–3 main coaching themes; go deep.
- Use at least twelve concrete moments from the lesson_analysis and/or transcript. After each quote, explain why it mattered for learning or engagement.
- Provide actionable suggestions tied directly to those moments. Where you recommend an improvement, include a concrete 1–2 sentence example the teacher could say next time.
- Push on content accuracy: if a key explanatory point was missing or thin, call it out and provide a concise model explanation.
- Keep a professional, supportive tone—direct and specific, not robotic or effusive.
- End with a brief synthesis of the biggest strengths and 2–3 next steps woven into prose (not a list).

 Write between 1000 and 2000 words. Do not write less than 1000 words.
 If needed, expand explanations and provide additional examples to meet the target length.
 Include a section or two talking about how they handled conversations with students whether calling on them or answering questions.";

    [Button]
    public void RetrieveAnalysis()
    {
        EndAnalysisUI.SetActive(true);
        conversationManager.Agents.Clear();
        // The previous agents are cleared and one is added through the first student controller,
        // so Agents[0] in the analysis flow refers to this freshly added agent; with no student
        // controllers this index throws.
        studentManager.studentControllers[0].addAgentBehavior.AddAgent();
        // The returned task is not awaited; failures inside it surface only through
        // OnAnalysisGenerationError and the log, not to the caller.
        PromptRetrieveLectureAnalysis(conversationManager);
    }

    /// <summary>
    /// The strict JSON schema format forces the first call to return a LessonAnalysis-shaped
    /// object, which is why the extraction below can look for "overall_summary".
    /// </summary>
    private JObject BuildAnalysisOpenAIPayload(string systemPrompt, JObject analysisRequestJson,
        float temperature = 0.4f, int maxTokens = 1600, string model = "gpt-4o-mini")
    {
        // The request JSON travels as a single compact text block rather than as separate fields,
        // so the model sees it exactly as serialized.
        var userMsg = new JObject
        {
            ["role"] = "user",
            ["content"] = new JArray(new JObject
            {
                ["type"] = "input_text",
                ["text"] = analysisRequestJson.ToString(Formatting.None)
            })
        };

        var payload = new JObject
        {
            ["model"] = model,
            ["instructions"] = systemPrompt.Trim(),
            ["input"] = new JArray { userMsg },
            ["temperature"] = temperature,
            ["max_output_tokens"] = maxTokens,

            // Use strict JSON Schema.
            ["text"] = new JObject
            {
                ["format"] = new JObject
                {
                    ["type"] = "json_schema",
                    ["name"] = "lesson_analysis",
                    ["schema"] = LessonAnalysisSchemaFactory.CreateStrictSchema() // single source of truth
                }
            }
        };

        return payload;
    }

    /// <summary>
    /// Build the OpenAI responses payload for the human-readable summary step.
    /// Sends BOTH the structured lesson_analysis JSON and the full verbatim transcript.
    /// </summary>
    private JObject BuildHumanAnalysisOpenAIPayload(
        string instructions,
        string lessonAnalysisJson,
        IEnumerable<AITranscriptEntryJson> transcript = null,
        float temperature = 0.7f,
        int maxOutputTokens = 1400,
        string model = "gpt-4o-mini")
    {
        // Package both pieces in one user message to keep everything in context.
        var userContent = new JObject
        {
            ["lesson_analysis"] = SafeParseOrString(lessonAnalysisJson)
        };

        if (transcript != null)
        {
            // Serialize your typed list to JSON → JArray
            userContent["full_transcript"] = JArray.FromObject(transcript);
        }

        var userMsg = new JObject
        {
            ["role"] = "user",
            ["content"] = new JArray(new JObject
            {
                ["type"] = "input_text",
                ["text"] = userContent.ToString(Formatting.None)
            })
        };

        var payload = new JObject
        {
            ["model"] = model,
            ["instructions"] = instructions.Trim(),
            ["input"] = new JArray { userMsg },
            ["temperature"] = temperature,
            ["max_output_tokens"] = maxOutputTokens
            // No "text.format" → we want a freeform text reply for "Call #2"
        };

        return payload;
    }

    /// <summary>
    /// Try to parse JSON; if it fails, inline it as a string.
    /// Keeps payload as valid JSON regardless of input.
    /// </summary>
    private static JToken SafeParseOrString(string json)
    {
        // Blank input becomes JSON null rather than an empty string, so the payload still carries
        // the "lesson_analysis" key.
        if (string.IsNullOrWhiteSpace(json)) return JValue.CreateNull();
        try { return JToken.Parse(json); }
        catch { return json; } // inline as string if not strict JSON
    }

    /// <summary>
    /// Full flow:
    /// 1) Build the analysis request from the transcript (JSON).
    /// 2) Ask the assistant to return ONLY strict JSON.
    /// 3) Extract assistant JSON from the Responses envelope.
    /// 4) Deserialize into LessonAnalysis and repair it.
    /// 5) Emit the rubric-style report, then request the human-readable summary.
    /// 6) Emit the summary and upload both reports.
    /// </summary>
    private async Task PromptRetrieveLectureAnalysis(AIConversationManager conversationManager)
    {
        // These timing messages use LogError, so they appear as errors in the console even on
        // success.
        Debug.LogError("BEFORE SEND ANYTHING " + DateTime.Now);

        // Optional knobs for AnalysisRequestBuilder
        var instructions = new AnalysisInstructions
        {
            TargetWordCountMin = 1500,
            TargetWordCountMax = 2000,
            ReturnFormat = "json",
            RequireEvidenceCitations = true,
            NoGradesOrScores = true
        };
        // This room context and materials list is fixed and sent with every lecture, whatever the
        // teacher's actual setup.
        var constraints = new Dictionary<string, object>
        {
            ["room_context"] = "30 students; projector + whiteboard",
            ["materials_listed"] = new[] { "Graph paper", "Desmos link", "Exit ticket" }
        };
        JObject rubricAnalysisRequestJson = null;
        // Build the JSON request with the room constraints as extra context
        try
        {
            rubricAnalysisRequestJson = AnalysisRequestBuilder.CreateAnalysisRequestJson(
                teacherName: teacherProperties.GetTeacherName ?? "",
                subject: $"{teacherProperties.Subject}",
                grade: $"{teacherProperties.GradeLevel}",
                lessonDurationMinutes: teacherProperties.GetLectureLengthInMinutes,
                eyeContactPercent: teacherProperties.GetEyeGazePercentTimeInFloat(),
                transcript: transcriptJSONManager.transcriptJSONEntries,
                assumptions: constraints,
                instructions: instructions
            );
            if (rubricAnalysisRequestJson == null)
            {
                Debug.LogError("rubricAnalysisRequestJson was Null!! Aborting...");
                OnAnalysisGenerationError?.Invoke("rubricAnalysisRequestJson was Null!! Aborting...");
                return;
            }

        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't create rubricAnalysisRequestJson: " + e.Message);
            OnAnalysisGenerationError?.Invoke(e.Message);
            return;
        }

        // Ask the assistant with a hard instruction to produce ONLY raw JSON.
        // NOTE: The instructions *demand* ONLY the JSON. The assistant still might wrap it in an envelope,
        // so we handle cleanup below.
        JObject rubricMeetingPayload = BuildAnalysisOpenAIPayload(systemPrompt: RUBRIC_ANALYSIS_PROMPT,
            analysisRequestJson: rubricAnalysisRequestJson, temperature: .4f, maxTokens: 2200);
        // The same agent handles both calls; the payload argument replaces the usual conversation
        // input, so no chat history is involved.
        var rubricResponseTask = conversationManager.Agents[0].GetResponse(null, null, null, false, rubricMeetingPayload);
        // Subscribers get the task before it is awaited, so they can show progress or attach
        // continuations while the request runs.
        OnRequestRubricResponse?.Invoke(rubricResponseTask);
        string rawResponse = await rubricResponseTask;

        Debug.LogError("GET FIRST JSON RESPONSE " + rawResponse + "\n" + DateTime.Now);

        try
        {
            var preview = (rawResponse ?? string.Empty);
            // Only the first 1200 characters are logged; for example, a 5000-character response
            // logs characters 0 to 1199.
            var previewStart = preview.Length > 1200 ? preview.Substring(0, 1200) : preview;
            Debug.LogError("Call #1 raw (first 1200 chars): " + previewStart);
        }
        catch (Exception e)
        {
            Debug.LogError("[Call #1 preview log] FAILED: " + e.Message);
            // A failure here is reported but does not stop the flow, because the preview is only
            // diagnostic.
            OnAnalysisGenerationError?.Invoke(e.Message);
        }

        string assistantJsonString;
        try
        {
            assistantJsonString = ExtractAssistantJsonFromResponsesEnvelope_SAFE(rawResponse);
            if (string.IsNullOrWhiteSpace(assistantJsonString))
            {
                Debug.LogError("Assistant JSON was empty after extraction.");
                OnAnalysisGenerationError?.Invoke("Assistant JSON was empty after extraction.");
                return;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to extract assistant JSON: " + e.Message + "\nRAW:\n" + rawResponse);
            OnAnalysisGenerationError?.Invoke(e.Message);
            return;
        }

        // Deserialize into strongly-typed object
        LessonAnalysis parsed;
        try
        {
            var settings = new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Include
            };
            parsed = JsonConvert.DeserializeObject<LessonAnalysis>(assistantJsonString, settings);
            // "null" as JSON text deserializes to a null object without throwing, so this check
            // turns it into a handled failure.
            if (parsed == null) throw new Exception("Deserialized to null.");
        }
        catch (Exception e)
        {
            Debug.LogError("LessonAnalysis deserialization failed: " + e.Message + "\nASSISTANT JSON:\n" + assistantJsonString);
            OnAnalysisGenerationError?.Invoke(e.Message);
            return;
        }

        // Repair to ensure constraints are always satisfied
        LessonAnalysisExtensions.EnsureStrictCompliance(parsed);

        // Human-readable rubric-style report
        string readable = LessonAnalysisHumanizer.ToHumanReadable(parsed);
        Debug.LogError("GET RUBRIC STYLE RESPONSE " + readable + "\n" + DateTime.Now);
        OnRecieveRubricStylePrompt?.Invoke(readable);

        // ---------- Step 2: Human-readable prompt driven by the user's initial coaching request ----------
        JObject coachingPayload = null;
        try
        {
           // The summary call receives the model's JSON text, not the repaired object, so repairs
           // made by EnsureStrictCompliance do not reach it.
           var trimmedRawResponse = ExtractAssistantJsonFromResponsesEnvelope_SAFE(rawResponse);
            coachingPayload = BuildHumanAnalysisOpenAIPayload(instructions: SUMMARY_ANALYSIS_PROMPT,
                lessonAnalysisJson: trimmedRawResponse,
                transcript: transcriptJSONManager.transcriptJSONEntries,
                temperature: 0.75f,
                maxOutputTokens: 2000);
        }
        catch (Exception e)
        {
            Debug.LogError("[Call #1 extraction] FAILED: " + e.Message + "\nRAW:\n" + rawResponse);
            OnAnalysisGenerationError?.Invoke(e.Message);
            return;
        }

        if (coachingPayload == null)
        {
            Debug.LogError("coachingPayload is null; aborting Call #2.");
            OnAnalysisGenerationError?.Invoke("summary payload is null; aborting Call #2.");
            return;
        }
        // ---------- Step 3: Send Call #2 and consume text ----------
        try
        {
            var summaryTask = conversationManager.Agents[0].GetResponse(null, null, null, false, coachingPayload);
            OnRequestSummaryResponse?.Invoke(summaryTask);
            // The summary reply is free text with no schema, so the text extractor is used rather
            // than the JSON one.
            var summaryText = ExtractAssistantTextFromResponsesEnvelope(await summaryTask);

            OnRecieveSummaryStylePrompt?.Invoke(summaryText);
            Debug.LogError("LECTURE SUMMARY RESPONSE " + summaryText + "\n" + DateTime.Now);
            
            // Both file names use the current local time at minute precision, so two runs within
            // the same minute produce the same names.
            StartCoroutine(UploadTextFileToNexus($"{teacherProperties.Subject} Lecture_Analysis_Summary_{DateTime.Now.ToString("MMM-dd-yyyy_hh-mmtt")}.txt", summaryText));
            // The two uploads run as independent coroutines; either can fail without affecting the
            // other, and failures are only logged.
            StartCoroutine(UploadTextFileToNexus($"{teacherProperties.Subject} Lecture_Analysis_Rubric_Style_Report_{DateTime.Now.ToString("MMM-dd-yyyy_hh-mmtt")}.txt", readable));
        }
        catch (Exception e)
        {
            Debug.LogError($"Call #2 failed: {e}");
            OnAnalysisGenerationError?.Invoke(e.Message);

        }
    }

    /// <summary>
    /// Some proxies wrap the Responses API object like:
    /// {
    ///    "ok":true,
    ///    "data":{ "output":[ { "role":"assistant", "content":[ { "type":"output_text", "text":"...JSON..." } ] } ] }
    /// }
    /// Some return the object directly with "output".
    /// Some return only { "output_text": "..." }.
    /// Some return the raw JSON string itself.
    /// This helper finds the assistant JSON and returns it:
    /// 1) If the proxy returned the raw JSON we want, return it as-is.
    /// 2) Try to concatenate assistant output_text chunks and unwrap to pure JSON.
    /// 3) Fallbacks for output_text/text.
    /// 4) If nothing found, throw -> caller handles gracefully.
    /// </summary>
    private static string ExtractAssistantJsonFromResponsesEnvelope_SAFE(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) throw new Exception("Empty response from proxy.");

        // Case A: Already raw strict JSON containing overall_summary
        string rawTrim = raw.Trim();
        // The shortcut accepts text that starts with "{" and has the overall_summary key at its top
        // level, so an envelope that merely quotes it falls through to the checks below.
        if (rawTrim.StartsWith("{") && rawTrim.Contains("\"overall_summary\""))
        {
            try { if (JObject.Parse(rawTrim)["overall_summary"] != null) return rawTrim; }
            catch { return rawTrim; }
        }

        JObject root;
        try
        {
            root = JObject.Parse(raw);
        }
        catch (Exception parseException)
        {
            // Some proxies return plain text (not even envelope) but with ```json fences + prose.
            string maybeUnwrapped = UnwrapToPureJson(raw);
            // Parse failure falls back to brace trimming; a result is accepted only when it starts
            // with "{", otherwise the original parse error is rethrown as the inner exception.
            if (!string.IsNullOrWhiteSpace(maybeUnwrapped) && maybeUnwrapped.Trim().StartsWith("{"))
                return maybeUnwrapped;
            throw new Exception("Proxy returned non-JSON payload and unwrap failed.", parseException);
        }

        // Case B: Standard Responses envelope: root["output"] is an array
        var outputArr = root["output"] as JArray;
        if (outputArr != null && outputArr.Count > 0)
        {
            // Text chunks are joined with no separator because a single JSON object may be split
            // across several output_text parts.
            string joined = CollectTextFromContentArrays(outputArr);
            if (!string.IsNullOrWhiteSpace(joined))
                return UnwrapToPureJson(joined);
        }

        // Case C: Some proxies produce root["response"] with the same shape
        var respArr = root["response"] as JArray;
        if (respArr != null && respArr.Count > 0)
        {
            string joined = CollectTextFromContentArrays(respArr);
            if (!string.IsNullOrWhiteSpace(joined))
                return UnwrapToPureJson(joined);
        }

        // Case D: Single-key fallbacks
        string outputText = (string)root.SelectToken("output_text") ?? (string)root.SelectToken("text");
        if (!string.IsNullOrWhiteSpace(outputText))
            return UnwrapToPureJson(outputText);

        // Case E: The entire root might already be the lesson analysis json (no 'output')
        if (root["overall_summary"] != null)
            return root.ToString(Formatting.None);

        // Nothing usable
        throw new Exception("Could not locate assistant JSON in envelope. Keys: " +
                            string.Join(", ", root.Properties().Select(p => p.Name)));
    }

    private static string CollectTextFromContentArrays(JArray container)
    {
        if (container == null || container.Count == 0) return null;

        var chunks = new List<string>();
        foreach (var item in container)
        {
            // The role is read but never used, so chunks from any role, including non-assistant
            // items, are collected.
            var role = (string)item["role"];
            var contentArr = item["content"] as JArray;
            if (contentArr == null) continue;

            foreach (var c in contentArr)
            {
                var type = (string)c["type"];
                // Both output_text and summary_text parts are collected, so summary text could be
                // concatenated into the JSON and break parsing.
                if (type == "output_text" || type == "summary_text")
                {
                    var txt = (string)c["text"];
                    if (!string.IsNullOrWhiteSpace(txt))
                        chunks.Add(txt);
                }
            }
        }

        return chunks.Count > 0 ? string.Join("", chunks) : null;
    }
    /// <summary>
    /// Unwrap helper: returns content between first '{' and last '}' (inclusive).
    /// Removes Markdown code fences, prose, etc.
    /// </summary>
    private static string UnwrapToPureJson(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return s;

        s = s.Trim();
        // Text already bounded by braces is returned untouched, with no check that it is valid
        // JSON.
        if (s.StartsWith("{") && s.EndsWith("}")) return s;

        // Try to grab the JSON object bounds
        int start = s.IndexOf('{');
        int end = s.LastIndexOf('}');
        // For "Here:\n```json\n{...}\n```" this returns only "{...}"; with two separate objects it
        // returns everything from the first "{" to the last "}", including text between them.
        if (start >= 0 && end > start)
            return s.Substring(start, end - start + 1);

        // With no braces, the trimmed input is returned, so callers must still validate the
        // result.
        return s; // last resort
    }


    /// <summary>
    /// Extracts the final text from an OpenAI Responses payload.
    /// </summary>
    private static string ExtractAssistantTextFromResponsesEnvelope(string rawResponse)
    {
        if (string.IsNullOrWhiteSpace(rawResponse))
            return string.Empty;

        string trimmed = rawResponse.Trim();

        // If it doesn't look like JSON, return as-is
        if (!trimmed.StartsWith("{") && !trimmed.StartsWith("["))
            return StripCodeFencesAndWhitespace(trimmed);

        try
        {
            JObject root = JObject.Parse(trimmed);

            // Object path: root.output[...].content[...].text
            var outputArr = root["output"] as JArray;
            if (outputArr != null)
            {
                foreach (var item in outputArr)
                {
                    // Unlike the JSON extractor, only assistant items count, and only the first
                    // output_text chunk is returned, so later chunks are dropped.
                    if ((string)item["role"] == "assistant")
                    {
                        var contentArr = item["content"] as JArray;
                        if (contentArr != null)
                        {
                            foreach (var chunk in contentArr)
                            {
                                if ((string)chunk["type"] == "output_text")
                                    return chunk["text"]?.ToString() ?? "";
                            }
                        }
                    }
                }
            }

            // Fallback: Responses-style single-string fields
            var txt = (string)root.SelectToken("output_text") ?? (string)root.SelectToken("text");
            if (!string.IsNullOrWhiteSpace(txt))
                return StripCodeFencesAndWhitespace(txt);

            // Some proxies return {"ok":true,"type":"object",...}
            if (root.Type == JTokenType.Object)
                return StripCodeFencesAndWhitespace(root.ToString());

            return StripCodeFencesAndWhitespace(trimmed);
        }
        catch
        {
            // Not valid JSON — maybe the model replied with plain text
            return StripCodeFencesAndWhitespace(trimmed);
        }
    }

    // ---------------- helpers ----------------

    private static string StripCodeFencesAndWhitespace(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;

        // Remove Markdown code fences if present
        s = s.Trim();

        // Handle ```json ... ``` or ``` ... ``` wrappers
        if (s.StartsWith("```"))
        {
            // Trim the opening fence
            int firstNewline = s.IndexOf('\n');
            // The opening fence line, including a language tag such as "json", is dropped; a fence
            // with no newline is left as is.
            if (firstNewline >= 0) s = s.Substring(firstNewline + 1);

            // Trim the closing fence
            int lastFenceIndex = s.LastIndexOf("```", StringComparison.Ordinal);
            // Everything after the last fence is discarded, so any trailing prose after the
            // closing fence is lost.
            if (lastFenceIndex >= 0) s = s.Substring(0, lastFenceIndex);

            s = s.Trim();
        }

        return s;
    }


    /// <summary>
    /// Uploads a text file to the Nexus files API.
    /// </summary>
    public IEnumerator UploadTextFileToNexus(string fileName, string textContent)
    {
        // Demo and logged-out sessions skip upload silently, apart from a warning; the analysis is
        // still shown.
        if (!VXRAccount.Instance.IsLoggedIn || VXRAccount.Instance.IsLoggedInDemoAccount)
        {
            Debug.LogWarning("Cannot upload file: not logged in or demo account.");
            yield break;
        }

        // Normalize special typography that becomes mojibake
        var sanitized = NormalizeTypography(textContent);
        // Encoding happens after normalization, so the uploaded bytes contain plain ASCII quotes
        // and dashes in place of the typographic forms.
        var bytes = System.Text.Encoding.UTF8.GetBytes(sanitized);

        var form = new WWWForm();
        form.AddField("name", fileName);
        form.AddField("mime", "text/plain; charset=utf-8");
        form.AddField("type", "com.peltevo.brabemex.text");
        form.AddField("path", "LectureAnalysis");
        // pass filename to ensure proper extension
        form.AddBinaryData("data", bytes, fileName + ".txt", "text/plain; charset=utf-8");

        string url = NorveVikLinks.NexusApiUrl + $"/files/create";
        using UnityWebRequest req = UnityWebRequest.Post(url, form);
        // The token is read at send time; an expired token surfaces only as a failed result in the
        // log.
        req.SetRequestHeader("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);

        yield return req.SendWebRequest();

        if (req.result != UnityWebRequest.Result.Success)
            Debug.LogError($"Failed to upload {fileName}: {req.result} - {req.error}");
        else
            Debug.Log("Finished Uploading " + fileName);
    }
    private static string NormalizeTypography(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;

        // Only these seven characters are mapped; other non-ASCII text such as ellipses or
        // accented letters is left unchanged.
        return s
            .Replace("‘", "'")
            .Replace("’", "'")
            .Replace("“", "\"")
            .Replace("”", "\"")
            .Replace("–", "-")   // en dash -> hyphen
            .Replace("—", "-")   // em dash -> hyphen
            .Replace("\u00A0", " "); // non-breaking space -> normal space
    }
}
