/*
 * Runs the player's side of an AI conversation scene, for either an in-person or a video-call
 * scenario, by switching UI groups, microphone state and input controls around each turn. Start
 * reads the scenario type and wires the button, input-field and microphone events.
 * ConversationInitialization then binds the agent, builds the conversation flow and offers to
 * resume a saved session. Typed or transcribed text goes through SendUserInput, which refreshes
 * the token, hands the text to the flow and checks remaining usage before unlocking input again.
 * Opening and closing statements are written to the transcript and played through the agent once
 * their audio-ready flags are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RTLTMPro;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using VXR.AI;

namespace AIPlayer
{
    /// <summary>
    /// Main interface for AI conversation system that handles both in-person and virtual call scenarios
    /// </summary>
    public class ConversationInterface : MonoBehaviour
    {
        #region Configuration
        /// <summary>
        /// The numeric value of each member is used as an index into startGroups, UIGroups and
        /// endGroups. Those lists must hold the in-person entry at index 0 and the virtual entry at
        /// index 1.
        /// </summary>
        public enum ScenarioType
        {
            InPerson,
            Virtual
        }
        #endregion

        #region Primary Interface References
        [Header("Primary Interface References")]
        private ExperienceAgent agent;
        public MicrophoneManagerBasic microphoneManager;
        public NewVXRLInputField userInputField;
        public TranscriptHandler transcriptHandler;
        #endregion

        #region Conversation Flow
        [Header("Conversation Flow")]
        private IConversationFlow currentFlow;
        #endregion

        #region UI Controls
        [Header("Controls")]
        private Button micIsOnButton;
        private Button micIsOffButton;
        [SerializeField] private GameObject micIsOnObj;
        [SerializeField] private GameObject micIsOffObj;
        [SerializeField] private RingVolumeIndicator ringVolumeIndicator;
        [SerializeField] private GameObject forceSendMicrophoneDataButtonObj;
        private Button forceSendMicrophoneDataButton;
        [SerializeField] private GameObject responseLoadingGroup;
        [SerializeField] private Button enterButton;
        [SerializeField] private Button skipButton;
        [SerializeField] private Button startInPersonButton;
        [SerializeField] private Button startVirtualButton;
        [SerializeField] private Button endVirtualButton;
        #endregion

        #region Shared Components
        [Header("Shared Groups")]
        public GameObject instructionsGroup;
        public GameObject defaultUIGroup;
        public List<GameObject> startGroups;
        public List<GameObject> UIGroups;
        public List<GameObject> endGroups;
        public GameObject transcriptFrame;
        #endregion

        #region Virtual-Only Components
        [Header("Virtual Only Groups")]
        public GameObject cameraGroup;
        #endregion

        #region Session Handling
        [Header("Session Handling")]
        public GameObject sessionGroup;
        public Button startNewSessionButton;
        public Button continueSessionButton;
        #endregion

        #region UI Text Controls
        [Header("Text Objects")]
        [SerializeField] private RTLTextMeshPro inPersonUIGroupTitleText;
        [SerializeField] private RTLTextMeshPro inPersonStartGroupTitleText;
        [SerializeField] private RTLTextMeshPro instructionsTextObj;
        #endregion

        #region Opening Statement
        [Header("Opening Statement")]
        public AudioClip openingStatementAudio;
        public string openingStatementText;
        [System.NonSerialized] public bool openingStatementAudioGenerationFinished = false;
        [System.NonSerialized] public bool openingStatementAudioGenerationAttempted = false;
        [System.NonSerialized] public string openingStatementAudioGenerationNote = null;
        #endregion

        #region Closing Statement
        [Header("Closing Statement")]
        public AudioClip closingStatementAudio;
        public string closingStatementText;
        [System.NonSerialized] public bool closingStatementAudioGenerationFinished = false;
        [System.NonSerialized] public bool closingStatementAudioGenerationAttempted = false;
        [System.NonSerialized] public string closingStatementAudioGenerationNote = null;
        #endregion

        #region State Flags
        /// <summary>
        /// Records whether the user turned the microphone on. ActivateInputInteractions restarts
        /// recording on each unlock only while this is true.
        /// </summary>
        public bool userEnabledMic = false;
        public ScenarioType currentScenarioType;
        [Header("Other")]
        private string scenarioTitleText = "";
        /// <summary>
        /// Starts true and is reassigned after each handled turn. Once it is false, SendUserInput
        /// rejects every later call, and its finally block no longer re-enables input.
        /// </summary>
        private bool hasRemainingUsage = true;
        /// <summary>
        /// Uniform scale applied to the transcript frame for in-person scenarios only; virtual
        /// scenarios keep the frame's existing scale.
        /// </summary>
        private float transcriptFrameScaleForInPerson = 1.2f;
        #endregion

        #region Screen Configuration
        public GameObject screenBezel;
        #endregion

        #region Lifecycle Methods
        /// <summary>
        /// Set in Awake by the first instance that wakes; every later instance removes itself.
        /// </summary>
        public static ConversationInterface Instance { get; private set; }

        /// <summary>
        /// A later instance destroys only its own component, not its GameObject, so the other
        /// components on that object remain.
        /// </summary>
        private void Awake()
        {
            // Singleton pattern
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }
            Instance = this;
        }

        /// <summary>
        /// The button lookups come first because RegisterEvents and ActivateInputInteractions use
        /// them. The scenario type must be known before RegisterEvents, which adds the end-call
        /// listener only for virtual scenarios. Input then starts locked until a conversation
        /// begins or a session is continued.
        /// </summary>
        void Start()
        {
            micIsOnButton = micIsOnObj.GetComponent<Button>();
            micIsOffButton = micIsOffObj.GetComponent<Button>();
            CheckAndSetScenarioType();
            RegisterEvents();
            ActivateInputInteractions(false);
            
            if (currentScenarioType == ScenarioType.Virtual)
            {
                ExtraVirtualSetup();
            }
        }

        private void OnDestroy()
        {
            // A duplicate removed in Awake never ran Start, so it registered nothing. The agent
            // listener is removed only if ConversationInitialization set the agent.
            if (Instance != this)
            {
                return;
            }
            UnregisterEvents();
        }
        #endregion

        #region Initialization Methods
        /// <summary>
        /// Reads currentScenarioType, which Start sets, for the transcript scale and the start
        /// group shown, so it assumes Start has already run. The flow is created before
        /// HandlePreviousSession because continuing a session calls into the flow.
        /// </summary>
        public void ConversationInitialization()
        {
            InitializeAgent();
            SetTranscriptScale();
            InitializeConversationFlow();
            HandlePreviousSession();
        }

        private void InitializeAgent()
        {
            // Always binds the first agent in the list. Its speech-start event hides the loading
            // indicator, and UnregisterEvents removes this listener only when this field was set.
            agent = AgentManager.Instance.Agents[0];
            agent.OnStartSpeaking.AddListener(OnAgentSpeechStart);
        }

        private void InitializeConversationFlow()
        {
            string template = ConversationDeserializer.Instance.GetTemplate();
            // The factory adds the flow as a component on this GameObject. Initialize hands the
            // flow this interface so it can write to the transcript and play statements.
            currentFlow = ConversationFlowFactory.CreateFlow(template, this.gameObject);
            currentFlow.Initialize(this);
        }

        private void HandlePreviousSession()
        {
            // The start group is shown in both cases. When saved data exists, the session choice
            // is also shown, and each choice handler removes both listeners so a repeat call does
            // not stack them.
            ActivateStartGroup();
            
            // Show the session choice UI only when there is a saved previous session
            bool hasPrev = ExperienceSessionManager.Instance.HasSavedExperienceData;
            if (hasPrev)
            {
                sessionGroup.SetActive(true);
                startNewSessionButton.onClick.AddListener(StartNewSession);
                continueSessionButton.onClick.AddListener(ContinueSession);
            }
        }
        /// <summary>
        /// Leaves the start group visible, so the user then begins a fresh conversation through the
        /// start buttons. The listeners are removed before the await, so a second click during
        /// deletion does nothing.
        /// </summary>
        private async void StartNewSession()
        {
            sessionGroup.SetActive(false);
            startNewSessionButton.onClick.RemoveListener(StartNewSession);
            continueSessionButton.onClick.RemoveListener(ContinueSession);

            // Discard the saved session data
            await ExperienceSessionManager.Instance.DeleteSavedExperienceData();
        }

        private void ContinueSession()
        {
            JObject previousData = ExperienceSessionManager.Instance.PreviousExperienceData;
            // Restore the API threading pointer if present
            string restoredResponseId = previousData?["last_response_id"]?.ToString();
            // The null-conditional chain yields null when there is no saved data or no
            // last_response_id key, and that null is passed on as it is.
            InterviewAIClient.Instance.RestoreConversationThreading(restoredResponseId);
            
            // Replay stored transcript and let the active flow react
            transcriptHandler.LoadTranscriptFromSessionData(previousData, true);
            // The transcript is replayed before the flow is told about the restore and before the
            // UI switches over.
            currentFlow.OnConversationRestored(ExperienceSessionManager.Instance.PreviousExperienceData);

            // Switches to the conversation UI as EnterConversation does, but without
            // ConversationStart. For a resumed session the opening statement is therefore not
            // replayed, and input is unlocked at once.
            DeactivateStartGroup();
            ActivateConversationGroup();
            ActivateInputInteractions(true);
            sessionGroup.SetActive(false);
            startNewSessionButton.onClick.RemoveListener(StartNewSession);
            continueSessionButton.onClick.RemoveListener(ContinueSession);
        }
        #endregion

        #region Conversation Control Methods
        public void EnterConversation()
        {
            DeactivateStartGroup();
            ActivateConversationGroup();
            // Runs as a coroutine so the flow can wait on audio across frames before input is
            // unlocked.
            StartCoroutine(ConversationStart());
        }

        public IEnumerator ConversationStart()
        {
            // Let the current flow handle conversation start
            yield return StartCoroutine(currentFlow.OnConversationStart());
            // Input is unlocked only after the flow's start coroutine finishes, for example after
            // the general flow has played the whole opening statement.
            ActivateInputInteractions(true);
        }

        /// <summary>
        /// Plays the opening statement: adds text to transcript, then plays audio (or clip).
        /// </summary>
        public IEnumerator PlayOpeningStatement()
        {
            // Add to transcript, then wait until the audio is ready
            if (!string.IsNullOrEmpty(openingStatementText))
            {
                transcriptHandler.AddToTranscript(TextFormatter.FormatText(openingStatementText), false, true);
                // This class never sets openingStatementAudioGenerationFinished itself, so the
                // coroutine waits here until another component sets it to true.
                yield return new WaitUntil(() => openingStatementAudioGenerationFinished);
            }
            // Without opening text the wait is skipped, and any assigned clip is played directly.
            yield return StartCoroutine(PlayOpeningStatementAudio());
        }
        #endregion

        #region User Input Handling
        /// <summary>
        /// The two guards return before input is locked, so a rejected call leaves the controls as
        /// they were. The finally block runs on every exit from the try, including the early
        /// returns and the catch. It re-enables input whenever usage remains and the agent is idle.
        /// </summary>
        public async void SendUserInput(string text)
        {
            if (!hasRemainingUsage)
            {
                Debug.LogError("SendUserInput called with no remaining usage");
                return;
            }
            if (AgentManager.Instance.IsBusy)
            {
                Debug.LogError("SendUserInput called with agent is busy");
                return;
            }

            // Prevent input and show loading indicator
            ActivateInputInteractions(false);
            responseLoadingGroup.SetActive(true);

            try
            {
                // If normalization leaves nothing, the typed field text is used instead, without
                // normalizing it, and the field is cleared. For example, a call with "" while the
                // field holds "hello" sends "hello".
                text = TextUtility.NormalizeText(text);

                // Handle empty input by falling back to the input field text
                if (string.IsNullOrEmpty(text))
                {
                    if (!string.IsNullOrEmpty(userInputField.InputFieldText))
                    {
                        text = userInputField.InputFieldText;
                        userInputField.ClearText();
                    }
                    else
                    {
                        // Returning here still passes through finally, which unlocks input again
                        // because usage remains.
                        return; // nothing to send
                    }
                }

                // Show user text in transcript
                transcriptHandler.AddToTranscript(TextFormatter.FormatText(text), true, true);

                // Ensure the session token is valid
                bool tokenOk = await RestUtility.RefreshQueryToken();
                // The token is refreshed after the user's text is already in the transcript. A
                // failure therefore shows that text followed by the apology message.
                if (!tokenOk)
                {
                    RecoverConversationFromError("Sorry — I couldn’t start your request right now. Please try again.");
                    return;
                }

                // Let the flow decide what to do with the user text
                bool handled = await currentFlow.HandleUserInput(text);
                // The shown general flow returns false, rather than throwing, when it gets no
                // response text or its request fails.
                if (!handled)
                {
                    RecoverConversationFromError("Sorry — I hit an error getting a response. Please try again.");
                    return;
                }

                // Ask for usage afterwards
                hasRemainingUsage = await RestUtility.CheckHasRemainingUsage();
                // Usage is checked only after a successful turn. A false result makes finally skip
                // re-enabling input, so the controls stay locked behind the usage-limit message.
                if (!hasRemainingUsage)
                {
                    HandleUsageLimitExceeded();
                    return;
                }

                // Enable input for next turn
                ActivateInputInteractions(true);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[ConversationInterface] SendUserInput failed: {e.Message}\n{e}");
                RecoverConversationFromError("Sorry — something went wrong contacting the server. Please try again.");
                return;
            }
            finally
            {
                // RecoverConversationFromError clears the agent's busy flag. After an error path
                // this check therefore passes, and input is unlocked for a retry.
                if (hasRemainingUsage)
                {
                    // Only re-enable interactions here if the agent isn't mid-response
                    if (AgentManager.Instance == null || !AgentManager.Instance.IsBusy)
                    {
                        ActivateInputInteractions(true);
                    }
                }
            }
        }

        /// <summary>
        /// Wired to the skip button and also used for empty transcriptions. It cancels streaming
        /// and unlocks input, which also restarts recording if the user has enabled the microphone.
        /// </summary>
        public void StopResponse()
        {
            skipButton.gameObject.SetActive(false);

            AgentManager.Instance.StopStreamingResponse();
            ActivateInputInteractions(true);
        }
        #endregion

        #region UI Interaction Handlers
        /// <summary>
        /// Keeps the enter button clickable only while the field holds at least one character.
        /// </summary>
        private void OnUserInputFieldChanged(string input)
        {
            if (input.Length > 0)
            {
                enterButton.interactable = true;
            }
            else
            {
                enterButton.interactable = false;
            }
        }

        /// <summary>
        /// Applies the same lock state to the text field and both mic buttons. The enter button
        /// additionally needs non-empty field text. When unlocking with the mic enabled, recording
        /// restarts; otherwise any recording in progress is stopped without processing its data.
        /// </summary>
        private void ActivateInputInteractions(bool activate)
        {
            userInputField.enabled = activate;
            micIsOnButton.interactable = activate;
            micIsOffButton.interactable = activate;
            enterButton.interactable = activate && !string.IsNullOrEmpty(userInputField.InputFieldText);

            if (activate && userEnabledMic)
            {
                ringVolumeIndicator.OnRecordingStart();
                microphoneManager.StartRecording();
            }
            else
            {
                ringVolumeIndicator.OnRecordingStop();
                if (microphoneManager != null && microphoneManager.IsRecording)
                {
                    microphoneManager.StopRecording(false);
                }
            }
        }
        
        /// <summary>
        /// Every step is null-guarded and the whole body sits inside try, so recovery does not
        /// throw back into SendUserInput. A failure is only logged.
        /// </summary>
        private void RecoverConversationFromError(string userFacingMessage)
        {
            try
            {
                // Stop any in-flight generation
                if (AgentManager.Instance != null)
                {
                    AgentManager.Instance.StopStreamingResponse();
                    // Clearing the busy flag lets the finally block in SendUserInput, and later
                    // calls to it, proceed.
                    AgentManager.Instance.SetBusy(false);
                }

                if (agent != null)
                {
                    agent.StopResponse();
                }

                // Hide any UI that assumes playback is happening
                if (skipButton != null)
                    skipButton.gameObject.SetActive(false);

                if (ringVolumeIndicator != null)
                    ringVolumeIndicator.OnRecordingStop();

                if (microphoneManager != null && microphoneManager.IsRecording)
                    microphoneManager.StopRecording(false);

                // Surface a friendly message in the transcript
                if (!string.IsNullOrEmpty(userFacingMessage) && transcriptHandler != null)
                {
                    transcriptHandler.AddToTranscript(TextFormatter.FormatText(userFacingMessage), false, true);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[ConversationInterface] RecoverConversationFromError failed: {e.Message}\n{e}");
            }
        }

        public void AddAgentTextToTranscript(string text)
        {
            transcriptHandler.AddToTranscript(TextFormatter.FormatText(text), false, true);
        }

        public void SetSkipButtonActive(bool active)
        {
            skipButton.gameObject.SetActive(active);
        }

        /// <summary>
        /// The button shown while the mic is on turns it off. It clears userEnabledMic, swaps the
        /// icons, stops any recording without processing and hides the force-send button.
        /// </summary>
        private void OnMicIsOnButtonClicked()
        {
            userEnabledMic = false;
            micIsOnObj.SetActive(false);
            micIsOffObj.SetActive(true);
            ringVolumeIndicator.OnRecordingStop();
            if (microphoneManager.IsRecording)
            {
                microphoneManager.StopRecording(processData: false);
            }
                
            SetForceSendMicrophoneDataButtonActive(false);
        }

        private void OnMicIsOffButtonClicked()
        {
            userEnabledMic = true;
            micIsOnObj.SetActive(true);
            micIsOffObj.SetActive(false);
            ringVolumeIndicator.OnRecordingStart();
            // Recording starts now only if both the agent and the microphone are idle. Otherwise
            // the next ActivateInputInteractions(true) starts it, because userEnabledMic is
            // already true.
            if (!AgentManager.Instance.IsBusy && microphoneManager.CurrentState == MicrophoneManagerBasic.RecordingState.Idle)
            {
                microphoneManager.StartRecording();
            }
        }

        private void OnRecordingReady(string transcribedText)
        {
            Debug.Log($"OnRecordingReady called with transcribedText: {transcribedText}");

            // An empty transcription ends the turn without sending anything: StopResponse unlocks
            // input, and the text field is cleared.
            if (string.IsNullOrEmpty(transcribedText))
            {
                StopResponse();

                ActivateInputInteractions(true);
                userInputField.ClearText();
            }
            else
            {
                // Input is locked before SendUserInput runs, so the controls stay disabled while
                // the transcribed text is sent.
                ActivateInputInteractions(false);
                enterButton.interactable = false;
                SendUserInput(transcribedText);
            }
        }

        public void ForceSendMicrophoneData()
        {
            SetForceSendMicrophoneDataButtonActive(false);
            enterButton.interactable = false;
            // Unlike the other StopRecording calls in this class, this one asks for the captured
            // audio to be processed.
            microphoneManager.StopRecording(processData: true);
        }

        /// <summary>
        /// The force-send button is visible only between the microphone's speech-start and
        /// speech-end events.
        /// </summary>
        private void OnSpeechStart()
        {
            SetForceSendMicrophoneDataButtonActive(true);
        }

        private void OnSpeechEnd()
        {
            SetForceSendMicrophoneDataButtonActive(false);
        }

        public void SetForceSendMicrophoneDataButtonActive(bool active)
        {
            // The force-send object is optional, so every use of it checks for a missing object
            // first.
            if(forceSendMicrophoneDataButtonObj == null)
            {
                return;
            }
            forceSendMicrophoneDataButtonObj.SetActive(active);
        }

        private void OnSpeechProcessing()
        {
            // Shown while captured speech is being processed, and hidden again by
            // OnAgentSpeechStart once the agent begins speaking.
            responseLoadingGroup.SetActive(true);
        }

        #endregion

        #region Statement Handling
        private IEnumerator PlayOpeningStatementAudio()
        {
            // Returns early only when both the text and the clip are missing.
            if (string.IsNullOrEmpty(openingStatementText) && openingStatementAudio == null)
                yield break;

            agent.PlayMainResponseAudioAsync(openingStatementAudio);
            // Checks each frame until the agent reports that it has stopped playing.
            yield return new WaitUntil(() => !agent.IsPlaying());
        }

        /// <summary>
        /// Called when the agent starts speaking - deactivates loading indicator
        /// </summary>
        private void OnAgentSpeechStart()
        {
            responseLoadingGroup.SetActive(false);
        }
        #endregion

        #region Closing Statement Handling
        
        /// <summary>
        /// Plays the closing statement audio and text
        /// </summary>
        public IEnumerator PlayClosingStatement()
        {
            // Uses the same condition as HasClosingStatement, so callers can check first and skip
            // this coroutine entirely.
            if (string.IsNullOrEmpty(closingStatementText) && closingStatementAudio == null)
                yield break;
            
            // Add to transcript and wait for TTS
            if (!string.IsNullOrEmpty(closingStatementText))
            {
                transcriptHandler.AddToTranscript(TextFormatter.FormatText(closingStatementText), false, true);
                // This class never sets closingStatementAudioGenerationFinished, so the coroutine
                // waits here until another component sets it to true.
                yield return new WaitUntil(() => closingStatementAudioGenerationFinished);
            }
            
            // Play audio
            yield return StartCoroutine(PlayClosingStatementAudio());
        }
        
        private IEnumerator PlayClosingStatementAudio()
        {
            if (string.IsNullOrEmpty(closingStatementText) && closingStatementAudio == null)
                yield break;

            agent.PlayMainResponseAudioAsync(closingStatementAudio);
            yield return new WaitUntil(() => !agent.IsPlaying());
        }
        
        /// <summary>
        /// Gets whether a closing statement should be played
        /// </summary>
        public bool HasClosingStatement()
        {
            // True when either closing text or a closing clip is present; either one is enough for
            // PlayClosingStatement to run.
            return !string.IsNullOrEmpty(closingStatementText) || closingStatementAudio != null;
        }
        #endregion
        #region Usage Handling
        /// <summary>
        /// Shows the message and locks input. It does not change hasRemainingUsage itself, so a
        /// later unlock elsewhere would re-enable the controls.
        /// </summary>
        public void HandleUsageLimitExceeded()
        {
            UsageLimitMessageDisplay.Instance.ShowUsageLimitMessage();
            ActivateInputInteractions(false);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The force-send Button is looked up and cached here, and UnregisterEvents relies on that
        /// cached value under the same null check. Both start buttons lead to EnterConversation;
        /// the start group for the current scenario decides which one the user sees.
        /// </summary>
        private void RegisterEvents()
        {
            if (forceSendMicrophoneDataButtonObj != null)
            {
                forceSendMicrophoneDataButton = forceSendMicrophoneDataButtonObj.GetComponent<Button>();
                forceSendMicrophoneDataButton.onClick.AddListener(ForceSendMicrophoneData);
            }
            microphoneManager.OnSpeechStart.AddListener(OnSpeechStart);
            microphoneManager.OnSpeechEnd.AddListener(OnSpeechEnd);
            microphoneManager.OnSpeechProcessing.AddListener(OnSpeechProcessing);
            microphoneManager.OnRecordingReady.AddListener(OnRecordingReady);
            userInputField.onValueChanged.AddListener(OnUserInputFieldChanged);
            micIsOnButton.onClick.AddListener(OnMicIsOnButtonClicked);
            micIsOffButton.onClick.AddListener(OnMicIsOffButtonClicked);
            skipButton.onClick.AddListener(StopResponse);
            startInPersonButton.onClick.AddListener(EnterConversation);
            startVirtualButton.onClick.AddListener(EnterConversation);

            if(currentScenarioType == ScenarioType.Virtual && endVirtualButton != null)
            {
                endVirtualButton.onClick.AddListener(EndCall);
            }
        }

        /// <summary>
        /// Mirrors RegisterEvents. The agent listener was added in InitializeAgent, not here, so it
        /// is removed only when an agent was bound.
        /// </summary>
        private void UnregisterEvents()
        {
            if (agent != null)
            {
                agent.OnStartSpeaking.RemoveListener(OnAgentSpeechStart);
            }

            if (forceSendMicrophoneDataButtonObj != null)
            {
                forceSendMicrophoneDataButton.onClick.RemoveListener(ForceSendMicrophoneData);
            }
            microphoneManager.OnSpeechStart.RemoveListener(OnSpeechStart);
            microphoneManager.OnSpeechEnd.RemoveListener(OnSpeechEnd);
            microphoneManager.OnSpeechProcessing.RemoveListener(OnSpeechProcessing);
            microphoneManager.OnRecordingReady.RemoveListener(OnRecordingReady);
            userInputField.onValueChanged.RemoveListener(OnUserInputFieldChanged);
            micIsOnButton.onClick.RemoveListener(OnMicIsOnButtonClicked);
            micIsOffButton.onClick.RemoveListener(OnMicIsOffButtonClicked);
            skipButton.onClick.RemoveListener(StopResponse);
            startInPersonButton.onClick.RemoveListener(EnterConversation);
            startVirtualButton.onClick.RemoveListener(EnterConversation);

            if (currentScenarioType == ScenarioType.Virtual && endVirtualButton != null)
            {
                endVirtualButton.onClick.RemoveListener(EndCall);
            }
        }

        #endregion

        #region UI Management
        /// <summary>
        /// Only stores the title. It appears in the in-person title texts the next time
        /// ActivateStartGroup runs.
        /// </summary>
        public void SetConversationTitle(string title)
        {
            scenarioTitleText = title;
        }
        public void SetInstructionsText(string text)
        {
            instructionsTextObj.text = text;
        }
        #endregion

        #region UI Group Management
        /// <summary>
        /// Virtual scenarios also show the camera group, while in-person scenarios copy the stored
        /// title into both title texts. The start group at the scenario's index is then shown.
        /// </summary>
        private void ActivateStartGroup()
        {
            if (currentScenarioType == ScenarioType.Virtual)
            {
                cameraGroup.SetActive(true);
            }
            else
            {
                inPersonStartGroupTitleText.text = scenarioTitleText;
                inPersonUIGroupTitleText.text = scenarioTitleText;
            }
            startGroups[(int)currentScenarioType].SetActive(true);
        }

        private void DeactivateStartGroup()
        {
            startGroups[(int)currentScenarioType].SetActive(false);
        }

        private void ActivateConversationGroup()
        {
            defaultUIGroup.SetActive(true);
            // defaultUIGroup is shared by both scenarios, while the second group is chosen by
            // scenario index.
            UIGroups[(int)currentScenarioType].SetActive(true);
        }

        /// <summary>
        /// Registered only for virtual scenarios, so it shows endGroups[1], the entry at the
        /// virtual index.
        /// </summary>
        private void EndCall()
        {
            ActivateInputInteractions(false);
            microphoneManager.StopRecording(false);
            skipButton.gameObject.SetActive(false);
            AgentManager.Instance.StopStreamingResponse();
            endGroups[1].SetActive(true);
        }

        public void EndInPerson()
        {
            ActivateInputInteractions(false);
            // Calling the mic-on click handler clears userEnabledMic and resets the mic icons, so
            // no later unlock restarts recording.
            OnMicIsOnButtonClicked();
            microphoneManager.StopRecording(false);
            skipButton.gameObject.SetActive(false);
            AgentManager.Instance.StopStreamingResponse();
            endGroups[0].SetActive(true);
        }
        #endregion

        #region Scenario Management
        private void SetScenarioType(ScenarioType scenarioType)
        {
            currentScenarioType = scenarioType;
        }

        private void CheckAndSetScenarioType()
        {
            // The scenario is virtual only when the deserialized conversation is marked as a video
            // call; every other case is treated as in-person.
            if (ConversationDeserializer.Instance.isVideoCall)
            {
                SetScenarioType(ScenarioType.Virtual);
            }
            else
            {
                SetScenarioType(ScenarioType.InPerson);
            }
            Debug.Log($"Scenario Type set to: {currentScenarioType}");
        }
        #endregion

        #region UI Setup Methods
        private void SetTranscriptScale()
        {
            if (currentScenarioType == ScenarioType.InPerson)
            {
                // With the value 1.2, the frame is scaled to 1.2 on every axis, replacing rather
                // than multiplying its previous scale.
                transcriptFrame.transform.localScale = new Vector3(transcriptFrameScaleForInPerson, transcriptFrameScaleForInPerson, transcriptFrameScaleForInPerson);
            }
        }

        /// <summary>
        /// Shows the end group for the current scenario. Unlike EndCall and EndInPerson, it does
        /// not stop recording, streaming or input.
        /// </summary>
        public void EndConversation()
        {
            endGroups[(int)currentScenarioType].SetActive(true);
        }

        public void OnRestartExperienceButtonClicked()
        {
            ExperienceDeserializer.Instance.RestartExperience();
        }

        public void OnCatalogButtonClicked()
        {
            ExperienceDeserializer.Instance.ReturnToCatalog();
        }

        private void ExtraVirtualSetup()
        {
            // The screen bezel is switched on only here, so it appears only for virtual scenarios.
            screenBezel.SetActive(true);
        }
        #endregion
    }
}
