/*
 * Ties lesson playback events to the lesson's UI: subtitles, timeline, hand-raise, pause/play and
 * the question conversation panels. LessonManagerLink is a singleton set in Awake. StartLesson
 * calls InitializeLesson on first use, which subscribes to LessonManager events and points the
 * subtitle displays at the shared audio source. Dialogue node events drive subtitle highlighting.
 * A hand raise, an object event or the lesson's end switches to conversation mode, which registers
 * LessonInterface listeners the first time. Resuming ends the conversation and restarts subtitles
 * from the current audio time. LessonNode holds per-node data and hands its object to
 * LessonAnchorManager, and IntWrapper is a mutable int with a separate max index.
 */
using NaughtyAttributes;
using RTLTMPro;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VXR.SDK;
using static AIPlayer.LessonNode;
using AIPlayer;
using Unity.XR.CoreUtils;
using Vuplex.WebView.Demos;
using UnityEngine.Android;

namespace AIPlayer
{
    public class LessonManagerLink : MonoBehaviour
    {
        [Header("Groups")]
        public GameObject lessonSubtitlesGroup;
        public GameObject lessonSubtitlesParent;
        public Image subtitleImage;
        public GameObject inputFieldGroup;
        public GameObject responseGroup;
        public GameObject responseLoadingGroup;
        public GameObject handGroup;
        public GameObject questionInputGroup;

        [Header("Timeline")]
        public TimelineSlider timelineSlider;
        public Transform timelineBreaksParent;
        public GameObject timelineBreakPrefab;
        /// <summary>
        /// Local x range for timeline break markers; AddTimelineBreak maps a 0..1 value onto it, so
        /// 0 lands at -89 and 1 at 89.
        /// </summary>
        public float timelineMin = -89.0f;
        public float timelineMax = 89.0f;
        /// <summary>
        /// Set only by PauseGame, ResumeGame and ResumeLessonButton, so pauses raised inside
        /// LessonManager leave it false; ActivateSubtitles reads it to avoid restarting subtitles
        /// while paused.
        /// </summary>
        private bool isLessonPaused = false;

        [Header("Other UI Items")]
        public GameObject pauseButtonObj;
        public Button pauseButton;
        public GameObject playButtonObj;
        public Button playButton;
        public Button handRaiseButton;
        public GameObject timeControlsGroup;
        public RTLTextMeshPro timelineLessonTitleText; // timeline text
        public RTLTextMeshPro startPageLessonTitleText; // start page text
        public GameObject usageLimitParent;

        [Header("Text")]
        public RTLTMPro.RTLTextMeshPro subtitleTextObj;

        [Header("Subtitles")]
        public SubtitleDisplay responseSubtitles;
        public RectTransform lessonSubtitlesTransform;
        public SubtitleDisplay lessonSubtitles;

        [Header("Animation")]
        public Animator handAnim;

        [Header("Settings")]
        private AudioSource agentAudioSource;
        /// <summary>
        /// The user's subtitle toggle, consulted every time lessonSubtitlesGroup would be shown, so
        /// a conversation or pause never overrides it.
        /// </summary>
        private bool subtitlesActivated;
        /// <summary>
        /// OnImageNodeActivated hides older image and whiteboard children beyond this count.
        /// </summary>
        private int maxActiveImageNodes = 1;
        /// <summary>
        /// Lets StartLesson run InitializeLesson only once, so lesson listeners are not added twice
        /// through that path.
        /// </summary>
        private bool lessonInitialized;
        private bool conversationEventsRegistered;
        /// <summary>
        /// Read by OnInternalLessonPaused to leave the hand button visible during a hand-raise
        /// pause.
        /// </summary>
        private bool questionAsked;
        private bool lessonEnded;

        public static LessonManagerLink Instance { get; private set; }

