/*
 * Runs the conversation panel. Entering or leaving the proximity trigger raises the enter and exit
 * events, and so do the local user's conversation changes. Microphone start and stop become
 * listening events. Every new transcript message from the conversation interface becomes a text
 * line under the transcript pane. Each line uses a speaker-specific prefab where one exists and
 * skips system speakers. After each line the scroll view is kept at the bottom, either by a short
 * tween or by a jump. The interrupt button forwards to the networked interface.
 */
using System;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BRATAREL;

namespace BrabeMex.AI {
    public class LabsAIConversationGUI : MonoBehaviour {
        [SerializeField] private GameObject canvas;
        TriggerHandler _triggerHandler;

        [SerializeField] private Button interruptButton;

        [SerializeField] private GameObject transcriptPane;
        [SerializeField] private TextMeshProUGUI transcriptLinePrefab;
        private int padding = 20;

        [SerializeField] private ScrollRect scrollView;
        [SerializeField] private LabsAIConversationInterfaceBase labsConversationInterface;

        public UnityEvent onEnterConversation;
        public UnityEvent onExitConversation;

        public UnityEvent onStartListening;
        public UnityEvent onEndListening;

        RectTransform transcriptPaneRect;
        private int lineCount = 0;

        [SerializeField] bool autoScrollToBottom = false;

        VerticalLayoutGroup transcriptPaneVerticalLayoutGroup;
        
        private void Awake() {
            transcriptPaneRect = transcriptPane.GetComponent<RectTransform>();
            transcriptPaneVerticalLayoutGroup = transcriptPane.GetComponent<VerticalLayoutGroup>();
        }

        private void Start() {
            Transform parent = transform.parent;
            // The trigger is searched for under the parent, so it can sit beside this object
            // rather than below it. Without one, the panel reacts only to conversation changes.
            _triggerHandler = parent.GetComponentInChildren<TriggerHandler>();

            if (_triggerHandler != null) {
                _triggerHandler.onBodyEnterTrigger.AddListener(EnterDetectionRadius);
                _triggerHandler.onBodyExitTrigger.AddListener(ExitDetectionRadius);
            }

            // The local user and the microphone manager singleton must both exist by Start.
            // OnDestroy removes these two subscriptions again, with null checks.
            User.LocalUser.onChangeConversation.AddListener(EnterConversation);

            LabsAIMicrophoneManager.Instance.OnStartListening += HandleStartListening;
            LabsAIMicrophoneManager.Instance.OnStopListening += HandleStopListening;

            interruptButton.onClick.AddListener(InvokeInterrupt);

            labsConversationInterface.conversationInterface.OnTranscriptNewMessage.AddListener(AddNewTranscriptLine);
        }

        private void OnDestroy() {
            if (User.LocalUser != null) {
                User.LocalUser.onChangeConversation.RemoveListener(EnterConversation);
            }

            if (LabsAIMicrophoneManager.Instance != null) {
                LabsAIMicrophoneManager.Instance.OnStartListening -= HandleStartListening;
                LabsAIMicrophoneManager.Instance.OnStopListening -= HandleStopListening;
            }
        }

        private void HandleStartListening() {
            onStartListening?.Invoke();
        }

        private void HandleStopListening() {
            onEndListening?.Invoke();
        }

        /// <summary>
        /// Any rigidbody counts and the argument is ignored. The panel's own manager is passed, so
        /// the filter in EnterConversation always passes for this path.
        /// </summary>
        private void EnterDetectionRadius(Rigidbody c) {
            EnterConversation(labsConversationInterface.ConversationManager);
        }

        private void ExitDetectionRadius(Rigidbody c) {
            ExitConversation(labsConversationInterface.ConversationManager);
        }

        /// <summary>
        /// The local user's conversation changes arrive for every manager; only this panel's own
        /// manager raises onEnterConversation.
        /// </summary>
        private void EnterConversation(AIConversationManager conversation) {
            if (conversation != labsConversationInterface.ConversationManager) return;

            onEnterConversation?.Invoke();
        }

