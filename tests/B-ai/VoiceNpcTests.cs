/*
 * Drives NPCConversationController with an NPC that has no assistant set. The NPC body carries a
 * Photon view, a voice view and a recorder beside its audio and animator. The panel gets its five
 * groups, its input, answer and transcript texts, the slide animator, the response content and a
 * highlighter. After StartConversation shows the input group, a typed question is sent on the
 * engine loop. The test then follows the loading, response and input groups, the panel texts and
 * the eventsOnResponse count through one full answer and then through an answer cut short by
 * EndConversation.
 */
using DorsaVel;
using Photon.Pun;
using Photon.Voice.PUN;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.B_ai
{
    // The tutor's question panel over a voice NPC: a typed question goes to the NPC, its answer is written into the panel
    // and spoken, and when the speech ends the panel asks for the next question; ending the conversation stops the speech
    // and no longer listens for its end.
    public class VoiceNpcTests : AiRun
    {
        /// <summary>
        /// Creates a child object under root with one component of type T, so each panel part has
        /// its own GameObject.
        /// </summary>
        static T Add<T>(GameObject root, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform);
            return go.AddComponent<T>();
        }

        [Fact]
        public void TypedQuestionIsAnsweredSpokenAndTheNextIsAskedFor()
        {
            var root = new GameObject("Tutor");
            // The root is kept inactive so the NPC and panel references are all set before the
            // components wake.
            root.SetActive(false);
            var body = new GameObject("NPC");
            body.transform.SetParent(root.transform);
            body.AddComponent<PhotonView>();
            body.AddComponent<PhotonVoiceView>();
            body.AddComponent<Recorder>();
            var npc = body.AddComponent<NPC>();
            npc.audio = body.AddComponent<AudioSource>();
            npc.animator = body.AddComponent<Animator>();
            Set(npc, "npcName", "Nurse Ada");
            // With OAI_Assistant.None, the answer the panel shows in this setup equals the
            // question typed.
            Set(npc, "assistant", NPC.OAI_Assistant.None);
            var panel = Add<NPCConversationController>(root, "Panel");
            panel.npc = npc;
            panel.userInputGroup = new GameObject("Input");
            panel.responseLoadingGroup = new GameObject("Loading");
            panel.responseGroup = new GameObject("Response");
            panel.responseEndedGroup = new GameObject("Ended");
            panel.lessonEndGroup = new GameObject("Lesson end");
            panel.userInputField = Add<TextMeshProUGUI>(root, "Question");
            panel.responseTextObj = Add<TextMeshProUGUI>(root, "Answer");
            panel.transcript_text = Add<TextMeshProUGUI>(root, "Transcript");
            panel.userUIAnim = Add<Animator>(root, "Slide");
            panel.responseContent = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            var highlighter = new GameObject("Highlighter");
            highlighter.transform.SetParent(root.transform);
            var highlighted = highlighter.AddComponent<RTLTMPro.RTLTextMeshPro>();
            panel.textHighlighter = highlighter.AddComponent<TextHighlighter_V2>();
            panel.textHighlighter.textObj = highlighted;
            int answered = 0;
            // answered counts eventsOnResponse; the test expects one count for each spoken answer
            // that runs to its end.
            panel.eventsOnResponse.AddListener(() => answered++);
            root.SetActive(true);
            EngineLoop.Run(1);

            panel.StartConversation();
            Assert.True(panel.userInputGroup.activeSelf);
            panel.userInputField.text = "Which patient goes first?";
            OnLoop(panel.StartUserInput);
            // The loading group shows straight after StartUserInput. Once the audio starts, the
            // response group shows the answer, the transcript has a line ending "Nurse
            // Ada</color>: " plus the text, and the input field is cleared.
            Assert.True(panel.responseLoadingGroup.activeSelf);
            Assert.True(Until(() => npc.audio.isPlaying));
            Assert.True(panel.responseGroup.activeSelf);
            Assert.Equal("Which patient goes first?", panel.responseTextObj.text);
            Assert.Contains("Nurse Ada</color>: Which patient goes first?", panel.transcript_text.text);
            Assert.Equal("", panel.userInputField.text);

            // When the speech ends, eventsOnResponse fires and the panel swaps the response group
            // for the input group.
            Assert.True(Until(() => answered == 1));
            Assert.True(panel.userInputGroup.activeSelf);
            Assert.False(panel.responseGroup.activeSelf);

            // Ended while the next answer is spoken: the speech stops and its end is no longer answered.
            panel.userInputField.text = "And then?";
            OnLoop(panel.StartUserInput);
            Assert.True(Until(() => npc.audio.isPlaying));
            // EndConversation stops the audio at once, and 120 more frames must not raise answered
            // above 1.
            panel.EndConversation();
            Assert.False(npc.audio.isPlaying);
            EngineLoop.Run(120);
            Assert.Equal(1, answered);
        }
    }
}
