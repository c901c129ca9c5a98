/*
 * Keeps a structured list of transcript turns in step with the conversation interface. In Awake it
 * subscribes to two events: a transcript update that clears the list when the whole transcript is
 * empty, and a new-message event that appends an entry. Each entry gets the local time, the
 * speaker name taken from the first bracketed tag, a teacher or student role, and the full message
 * text. A shared static sample lecture can be fed line by line into the interface for testing
 * after its teacher tag is replaced with the configured teacher name. A second helper does the
 * same replacement without changing its input.
 */
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using BRATAREL;

public class AITeachingSimTranscriptJSONManager : MonoBehaviour
{
    /// <summary>
    /// Turns are appended in arrival order and cleared only when the interface reports an empty
    /// transcript.
    /// </summary>
    public List<AITranscriptEntryJson> transcriptJSONEntries = new List<AITranscriptEntryJson>();

    [SerializeField]
    private AIConversationManager conversationManager;
    [SerializeField] private AIConversationInterface conversationInterface;
    [SerializeField]
    private PlayerTeacherPropertiesManager teacherPropertiesManager;

    private void Awake()
    {
        // Listeners are added in Awake, so the interface reference must be assigned in the
        // inspector before the object wakes.
        conversationInterface.OnTranscriptUpdated.AddListener(CheckForClear);
        conversationInterface.OnTranscriptNewMessage.AddListener(OnMessageAddedToTranscript);
    }

    private void CheckForClear(string wholeTranscript)
    {
        // Only an exactly empty string clears the list; whitespace-only text leaves it intact.
        if (wholeTranscript == "")
            transcriptJSONEntries.Clear();
    }

    /// <summary>
    /// Each line starts with a bracketed speaker tag, the form FindSpeakerNameInString expects.
    /// </summary>
    public static List<string> SampleTranscript = new List<string>
    {
        "[Professor Nguyen] Good afternoon, everyone. Today we’re exploring the causes of World War II and how it reshaped the modern world.",
        "[Professor Nguyen] To start, who remembers the treaty that ended World War I?",
        "[Elena] The Treaty of Versailles?",
        "[Professor Nguyen] Correct, Elena. That treaty placed heavy reparations on Germany, which fueled political unrest.",
        "[Jordan] So basically, World War II happened because Germany was mad about losing money?",
        "[Professor Nguyen] That’s part of it, Jordan, but it’s more complex. Economic instability led to the rise of extremist parties.",
        "[Professor Nguyen] Adolf Hitler and the Nazi Party gained popularity by promising to restore national pride.",
        "[Professor Nguyen] But Germany wasn’t the only aggressor. Japan and Italy were also expanding their empires aggressively.",
        "[Sofia] Why did Japan invade China during this time?",
        "[Professor Nguyen] Good question. Japan wanted natural resources, particularly oil and coal, to fuel its growing military.",
        "[Professor Nguyen] This led to the invasion of Manchuria in 1931, which most historians consider an early trigger for the war.",
        "[Marcus] Weren’t there international agreements to prevent wars like this?",
        "[Professor Nguyen] Yes, Marcus, but the League of Nations was too weak to enforce them effectively.",
        "[Professor Nguyen] Now, let’s look at appeasement. In 1938, Britain and France allowed Germany to annex the Sudetenland.",
        "[Priya] Why didn’t they just stop Hitler right away?",
        "[Professor Nguyen] Many leaders wanted to avoid another devastating war and underestimated Hitler’s ambitions.",
        "[Professor Nguyen] But appeasement failed. By 1939, Germany invaded Poland, and Britain and France declared war.",
        "[Professor Nguyen] That officially marked the start of World War II.",
        "[Diego] Where does the Soviet Union come into this?",
        "[Professor Nguyen] Ah, yes. In 1939, Germany and the USSR signed the Molotov-Ribbentrop Pact — a non-aggression agreement.",
        "[Professor Nguyen] Secretly, they agreed to split Poland between them.",
        "[Professor Nguyen] But that alliance didn’t last. In 1941, Hitler launched Operation Barbarossa, invading the Soviet Union.",
        "[Hannah] That seems like a really bad idea.",
        "[Professor Nguyen] It was, Hannah. The harsh Russian winter and Soviet resistance stalled the Nazi advance.",
        "[Professor Nguyen] Meanwhile, in the Pacific, Japan bombed Pearl Harbor in December 1941.",
        "[Professor Nguyen] That brought the United States into the war.",
        "[Elena] Was that the turning point?",
        "[Professor Nguyen] One of them, yes. U.S. industrial power drastically shifted the balance.",
        "[Professor Nguyen] In Europe, D-Day in 1944 marked another major turning point when Allied forces invaded Normandy.",
        "[Jordan] And that’s when Germany started losing, right?",
        "[Professor Nguyen] Correct. By April 1945, Hitler committed suicide, and Germany surrendered in May.",
        "[Professor Nguyen] But the war in the Pacific continued until August 1945.",
        "[Sofia] Because of Hiroshima and Nagasaki?",
        "[Professor Nguyen] Exactly. The U.S. dropped two atomic bombs, forcing Japan to surrender.",
        "[Professor Nguyen] That ended World War II but began the nuclear age and set the stage for the Cold War.",
        "[Priya] Did the League of Nations survive after all this?",
        "[Professor Nguyen] No, Priya. It was replaced by the United Nations in 1945 to prevent future conflicts.",
        "[Professor Nguyen] Now, let’s connect this to broader themes. How did nationalism, militarism, and economic instability contribute to the war?",
        "[Marcus] Nationalism made countries more aggressive, militarism meant they built up armies, and economic issues made people desperate?",
        "[Professor Nguyen] Perfect summary, Marcus. Those three forces combined created a perfect storm.",
        "[Professor Nguyen] Tomorrow, we’ll discuss the post-war reconstruction period and the Marshall Plan.",
        "[Professor Nguyen] But before we end, does anyone know what NATO was created for?",
        "[Diego] To defend against the Soviet Union?",
        "[Professor Nguyen] Exactly. NATO was a collective defense pact meant to contain Soviet influence in Europe.",
        "[Professor Nguyen] Alright, that’s it for today. Review the assigned readings on Chapter 12 for next class.",
        "[Professor Nguyen] And be prepared to discuss the rise of the Cold War in detail."
    };