        [Header("Lesson Start UI")]
        public GameObject lessonStartGroup;
        public GameObject startPage;
        public GameObject instructionsPage;
        public RTLTextMeshPro instructionsTextObj;
        /// <summary>
        /// Decides whether ContinueButtonPressed shows the instructions page before starting.
        /// </summary>
        private bool hasInstructions;

        void Awake()
        {
            // Destroy(this) removes only this component, not its GameObject, and the first
            // instance stays the singleton.
            if (Instance != null && Instance != this)
            {
                Destroy(this);
            }
            else
            {
                Instance = this;
            }

            // Both subscriptions run in either branch; timeline drags are forwarded to
            // LessonManager.SeekLessonNodes.
            timelineSlider.OnTimelinePositionChanged += TimelineMoved;
            homeButton.onClick.AddListener(HomeButtonPressed);
        }

        void OnDestroy()
        {
            // UnityEvent.RemoveListener ignores delegates that were never added, so the
            // conversation listeners can be removed here even if no conversation was started.
            UnregisterEvents();
        }

        public void InitializeLesson()
        {
            // Listeners are registered before audio setup so no LessonManager event is missed, and
            // the audio sources must be set before any subtitle sequence starts.
            RegisterEvents();
            InitializeAudiosources();
            SetLessonTitle();
            lessonEnded = false;
            lessonInitialized = true;

            if (LessonInterface.Instance != null)
            {
                LessonInterface.Instance.ResetLessonState();
            }
        }

        private void SetLessonTitle()
        {
            string title = LessonDeserializer.Instance.lessonTitle;
            title = TextUtility.NormalizeText(title);

            timelineLessonTitleText.text = title;

            // One character from the Unicode Arabic block is enough to switch the whole title to
            // right-to-left, right-aligned text; otherwise it is left-aligned.
            bool isArabic = Regex.IsMatch(title, @"\p{IsArabic}");
            timelineLessonTitleText.isRightToLeftText = isArabic;
            timelineLessonTitleText.alignment = isArabic ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
        }

        private void InitializeAudiosources()
        {
            // All three point at the same AudioController source, so lesson speech and agent
            // responses share one audio source.
            responseSubtitles.audioSource = AudioController.Instance.audioSource;
            lessonSubtitles.audioSource = AudioController.Instance.audioSource;
            agentAudioSource = AudioController.Instance.audioSource;
        }

        private void RegisterEvents()
        {
            LessonManager.Instance.OnLessonStarted.AddListener(OnLessonStarted);
            LessonManager.Instance.OnDialogueNodeStarted.AddListener(OnDialogueNodeStarted);
            LessonManager.Instance.OnNodeEnded.AddListener(OnNodeEnded);
            LessonManager.Instance.OnInternalLessonPaused.AddListener(OnInternalLessonPaused);
            LessonManager.Instance.OnLessonResumed.AddListener(OnLessonResumed);
            LessonManager.Instance.OnLessonEnded.AddListener(OnLessonEnded);
            LessonManager.Instance.OnObjectEventStarted.AddListener(OnObjectEventStarted);
            LessonManager.Instance.OnWhiteboardNodeActivated.AddListener(OnImageNodeActivated);

            // The hand button gets its listener only here, so clicking it before initialization
            // does nothing.
            handRaiseButton.onClick.AddListener(OnHandRaiseButtonClicked);
        }

        private void UnregisterEvents()
        {
            LessonManager.Instance.OnLessonStarted.RemoveListener(OnLessonStarted);
            LessonManager.Instance.OnDialogueNodeStarted.RemoveListener(OnDialogueNodeStarted);
            LessonManager.Instance.OnNodeEnded.RemoveListener(OnNodeEnded);
            LessonManager.Instance.OnInternalLessonPaused.RemoveListener(OnInternalLessonPaused);
            LessonManager.Instance.OnLessonResumed.RemoveListener(OnLessonResumed);
            LessonManager.Instance.OnLessonEnded.RemoveListener(OnLessonEnded);
            LessonManager.Instance.OnObjectEventStarted.RemoveListener(OnObjectEventStarted);
            LessonManager.Instance.OnWhiteboardNodeActivated.RemoveListener(OnImageNodeActivated);

            LessonInterface.Instance.OnUserInputSent.RemoveListener(OnUserInputSent);
            LessonInterface.Instance.OnAgentResponseReceived.RemoveListener(OnAgentResponseReceived);
            LessonInterface.Instance.OnAgentResponseEnded.RemoveListener(OnAgentResponseEnded);

            handRaiseButton.onClick.RemoveListener(OnHandRaiseButtonClicked);
        }

