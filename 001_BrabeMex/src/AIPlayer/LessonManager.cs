/*
 * Plays a lesson built from nodes that are registered in order. After StartLesson's delay turns
 * the sequence on, Update starts the PlayNextNode coroutine each time no node is in progress and
 * no coroutine handle is stored. Dialogue nodes play their speech clip through the audio
 * controller and run the timeline slider until playback stops. Image and whiteboard nodes enable
 * their object and advance after one frame. Pause nodes, and nodes flagged pauseLesson, hold the
 * sequence until ResumeLesson clears nodeInProgress and the handle. SeekLessonNodes maps a slider
 * value from 0 to 1 onto the dialogue nodes by their startValue, restarts that node partway into
 * its clip, and shows only the latest visual node.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace AIPlayer
{
    /// <summary>
    /// Scene-wide lesson player whose flags and coroutine handle are shared by the per-frame loop,
    /// the pause and resume calls, and seeking.
    /// </summary>
    public class LessonManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; any later component of this type removes itself, so this points to the
        /// first one that woke.
        /// </summary>
        public static LessonManager Instance { get; private set; }

        /// <summary>
        /// PlayNextNode reads this list at currentLessonNodeIndex, which SetCurrentDialogueNode and
        /// SeekLessonNodes set from a node's nodeIndex, so each node's nodeIndex has to equal its
        /// position here.
        /// </summary>
        [Header("Nodes")] private List<LessonNode> lessonNodes = new List<LessonNode>();
        /// <summary>
        /// Same order as lessonNodes. SeekLessonNodes assumes their startValue rises from node to
        /// node.
        /// </summary>
        private List<LessonNode> dialogueNodes = new List<LessonNode>();
        /// <summary>
        /// Image nodes currently shown, kept so a seek can hide them. Whiteboard nodes are not
        /// added here.
        /// </summary>
        private List<LessonNode> activeLessonEvents = new List<LessonNode>();

        [Header("Dialogue")] public AudioController audioController;
        public float totalAudioLength;
        /// <summary>
        /// Offset in seconds that StartDialogueNode plays the clip from.
        /// </summary>
        private float currentAudioTime;
        /// <summary>
        /// Resume point in seconds. PauseDialogueNode and OnAudioPaused capture it, and
        /// SeekLessonNodes computes it.
        /// </summary>
        private float currentDialogueTime;
        public TimelineSlider timelineSlider;
        private LessonNode currentLessonNode;
        private int currentLessonNodeIndex = 0;
        /// <summary>
        /// Seconds waited before each dialogue node unless skipDelayForNextDialogueStart is set.
        /// </summary>
        private float timeBetweenNodes = 1f;

        private List<int> nodesReported = new List<int>();

        [Header("Lesson Events")] public UnityEvent OnLessonStarted;
        public UnityEvent<string, AudioClip, float> OnDialogueNodeStarted;
        public UnityEvent OnNodeEnded;
        public UnityEvent OnInternalLessonPaused;
        public UnityEvent OnObjectEventStarted;
        public UnityEvent OnLessonResumed;
        public UnityEvent OnLessonEnded;
        public UnityEvent OnWhiteboardNodeActivated;
        public UnityEvent<int> OnNodeSwitched;

        /// <summary>
        /// Update starts nodes only while this is true. StartLessonWithDelay sets it, and EndLesson
        /// and RestartLesson clear it.
        /// </summary>
        [Header("Lesson State")] private bool allowLessonSequence = false;
        /// <summary>
        /// Set by pause nodes and held until ResumeLesson is called with internalResume or while an
        /// object event is open. userPaused is the separate pause that PlayNextNode waits on.
        /// </summary>
        private bool internallyPaused = false;
        private bool userPaused = false;
        private bool nodeInProgress = false;
        private bool audioPaused = false;
        private bool dialogueInProgress = false;
        /// <summary>
        /// Handle of the running PlayNextNode. Update starts a new node only while it is null, so
        /// every path that finishes or abandons a node must clear it.
        /// </summary>
        private Coroutine currentPlayNodeCoroutine;

        [Header("Other")] private bool viewingObjectEvent = false;
        /// <summary>
        /// Seconds after the sequence starts before the lesson is reported complete, whether or not
        /// it has finished.
        /// </summary>
        private float experienceEndActivationTime = 5f;
        private float lessonEndWaitTime = 3f;
        /// <summary>
        /// Set by SeekLessonNodes so the sought dialogue starts without the timeBetweenNodes wait,
        /// then cleared by PlayNextNode.
        /// </summary>
        private bool skipDelayForNextDialogueStart = false;

        [Header("Debug")] public List<string> debugNodeList = new List<string>();


        private void Awake()
        {
            // Implement Singleton pattern so only one instance of the Lesson Manager is created
            if (Instance != null && Instance != this)
            {
                // Destroy(this) removes only this component, not its GameObject.
                Destroy(this);
                return;
            }
            Instance = this;
        }

        private void Start()
        {
            audioController = AudioController.Instance;
        }

        private void Update()
        {
            // Example: EndCurrentNode clears nodeInProgress and the coroutine then reaches its
            // last line and nulls the handle in the same frame, so the next node starts on the
            // following frame.
            if (!nodeInProgress && allowLessonSequence && currentPlayNodeCoroutine == null)
            {
                if (currentLessonNodeIndex < lessonNodes.Count)
                {
                    currentPlayNodeCoroutine = StartCoroutine(PlayNextNode());
                }
                else
                {
                    // EndLesson clears allowLessonSequence, so this branch fires once rather than
                    // every frame.
                    EndLesson();
                }
            }
        }

        public void StartLesson()
        {
            StartCoroutine(StartLessonWithDelay());
        }

        private IEnumerator StartLessonWithDelay()
        {
            // Waits 1.6 seconds before the sequence is allowed to run.
            yield return new WaitForSeconds(1.6f);
            allowLessonSequence = true;
            OnLessonStarted?.Invoke();

            yield return new WaitForSeconds(experienceEndActivationTime);
            // Runs while the lesson may still be playing. EndLesson reports completion again at
            // the end.
            NexusAssignmentManager.MarkAILessonComplete(ExperienceDeserializer.Instance.ExperienceId);
        }

        public void PauseLesson(bool userPause = false, bool internalPause = false)
        {
            // Audio and the timeline stop on every call, even with both flags false. If both flags
            // are true, only the internal pause is recorded.
            PauseDialogueNode();
            if (internalPause)
            {
                internallyPaused = true;
                OnInternalLessonPaused?.Invoke();
            }
            else if (userPause)
            {   
                userPaused = true;
                timelineSlider.SetTimelineInteractable(false);
            }
            
        }

        /// <summary>
        /// A user resume and an internal resume each clear their own flag, and dialogue continues
        /// only when neither pause remains. pauseEventResume releases a held pause node without
        /// restarting audio.
        /// </summary>
        public void ResumeLesson(bool userResume = false, bool internalResume = false, bool pauseEventResume = false)
        {
            if (userResume)
            {
                userPaused = false;
            }

            if (internalResume)
            {
                internallyPaused = false;
            }

            if (!userPaused && !internallyPaused)
            {
                // The slider becomes draggable again only after both pause kinds are cleared.
                timelineSlider.SetTimelineInteractable(true);
            }

            if (!userPaused && !internallyPaused && !pauseEventResume && dialogueInProgress)
            {
                ResumeDialogueNode();
            }

            if (viewingObjectEvent)
            {
                // Closes an object event opened by the pause branch of PlayNextNode.
                // currentLessonNodeIndex was already advanced there, so clearing these lets Update
                // start the node after it.
                currentLessonNode.lessonObject.SetActive(false);
                viewingObjectEvent = false;

                // Ensure both pause flags are cleared so the sequence can resume
                internallyPaused = false;
                nodeInProgress = false;
                currentPlayNodeCoroutine = null;
            }

            if (pauseEventResume)
            {
                // Ensure lesson sequence can resume
                nodeInProgress = false;
                // The pause branch ended without clearing these, so Update stays idle until they
                // are reset here.
                currentPlayNodeCoroutine = null;
            }

            OnLessonResumed?.Invoke();
        }

        // End the lesson gracefully
        public void EndLesson()
        {
            if (currentPlayNodeCoroutine != null)
            {
                // Only the node coroutine is stopped; WaitToInvokeLessonEnd is started separately
                // below.
                StopCoroutine(currentPlayNodeCoroutine);
                currentPlayNodeCoroutine = null;
            }

            allowLessonSequence = false;
            StartCoroutine(WaitToInvokeLessonEnd());
            NexusAssignmentManager.MarkAILessonComplete(ExperienceDeserializer.Instance.ExperienceId);
        }

        private IEnumerator WaitToInvokeLessonEnd()
        {
            // Waits lessonEndWaitTime, 3 seconds, before announcing the end and showing the rating
            // panel.
            yield return new WaitForSeconds(lessonEndWaitTime);
            OnLessonEnded?.Invoke();
            LessonRatingManager.Instance.ShowRatingPanel();
        }

        // Ungracefully end the experience and restart the lesson from the beginning
        public void RestartLesson()
        {
            if (currentPlayNodeCoroutine != null)
            {
                // Stops the node in flight so it cannot advance the index after the reset below.
                StopCoroutine(currentPlayNodeCoroutine);
                currentPlayNodeCoroutine = null;
            }
            timelineSlider.StopTimeline();
            timelineSlider.SetTimelineValue(0);
            timelineSlider.ResetTimelineInitialization();

            // Reset lesson state
            currentLessonNodeIndex = 0;
            nodeInProgress = false;
            allowLessonSequence = false;
            userPaused = false;
            internallyPaused = false;
            dialogueInProgress = false;
            // Stops the clip outright rather than pausing it, so nothing resumes from the old
            // position.
            audioController.StopAudio();
            audioPaused = false;
            timelineSlider.SetTimelineInteractable(true);

            // Restart lesson with a delay
            StartCoroutine(StartLessonWithDelay());
        }

        public void AddNodeToLesson(LessonNode node, bool errored = false)
        {
            // Nodes play in the order they are added here.
            lessonNodes.Add(node);

            if (node.type == LessonNode.LessonNodeType.Dialogue)
            {
                dialogueNodes.Add(node);
            }
        }

        /// <summary>
        /// startTime is used only by dialogue nodes. SeekLessonNodes passes an offset into the
        /// clip, and Update passes none, so playback starts at 0.
        /// </summary>
        private IEnumerator PlayNextNode(float startTime = 0.0f)
        {
            nodeInProgress = true;

            // Wait while lesson is paused
            while (userPaused)
            {
                yield return null; // Wait until resumed
            }

            // Read after the user pause has ended, so a seek or restart during the wait is seen.
            currentLessonNode = lessonNodes[currentLessonNodeIndex];

            if (currentLessonNode.type == LessonNode.LessonNodeType.Dialogue)
            {
                // Wait for the specified interval before starting the next dialogue node
                if (skipDelayForNextDialogueStart)
                {
                    skipDelayForNextDialogueStart = false;
                }
                else
                {
                    yield return new WaitForSeconds(timeBetweenNodes);
                }

                // Checked again because the user can pause during the delay above.
                while (userPaused)
                {
                    yield return null; // Wait until resumed
                }

                LessonManagerLink.Instance.ShowSubtitles();
                SetCurrentDialogueNode(currentLessonNode, startTime);
                // OnDialogueNodeStarted fires inside SetCurrentDialogueNode before audio starts.
                // dialogueInProgress is set only afterwards, so a pause in between does not
                // capture a clip time.
                StartDialogueNode();
                dialogueInProgress = true;

                // Wait for the speech clip to finish before starting the next node
                while (dialogueInProgress)
                {
                    // Pausing also stops the audio source, so the three pause flags keep a pause
                    // from being read as the clip ending. Only real playback end finishes the
                    // node.
                    if (!userPaused && !internallyPaused && !audioPaused && !audioController.audioSource.isPlaying)
                    {
                        timelineSlider.StopTimeline();
                        dialogueInProgress = false;
                    }

                    yield return null; // Wait until the next frame
                }

                EndCurrentNode();
                currentAudioTime = 0;
            }
            else if (currentLessonNode.type == LessonNode.LessonNodeType.Image)
            {
                // Tracked so a later seek can hide it.
                activeLessonEvents.Add(currentLessonNode);
                currentLessonNode.EnableLessonObject();
                OnWhiteboardNodeActivated?.Invoke();
                yield return null; // Ensure the Enable method's coroutine has time to run
                EndCurrentNode();
            }
            else if (currentLessonNode.type == LessonNode.LessonNodeType.Whiteboard)
            {
                currentLessonNode.EnableLessonObject();
                OnWhiteboardNodeActivated?.Invoke();
                yield return null; // Ensure the Enable method's coroutine has time to run
                EndCurrentNode();
            }
            else if (currentLessonNode.pauseLesson || currentLessonNode.type == LessonNode.LessonNodeType.Pause)
            {
                PauseLesson(false, true);
                audioController.StopAudio();
                OnNodeEnded?.Invoke();
                // An object node reaches this branch only when its pauseLesson flag is set.
                // ResumeLesson later hides its object.
                if (currentLessonNode.type == LessonNode.LessonNodeType.Object)
                {
                    viewingObjectEvent = true;
                    ObjectInteractionManager.Instance.EnableViewer(currentLessonNode.lessonObject);
                    OnObjectEventStarted?.Invoke();
                }
                currentLessonNode.EnableLessonObject();
                currentLessonNodeIndex++;
                
                yield break;
            }

            // Reached after dialogue, image and whiteboard nodes, where nodeInProgress is already
            // false, so Update starts the next node on the next frame.
            currentPlayNodeCoroutine = null;
        }

        private void EndCurrentNode()
        {
            LessonManagerLink.Instance.HideSubtitles();
            OnNodeEnded?.Invoke();
            // Advancing here, rather than in Update, keeps a stopped coroutine from skipping a
            // node.
            currentLessonNodeIndex++;
            nodeInProgress = false;
        }

        /// <summary>
        /// Example: dialogue startValues 0, 0.4 and 0.7 with a 10-second clip each. A value of 0.5
        /// first exceeds at i=2, so seekIndex is 1 and the time is 10×(0.5−0.4)/(0.7−0.4) ≈ 3.33 s.
        /// A value of 0.85 never breaks the loop, so seekIndex is 2 and the time is
        /// 10×(0.85−0.7)/(1−0.7) = 5 s.
        /// </summary>
        public void SeekLessonNodes(float timelineValue)
        {
            // Terminate any currently playing node/node sequence
            if (currentPlayNodeCoroutine != null)
            {
                StopCoroutine(currentPlayNodeCoroutine);
                currentPlayNodeCoroutine = null;
            }

            // Leaves audioPaused true. StartDialogueNode clears it when the new coroutine plays
            // the clip.
            PauseDialogueNode();

            // A slider value at or past the end finishes the lesson instead of seeking.
            if (timelineValue >= 1)
            {
                EndLesson();
                return;
            }

            // Find the node the timeline value should fall withing
            int seekIndex = dialogueNodes.Count - 1; // Default to last node
            for (int i = 0; i < dialogueNodes.Count; i++)
            {
                if (dialogueNodes[i].startValue > timelineValue)
                {
                    seekIndex = Mathf.Max(i - 1, 0);
                    break;
                }
            }

            // Set current lesson node index to the node before the node that the timeline value falls within
            //      this is so that the node is read from the start even though it is seeked into
            currentLessonNodeIndex = dialogueNodes[seekIndex].nodeIndex;
            OnNodeSwitched?.Invoke(currentLessonNodeIndex);

            // get audio time from the timeline value
            if (seekIndex == dialogueNodes.Count - 1)
            {
                // The last dialogue node spans from its startValue up to 1.
                currentDialogueTime = dialogueNodes[seekIndex].speechClip.length * ((timelineValue - dialogueNodes[seekIndex].startValue) / (1 - dialogueNodes[seekIndex].startValue));
            }
            else
            {
                currentDialogueTime = dialogueNodes[seekIndex].speechClip.length * ((timelineValue - dialogueNodes[seekIndex].startValue) / (dialogueNodes[seekIndex + 1].startValue - dialogueNodes[seekIndex].startValue));
            }

            // The new coroutine re-reads the node at this index and plays it from the computed
            // offset without the usual gap.
            skipDelayForNextDialogueStart = true;
            currentPlayNodeCoroutine = StartCoroutine(PlayNextNode(currentDialogueTime));

            // Turn off all image events that were active
            // ----IMPORTANT: whiteboard events THAT ARE STILL ACTIVE WON'T BE DESTROYED----
            if (activeLessonEvents.Count > 0)
            {
                // Null checks guard nodes or objects that were destroyed while tracked.
                foreach (LessonNode node in activeLessonEvents)
                {
                    if (node != null && node.lessonObject != null)
                    {
                        node.lessonObject.SetActive(false);
                    }
                }
                activeLessonEvents.Clear();
            }

            // Handle Image and Whiteboard events after seeking
            int activeEventIndex = -1;
            // The first pass picks the image or whiteboard node with the highest nodeIndex not
            // past the sought node. Every other image node is dropped from tracking and hidden.
            int highestNodeIndex = -1;
            Debug.Log($"[LessonManager] SeekLessonNodes: Searching for visual nodes. currentLessonNodeIndex={currentLessonNodeIndex}");
            for (int i = 0; i < lessonNodes.Count; i++)
            {
                LessonNode node = lessonNodes[i];
                if (node.type == LessonNode.LessonNodeType.Image)
                {
                    if (node.nodeIndex <= currentLessonNodeIndex && node.nodeIndex > highestNodeIndex)
                    {
                        Debug.Log($"[LessonManager] SeekLessonNodes: Image node {node.nodeIndex} is a candidate (nodeIndex <= {currentLessonNodeIndex})");
                        activeEventIndex = i;
                        highestNodeIndex = node.nodeIndex;
                    }
                    else
                    {
                        activeLessonEvents.Remove(node);
                        node.lessonObject.SetActive(false);
                    }
                }
                else if (node.type == LessonNode.LessonNodeType.Whiteboard)
                {
                    if (node.nodeIndex <= currentLessonNodeIndex && node.nodeIndex > highestNodeIndex)
                    {
                        Debug.Log($"[LessonManager] SeekLessonNodes: Whiteboard node {node.nodeIndex} is a candidate (nodeIndex <= {currentLessonNodeIndex})");
                        activeEventIndex = i;
                        highestNodeIndex = node.nodeIndex;
                    }
                    else
                    {
                        node.lessonObject.SetActive(false); // Disable whiteboard node
                    }
                }
            }

            // Deactivate passed visual nodes (superseded by newer ones)
            for (int i = 0; i < lessonNodes.Count; i++)
            {
                LessonNode node = lessonNodes[i];
                if ((node.type == LessonNode.LessonNodeType.Image || node.type == LessonNode.LessonNodeType.Whiteboard)
                    && i != activeEventIndex)
                {
                    node.lessonObject.SetActive(false);
                }
            }

            if (activeEventIndex >= 0)
            {
                LessonNode activeNode = lessonNodes[activeEventIndex];
                Debug.Log($"[LessonManager] SeekLessonNodes: Enabling visual node at arrayIndex={activeEventIndex}, nodeIndex={activeNode.nodeIndex}, type={activeNode.type}");
                // Only the chosen node is re-enabled. Only an image node is tracked again,
                // matching PlayNextNode.
                activeNode.EnableLessonObject();
                if (activeNode.type == LessonNode.LessonNodeType.Image)
                {
                    activeLessonEvents.Add(activeNode);
                }
                OnWhiteboardNodeActivated?.Invoke();
            }
            else
            {
                Debug.Log($"[LessonManager] SeekLessonNodes: No visual node found for currentLessonNodeIndex={currentLessonNodeIndex}");
            }
        }

        /// <summary>
        /// Makes the given node current and sets both time fields to the start offset, so a later
        /// pause before any audio read resumes from there.
        /// </summary>
        private void SetCurrentDialogueNode(LessonNode node, float dialogueTime)
        {
            currentLessonNode = node;
            currentLessonNodeIndex = node.nodeIndex;
            currentDialogueTime = dialogueTime;
            currentAudioTime = currentDialogueTime;
            OnDialogueNodeStarted?.Invoke(node.text, node.speechClip, currentAudioTime);
        }

        private void StartDialogueNode()
        {
            // Plays from currentAudioTime. ResumeDialogueNode uses currentDialogueTime instead.
            audioController.PlayAudioFromTime(currentLessonNode.speechClip, currentAudioTime);
            audioPaused = false;
            timelineSlider.StartTimeline();
        }

        private void PauseDialogueNode()
        {
            // The clip position is captured only while a dialogue plays. Otherwise the stored
            // time, for example one computed by a seek, is kept.
            if (dialogueInProgress)
            {
                currentDialogueTime = audioController.GetCurrentAudioTime();
            }

            audioController.PauseAudio();
            audioPaused = true;

            timelineSlider.StopTimeline();
        }

        private void ResumeDialogueNode()
        {
            // Restarts the current node's clip from the captured position rather than unpausing
            // the audio source.
            audioController.PlayAudioFromTime(currentLessonNode.speechClip, currentDialogueTime);
            audioPaused = false;
            
            timelineSlider.StartTimeline();
        }

        public List<LessonNode> GetDialogueNodes()
        {
            // Builds a fresh list from lessonNodes on each call, in lesson order, separate from
            // the dialogueNodes field.
            List<LessonNode> nodes = new List<LessonNode>();

            foreach (LessonNode node in lessonNodes)
            {
                if (node.type == LessonNode.LessonNodeType.Dialogue)
                {
                    nodes.Add(node);
                }
            }
            return nodes;
        }

        public void OnAudioPaused()
        {
            // The guard keeps a repeated pause from capturing the time again and stopping the
            // timeline twice.
            if (!audioPaused)
            {
                currentDialogueTime = audioController.GetCurrentAudioTime();
                audioController.PauseAudio();
                audioPaused = true;
                timelineSlider.StopTimeline();
            }
        }

        public void OnAudioResumed()
        {
            if (audioPaused)
            {
                // Uses the current node's clip, so it expects a dialogue node to be current.
                audioController.PlayAudioFromTime(currentLessonNode.speechClip, currentDialogueTime);
                audioPaused = false;
                timelineSlider.StartTimeline();
            }
        }

        /// <summary>
        /// Builds a line of the form "type - Offset: value - label" for the inspector list. The
        /// label is the first key present among srcfile, id, text, title and question, and text or
        /// question longer than 30 characters is cut to its first 30.
        /// </summary>
        public void AddDebugNodeToList(JObject nodeObj)
        {
            string debugMessage = nodeObj["type"].ToString();
            if (nodeObj["offset"] != null)
            {
                debugMessage += $" - Offset: {nodeObj["offset"]}";
            }
            if (nodeObj["srcfile"] != null)
            {
                debugMessage += $" - {nodeObj["srcfile"]}";
            }
            else if (nodeObj["id"] != null)
            {
                debugMessage += $" - {nodeObj["id"]}";
            }
            else if (nodeObj["text"] != null)
            {
                string text = (nodeObj["text"].ToString().Length > 30) ? nodeObj["text"].ToString().Substring(0, 30) : nodeObj["text"].ToString();
                debugMessage += $" - {text}";
            }
            else if (nodeObj["title"] != null)
            {
                debugMessage += $" - {nodeObj["title"]}";
            }
            else if (nodeObj["question"] != null)
            {
                string text = (nodeObj["question"].ToString().Length > 30) ? nodeObj["question"].ToString().Substring(0, 30) : nodeObj["question"].ToString();
                debugMessage += $" - {text}";
            }
            debugNodeList.Add(debugMessage);
        }
    }
}