    [Button]
    public void TestConversation()
    {
        // Rewrites the static list in place. After the first run the tag no longer matches, so
        // later runs keep the first teacher name even if it has changed.
        ReplaceProfessorNguyenWithTeacherName(SampleTranscript, teacherPropertiesManager);

        foreach (string s in SampleTranscript)
        {
            // Adds the lines to the interface one at a time in list order.
            conversationInterface.AddToTranscript(s);
        }
    }

    /// <summary>
    /// Modifies the given list itself; a null list or manager logs an error and leaves the list
    /// unchanged.
    /// </summary>
    public static void ReplaceProfessorNguyenWithTeacherName(List<string> transcript, PlayerTeacherPropertiesManager teacherPropertiesManager)
    {
        if (transcript == null)
        {
            Debug.LogError("Transcript is null.");
            return;
        }
        if (teacherPropertiesManager == null)
        {
            Debug.LogError("teacherPropertiesManager is null.");
            return;
        }

        string teacherName = teacherPropertiesManager.GetTeacherName;
        // A blank or whitespace-only teacher name falls back to "Teacher".
        if (string.IsNullOrWhiteSpace(teacherName))
        {
            Debug.LogWarning("Teacher name is empty; using 'Teacher'.");
            teacherName = "Teacher";
        }

        // Matches [Professor Nguyen] or [Professor. Nguyen], case-insensitive.
        var pattern = new Regex(@"\[Professor\.? ?Nguyen\]", RegexOptions.IgnoreCase);
        // With "Teacher" the tag becomes "[Teacher]".
        string replacement = "[" + teacherName + "]";

        for (int i = 0; i < transcript.Count; i++)
        {
            var line = transcript[i];
            // Null or empty lines are skipped, so the regex never receives null.
            if (string.IsNullOrEmpty(line)) continue;
            // The pattern's optional period and space also match the form with neither.
            transcript[i] = pattern.Replace(line, replacement);
        }
    }


    /// <summary>
    /// Returns a NEW list with "[Professor Nguyen]" variants replaced by [teacherName]; the source remains untouched.
    /// Case-insensitive; matches "[Professor Nguyen]" and "[Professor. Nguyen]".
    /// </summary>
    public static List<string> WithTeacherName(
        IReadOnlyList<string> source,
        PlayerTeacherPropertiesManager teacherPropertiesManager)
    {
        // A null source gives null, not an empty list.
        if (source == null) return null;

        var result = new List<string>(source.Count);
        var pattern = new Regex(@"\[Professor\.? ?Nguyen\]", RegexOptions.IgnoreCase);

        // Only a null name falls back to "Teacher"; an empty name is used as it is and yields
        // "[]".
        string teacher = teacherPropertiesManager != null
            ? teacherPropertiesManager.GetTeacherName ?? "Teacher"
            : "Teacher";
        string replacement = "[" + teacher + "]";

        foreach (var line in source)
        {
            // Null and empty lines are copied through, so the result has the same count and order
            // as the source.
            result.Add(string.IsNullOrEmpty(line) ? line
                : pattern.Replace(line, replacement));
        }
        return result;
    }
    private void OnMessageAddedToTranscript(string incomingMessage)
    {
        // Uses a fixed fallback name when no properties manager is assigned.
        var NPC_Name = teacherPropertiesManager != null ? teacherPropertiesManager.GetTeacherName : "Dr. Shaw";

        // ADD a new turn to the end of the list!
        AITranscriptEntryJson transcriptEntry = new AITranscriptEntryJson();
        // Local wall-clock time with hours, minutes and seconds only, in 24-hour form.
        transcriptEntry.timestamp = DateTime.Now.ToString("HH:mm:ss");
        transcriptEntry.speakerName = FindSpeakerNameInString(incomingMessage);
        // Only a speaker named exactly as the teacher, compared with case, is tagged as the teacher.
        // Every other speaker, including an empty name, becomes a student.
        bool isTeacher = transcriptEntry.speakerName == NPC_Name;
        transcriptEntry.role = isTeacher ? "teacher" : "student";
        // Stores the whole message, including the bracketed speaker tag.
        transcriptEntry.text = incomingMessage;
        transcriptJSONEntries.Add(transcriptEntry);
    }

    /// <summary>
    /// Returns the text between the first '[' and the first ']'. For "[Elena] The Treaty of
    /// Versailles?", leftIndex is 1 and rightIndex is 6, which gives "Elena".
    /// </summary>
    private string FindSpeakerNameInString(string transcriptLineIncoming)
    {
        int leftIndex = transcriptLineIncoming.IndexOf('[') + 1;
        int rightIndex = transcriptLineIncoming.IndexOf(']');
        // With no '[' leftIndex is 0. An empty tag "[]" or a ']' before the first '[' fails
        // rightIndex > leftIndex, and all three return an empty name.
        if (leftIndex > 0 && rightIndex > leftIndex)
            return transcriptLineIncoming.Substring(leftIndex, rightIndex - leftIndex);
        return "";
    }
}