        private void ExitConversation(AIConversationManager conversation) {
            if (conversation != labsConversationInterface.ConversationManager) return;

            onExitConversation?.Invoke();
        }

        private void InvokeInterrupt() {
            labsConversationInterface.SendInterruptTelegram();
        }

        public void AddNewTranscriptLine(string transcriptMessage) {
            // The result is ignored. speaker stays null when no speaker is recognised, and then
            // the default prefab is used.
            AIConversationParticipant.TryGetSpeakerFromTranscriptMessage(transcriptMessage, out var speaker);
            
            TextMeshProUGUI transcriptLinePrefabToUse = transcriptLinePrefab;

            if (speaker != null) {
                if(speaker.IsSystem) return;
                
                if (speaker.transcriptLinePrefab != null) {
                    transcriptLinePrefabToUse = speaker.transcriptLinePrefab;
                }
            }

            TextMeshProUGUI newLine = Instantiate(transcriptLinePrefabToUse, transcriptPane.transform);
            string lineText = !string.IsNullOrEmpty(transcriptMessage) ? transcriptMessage : "New Line";
            // The full line is displayed, but script detection samples only the text after any
            // leading bracketed tag, so the tag does not sway which script is detected.
            VXRLTranslationRtl.ApplyToTmpForDetectedScript(newLine, lineText, newLine.alignment,
                scriptSample: TranscriptBody(lineText));

            lineCount++;
            
            //Logic here to determine scrolling behavior
            if (autoScrollToBottom && scrollView.verticalScrollbar.gameObject.activeSelf) {
                ScrollToBottomSmooth();
            } else {
                scrollView.verticalNormalizedPosition = 0;
            }
        }

        [Button]
        public void AddTestText() {
            Instantiate(transcriptLinePrefab, transcriptPane.transform).SetText("Test Line");
            
            lineCount++;

            if (autoScrollToBottom && scrollView.verticalScrollbar.gameObject.activeSelf) {
                ScrollToBottomSmooth();
            } else {
                scrollView.verticalNormalizedPosition = 0;
            }
        }

        void ScrollToBottomSmooth(float duration = 0.25f) {
            // Forcing the canvas and layout updates first makes the new line count toward the
            // content height before the start position is read.
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(transcriptPaneRect);

            float start = scrollView.verticalNormalizedPosition;
            float target = 0f;

            // Cancelling any running tween stops two tweens from writing the scroll position at
            // once when lines arrive in quick succession.
            LeanTween.cancel(scrollView.gameObject);
            LeanTween.value(scrollView.gameObject, start, target, duration)
                     .setEase(LeanTweenType.easeOutCubic)
                     .setOnUpdate((float v) => scrollView.verticalNormalizedPosition = v);
        }

        /// <summary>
        /// Example "[Agent]: hello": after trimming, t starts with '[', close is 6, the rest is ":
        /// hello", and trimming ':', spaces and tabs leaves "hello". A message with no leading
        /// bracket, no closing bracket, or nothing after the tag is returned unchanged.
        /// </summary>
        static string TranscriptBody(string message) {
            if (string.IsNullOrEmpty(message)) return message;
            string t = message.TrimStart();
            if (t.Length == 0 || t[0] != '[') return message;
            int close = t.IndexOf(']');
            if (close < 0) return message;
            string body = t.Substring(close + 1).TrimStart(':', ' ', '\t');
            return string.IsNullOrEmpty(body) ? message : body;
        }

        public void DeleteAllTextEntries() {
            RectTransform transcriptScrollView = transcriptPane.GetComponent<RectTransform>();

            // This removes every child of the transcript pane, not only the lines added by this
            // class.
            for (int i = transcriptScrollView.childCount - 1; i >= 0; i--) {
                Destroy(transcriptScrollView.GetChild(i).gameObject);
            }
        }
    }
}
