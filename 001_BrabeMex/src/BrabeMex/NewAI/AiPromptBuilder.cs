/*
 * Builds the text sent to the language model and cleans what comes back. Instructions are
 * assembled as titled "## " blocks for role, context, character, guidelines with a length rule,
 * boundaries and language. BuildInput turns AiHistoryLine entries into user and assistant turns,
 * each prefixed with its speaker in brackets. Spoken-length settings share one convention: 0 means
 * the default of 800 characters and a negative value means no cap; the same rule drives both the
 * prompt rule and the output token budget. Router, group and handoff notes coordinate several
 * characters, and ExtractHandoff reads back the marker that HandoffNote asks the model to write.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace BrabeMex.NewAI
{
    /// <summary>
    /// One remembered conversation line. A null speaker or text becomes an empty string, so
    /// consumers can compare and trim without null checks.
    /// </summary>
    public readonly struct AiHistoryLine
    {
        public AiHistoryLine(string speaker, string text, bool fromUser)
        {
            Speaker = speaker ?? System.String.Empty;
            Text = text ?? System.String.Empty;
            FromUser = fromUser;
        }

        public string Speaker { get; }
        public string Text { get; }
        public bool FromUser { get; }
    }

    public static class AiPromptBuilder
    {
        /// <summary>
        /// Default ROLE block used by BuildInstructions.
        /// </summary>
        public const string DefaultRole = "You are speaking aloud with a student in a classroom. This is a live spoken conversation. The student's words come from a microphone transcript, not from typing. You can hear them. Do not say you can only read typed text. Mimic natural speech. Reply with only the words you would say out loud. Do not start a reply with your name, a Name: label, or brackets.";

        /// <summary>
        /// Base text for ComposeGuidelines, and the fallback when Assemble receives blank
        /// guidelines.
        /// </summary>
        public const string CoreGuidelines = "Stay in character. Stay on the topic described by your character instructions and any conversation context. If the student changes the subject, briefly steer the conversation back.";

        /// <summary>
        /// Appended by ComposeGuidelines only when multiAgent is true.
        /// </summary>
        public const string MultiAgentGuidelines = "When other participants are present, almost always answer yourself. Only hand a question off when it is clearly outside what your character knows and another named participant is clearly better suited. Never hand off just to share the conversation or turn the reply into a panel discussion. If you hand off, you may briefly address that participant in character, then end with the handoff marker — do not answer the question yourself.";

        /// <summary>Default cap on spoken replies.</summary>
        public const int DefaultSpokenReplyMaxChars = 800;

        /// <summary>
        /// Fallback BOUNDARIES block in Assemble, and also placed in every router prompt.
        /// </summary>
        public const string DefaultBoundaries = "Keep every reply appropriate for school. Do not include sexual content, graphic violence, hate, or instructions for dangerous or illegal activity. Never use emojis or emoticons. Never use markdown or rich formatting: no bold, italics, headings, bullet lists, numbered lists, code fences, or links. Write plain spoken sentences only.";

        /// <summary>
        /// Marker prefix shared by HandoffNote, which asks the model to end with "[handoff: Name]",
        /// and ExtractHandoff, which searches for it case-insensitively.
        /// </summary>
        const string HandoffOpen = "[handoff:";

        /// <summary>Spoken reply length rule for the default cap (800).</summary>
        public static string SpokenReplyLengthRule => BuildSpokenReplyLengthRule(DefaultSpokenReplyMaxChars);

        /// <summary>Maps 0 to the default 800; negative disables the prompt rule.</summary>
        public static int ResolveSpokenReplyMaxChars(int configured)
        {
            return configured == 0 ? DefaultSpokenReplyMaxChars : configured;
        }

        /// <summary>Character-based cap the model is asked to respect before speaking. Null when disabled.</summary>
        public static string BuildSpokenReplyLengthRule(int maxChars)
        {
            if (maxChars < 0)
                return null;

            // Assumes about seven characters per word: 800 gives 114 words, and a tiny cap such as
            // 3 is raised to 1.
            int approxWords = Math.Max(1, maxChars / 7);
            return "Keep every spoken reply under " + maxChars + " characters (about " + approxWords + " words or fewer). Prefer 2 to 4 short sentences. If a fuller answer would run longer, stop at a complete sentence and wait for the student to ask again. Before you finish, check the length; shorten rather than overrun.";
        }

        /// <summary>Token budget so the model stops near the cap instead of truncating TTS audio. 1024 when uncapped.</summary>
        public static int MaxOutputTokensFor(int spokenReplyMaxChars)
        {
            int max = ResolveSpokenReplyMaxChars(spokenReplyMaxChars);
            if (max < 0)
                return 1024;

            // Example: 0 resolves to 800, so 800 / 4 + 56 = 256 tokens. 100 gives 81; 20 gives 61,
            // raised to 64; 5000 gives 1306, lowered to 1024.
            int tokens = max / 4 + 56;
            return tokens < 64 ? 64 : (tokens > 1024 ? 1024 : tokens);
        }

        /// <summary>
        /// Joins the core rules, the multi-agent rules and any extra text with single newlines, in
        /// that order. Blank additional text adds nothing.
        /// </summary>
        public static string ComposeGuidelines(bool multiAgent, string additional = null)
        {
            var builder = new StringBuilder(CoreGuidelines);
            if (multiAgent)
            {
                builder.Append('\n');
                builder.Append(MultiAgentGuidelines);
            }
            if (!string.IsNullOrWhiteSpace(additional))
            {
                builder.Append('\n');
                builder.Append(additional.Trim());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Each section becomes a "## TITLE" block in a fixed order. Blank role, context, character
        /// or language sections are left out, while guidelines and boundaries fall back to
        /// defaults, so those two blocks are always present.
        /// </summary>
        public static string Assemble(string role, string context, string character, string guidelines, string boundaries, string language, int spokenReplyMaxChars = 0)
        {
            var builder = new StringBuilder();
            AppendBlock(builder, "ROLE", role);
            AppendBlock(builder, "CONTEXT", context);
            AppendBlock(builder, "CHARACTER", character);
            AppendBlock(builder, "GUIDELINES", AppendSpokenLengthRule(guidelines, spokenReplyMaxChars));
            AppendBlock(builder, "BOUNDARIES", string.IsNullOrWhiteSpace(boundaries) ? DefaultBoundaries : boundaries.Trim());
            AppendBlock(builder, "LANGUAGE", language);
            return builder.ToString().Trim();
        }

        /// <summary>
        /// Blank guidelines fall back to CoreGuidelines. The length rule for the resolved cap is
        /// added on a new line unless the cap is negative.
        /// </summary>
        static string AppendSpokenLengthRule(string guidelines, int spokenReplyMaxChars)
        {
            string baseGuidelines = string.IsNullOrWhiteSpace(guidelines) ? CoreGuidelines : guidelines.Trim();
            string lengthRule = BuildSpokenReplyLengthRule(ResolveSpokenReplyMaxChars(spokenReplyMaxChars));
            if (string.IsNullOrEmpty(lengthRule))
                return baseGuidelines;

            return baseGuidelines + "\n" + lengthRule;
        }

        /// <summary>
        /// Full instructions for one character's turn. The length rule is added once, inside
        /// Assemble, through AppendSpokenLengthRule, and it follows the same 0-or-negative
        /// convention as MaxOutputTokensFor.
        /// </summary>
        public static string BuildInstructions(string characterInstructions, string conversationContext, string selfName, string studentName, bool spoken, string additionalGuidelines = null, bool multiAgent = false, int spokenReplyMaxChars = 0)
        {
            return Assemble(
                DefaultRole,
                BuildContextBlock(conversationContext, studentName),
                BuildCharacterBlock(selfName, characterInstructions),
                ComposeGuidelines(multiAgent, additionalGuidelines),
                DefaultBoundaries,
                BuildLanguageBlock(studentName, spoken),
                spokenReplyMaxChars);
        }

        /// <summary>
        /// Puts the name sentence first when a name is given, then the trimmed character text, or a
        /// generic guide line when that text is blank.
        /// </summary>
        public static string BuildCharacterBlock(string selfName, string characterInstructions)
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(selfName))
            {
                builder.Append("Your name is ");
                builder.Append(selfName.Trim());
                builder.Append(". If someone asks your name, answer with that name.\n");
            }
            builder.Append(string.IsNullOrWhiteSpace(characterInstructions) ? "You are a helpful guide." : characterInstructions.Trim());
            return builder.ToString();
        }

        /// <summary>
        /// Puts the caller's context first, then a blank line and the multi-student note; the
        /// student name falls back to "the student". The note about names in brackets matches the
        /// "[Speaker] " prefix that BuildInput puts on history lines.
        /// </summary>
        public static string BuildContextBlock(string conversationContext, string studentName)
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(conversationContext))
                builder.Append(conversationContext.Trim());

            string student = string.IsNullOrWhiteSpace(studentName) ? "the student" : studentName.Trim();
            if (builder.Length > 0)
                builder.Append("\n\n");
            builder.Append("Several students may talk to you, one at a time. Each student has their own in-game language setting, and a student can change that setting between turns. The notes below are only about the student in this turn.\n");
            builder.Append("The student talking to you right now is ");
            builder.Append(student);
            builder.Append(". Their lines are marked with their name in brackets. Speak to that person. You may use their name when it is natural.");
            return builder.ToString();
        }

        /// <summary>
        /// Spoken turns follow the language of the student's latest line and use the in-game
        /// setting only as a fallback; non-spoken turns use the setting directly. The setting is
        /// read from VXRLTranslationHandler.SelectedLanguage at call time and defaults to English
        /// when blank.
        /// </summary>
        public static string BuildLanguageBlock(string studentName, bool spoken)
        {
            string student = string.IsNullOrWhiteSpace(studentName) ? "the student" : studentName.Trim();
            string language = VXRLTranslationHandler.SelectedLanguage;
            if (string.IsNullOrWhiteSpace(language))
                language = "English";

            language = language.Trim();
            return spoken
                ? "Always reply in the language of " + student + "'s latest line, even if it is not the language your character would normally speak. This rule is more important than staying in character. Only if their latest line is unclear, garbled, or mixes languages, reply in " + language + ", which is their in-game language setting."
                : "This turn has no spoken sentence. " + student + " speaks " + language + ", so reply in that language.";
        }

        /// <summary>
        /// Fenced code blocks go first and are dropped whole, replaced by a space, so their
        /// backticks are not read as inline code. Inline code, bold and underscore bold keep their
        /// inner text. Heading marks and bullet or numbered prefixes are removed at every line
        /// start through multiline mode, and links keep only their label.
        /// </summary>
        public static string StripMarkup(string text)
        {
            if (string.IsNullOrEmpty(text))
                return String.Empty;

            text = Regex.Replace(text, @"```[\s\S]*?```", " ");
            text = Regex.Replace(text, @"`([^`]*)`", "$1");
            text = Regex.Replace(text, @"\*\*([^*]+)\*\*", "$1");
            text = Regex.Replace(text, @"__([^_]+)__", "$1");
            text = Regex.Replace(text, @"(?m)^#{1,6}\s*", "");
            text = Regex.Replace(text, @"(?m)^\s*[-*+]\s+", "");
            text = Regex.Replace(text, @"(?m)^\s*\d+\.\s+", "");
            text = Regex.Replace(text, @"\[(.*?)\]\([^)]*\)", "$1");
            return text;
        }

        /// <summary>
        /// Removes a leading bracket label, then a case-insensitive "Name:" prefix. Example with
        /// speaker "Ada": "[Ada]: ada: Hi" becomes "ada: Hi", then "Hi". A reply that is only
        /// "Ada:" is kept, since the prefix must be followed by more text.
        /// </summary>
        public static string StripSpeakerLabel(string reply, string speaker)
        {
            if (string.IsNullOrWhiteSpace(reply))
                return string.Empty;

            string spoken = StripBracketLabel(reply.Trim());
            if (string.IsNullOrWhiteSpace(speaker))
                return spoken;

            string prefix = speaker.Trim() + ":";
            return spoken.Length > prefix.Length && spoken.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                ? spoken.Substring(prefix.Length).Trim()
                : spoken;
        }

        /// <summary>
        /// Removes a label only when it opens the text, holds at least one character and closes by
        /// index 80; any spaces and colons after it go too. So "[]x" and labels closing past index
        /// 80 stay untouched.
        /// </summary>
        static string StripBracketLabel(string spoken)
        {
            if (spoken.Length < 3 || spoken[0] != '[')
                return spoken;

            int close = spoken.IndexOf(']');
            return close > 1 && close <= 80
                ? spoken.Substring(close + 1).TrimStart(' ', ':')
                : spoken;
        }

        /// <summary>
        /// Router prompt for ChooseSpeaker, in the order ROLE, GUIDELINES, BOUNDARIES, then a
        /// CONTEXT block listing each name on a "- " line. With maxNames above 1 the guidelines
        /// allow several names, one per line and at most maxNames; otherwise they ask for exactly
        /// one name.
        /// </summary>
        public static string RouterInstructions(IReadOnlyList<string> names, int maxNames)
        {
            var builder = new StringBuilder();
            AppendBlock(builder, "ROLE", "Choose which participant should answer the student's latest line. Reply with only exact participant names.");
            AppendBlock(builder, "GUIDELINES", "Normally choose exactly one participant. If the student addresses a participant by name, choose that participant."
                + (maxNames > 1
                    ? " Only if the student explicitly addresses two or more participants by name, list each addressed participant, in the order the student named them. If the student clearly addresses the participants as a group, for example \"everyone\", \"you all\" or \"both of you\", list the participants who should answer. Put any participants the student named first. A greeting, or words aimed at other students, does not count as addressing the group. Never list more than " + maxNames + " names. Reply with only exact participant names, one per line, and nothing else."
                    : " Reply with only that participant's exact name and nothing else."));
            AppendBlock(builder, "BOUNDARIES", DefaultBoundaries);

            var listing = new StringBuilder("Participants:\n");
            for (int i = 0; i < names.Count; i++)
            {
                listing.Append("- ");
                listing.Append(names[i]);
                listing.Append('\n');
            }
            AppendBlock(builder, "CONTEXT", listing.ToString().TrimEnd());
            return builder.ToString().Trim();
        }

        /// <summary>
        /// Note for one responder in a multi-person answer. It returns null unless there are at
        /// least two responders and index is in range. Example: responders A, B and C at index 1
        /// name all three, say A already answered and say C answers later.
        /// </summary>
        public static string GroupNote(IReadOnlyList<string> responders, int index)
        {
            if (responders == null || responders.Count < 2 || index < 0 || index >= responders.Count)
                return null;

            var builder = new StringBuilder("The student addressed several participants together: ");
            AppendNames(builder, responders, 0, responders.Count);
            builder.Append(". Each participant answers in a separate turn after this one.");
            if (index > 0)
            {
                builder.Append(" Already answered in earlier turns: ");
                AppendNames(builder, responders, 0, index);
                builder.Append(". Their answers are in the conversation above; do not repeat them.");
            }
            if (index < responders.Count - 1)
            {
                builder.Append(" Other participants will answer in later turns — not in your reply: ");
                AppendNames(builder, responders, index + 1, responders.Count);
                builder.Append('.');
            }

            builder.Append(" This turn is only you. Speak in the first person as yourself. ");
            builder.Append("Give one short answer, then stop. ");
            builder.Append("Do not write anyone else's answer, quote them, introduce them, agree with a second persona, ");
            builder.Append("or continue the reply as if you were another participant.");
            return builder.ToString();
        }

        /// <summary>
        /// Returns null when there is no one to hand off to. The marker text built from HandoffOpen
        /// is the exact form ExtractHandoff looks for.
        /// </summary>
        public static string HandoffNote(IReadOnlyList<string> otherNames)
        {
            if (otherNames == null || otherNames.Count == 0)
                return null;

            var builder = new StringBuilder("Other participants in this conversation: ");
            AppendNames(builder, otherNames, 0, otherNames.Count);
            builder.Append(". Almost always, answer the student yourself.");
            builder.Append(" Only if the question is clearly outside what your character knows, and one of these participants is clearly the right person to answer it, you may hand the question to them.");
            builder.Append(" Never hand off just to share the conversation.");
            builder.Append(" To hand off, say so briefly and in character, then end your reply with exactly ");
            builder.Append(HandoffOpen);
            builder.Append(" Name]");
            builder.Append(", using that participant's exact name. Do not answer the question yourself when you hand it off.");
            return builder.ToString();
        }

        /// <summary>
        /// Note for the character that receives a handoff, telling it not to hand off again; a
        /// blank name becomes "Another participant".
        /// </summary>
        public static string HandedNote(string fromName)
        {
            string from = string.IsNullOrWhiteSpace(fromName) ? "Another participant" : fromName.Trim();
            return from + " handed the student's question to you because you are better suited to answer it. Answer it now. Do not hand it off again.";
        }

        /// <summary>Pulls a trailing <c>[handoff: Name]</c> marker off a reply. Without one the name is null.</summary>
        public static string ExtractHandoff(string text, out string name)
        {
            // name stays null unless a non-blank name is found inside the marker.
            name = null;
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;

            // Only the last marker is taken, matched without regard to case. Example: "Ask Ada.
            // [handoff: Ada]" returns "Ask Ada." with name "Ada". An unclosed marker takes the
            // rest of the text as the name and cuts to the end; any earlier markers are left in
            // the text.
            int start = text.LastIndexOf(HandoffOpen, StringComparison.OrdinalIgnoreCase);
            if (start < 0)
                return text;

            int end = text.IndexOf(']', start);
            int cut = end < 0 ? text.Length : end + 1;
            int nameStart = start + HandoffOpen.Length;
            int nameEnd = end < 0 ? text.Length : end;
            string found = text.Substring(nameStart, nameEnd - nameStart).Trim();
            if (found.Length > 0)
                name = found;

            return (text.Substring(0, start) + text.Substring(cut)).Trim();
        }

        /// <summary>
        /// Writes "## TITLE", a newline and the trimmed body, with a blank line before every block
        /// but the first. Blank bodies add nothing, which is how Assemble drops empty sections.
        /// </summary>
        static void AppendBlock(StringBuilder builder, string title, string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return;
            if (builder.Length > 0)
                builder.Append("\n\n");
            builder.Append("## ");
            builder.Append(title);
            builder.Append('\n');
            builder.Append(body.Trim());
        }

        /// <summary>
        /// Joins names from index from up to, but not including, index to as an English list: three
        /// names give "A, B and C", two give "A and B", and one gives just the name.
        /// </summary>
        static void AppendNames(StringBuilder builder, IReadOnlyList<string> names, int from, int to)
        {
            for (int i = from; i < to; i++)
            {
                if (i > from)
                    builder.Append(i == to - 1 ? " and " : ", ");
                builder.Append(names[i]);
            }
        }

        /// <summary>
        /// History lines become user or assistant turns according to FromUser. Each has its
        /// rich-text tags stripped and gets a "[Speaker] " prefix when a speaker is set. userText
        /// is added last as a plain user turn, but only when it is not blank, so null history
        /// yields just that turn or an empty list.
        /// </summary>
        public static List<AiPromptTurn> BuildInput(IReadOnlyList<AiHistoryLine> history, string userText)
        {
            var input = new List<AiPromptTurn>();
            if (history != null)
            {
                for (int i = 0; i < history.Count; i++)
                {
                    AiHistoryLine line = history[i];
                    string content = WithSpeaker(line.Speaker, AiMarkdown.StripRichTextTags(line.Text));
                    if (line.FromUser)
                        input.Add(new AiPromptTurn("user", content));
                    else
                        input.Add(new AiPromptTurn("assistant", content));
                }
            }

            if (!string.IsNullOrWhiteSpace(userText))
                input.Add(new AiPromptTurn("user", userText.Trim()));

            return input;
        }

        static string WithSpeaker(string speaker, string text)
        {
            return string.IsNullOrWhiteSpace(speaker) ? text : "[" + speaker.Trim() + "] " + text;
        }
    }
}
