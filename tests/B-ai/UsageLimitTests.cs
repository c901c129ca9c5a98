/*
 * Checks AiAvatar.SubmitPrompt in two setups, both with the AI kill switch turned off. In the
 * first, the usage file allows zero queries and the avatar has a transcript view with a line
 * template. That prompt must produce exactly one transcript line whose label holds the used-up
 * message passed through AiTranscriptLine.Highlight. In the second, the test writes no usage file
 * and gives the avatar no transcript, only an audio source; the prompt must be spoken, and the
 * avatar must accept prompts again afterwards.
 */
using System.Collections.Generic;
using BrabeMex.NewAI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.B_ai
{
    // The AI usage limit: a prompt to an AI character from an account whose AI time has run out is not answered; the
    // transcript says so, in the translation database's words for a user who is not signed in.
    public class UsageLimitTests : AiRun
    {
        [Fact]
        public void UsedUpAiTimeIsToldInTheTranscript()
        {
            // With queries at 0 the account has nothing left before the first prompt, so the
            // prompt is refused rather than answered.
            DataFile("ai/usage.json", "{ \"queries\": 0 }");
            NexusRemoteSettings.AIKillSwitch = false;
            var root = new GameObject("Scene");
            root.SetActive(false);
            // The translation handler supplies the message text; no account is created here, so
            // the expected words are those for a user who is not signed in.
            new GameObject("Translation").AddComponent<VXRLTranslationHandler>();
            var view = new GameObject("Transcript").AddComponent<AiTranscriptView>();
            view.transform.SetParent(root.transform);
            // The row is made a child of the view and set as its template; lines built from it are
            // collected in the view's lines list.
            var row = new GameObject("Line").AddComponent<AiTranscriptLine>();
            row.transform.SetParent(view.transform);
            Set(row, "label", row.gameObject.AddComponent<TextMeshProUGUI>());
            Set(view, "template", row);
            var avatar = new GameObject("Guide").AddComponent<AiAvatar>();
            avatar.transform.SetParent(root.transform);
            Set(avatar, "transcript", view);
            root.SetActive(true);

            OnLoop(() => avatar.SubmitPrompt("What is a cell?"));

            // The list is fetched once and polled, so the test expects the view to add to this
            // same list in place.
            var lines = Get<List<AiTranscriptLine>>(view, "lines");
            Assert.True(Until(() => lines.Count == 1));
            Assert.Equal(AiTranscriptLine.Highlight("The free AI demo time is used up. Sign in to keep talking."),
                Get<TMP_Text>(lines[0], "label").text);
        }

        [Fact]
        public void AScriptedPromptToACharacterWithoutASessionIsSpokenAndFreesItForTheNext()
        {
            NexusRemoteSettings.AIKillSwitch = false;
            var root = new GameObject("Scene");
            root.SetActive(false);
            new GameObject("Translation").AddComponent<VXRLTranslationHandler>();
            var avatar = new GameObject("Guide").AddComponent<AiAvatar>();
            avatar.transform.SetParent(root.transform);
            // The only wiring is an audio source, so the prompt's answer can be played as speech.
            Set(avatar, "audioSource", avatar.gameObject.AddComponent<AudioSource>());
            root.SetActive(true);

            OnLoop(() => avatar.SubmitPrompt("What is a cell?"));

            // Speech playing and then CanAcceptPrompt turning true show that the prompt was taken
            // and that the avatar was freed once it had finished.
            Assert.True(Until(() => avatar.IsPlayingSpeech));
            Assert.True(Until(() => avatar.CanAcceptPrompt));
        }
    }
}