        private void OnLessonStarted()
        {
            ShowHandButton(true);
        }

        private void OnDialogueNodeStarted(string text, AudioClip clip, float time)
        {
            // Normalized before highlighting so the chunks that are timed match the text that is
            // shown.
            text = TextUtility.NormalizeText(text);

            // Only the group's visibility depends on the toggle; the sequence below is prepared
            // either way, so ActivateSubtitles can resume it mid-node from textChunks.
            if (subtitlesActivated)
            {
                lessonSubtitlesGroup.SetActive(true);
            }
            
            // Highlighting is timed against the clip's full length together with the time value
            // passed by LessonManager.
            lessonSubtitles.PrepareForHighlighting(text, clip.length, time);
            lessonSubtitles.StartSequence();
            // Re-enables the timeline and time controls that OnInternalLessonPaused disabled.
            timelineSlider.SetTimelineInteractable(true);
            EnableTimeControls(true);
            ShowHandButton(true);
        }

        private void OnNodeEnded()
        {
            lessonSubtitles.StopSequence(true);
        }

        private void OnInternalLessonPaused()
        {
            // StartQuestionRequest sets questionAsked before pausing, so a pause raised while it
            // is set leaves the hand button shown; any other internal pause hides it.
            if (!questionAsked)
            {
                ShowHandButton(false);
            }

            lessonSubtitles.StopSequence(true);
            EnableTimeControls(false);
            timelineSlider.SetTimelineInteractable(false);
        }

        /// <summary>
        /// Only the time controls come back here; the timeline becomes interactive again at the
        /// next dialogue node.
        /// </summary>
        private void OnLessonResumed()
        {
            EnableTimeControls(true);
        }

        /// <summary>
        /// Object events hand control to the question conversation UI.
        /// </summary>
        private void OnObjectEventStarted()
        {
            StartConversation();
        }

        private void OnLessonEnded()
        {
            // At the end the hand button is hidden and subtitles stop before the conversation UI
            // opens.
            lessonEnded = true;
            ShowHandButton(false);
            lessonSubtitles.StopSequence(true);
            StartConversation();

            if (LessonInterface.Instance != null)
            {
                LessonInterface.Instance.SetLessonEnded();
            }
        }

        // Conversation Events
        private void OnUserInputSent() 
        {
            // The conversation UI moves through three states: input sent shows the loading group,
            // a received response swaps it for the response group, and an ended response returns
            // to the input field.
            responseLoadingGroup.SetActive(true);
        }

        private void OnAgentResponseReceived()
        {
            responseLoadingGroup.SetActive(false);
            responseGroup.SetActive(true);
        }

        private void OnAgentResponseEnded()
        {
            responseLoadingGroup.SetActive(false);
            responseGroup.SetActive(false);
            inputFieldGroup.SetActive(true);
        }

        private void OnHandRaiseButtonClicked() 
        {
            // The play/pause buttons and the hand button stay disabled until EndConversation or
            // ResumeLessonButton re-enable them, so the lesson cannot be resumed halfway through
            // raising a question.
            handAnim.SetBool("Raise", true);
            DisablePlayPauseButtons(true);
            handRaiseButton.interactable = false;

            StartQuestionRequest();
        }

