/*
 * Runs the lesson chat panel: it takes typed or transcribed user input, sends it to the shared
 * AgentManager, plays the spoken reply in chunks with highlighted subtitles, and switches the
 * buttons between idle, recording and responding states. Two counters keep overlapping async work
 * apart: inputSequenceVersion lets a stop or a newer send make an in-flight SendUserInput quit
 * after its next await, and subtitleSequenceVersion makes pending subtitle coroutines exit. Awake
 * sets the singleton, Start registers the UI and microphone listeners, and OnDestroy removes them.
 * LateUpdate shows the subtitle background only while highlighted subtitle text is non-blank.
 */
using System.Collections;
using System.Threading.Tasks;
using NaughtyAttributes;
using TMPro;
using Unity.Profiling;
using Unity.Profiling.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AIPlayer
{
    public class LessonInterface : MonoBehaviour
    {
        [Header("Primary References")]
        public ExperienceAgent agent;

        public MicrophoneManagerBasic microphoneManager;
        public TranscriptHandler transcriptHandler;

        [Header("Text")]
        public SubtitleDisplay responseSubtitles;
        public Image subtitleImage;
        public NewVXRLInputField userInputField;

        [Header("Events")]
        public UnityEvent OnUserInputSent;

        public UnityEvent OnAgentResponseReceived;
        public UnityEvent OnAgentResponseEnded;

        [Header("Buttons")]
        [SerializeField] private Button enterButton;
        [SerializeField] private Button microphoneButton;
        [SerializeField] private Button stopButton;
        [SerializeField] private GameObject loadingIcon;
        [SerializeField] private Button resumeLessonButton;
        [SerializeField] private Button skipResponseButton;
        [SerializeField] private Button restartLessonButton;

        /// <summary>
        /// Increased when a reply starts playing and again whenever subtitles are cleared; each
        /// subtitle coroutine keeps the value it was started with and exits once this moves on, so
        /// chunks from an older reply never start highlighting.
        /// </summary>
        private int subtitleSequenceVersion;
        /// <summary>
        /// Increased by every send and by StopResponse; SendUserInput keeps its own copy and
        /// compares it after each await.
        /// </summary>
        private int inputSequenceVersion;
        /// <summary>
        /// Decides whether the idle state shows the resume button (false) or the restart button
        /// (true).
        /// </summary>
        private bool lessonHasEnded;
        /// <summary>
        /// Set once a chunk's highlighting has started; until then LateUpdate leaves the subtitle
        /// image alone.
        /// </summary>
        private bool isResponseSubtitleActive;

        public static LessonInterface Instance { get; private set; }

        private void Awake()
        {
            // A second copy removes only this component, and the first instance stays registered.
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }

            Instance = this;
            
            
        }


        private void Start()
        {
            RegisterEvents();

            HideSubtitles();


            

        }
        
        private void LateUpdate()
        {
            UpdateResponseSubtitleVisibility();
        }

        private void OnDestroy()
        {
            UnregisterEvents();
        }

       
        /// <summary>
        /// The listener removes itself on the first call, so only the first agent created after
        /// Start is stored here.
        /// </summary>
        private void OnAgentCreated(ExperienceAgent _agent)
        {
            AgentManager.Instance.OnAgentCreated.RemoveListener(OnAgentCreated);
            this.agent = _agent;
        }



        /// <summary>
        /// Callers cannot await this; progress is reported through the UnityEvents and the button
        /// states instead.
        /// </summary>
        public async void SendUserInput(string text)
        {
            // If there's no remaining usage, don't do anything
            if (!hasRemainingUsage)
            {
                return;
            }

            // If we're already waiting for a response, stop it
            if (IsAgentBusy())
            {
                // StopResponse increases inputSequenceVersion, so any earlier send still awaiting
                // returns at its next version check.
                StopResponse();

                // Give the agent a moment to settle (and momentarily tolerate re-entrant sends)
                await WaitForAgentToBeFreeAsync(5f);
            }

            // Taken after the wait, so this call holds the newest version even if the wait ran
            // into another send.
            int mySequenceVersion = ++inputSequenceVersion;

            // Show stop button
            ActivateInputInteractions(false);

            UpdateActionButtonVisibility(true);

            // Trigger any OnUserInput events
            OnUserInputSent?.Invoke();

            // If no text, check if user typed something
            if (string.IsNullOrEmpty(text))
            {
                // With no argument text, the typed text is used and then cleared so it is not sent
                // twice. If both are empty, OnUserInputSent has already fired, so the controls are
                // restored and OnAgentResponseEnded is raised to match it.
                if (!string.IsNullOrEmpty(userInputField.InputFieldText))
                {
                    // If user typed, use that text
                    text = userInputField.InputFieldText;
                    userInputField.ClearText();
                }
                else
                {
                    ActivateInputInteractions(true);
                    UpdateActionButtonVisibility(false);

                    // No text, exit
                    OnAgentResponseEnded?.Invoke();
                    return;
                }
            }

            // The user's line goes into the transcript before any network call, flagged true, and
            // the agent's reply later goes in without the flag.
            transcriptHandler.AddToTranscript(TextUtility.NormalizeText(text), true);

            var refreshedToken = await RestUtility.RefreshQueryToken();

            // A failed refresh restores the input controls and returns before any request reaches
            // the agent.
            if (!refreshedToken)
            {
                ActivateInputInteractions(true);
                UpdateActionButtonVisibility(false);
                return;
            }

            // If a stop or a newer send happened during the await, this call returns without
            // touching the UI, because that newer path now owns the buttons.
            if (mySequenceVersion != inputSequenceVersion)
            {
                return;
            }

            var response = await AgentManager.Instance.GetResponse(text);

            if (mySequenceVersion != inputSequenceVersion)
            {
                return;
            }

            OnAgentResponseReceived?.Invoke();

            // An empty reply is logged and the controls are restored. Playback and the usage check
            // are skipped.
            if (!string.IsNullOrEmpty(response.text))
            {
                transcriptHandler.AddToTranscript(TextFormatter.FormatText(response.text));
            }
            else
            {
                Debug.LogError("[AgentLessonInterface] No response from agent.  Returning empty response.");
                ActivateInputInteractions(true);
                UpdateActionButtonVisibility(false);
                return;
            }

            // Because chunks actually synthesize speech AFTER the response is returned,
            // we need to keep track of when the first chunk actually starts playing in order
            // to change the UI accordingly
            bool responseStarted = false;

            // Moves the subtitle version on so coroutines left from a previous reply exit before
            // this reply's chunks begin.
            subtitleSequenceVersion++;

            // Play the spoken response
            await AgentManager.Instance.PlayResponseAudioAndContinue(response, (textChunk, audioClip) =>
            {
                // Start subtitles when the speech starts playing
                if (!responseStarted && mySequenceVersion == inputSequenceVersion)
                {
                    // Response has started...
                    responseStarted = true;

                    // Runs only for the first chunk of a send that is still current: the skip
                    // button replaces resume and restart, and the enter button is re-enabled so
                    // the user can type while the agent speaks.
                    UpdateActionButtonVisibility(true);

                    SetTextInputInteractions(true);
                }

                // Start subtitles for this chunk
                if (responseSubtitles != null)
                {
                    if (agent != null)
                    {
                        // Points the subtitles at the agent's audio source, which the coroutine
                        // watches to tell when this chunk's clip is loaded into it.
                        responseSubtitles.audioSource = agent.GetAudioSource;
                    }

                    // Each chunk's coroutine gets the version current at the moment the chunk
                    // arrives.
                    var subtitleVersion = subtitleSequenceVersion;
                    StartCoroutine(StartSubtitlesWhenClipIsActive(subtitleVersion, TextUtility.NormalizeText(textChunk), audioClip));
                }
            });

            if (mySequenceVersion != inputSequenceVersion)
            {
                return;
            }

            // Usage is checked again only after playback finishes; the stored result gates the
            // next call at its first line.
            bool hasUsage = await RestUtility.CheckHasRemainingUsage();
            hasRemainingUsage = hasUsage;

            // Check for usage limit and handle
            if (!hasRemainingUsage)
            {
                HandleUsageLimitExceeded();
            }
            else
            {
                ActivateInputInteractions(true);
            }

            // Reset icons
            UpdateActionButtonVisibility(false);
            OnAgentResponseEnded?.Invoke();


            if (responseSubtitles != null)
            {
                // Moving the version on before clearing stops chunk coroutines that are still
                // waiting from starting a new highlight after the clear.
                subtitleSequenceVersion++;
                responseSubtitles.ClearSubtitles();
                isResponseSubtitleActive = false;
                HideSubtitles();
            }
        }

        /// <summary>
        /// The order matters: the version is increased first, so the interrupted send drops its
        /// remaining steps, and then the agent is stopped and the UI reset to idle.
        /// </summary>
        public void StopResponse()
        {
            inputSequenceVersion++;

            // Reset icons
            UpdateActionButtonVisibility(false);

            StopAgentResponse();

            OnAgentResponseEnded?.Invoke();

            if (responseSubtitles != null)
            {
                subtitleSequenceVersion++;
                responseSubtitles.ClearSubtitles();
                isResponseSubtitleActive = false;
                HideSubtitles();
            }
            // Activate user input
            ActivateInputInteractions(true);
        }



        private void OnResumeLessonButtonClicked()
        {
            userInputField.ClearText();
            LessonManagerLink.Instance.ResumeLessonButton();
        }



        private void OnRestartLessonButtonClicked()
        {
            userInputField.ClearText();
            LessonManagerLink.Instance.RestartLessonButton();
        }


        // Triggered whenever text in inputfield changes
        private void OnUserInputFieldChanged(string input)
        {
            // Any typed character swaps the microphone button for the enter button. Emptying the
            // field swaps them back.
            if (input.Length > 0)
            {
                enterButton.gameObject.SetActive(true);
                microphoneButton.gameObject.SetActive(false);
            }
            else
            {
                enterButton.gameObject.SetActive(false);
                microphoneButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The resume and restart buttons are null-checked, but the input field and the other three
        /// buttons are used directly and must be assigned.
        /// </summary>
        private void ActivateInputInteractions(bool activate)
        {
            if (resumeLessonButton != null)
            {
                resumeLessonButton.interactable = activate;
            }

            if (restartLessonButton != null)
            {
                restartLessonButton.interactable = activate;
            }

            userInputField.enabled = activate;
            enterButton.interactable = activate;
            microphoneButton.interactable = activate;
            stopButton.interactable = activate;
        }

        /// <summary>
        /// Changes only the enter button, which lets typing resume during playback without
        /// re-enabling the microphone or stop buttons.
        /// </summary>
        private void SetTextInputInteractions(bool activate)
        {
            if (enterButton != null)
            {
                enterButton.interactable = activate;
            }
        }

        /// <summary>
        /// showSkip true hides both lesson buttons. False shows exactly one: for example, with
        /// lessonHasEnded true, restart is shown and resume hidden.
        /// </summary>
        private void UpdateActionButtonVisibility(bool showSkip)
        {
            if (skipResponseButton != null)
            {
                skipResponseButton.gameObject.SetActive(showSkip);
            }

            if (resumeLessonButton != null)
            {
                resumeLessonButton.gameObject.SetActive(!showSkip && !lessonHasEnded);
            }

            if (restartLessonButton != null)
            {
                restartLessonButton.gameObject.SetActive(!showSkip && lessonHasEnded);
            }
        }

        public void SetLessonEnded()
        {
            lessonHasEnded = true;
            UpdateActionButtonVisibility(false);
        }

        public void ResetLessonState()
        {
            lessonHasEnded = false;
            UpdateActionButtonVisibility(false);
        }

        /// <summary>
        /// A negative timeout is clamped to zero, which gives a single check with no wait. Real
        /// time is used, so a changed Time.timeScale does not stretch the timeout, and the loop
        /// also ends if the manager is gone.
        /// </summary>
        private async Task WaitForAgentToBeFreeAsync(float timeoutSeconds)
        {
            float timeoutAt = Time.realtimeSinceStartup + Mathf.Max(0f, timeoutSeconds);

            while (AgentManager.Instance != null && AgentManager.Instance.IsBusy && Time.realtimeSinceStartup < timeoutAt)
            {
                await Awaitable.NextFrameAsync();
            }
        }

        private void HideSubtitles()
        {
            subtitleImage.enabled = false;
        }

        private void ShowSubtitles()
        {
            subtitleImage.enabled = true;
        }


        /// <summary>
        /// Called every LateUpdate, after SubtitleDisplay may have changed its text during the
        /// frame's Update.
        /// </summary>
        private void UpdateResponseSubtitleVisibility()
        {
            if (!isResponseSubtitleActive || responseSubtitles == null)
            {
                return;
            }

            // A missing text object counts as blank and hides the background.
            string text = responseSubtitles.textObj != null ? responseSubtitles.textObj.text : null;
            if (!string.IsNullOrWhiteSpace(text))
            {
                ShowSubtitles();
            }
            else
            {
                HideSubtitles();
            }
        }

        /// <summary>
        /// Works in two phases, each stopped by a version change or a timeout. It first waits up to
        /// 10 seconds for the watched audio source to hold this exact clip, then up to 5 more for
        /// the clip data to load with a positive length, and then starts highlighting over the
        /// clip's full length from offset zero.
        /// </summary>
        private IEnumerator StartSubtitlesWhenClipIsActive(int version, string textChunk, AudioClip audioClip)
        {
            if (responseSubtitles == null || audioClip == null)
            {
                yield break;
            }

            float timeoutAt = Time.realtimeSinceStartup + 10f;

            // Wait until the subtitle audio source is actually playing the provided clip
            while (version == subtitleSequenceVersion)
            {
                AudioSource subtitleAudioSource = responseSubtitles.audioSource;
                if (subtitleAudioSource != null && subtitleAudioSource.clip == audioClip)
                {
                    break;
                }

                if (Time.realtimeSinceStartup >= timeoutAt)
                {
                    yield break;
                }

                yield return null;
            }

            // The loop above can also end because the version moved on, so this check is repeated
            // here.
            if (version != subtitleSequenceVersion)
            {
                yield break;
            }

            // Wait for the audio data to load
            float loadTimeoutAt = Time.realtimeSinceStartup + 5f;
            while (version == subtitleSequenceVersion)
            {
                // Requiring a positive length keeps PrepareForHighlighting from getting a zero
                // duration from a clip whose data isn't ready.
                if (audioClip.loadState == AudioDataLoadState.Loaded && audioClip.length > 0f)
                {
                    break;
                }

                if (Time.realtimeSinceStartup >= loadTimeoutAt)
                {
                    Debug.LogWarning($"[LessonInterface] Audio clip failed to load within timeout. loadState: {audioClip.loadState}, length: {audioClip.length}");
                    yield break;
                }

                yield return null;
            }

            if (version != subtitleSequenceVersion)
            {
                yield break;
            }

            // From here on LateUpdate controls the subtitle background from the displayed text.
            isResponseSubtitleActive = true;

            // Prepare the word timings from the start of the clip
            responseSubtitles.PrepareForHighlighting(TextUtility.NormalizeText(textChunk), audioClip.length, 0f);

            responseSubtitles.StartSequence();
        }

        #region Event Registration & Handlers

        /// <summary>
        /// Called from Start, so AgentManager.Instance and every referenced control must already
        /// exist by then.
        /// </summary>
        private void RegisterEvents()
        {
            AgentManager.Instance.OnAgentCreated.AddListener(OnAgentCreated);

            // Register Listeners
            microphoneManager.OnRecordingReady.AddListener(OnRecordingReady);
            microphoneManager.OnRecordingStop.AddListener(OnRecordingStop);
            userInputField.onValueChanged.AddListener(OnUserInputFieldChanged);

            // Register button listeners
            microphoneButton.onClick.AddListener(OnMicrophoneButtonClicked);
            stopButton.onClick.AddListener(OnStopButtonClicked);
            skipResponseButton.onClick.AddListener(StopResponse);
            resumeLessonButton.onClick.AddListener(OnResumeLessonButtonClicked);
            restartLessonButton.onClick.AddListener(OnRestartLessonButtonClicked);
        }

        private void UnregisterEvents()
        {
            // Unregister Listeners
            microphoneManager.OnRecordingStop.RemoveListener(OnRecordingStop);
            userInputField.onValueChanged.RemoveListener(OnUserInputFieldChanged);

            // Unregister button listeners
            microphoneButton.onClick.RemoveListener(OnMicrophoneButtonClicked);
            stopButton.onClick.RemoveListener(OnStopButtonClicked);
            skipResponseButton.onClick.RemoveListener(StopResponse);
            resumeLessonButton.onClick.RemoveListener(OnResumeLessonButtonClicked);
            restartLessonButton.onClick.RemoveListener(OnRestartLessonButtonClicked);
        }

        /// <summary>
        /// Hides the microphone button and shows the stop button before recording starts, so the
        /// user can end the recording.
        /// </summary>
        private void OnMicrophoneButtonClicked()
        {
            Debug.Log("OnMicrophoneButtonClicked called");

            microphoneButton.gameObject.SetActive(false);
            stopButton.gameObject.SetActive(true);

            microphoneManager.StartRecording();
        }

        /// <summary>
        /// The buttons are reset right away rather than waiting for the manager's callbacks; the
        /// loading icon is hidden too in case OnRecordingStop has already shown it.
        /// </summary>
        private void OnStopButtonClicked()
        {
            microphoneManager.StopRecording(true);

            // We don't really want to wait for the microphoneManager to do anything
            // since we haven't sent the user input yet. Reset the buttons immediately
            stopButton.gameObject.SetActive(false);
            loadingIcon.SetActive(false);
            microphoneButton.gameObject.SetActive(true);
            userInputField.gameObject.SetActive(true);
        }

        /// <summary>
        /// An empty transcript returns the panel to the typing state. A non-empty one fills the
        /// input field for the user to review and send with the enter button, so nothing is sent
        /// automatically.
        /// </summary>
        private void OnRecordingReady(string transcribedText)
        {
            if (transcribedText == null || transcribedText.Length == 0)
            {
                loadingIcon.SetActive(false);
                microphoneButton.gameObject.SetActive(true);
                userInputField.gameObject.SetActive(true);
                userInputField.ClearText();
                return;
            }

            Debug.Log("OnRecordingReady called");
            loadingIcon.SetActive(false);
            microphoneButton.gameObject.SetActive(false);
            stopButton.gameObject.SetActive(false);

            enterButton.gameObject.SetActive(true);
            userInputField.gameObject.SetActive(true);

            userInputField.SetText(transcribedText, true);
        }

        /// <summary>
        /// The loading icon shows from the end of recording until OnRecordingReady delivers the
        /// transcript.
        /// </summary>
        private void OnRecordingStop()
        {
            Debug.Log("OnRecordingStop called");
            stopButton.gameObject.SetActive(false);
            microphoneButton.gameObject.SetActive(false);
            loadingIcon.SetActive(true);
        }

        #endregion Event Registration & Handlers

        #region Usage Limit Handling

        //this is currently just a placeholder usage limit handler

        private bool hasRemainingUsage = true;

        /// <summary>
        /// The NaughtyAttributes button lets this be run from the inspector. All inputs are
        /// disabled first, and then the resume and restart buttons are re-enabled so the lesson can
        /// still be moved on without sending.
        /// </summary>
        [Button("Test Usage Limit", EButtonEnableMode.Always)]
        public void HandleUsageLimitExceeded()
        {
            // Show the usage limit message
            UsageLimitMessageDisplay.Instance.ShowUsageLimitMessage();

            // Deactivate input fields and microphone
            ActivateInputInteractions(false);

            // Keep lesson navigation actions available.
            if (resumeLessonButton != null)
            {
                resumeLessonButton.interactable = true;
            }

            if (restartLessonButton != null)
            {
                restartLessonButton.interactable = true;
            }
        }

        #endregion Usage Limit Handling

        #region Agent Control

        private bool IsAgentBusy()
        {
            return AgentManager.Instance.IsBusy;
        }

        /// <summary>
        /// Clearing the busy flag after stopping the stream makes IsAgentBusy report false right
        /// away, so a following send need not wait out WaitForAgentToBeFreeAsync.
        /// </summary>
        private void StopAgentResponse()
        {
            AgentManager.Instance.StopStreamingResponse();
            AgentManager.Instance.SetBusy(false);
        }

        #endregion Agent Control
    }
}
