/*
 * Drives the lesson's question-and-answer UI around a networked AI conversation. The user speaks
 * through a microphone toggle or types into an input field, and the prompt is sent over Photon to
 * the conversation. The agent's thinking and speaking events decide which UI groups are shown.
 * Response text arrives either as streamed chunks, accumulated in a buffer and re-rendered with
 * bold formatting and highlighting, or as one full response, after which the buffer is cleared.
 * The user is added and the conversation's handlers hooked only once, on first microphone use or
 * send.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BRATAREL;
using RTLTMPro;

using DorsaVel;
using BrabeMex.AI;

namespace AIPlayer
{
    public class LessonConversationController : MonoBehaviour
    {
        #region Variables
        /// <summary>
        /// The conversation the user joins; skip and end call its Interrupt, and the microphone
        /// manager is pointed at it.
        /// </summary>
        public AIConversationManager conversationManager;
        /// <summary>
        /// Taken from the user's CurrentConversation the first time listeners are set, then kept.
        /// </summary>
        private AIConversationManager currentConversation;
        private BRATAREL.User user;

        [Header("User")]
        public string user_name = "User";

        [Header("Object")]
        public GameObject objectGroup;

        public RTLTextMeshPro responseTextObj;
        public RectTransform responseContent;
        public TextHighlighter_V2 textHighlighter;
        [Header("Groups")]
        public GameObject userInputGroup;
        public GameObject responseLoadingGroup;
        public GameObject responseGroup;
        public GameObject responseEndedGroup;
        public GameObject lessonEndGroup;
        public Animator userUIAnim;

        // conversation data
        public bool isConversation = true;
        private bool isConversationMuted = true;
        /// <summary>
        /// Flips on each transcript line, so lines are labeled user, agent, user and so on in
        /// arrival order, starting with the user.
        /// </summary>
        private bool isUserTranscriptEntry = true;

        [Header("Primary References")]
        private ExperienceAgent agent;
        public TranscriptHandler transcriptHandler;

        [Header("Text")]
        public SubtitleDisplay responseSubtitles;

        public Image subtitleImage;
        public NewVXRLInputField userInputField;

        [Header("Microphone")]
        [SerializeField] private Toggle microphoneToggle;

        // events
        [Header("Events")]
        public UnityEvent eventsOnResponse;

        // utility

        private bool queryRunning = false;
        /// <summary>
        /// Holds all chunks of the response being streamed; cleared on the full response and on
        /// response end.
        /// </summary>
        private StringBuilder streamingRawResponse = new StringBuilder();
        private bool userAddedToConversation = false;
        private bool responseSkipped = false;

        public static LessonConversationController Instance { get; private set; }

        /// <summary>
        /// Set when the user asks something; OnStartSpeaking shows the response group only while it
        /// is set.
        /// </summary>
        private bool inQuestionMode = false;
        #endregion Variables

        #region Initialization
        private bool agentEventsRegistered = false;
        private bool currentConversationListenersSet = false;

        /// <summary>
        /// Sets the static instance without checking for another one, and defers agent registration
        /// until AgentManager reports the agent.
        /// </summary>
        private void Start()
        {
            Instance = this;
            AgentManager.Instance.OnAgentCreated.AddListener(OnAgentCreated);
        }

        private void OnAgentCreated(ExperienceAgent arg0)
        {
            agent = arg0;
            RegisterAgentEvents();
        }

        private void OnEnable()
        {
            Debug.Log("LessonConversationController: OnEnable");
            // Changing the toggle calls ToggleMicrophone with its new value; the callbacks that
            // reset the toggle use SetIsOnWithoutNotify so this listener does not fire.
            microphoneToggle.onValueChanged.AddListener(ToggleMicrophone);
        }

        private void OnDisable()
        {
        }

        /// <summary>
        /// Every call, including the false calls from agent callbacks, first adds the user to the
        /// conversation if that has not happened. On activation, the local Photon player becomes
        /// the active speaker, the microphone is routed to this conversation and the listeners are
        /// hooked. Range mute is set to the opposite of the toggle, so off means muted.
        /// </summary>
        public void ToggleMicrophone(bool isMicrophoneActive)
        {
            if (!userAddedToConversation)
            {
                AddUserToConversation();
                userAddedToConversation = true;
            }

            if (isMicrophoneActive == true)
            {
                inQuestionMode = true;

                BRATAREL.AIConversationParticipant player = PlayerConversationParticipantManagerBase.GetPlayerParticipant(PhotonNetwork.LocalPlayer);

                BRATAREL.AIConversationManager.Instance.SetActiveSpeaker(player);

                LabsAIMicrophoneManager.Instance.SetConversation(conversationManager);

                SetCurrentConversationListeners();
            }

            // Pass the inverse to ToggleConversationRangeMute (mute when not active)
            LabsAIMicrophoneManager.Instance.ToggleConversationRangeMute(!isMicrophoneActive);
        }

        private void AddUserToConversation()
        {
            user = LabsAIConversationUser.Instance;
            Debug.Log("AddUserToConversation: user: " + user);
            conversationManager.AddUser(user);
        }

        /// <summary>
        /// Requires user to be set, which both callers ensure by adding the user first. The flag
        /// makes this run once, so agents that join the conversation later are not hooked.
        /// </summary>
        private void SetCurrentConversationListeners()
        {
            if (currentConversationListenersSet)
            {
                return;
            }

            currentConversation = user.CurrentConversation;
            currentConversation.onFullResponseGenerated += OnFullResponseGenerated;
            currentConversation.onResponseChunkGenerated += OnChunkGenerated;
            // The conversation's agents answer the question, so their thinking and speaking are the reply's.
            foreach (var answering in currentConversation.Agents)
            {
                answering.OnStartThinking.AddListener(OnStartThinking);
                answering.OnStopThinking.AddListener(OnStopThinking);
                answering.OnStopSpeaking.AddListener(OnStopSpeaking);
                answering.OnStartSpeaking.AddListener(OnStartSpeaking);
            }
            currentConversationListenersSet = true;
        }

        #endregion Initialization
        #region Interaction
        /// <summary>
        /// Hides input, plays the slide-out animation if one is assigned and interrupts any running
        /// response.
        /// </summary>
        public void EndConversation()
        {
            // End the current conversation and resets relevant UI elements.
            userInputGroup.SetActive(false);
            if (userUIAnim != null)
            {
                userUIAnim.SetTrigger("SlideOut");
            }
            if (conversationManager != null)
            {
                conversationManager.Interrupt();
            }
        }

        /// <summary>
        /// Interrupt stops the running response; OnResponseEnd resets the flag.
        /// </summary>
        public void OnSkipButton()
        {
            // Skip the current response
            responseSkipped = true;
            if(conversationManager != null)
            {
                conversationManager.Interrupt();
            }
        }

        public void StartUserInput()
        {
            // Starts the user input.
            SendUserInput(null, true);
        }

        public void StartUserInput(string input, bool usePrompt = true)
        {
            SendUserInput(input, usePrompt);
        }

        /// <summary>
        /// Enters question mode even if the request is then dropped. While the conversation is
        /// busy, new input is ignored rather than interrupting it. A null text reads and clears the
        /// input field, and an empty field sends nothing; an explicit empty string is still sent.
        /// </summary>
        private void SendUserInput(string text = null, bool usePrompt = true)
        {
            // Sends the user input to the AI.

            // Enter question mode:
            inQuestionMode = true;

            if ((conversationManager != null) && conversationManager.IsBusy)
            {
                //Don't interrupt conversation. Just ignore subsequent requests!
                return;
            }
            if (text == null)
            {
                if (!string.IsNullOrEmpty(userInputField.InputFieldText))
                {
                    text = userInputField.InputFieldText;
                    userInputField.ClearText();
                }
                else
                {
                    return;
                }
            }

            if (!userAddedToConversation)
            {
                AddUserToConversation();
                userAddedToConversation = true;
            }

            SetCurrentConversationListeners();
            // The prompt goes out through the conversation's networked interface, with the local
            // Photon player as sender.
            currentConversation.GetInterface.GetComponent<LabsAIConversationInterface>().SendPromptRequestNetworked(PhotonNetwork.LocalPlayer, text, false);
        }
        #endregion Interaction
        #region Callbacks

        //	real time callbacks
        private void OnChunkGenerated(string chunk, float clipLength)
        {
            // The whole buffer is reformatted on each chunk so that bold markers split across
            // chunks end up matched. For example, the chunk "**Hel" alone shows as "<b>Hel", and
            // after "lo** there" arrives the text becomes "<b>Hello</b> there".
            Debug.Log("RESPONSE: OnChunkGenerated: " + chunk);
            streamingRawResponse.Append(chunk);
            
            string rawText = streamingRawResponse.ToString();
            string displayText = FormatText(rawText);
            
            textHighlighter.UpdateStreamingText(rawText, displayText);
            // Forcing a canvas update before reading preferredHeight makes the height match the
            // text just set; 45 units are added to the content height.
            Canvas.ForceUpdateCanvases();
            
            if (responseContent != null && responseTextObj != null)
            {
                float newHeight = responseTextObj.preferredHeight + 45;
                responseContent.sizeDelta = new Vector2(responseContent.sizeDelta.x, newHeight);
            }

            textHighlighter.StartHighlightingChunk(chunk, clipLength);
        }

        //Callback when request has been processed and response is ready for display
        private void OnFullResponseGenerated(string fullResponse)
        {
            // Formats the full response like the streamed text and turns curly right single quotes
            // into straight apostrophes. Highlighting is prepared with both the raw and the
            // display text before the content is sized. Clearing the buffer lets the next response
            // start empty.
            Debug.Log("RESPONSE: OnFullResponseGenerated: " + fullResponse);
            // Set the response text and finalize highlighting.

            // Update display with response
            string displayText = FormatText(fullResponse);

            displayText = displayText.Replace("’", "'");

            responseGroup.SetActive(true);
            textHighlighter.PrepareForHighlighting(fullResponse, displayText, false);

            // Force layout update to get correct preferredHeight
            Canvas.ForceUpdateCanvases();

            if (responseContent != null && responseTextObj != null)
            {
                // Use preferredHeight instead of bounds.size.y for better accuracy
                float newHeight = responseTextObj.preferredHeight + 45;
                responseContent.sizeDelta = new Vector2(responseContent.sizeDelta.x, newHeight);
            }

            streamingRawResponse.Clear();
        }

        //Registers the agent's events with callbacks
        private void RegisterAgentEvents()
        {
            // Hooked to the agent reported by AgentManager; SetCurrentConversationListeners adds
            // the same handlers to the conversation's agents. Each new transcript message from the
            // agent's conversation interface is also forwarded here.
            agent.OnStartThinking.AddListener(OnStartThinking);
            agent.OnStopThinking.AddListener(OnStopThinking);
            agent.OnStopSpeaking.AddListener(OnStopSpeaking);
            agent.OnStartSpeaking.AddListener(OnStartSpeaking);
            agent.GetComponentInChildren<LabsAIConversationInterface>().conversationInterface.OnTranscriptNewMessage.AddListener(AddNewTranscriptLine);
        }

        private void AddNewTranscriptLine(string message)
        {
            transcriptHandler.AddToTranscript(message, isUserTranscriptEntry, false);
            isUserTranscriptEntry = !isUserTranscriptEntry;
        }

        private void OnStartSpeaking()
        {
            // Actions to execute when the agent starts speaking.
            if (inQuestionMode)
            {
                responseGroup.SetActive(true);
            }
        }

        /// <summary>
        /// Ends the response, turns the microphone off, which mutes range, and resets the toggle
        /// without firing its listener, leaving it usable for the next question.
        /// </summary>
        private void OnStopSpeaking()
        {
            // Actions to execute when the agent stops speaking.

            // Call OnResponseEnd to officially end this
            OnResponseEnd();
            ToggleMicrophone(false);

            microphoneToggle.SetIsOnWithoutNotify(false);
            microphoneToggle.interactable = true;
        }

        /// <summary>
        /// Shows the loading view and locks the microphone off so the user cannot speak while the
        /// answer is prepared; OnStopSpeaking makes the toggle usable again.
        /// </summary>
        private void OnStartThinking()
        {
            // Actions to execute when the agent starts thinking.
            queryRunning = true;

            userInputGroup.SetActive(false);
            responseLoadingGroup.SetActive(true);

            // Disable our microphone toggle & mute the microphone
            ToggleMicrophone(false);
            microphoneToggle.SetIsOnWithoutNotify(false);
            microphoneToggle.interactable = false;
            LabsAIMicrophoneManager.Instance.ToggleConversationRangeMute(true);
        }

        private void OnStopThinking()
        {
            // Actions to execute when the agent stops thinking.
            responseLoadingGroup.SetActive(false);
            queryRunning = false;
        }

        // Called to end the response (used for various purposes), including at the end of a query and a conversation
        public void OnResponseEnd()
        {
            // Handle the end of the response, resetting UI elements and processing post-response actions.
            responseGroup.SetActive(false);

            // Empty highlight text, a stopped sequence and a cleared buffer leave nothing of the
            // finished response for the next one; eventsOnResponse listeners run after this reset.
            if (textHighlighter != null)
            {
                textHighlighter.PrepareForHighlighting("", "");
                textHighlighter.StopSequence();
            }
            streamingRawResponse.Clear();

            // Invoke any events set to trigger on response
            eventsOnResponse.Invoke();
            responseSkipped = false;
        }

        #endregion Callbacks

        #region Misc
        /// <summary>
        /// Turns each "**" pair into TMP bold tags, alternating open and close: "a **b** c" becomes
        /// "a &lt;b&gt;b&lt;/b&gt; c". A single "*" is kept, and null or empty input is returned
        /// unchanged.
        /// </summary>
        private string FormatText(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            string result = "";
            bool isBold = false;

            for (int i = 0; i < input.Length; i++)
            {
                if (i + 1 < input.Length && input[i] == '*' && input[i + 1] == '*')
                {
                    result += isBold ? "</b>" : "<b>"; // Toggle between opening and closing tags
                    isBold = !isBold;
                    i++; // Skip next '*' character
                }
                else
                {
                    result += input[i];
                }
            }
            return result;
        }

        #endregion Misc

        /// <summary>
        /// Replaces the UI references at runtime; the transcript handler, subtitles, microphone
        /// toggle and response events are left as they are.
        /// </summary>
        public void SetControllerReferences(GameObject _userInputGroup, GameObject _responseLoadingGroup, GameObject _responseGroup, GameObject _responseEndedGroup, GameObject _lessonEndGroup, NewVXRLInputField _userInputField, RTLTextMeshPro _responseTextObj, Animator _userUIAnim, RectTransform _contentTransform, TextHighlighter_V2 _textHighlighter, GameObject _objectGroup)
        {
            userInputGroup = _userInputGroup;
            responseLoadingGroup = _responseLoadingGroup;
            responseGroup = _responseGroup;
            responseEndedGroup = _responseEndedGroup;
            lessonEndGroup = _lessonEndGroup;
            userInputField = _userInputField;
            responseTextObj = _responseTextObj;
            userUIAnim = _userUIAnim;
            responseContent = _contentTransform;
            textHighlighter = _textHighlighter;
            objectGroup = _objectGroup;
        }
    }
}
