/*
 * Builds an AiTranscriptView with row templates under a list and checks the rows it makes. Add
 * clones the avatar or user template for each non-blank line and prefixes the highlighted speaker
 * name. RemoveLast and Clear remove only clones, and a missing user template falls back to the
 * avatar row. A last test checks AiMarkdown's conversion of markdown marks into rich-text tags and
 * the stripping of those tags.
 */
using BrabeMex.NewAI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.B_ai
{
    // The AI avatars' captions: each spoken line is a new row under the speaker's name, in the user's row style when the
    // user spoke; the row templates stay hidden and are never removed; an avatar's markdown is styled for the captions.
    public class AiCaptionTests : AiRun
    {
        /// <summary>
        /// Creates a row template under the list and puts its label into the line's private label
        /// field; the label is also returned for tests that want it.
        /// </summary>
        static AiTranscriptLine Template(string name, Transform list, out TMP_Text label)
        {
            var go = new GameObject(name);
            go.transform.SetParent(list);
            label = go.AddComponent<TextMeshProUGUI>();
            var line = go.AddComponent<AiTranscriptLine>();
            Set(line, "label", label);
            return line;
        }

        [Fact]
        public void SpokenLinesBecomeRowsUnderTheSpeakersName()
        {
            var view = new GameObject("Captions");
            // The view stays inactive until both templates are set; activating it is what hides
            // the templates, which were created active.
            view.SetActive(false);
            var list = new GameObject("List").transform;
            var captions = view.AddComponent<AiTranscriptView>();
            var avatarRow = Template("Row", list, out _);
            var userRow = Template("UserRow", list, out _);
            Set(captions, "template", avatarRow);
            Set(captions, "userTemplate", userRow);
            view.SetActive(true);
            Assert.False(avatarRow.gameObject.activeSelf);
            Assert.False(userRow.gameObject.activeSelf);

            captions.Add("Ada", "Hello, what shall we talk about?", false);
            captions.Add("You", "The weather.", true);
            // A whitespace-only line makes no row, so three Add calls give two rows.
            captions.Add("Ada", "   ", false);
            EngineLoop.Run(1);

            // GetComponentsInChildren skips inactive objects by default, so only the two clones
            // are counted, while childCount also includes the two hidden templates.
            var rows = list.GetComponentsInChildren<TMP_Text>();
            Assert.Equal(2, rows.Length);
            Assert.Equal(4, list.childCount);
            Assert.Equal(AiTranscriptLine.Highlight("Ada:") + " Hello, what shall we talk about?", rows[0].text);
            Assert.Equal(AiTranscriptLine.Highlight("You:") + " The weather.", rows[1].text);
            // The user's line is cloned from the user template, so Unity names it UserRow(Clone).
            Assert.Equal("UserRow(Clone)", rows[1].gameObject.name);

            // There are three removals for two rows; the extra call leaves the templates, so two
            // children remain.
            captions.RemoveLast();
            captions.RemoveLast();
            captions.RemoveLast();
            EngineLoop.Run(1);
            Assert.Equal(2, list.childCount);
        }

        [Fact]
        public void WithoutAUserTemplateUserLinesTakeTheAvatarsRowAndAClearedListKeepsItsTemplate()
        {
            var list = new GameObject("List").transform;
            var view = new GameObject("Captions");
            view.SetActive(false);
            var captions = view.AddComponent<AiTranscriptView>();
            var avatarRow = Template("Row", list, out _);
            Set(captions, "template", avatarRow);
            view.SetActive(true);

            // With an empty speaker name the row holds only the text, with no highlighted prefix.
            captions.Add("", "Just the words.", true);
            EngineLoop.Run(1);
            // Child 0 is the template, so the first clone is at index 1.
            var row = list.GetChild(1);
            Assert.Equal("Row(Clone)", row.name);
            Assert.Equal("Just the words.", row.GetComponent<TMP_Text>().text);

            captions.Clear();
            EngineLoop.Run(1);
            // Clear removes the clone and keeps the template as the list's only child.
            Assert.Equal(1, list.childCount);
            Assert.Same(avatarRow.transform, list.GetChild(0));
        }
    
        [Fact]
        public void RepliesInMarkdownAreStyledForTheCaptionsAndSpokenWithoutTags()
        {
            string caption = AiMarkdown.ToTranscriptRichText("**Water** is H~2~O, ~~not~~ *wet* x^2^ ==here==");

            // Each mark becomes a tag: ** bold, ~ subscript, ~~ strikethrough, * italic, ^
            // superscript and == underline.
            Assert.Equal("<b>Water</b> is H<sub>2</sub>O, <s>not</s> <i>wet</i> x<sup>2</sup> <u>here</u>", caption);
            Assert.Equal("Water is H2O, not wet x2 here", AiMarkdown.StripRichTextTags(caption));
            // Null input gives an empty string rather than throwing.
            Assert.Equal("", AiMarkdown.ToTranscriptRichText(null));
        }
    }
}