        /// <summary>
        /// Keeps at most maxActiveImageNodes active image or whiteboard children under the
        /// whiteboard anchor. Only active children carrying LessonImage or LessonWhiteboard are
        /// counted. The earliest ones in sibling order are hidden, e.g. three active with a max of
        /// 1 gives i &lt; 2, which hides the first two and leaves the last.
        /// </summary>
        private void OnImageNodeActivated()
        {
            Transform imageTransformParent = LessonAnchorManager.Instance.whiteboardAnchor.point;
            if (imageTransformParent == null) return;

            int activeImageCount = 0;
            var activeImages = new List<GameObject>();

            foreach (Transform child in imageTransformParent)
            {
                if (child.gameObject.activeSelf)
                {
                    if (child.GetComponent<LessonImage>() != null || child.GetComponent<LessonWhiteboard>() != null)
                    {
                        activeImageCount++;
                        activeImages.Add(child.gameObject);
                    }
                }
            }

            if (activeImageCount > maxActiveImageNodes)
            {
                for (int i = 0; i < activeImages.Count - maxActiveImageNodes; i++)
                {
                    activeImages[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Initializes lazily, so callers need only StartLesson.
        /// </summary>
        public void StartLesson()
        {
            if (!lessonInitialized)
            {
                InitializeLesson();
            }

            LessonManager.Instance.StartLesson();
        }

        public void StartQuestionRequest()
        {
            questionAsked = true;
            LessonManager.Instance.PauseLesson(true);
            StartCoroutine(ShowQuestionRequestUI());
        }

        /// <summary>
        /// StartCoroutine runs this synchronously up to the first yield, so questionAsked is
        /// cleared right after PauseLesson returns in StartQuestionRequest. The two-second wait
        /// lets the hand-raise animation play before the conversation UI replaces the hand button.
        /// </summary>
        private IEnumerator ShowQuestionRequestUI()
        {
            questionAsked = false;
            yield return new WaitForSeconds(2);

            ShowHandButton(false);
            StartConversation();
        }

        /// <summary>
        /// Undoes the hand-raise state (conversation panels, disabled play/pause and hand buttons)
        /// before resuming LessonManager.
        /// </summary>
        public void ResumeLessonButton()
        {
            EndConversation();
            DisablePlayPauseButtons(false);
            ShowHandButton(true);

            pauseButtonObj.SetActive(true);
            playButtonObj.SetActive(false);
            isLessonPaused = false;
        
            LessonManager.Instance.ResumeLesson(true);

            // Subtitles restart with startTime taken from the audio source's current time, so
            // highlighting joins at the current playback position; this is skipped when no chunks
            // are prepared.
            if (subtitlesActivated && lessonSubtitles != null)
            {
                lessonSubtitlesGroup.SetActive(true);
                var audio = AudioController.Instance != null ? AudioController.Instance.audioSource : null;
                if (audio != null && lessonSubtitles.textChunks != null && lessonSubtitles.textChunks.Count > 0)
                {
                    lessonSubtitles.startTime = audio.time;
                    lessonSubtitles.StartSequence();
                }
            }  
        }

        public void RestartLessonButton()
        {
            // The conversation is closed and the lesson ended flag cleared before LessonManager
            // restarts, and LessonInterface state is reset afterwards.
            EndConversation();
            lessonEnded = false;
            LessonManager.Instance.RestartLesson();

            if (LessonInterface.Instance != null)
            {
                LessonInterface.Instance.ResetLessonState();
            }
        }

        public void PauseGame()
        {
            // Stops the subtitle sequence and sets isLessonPaused so a later ActivateSubtitles
            // call does not restart it.
            LessonManager.Instance.PauseLesson(true);
            pauseButtonObj.SetActive(false);
            playButtonObj.SetActive(true);
            lessonSubtitles.StopSequence();
            isLessonPaused = true;
        }

        /// <summary>
        /// LessonManager resumes first; subtitles then restart from the shared audio source's
        /// current time when the toggle is on and chunks exist.
        /// </summary>
        public void ResumeGame()
        {
            LessonManager.Instance.ResumeLesson(true);
            pauseButtonObj.SetActive(true);
            playButtonObj.SetActive(false);
            ShowHandButton(true);
            EndConversation();

            if (subtitlesActivated && lessonSubtitles != null)
            {
                lessonSubtitlesGroup.SetActive(true);
                var audio = AudioController.Instance != null ? AudioController.Instance.audioSource : null;
                if (audio != null && lessonSubtitles.textChunks != null && lessonSubtitles.textChunks.Count > 0)
                {
                    lessonSubtitles.startTime = audio.time;
                    lessonSubtitles.StartSequence();
                }
            }
            
            isLessonPaused = false;
        }

        private void TimelineMoved(float value)
        {
            LessonManager.Instance.SeekLessonNodes(value);
        }

        public void HideSubtitles()
        {
            subtitleImage.enabled = false;
        }

        public void ShowSubtitles()
        {
            subtitleImage.enabled = true;
        }

        /// <summary>
        /// Hides the subtitle background image when no text is visible. It reads
        /// lessonSubtitles.textObj and falls back to subtitleTextObj, and null or whitespace-only
        /// text hides the image. It does nothing when subtitles are off or their group is inactive.
        /// </summary>
        private void UpdateSubtitleVisibility()
        {
            if (!subtitlesActivated) return;

            if (lessonSubtitlesGroup == null || !lessonSubtitlesGroup.activeSelf) return;

            string subtitleText = (lessonSubtitles != null && lessonSubtitles.textObj != null)
                ? lessonSubtitles.textObj.text
                : (subtitleTextObj != null ? subtitleTextObj.text : null);

            if (!string.IsNullOrWhiteSpace(subtitleText))
            {
                ShowSubtitles();
            }
            else
            {
                HideSubtitles();
            }
        }

        /// <summary>
        /// This is a two-step flow when instructions exist: the first press swaps the start page
        /// for the instructions page, and the second press, with the start page now inactive,
        /// closes the group and starts the lesson. Without instructions, one press starts it.
        /// </summary>
        public void ContinueButtonPressed()
        {
            if (hasInstructions && startPage.activeSelf)
            {
                startPage.SetActive(false);
                instructionsPage.SetActive(true);
            }
            else
            {
                lessonStartGroup.SetActive(false);
                startPage.SetActive(false);
                instructionsPage.SetActive(false);
                StartLesson();
            }
        }

        public void SetInstructions(string instructions)
        {
            // Null or empty text turns the instructions page off and leaves the old text in place;
            // whitespace-only text still counts as instructions.
            if (instructions == "" || instructions == null)
            {
                hasInstructions = false;
            }
            else
            {
                instructionsTextObj.text = instructions;
                hasInstructions = true;
            }
        }

        public void SetStartPageLessonTitle(string title)
        {
            if (startPageLessonTitleText == null) return;

            title = TextUtility.NormalizeText(title);
            startPageLessonTitleText.text = title;

            // Uses TextUtility.IsRightToLeft, unlike SetLessonTitle's regex, and centers non-RTL
            // text instead of left-aligning it.
            bool isArabic = TextUtility.IsRightToLeft(title);
            startPageLessonTitleText.isRightToLeftText = isArabic;
            startPageLessonTitleText.alignment = isArabic ? TextAlignmentOptions.Right : TextAlignmentOptions.Center;
        }

        /// <summary>
        /// Shared state: every AddTimelineBreak call advances this factor, so where a marker is
        /// placed depends on how many were added before it.
        /// </summary>
        private float currentReductionFactor = 0.9f;
        private float reductionDecay = 0.625f;

        /// <summary>
        /// Scales the value by the current factor, then moves the factor toward 1 with new = 1 - (1
        /// - f) * 0.625. The factors run 0.9, 0.9375, 0.9609375 and so on. For example, 0.5 gives
        /// 0.45 on the first call and 0.46875 on the second.
        /// </summary>
        public float LogrithmicReduction(float value)
        {
            float updatedValue = value * currentReductionFactor;
            currentReductionFactor = 1f - (1f - currentReductionFactor) * reductionDecay;

            return updatedValue;
        }

        /// <summary>
        /// Linear remap from [oldMin, oldMax] to [newMin, newMax]. For example, 0.45 from [0,1] to
        /// [-89,89] gives 0.45 * 178 - 89 = -8.9. With float math, equal oldMin and oldMax divide
        /// by zero and yield Infinity or NaN rather than throwing.
        /// </summary>
        public float NormalizeValue(float value, float oldMin, float oldMax, float newMin, float newMax)
        {
            return (value - oldMin) / (oldMax - oldMin) * (newMax - newMin) + newMin;
        }

        public void AddTimelineBreak(float value) // instantiating a new button for every break (lesson break in file) to the timeline
        {
            // The value is treated as a 0..1 fraction. For example, a first break at 0.5 reduces
            // to 0.45 and is placed at local x -8.9.
            float reducedValue = LogrithmicReduction(value);
            float normalizedValue = NormalizeValue(reducedValue, 0, 1, timelineMin, timelineMax);
            GameObject timelineBreak = Instantiate(timelineBreakPrefab, timelineBreaksParent);
            timelineBreak.transform.localPosition = new Vector3(normalizedValue, 0, 0);
        }

        public void ShowHandButton(bool show)
        {
            // Toggles the whole hand group, so the raise animation and the button share its
            // visibility.
            handGroup.SetActive(show);
        }

        /// <summary>
        /// While the lesson is paused, only turning subtitles off takes effect immediately; turning
        /// them on just stores the flag for ResumeGame or ResumeLessonButton. When the lesson is
        /// not paused, the sequence restarts only if the audio is actually playing.
        /// </summary>
        public void ActivateSubtitles(bool activate)
        {
            subtitlesActivated = activate;

            if (isLessonPaused) // don't start subtitles asynchronously if lesson is paused
            {
                if (!subtitlesActivated && lessonSubtitles != null)
                {
                    lessonSubtitles.StopSequence(true);
                    lessonSubtitlesGroup.SetActive(false);
                }

                return;
            }

            lessonSubtitlesGroup.SetActive(subtitlesActivated);

            if (subtitlesActivated && lessonSubtitles != null)
            {
                var audio = AudioController.Instance != null ? AudioController.Instance.audioSource : null;
                if (audio != null && audio.isPlaying && lessonSubtitles.textChunks != null && lessonSubtitles.textChunks.Count > 0)
                {
                    lessonSubtitles.startTime = audio.time;
                    lessonSubtitles.StartSequence();
                }
            }  
            else if (!subtitlesActivated && lessonSubtitles != null) // subtitles turned off
            {
                lessonSubtitles.StopSequence(true);
            }

            UpdateSubtitleVisibility();
        }

        public void EnableTimeControls(bool enable)
        {
            // GetComponentsInChildren without includeInactive skips inactive objects, so buttons
            // under inactive children keep their state.
            var buttons = timeControlsGroup.GetComponentsInChildren<Button>();
            foreach (var button in buttons)
                button.interactable = enable;
        }

        public void DisablePlayPauseButtons(bool disable)
        {
            playButton.interactable = !disable;
            pauseButton.interactable = !disable;
        }

        // hub conversation
        public void StartConversation()
        {
            // Lesson subtitles are hidden while the question UI is up; EndConversation restores
            // them according to subtitlesActivated.
            lessonSubtitlesGroup.SetActive(false);
            questionInputGroup.SetActive(true);
            inputFieldGroup.SetActive(true);
            usageLimitParent.SetActive(true);

            // The flag is set once and not cleared in this class, so listeners are added at most
            // once across conversations.
            if (!conversationEventsRegistered)
            {
                RegisterConversationEvents();
            }            
        }

        public void RegisterConversationEvents()
        {
            LessonInterface.Instance.OnUserInputSent.AddListener(OnUserInputSent);
            LessonInterface.Instance.OnAgentResponseReceived.AddListener(OnAgentResponseReceived);
            LessonInterface.Instance.OnAgentResponseEnded.AddListener(OnAgentResponseEnded);
            conversationEventsRegistered = true;            
            // The conversation always uses the first agent in AgentManager's list.
            LessonInterface.Instance.agent = AgentManager.Instance.Agents[0];
        }

        /// <summary>
        /// Resets everything StartConversation and the hand raise changed, but leaves the
        /// conversation listeners registered for the next conversation.
        /// </summary>
        public void EndConversation()
        {  
            inputFieldGroup.SetActive(false);
            usageLimitParent.SetActive(false);
            responseGroup.SetActive(false);
            responseLoadingGroup.SetActive(false);
            handRaiseButton.interactable = true;
            handAnim.SetBool("Raise", false);
            lessonSubtitlesGroup.SetActive(subtitlesActivated); // keep this out of if statement incase it was turned off since initial start of convo
            UpdateSubtitleVisibility();
            questionInputGroup.SetActive(false);

            if (responseSubtitles != null)
            {
                // Stops any agent response still highlighting so it does not keep running after
                // the panel closes.
                responseSubtitles.StopSequence(true);
            }
            ObjectInteractionManager.Instance.DisableViewer();
        }

        public Button homeButton;
        private void HomeButtonPressed()
        {
            // Unity's object bool check is also false for a destroyed LabReport, so the exit is
            // logged only when a live instance exists.
            if (LabReport.Instance)
            {
                LabReport.Instance.AddWithTimeStamp("Exited AI Lesson: " + ExperienceDeserializer.Instance.ExperienceName);
            }

            ExperienceDeserializer.Instance.ReturnToCatalog();
        }

        [Header("Labs Only")]
        public Animator lessonManangerAnim;
    }

    /// <summary>
    /// Per-node lesson data: its index, type, optional text, speech clip and the scene object the
    /// node shows.
    /// </summary>
    public class LessonNode : MonoBehaviour
    {
        public int nodeIndex;
        public GameObject lessonObject;
        public string file;
        public int offset;
        public bool pauseLesson;
        public bool positionRight;
        private LessonNode next_node;
        public string text;
        public float startValue;
        public AudioClip speechClip;
        public LessonNodeType type;

        public enum LessonNodeType
        {
            Dialogue,
            Image,
            Video,
            Question,
            Whiteboard,
            Object,
            Pause
        }

        /// <summary>
        /// Optional offset and text default to 0 and null; speechClip is set separately through
        /// SetSpeechClip.
        /// </summary>
        public LessonNode(int _nodeIndex, LessonNodeType _type, GameObject _lessonObject, bool _pauseLesson, bool _positionRight, int _offset = 0, string _text = null)
        {
            nodeIndex = _nodeIndex;
            lessonObject = _lessonObject;
            type = _type;
            pauseLesson = _pauseLesson;
            positionRight = _positionRight;
            offset = _offset;
            text = _text;
        }

        public void SetSpeechClip(AudioClip _speechClip)
        {
            speechClip = _speechClip;
        }

        /// <summary>
        /// Passes the node's object, type, side and index to LessonAnchorManager, which places and
        /// shows it.
        /// </summary>
        public void EnableLessonObject()
        {
            LessonAnchorManager.Instance.EnableNewLessonEvent(lessonObject, type, positionRight, nodeIndex);
        }
    }

    /// <summary>
    /// A reference holder for an int, so several callers can share and change one value; maxIndex
    /// stays -1 until SetMaxIndex is called.
    /// </summary>
    public class IntWrapper
    {
        public int Value;
        private int maxIndex = -1;

        public IntWrapper(int value)
        {
            Value = value;
        }

        public int GetMaxIndex()
        {
            return maxIndex;
        }

        public void SetMaxIndex(int index)
        {
            maxIndex = index;
        }
    }
}
