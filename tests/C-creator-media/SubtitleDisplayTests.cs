/*
 * Feeds narration text to SubtitleDisplay and watches the RTL text object frame by frame. The
 * tests check how the text is cut into chunks, that the chunks show in order and clear near the
 * clip time, that the text clears early when the audio ends, and the reading time used when no
 * clip time is given.
 */
using System.Collections.Generic;
using RTLTMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: narration subtitles (SubtitleDisplay): the text is cut into sentences (long ones by
    // words, at most 50 characters), the clip's time is shared among them, and they show in turn.
    public class SubtitleDisplayTests : EngineRun
    {
        [Fact]
        public void SentencesShowInTurnOverTheClipThenClear()
        {
            var display = new GameObject("Subtitles").AddComponent<SubtitleDisplay>();
            display.textObj = new GameObject("Text").AddComponent<RTLTextMeshPro>();

            // "Dr.Vale" has no space after its dot, so the first sentence stays whole. The second
            // sentence is too long and is cut by words: "Then … you go" is 49 characters, and
            // adding " into" would make 54.
            display.PrepareForHighlighting("Ask Dr.Vale first. Then put on the gloves and the gown before you go into the isolation room!", 6f, 0f);
            Assert.Equal(new List<string>
            {
                "Ask Dr.Vale first.",
                "Then put on the gloves and the gown before you go",
                "into the isolation room!"
            }, display.textChunks);

            display.StartSequence();
            var shown = new List<string>();
            float clearedAt = -1f;
            // The loop records each new text as it appears and stops at the first empty text after
            // something was shown, or after 420 frames.
            for (int frame = 0; frame < 420 && clearedAt < 0; frame++)
            {
                EngineLoop.Run(1);
                string text = display.textObj.text;
                if (text == "" && shown.Count > 0) clearedAt = Time.time;
                else if (shown.Count == 0 || shown[shown.Count - 1] != text) shown.Add(text);
            }

            Assert.Equal(display.textChunks, shown);
            // Clearing is expected close to the 6 seconds given as clip time.
            Assert.InRange(clearedAt, 5.9f, 6.2f);
        }

        [Fact]
        public void TheTextClearsWhenTheClipEndsBeforeItsEstimatedTime()
        {
            var display = new GameObject("Subtitles").AddComponent<SubtitleDisplay>();
            display.textObj = new GameObject("Text").AddComponent<RTLTextMeshPro>();
            display.audioSource = display.gameObject.AddComponent<AudioSource>();
            // 3000 samples at 1000 Hz make a 3-second clip. That is shorter than the 4-second
            // estimate, so the text must already be empty after 300 frames.
            display.audioSource.clip = AudioClip.Create("Voice", 3000, 1, 1000, false);

            display.PrepareForHighlighting("Wash your hands first. Then dry them well.", 4f, 0f);
            display.audioSource.Play();
            display.StartSequence();
            EngineLoop.Run(60 * 5);

            Assert.Equal("", display.textObj.text);
        }

        [Fact]
        public void NoClipTimeGivesAReadingTimeOfTheWords()
        {
            var display = new GameObject("Subtitles").AddComponent<SubtitleDisplay>();
            display.textObj = new GameObject("Text").AddComponent<RTLTextMeshPro>();

            display.PrepareForHighlighting("one two three four five six seven eight nine ten", 0f, 0f);
            // 10 words at 2.5 a second.
            Assert.Equal(4f, display.clipTime);
            display.PrepareForHighlighting("Hi.", 0f, 0f);
            // One word at 2.5 words a second would be 0.4 seconds, but "Hi." gets 2 seconds.
            Assert.Equal(2f, display.clipTime);
        }
    }
}
