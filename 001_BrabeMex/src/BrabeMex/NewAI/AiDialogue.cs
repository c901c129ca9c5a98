/*
 * Keeps a rolling conversation history and runs one character's turn. PostUserLine passes a user
 * line through AiSpeechClient.Censor and broadcasts it over the session. CreateReply builds a
 * reply from the history, cleans it into plain speakable text, caps its length and voices it
 * through AiSpeechClient.Speak. CreateReply and PostUserLine each keep their own linked
 * cancellation source in a field, so Cancel and CancelLine can stop the call in progress. The
 * history list feeds AiPromptBuilder.BuildInput for both replies and speaker routing, and callers
 * fill it through Remember or Restore.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BrabeMex.NewAI
{
    public sealed class AiDialogue
    {
        /// <summary>
        /// Remember keeps at most this many lines: adding a 17th drops the oldest, so prompts carry
        /// only the latest sixteen.
        /// </summary>
        const int HistoryLimit = 16;

        /// <summary>
        /// Linked source of the CreateReply call in flight, triggered by Cancel. Only the call that
        /// still owns it clears it and IsBusy when it ends.
        /// </summary>
        CancellationTokenSource active;
        /// <summary>
        /// Linked source of the PostUserLine call in flight, triggered by CancelLine. The owning
        /// call clears it, so an older call that finishes late cannot drop a newer call's source.
        /// </summary>
        CancellationTokenSource lineCancel;
        readonly List<AiHistoryLine> history = new List<AiHistoryLine>();

        public bool IsBusy { get; private set; }

        public IReadOnlyList<AiHistoryLine> History => history;

        /// <summary>
        /// Blank text is ignored. Stored text is trimmed, and that trimmed form is what ForgetUser
        /// compares against.
        /// </summary>
        public void Remember(string speaker, string text, bool fromUser)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;

            history.Add(new AiHistoryLine(speaker, text.Trim(), fromUser));
            if (history.Count > HistoryLimit)
                history.RemoveAt(0);
        }

        /// <summary>
        /// Rebuilds history, and the transcript when one is given, from parallel arrays indexed by
        /// speakers. A shorter texts array yields empty text and a shorter fromUsers array yields
        /// false. Blank lines still reach the transcript even though Remember skips them, and only
        /// the last sixteen stay in history.
        /// </summary>
        public void Restore(string[] speakers, string[] texts, bool[] fromUsers, AiTranscriptView transcript)
        {
            history.Clear();
            if (transcript != null)
                transcript.Clear();

            int count = speakers is null ? 0 : speakers.Length;
            for (int i = 0; i < count; i++)
            {
                string text = texts is not null && i < texts.Length ? texts[i] : string.Empty;
                bool fromUser = fromUsers is not null && i < fromUsers.Length && fromUsers[i];
                Remember(speakers[i], text, fromUser);
                if (transcript != null)
                    transcript.Add(speakers[i], text, fromUser);
            }
        }

        public void CancelLine()
        {
            lineCancel?.Cancel();
        }

        public async Task<bool> PostUserLine(AiPhotonSession session, Behaviour owner, string speaker, string text, string transcriptLine, CancellationToken token, bool logPayloads)
        {
            // A ready transcript line is broadcast as is, with an empty speaker. It skips the
            // Censor pass and leaves history untouched.
            if (!string.IsNullOrWhiteSpace(transcriptLine))
            {
                if (session != null) session.BroadcastUserLine(string.Empty, transcriptLine);
                return true;
            }

            // Linking lets either the caller's token or CancelLine stop the Censor await.
            var cancel = CancellationTokenSource.CreateLinkedTokenSource(token);
            lineCancel = cancel;
            try
            {
                string cleaned = await AiSpeechClient.Censor(text, cancel.Token, logPayloads);
                // If the line was cancelled, or the owning behaviour was disabled while awaiting,
                // the matching user line is dropped from history and nothing is broadcast.
                if (cancel.IsCancellationRequested || !owner.isActiveAndEnabled)
                {
                    ForgetUser(text);
                    return false;
                }
                if (session != null) session.BroadcastUserLine(speaker, cleaned);
                return true;
            }
            finally
            {
                // Another PostUserLine may have replaced the field meanwhile. Clearing only this
                // call's own source keeps CancelLine able to reach the newer call.
                if (lineCancel == cancel)
                    lineCancel = null;
                cancel.Dispose();
            }
        }

        /// <summary>
        /// Removes the last history entry only when it is a user line; an assistant line at the end
        /// leaves history unchanged.
        /// </summary>
        public void ForgetLastUser()
        {
            if (history.Count == 0 || !history[history.Count - 1].FromUser)
                return;

            history.RemoveAt(history.Count - 1);
        }

        /// <summary>
        /// Scans from newest to oldest and removes only the first user line whose text equals the
        /// trimmed input. Null input matches nothing, because AiHistoryLine never stores null text.
        /// </summary>
        public void ForgetUser(string text)
        {
            string content = text?.Trim();
            for (int i = history.Count - 1; i >= 0; i--)
            {
                if (!history[i].FromUser)
                    continue;
                if (history[i].Text != content)
                    continue;

                history.RemoveAt(i);
                return;
            }
        }

        /// <summary>
        /// Cancels the reply in flight and clears IsBusy at once, without waiting for that call's
        /// cleanup.
        /// </summary>
        public void Cancel()
        {
            active?.Cancel();
            IsBusy = false;
        }

        public async Task<AiSpokenReply> CreateReply(string instructions, AiTtsProvider ttsProvider, string voice, string userText, string speakerName, CancellationToken token, bool logPayloads, int spokenReplyMaxChars = 0)
        {
            // Starting a reply cancels the previous one, so at most one CreateReply owns the
            // active source.
            Cancel();
            var cancel = CancellationTokenSource.CreateLinkedTokenSource(token);
            active = cancel;
            IsBusy = true;
            try
            {
                List<AiPromptTurn> input = AiPromptBuilder.BuildInput(history, userText);
                int maxOutputTokens = AiPromptBuilder.MaxOutputTokensFor(spokenReplyMaxChars);
                // The token budget follows the cap: the default 0 resolves to 800 characters,
                // giving 800 / 4 + 56 = 256 tokens.
                string reply = await AiSpeechClient.Complete(instructions, input, cancel.Token, logPayloads, maxOutputTokens);
                if (cancel.IsCancellationRequested || string.IsNullOrWhiteSpace(reply))
                    return null;

                // Order matters here. The speaker label and handoff marker are removed before the
                // bracket pattern below, which would otherwise delete the marker and lose
                // handoffTo. Markdown then becomes rich-text tags, leftover markup is stripped,
                // and bracketed or braced asides are cut.
                reply = AiPromptBuilder.StripSpeakerLabel(reply, speakerName);
                reply = AiPromptBuilder.ExtractHandoff(reply, out string handoffTo);
                reply = AiMarkdown.ToTranscriptRichText(reply);
                reply = AiPromptBuilder.StripMarkup(reply);
                reply = System.Text.RegularExpressions.Regex.Replace(reply, @"\[[^\]]*\]", string.Empty);
                reply = System.Text.RegularExpressions.Regex.Replace(reply, @"\{[^\}]*\}", string.Empty);
                reply = CollapseWhitespace(reply);
                // Capping runs after whitespace is collapsed, so the length is measured on the
                // final spoken text.
                reply = CapSpokenReply(reply, spokenReplyMaxChars);
                // A reply made only of tags has nothing to speak, so no audio is requested.
                if (string.IsNullOrWhiteSpace(AiMarkdown.StripRichTextTags(reply)))
                    return null;

                AiSpeechAudio audio = await AiSpeechClient.Speak(reply, ttsProvider, voice, cancel.Token, logPayloads);
                if (cancel.IsCancellationRequested || audio is null)
                {
                    // A clip produced after cancellation is not handed to any caller, so it is
                    // destroyed here.
                    if (audio?.Clip != null)
                        UnityEngine.Object.Destroy(audio.Clip);

                    return null;
                }

                return new AiSpokenReply(reply, audio.Clip, audio.Mp3, handoffTo);
            }
            finally
            {
                // Cancel or a newer CreateReply may have replaced active, so only the owner resets
                // it and IsBusy.
                if (active == cancel)
                {
                    active = null;
                    IsBusy = false;
                }
                cancel.Dispose();
            }
        }

        /// <summary>
        /// Sends the shared history plus a final request line as the user turn and returns the raw
        /// completion text. It never touches active or IsBusy, so only the given token stops it.
        /// Non-blank routerInstructions replace the generated router prompt.
        /// </summary>
        public async Task<string> ChooseSpeaker(IReadOnlyList<string> names, int maxNames, CancellationToken token, bool logPayloads, string routerInstructions = null)
        {
            var cancel = CancellationTokenSource.CreateLinkedTokenSource(token);
            try
            {
                string request = maxNames > 1
                    ? "Reply with only the exact names of the participants who should answer, one per line."
                    : "Reply with only the exact name of the participant who should answer.";
                List<AiPromptTurn> input = AiPromptBuilder.BuildInput(history, request);
                return await AiSpeechClient.Complete(
                    string.IsNullOrWhiteSpace(routerInstructions) ? AiPromptBuilder.RouterInstructions(names, maxNames) : routerInstructions,
                    input,
                    cancel.Token,
                    logPayloads,
                    0);
            }
            finally
            {
                cancel.Dispose();
            }
        }

        /// <summary>
        /// Length is measured on tag-free text. When the text fits, or the cap is negative, the
        /// original text keeps its tags; otherwise the tag-free text is cut.
        /// </summary>
        static string CapSpokenReply(string text, int spokenReplyMaxChars)
        {
            int max = AiPromptBuilder.ResolveSpokenReplyMaxChars(spokenReplyMaxChars);
            string plain = AiMarkdown.StripRichTextTags(text);
            if (max < 0 || string.IsNullOrEmpty(plain) || plain.Length <= max)
                return text;

            return CapPlain(plain, max);
        }

        /// <summary>
        /// Cuts to maxChars, then backs up to the last '.', '!' or '?' in the second half of the
        /// cut. Example: "Hi there. How are you?" with 12 gives head "Hi there. Ho"; the period at
        /// index 8 is found, so "Hi there." is returned. With no sentence end in that half, the
        /// hard cut is returned trimmed.
        /// </summary>
        static string CapPlain(string text, int maxChars)
        {
            string head = text.Substring(0, maxChars);
            int sentenceEnd = -1;
            for (int i = head.Length - 1; i >= maxChars / 2; i--)
            {
                char c = head[i];
                if (c == '.' || c == '!' || c == '?')
                {
                    sentenceEnd = i + 1;
                    break;
                }
            }

            return sentenceEnd > 0 ? head.Substring(0, sentenceEnd).TrimEnd() : head.TrimEnd();
        }

        /// <summary>
        /// Turns every run of whitespace, newlines included, into one space and trims the ends.
        /// </summary>
        static string CollapseWhitespace(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            return System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ").Trim();
        }
    }

    /// <summary>
    /// Result of CreateReply: the cleaned text, the clip and MP3 bytes from Speak, and the handoff
    /// target name or null.
    /// </summary>
    public sealed class AiSpokenReply
    {
        public AiSpokenReply(string text, AudioClip clip, byte[] mp3, string handoffTo = null)
        {
            Text = text;
            Clip = clip;
            Mp3 = mp3;
            HandoffTo = handoffTo;
        }

        public string Text { get; }
        public AudioClip Clip { get; }
        public byte[] Mp3 { get; }
        public string HandoffTo { get; }
    }
}
