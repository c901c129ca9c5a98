using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RTLTMPro;

namespace AIPlayer
{

    /// <summary>
    /// Singleton that shows chat entries in the UI and keeps a plain-text copy of the transcript,
    /// one "[User]: " or "[Agent]: " line per message. The plain-text copy is what the session is
    /// saved from.
    /// </summary>
    public class TranscriptHandler : MonoBehaviour
    {
        public static TranscriptHandler Instance { get; private set; }

        [Header("Transcript Components")]
        [SerializeField] public GameObject transcriptFrame; // The actual transcript frame
        [SerializeField] public ScrollRect scrollRect;  // Controls the scrolling of the transcript
        [SerializeField] public RectTransform transcriptContent;  // The content area that holds all the transcript entries
        [SerializeField] public Button downloadTranscriptButton;  // Button to download the transcript as a text file

        [Header("Transcript Prefabs")]
        [SerializeField] public GameObject transcriptSystemPrefab;  // The prefab used for each transcript entry
        [SerializeField] public GameObject transcriptUserPrefab;  // The prefab used for each transcript entry

        [Header("Transcript Animator")]
        [SerializeField] public Animator transcriptAnimator;  // The animator component for the transcript
        [SerializeField] private string transcriptOpenAnimationBool = "openTranscript";  // The bool to open the transcript

        [Header("Events")]
        public UnityEvent<string> onTranscriptUpdated; // for any special text on updated transcript
        public UnityEvent OnShowTranscriptPage;
        public UnityEvent OnHideTranscriptPage;

        private StringBuilder internalTranscript = new StringBuilder();  // Internal transcript to store everything
        [Header("Used for Suggested Prompts")]
        private string lastMessage = "";
        public string LastMessage => lastMessage;

        public void LoadTranscriptFromSessionData(JObject sessionData, bool isBubbleTranscript = false)
        {
            string transcript = FormatTranscriptFromSessionData(sessionData);

            LoadTranscript(transcript, isBubbleTranscript);
        }

        /// <summary>
        /// The display and the internal transcript are both cleared, so the loaded lines replace
        /// any existing text. lastMessage and the metrics are not updated here.
        /// </summary>
        public void LoadTranscript(string transcript, bool isBubbleTranscript = false)
        {
            ClearTranscriptDisplay();
            internalTranscript.Clear();

            string[] lines = transcript.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            bool lastIsUser = false;
            foreach (string line in lines)
            {
                // Lines that were restored carry their prefix. A line with no speaker prefix
                // continues the previous message and keeps its speaker.
                bool isUser = line.StartsWith("[User]") || (!line.StartsWith("[Agent]") && lastIsUser);
                lastIsUser = isUser;
                if (isBubbleTranscript)
                {
                    AddBubbleToTranscriptUI(line, isUser);
                }
                else
                {
                    AddToTranscriptUI(line, isUser);
                }
                AppendToInternalTranscript(line, isUser);
            }

            StartCoroutine(ScrollToBottomNextFrame());
        }


        // Adds a message to the transcript, shows it in the UI, and saves it internally
        public void AddToTranscript(string message, bool isUser = false, bool isBubbleTranscript = false)
        {
            // Display the message in the UI
            if (isBubbleTranscript)
            {
                AddBubbleToTranscriptUI(message, isUser);
            }
            else
            {
                AddToTranscriptUI(message, isUser);
            }

            // Store the message in the internal transcript
            AppendToInternalTranscript(message, isUser);

            // Automatically scroll to bottom after adding new content
            StartCoroutine(ScrollToBottomNextFrame());

            // Stored with its prefix if the caller passed one, unlike the stripped internal copy.
            lastMessage = message;

            // Send transcript to Nexus
            SendTranscriptMetricsToNexus(message);
        }

        private void AddToTranscriptUI(string message, bool isUser)
        {
            AddTranscriptUIInternal(message, isUser, applyStandardLayout: true);
        }

        private void AddBubbleToTranscriptUI(string message, bool isUser)
        {
            AddTranscriptUIInternal(message, isUser, applyStandardLayout: false);
        }

        private void AddTranscriptUIInternal(string message, bool isUser, bool applyStandardLayout)
        {
            GameObject prefab = isUser ? transcriptUserPrefab : transcriptSystemPrefab;

            // A missing prefab silently skips the UI entry. The internal transcript is still
            // written by the caller.
            if (prefab == null)
            {
                return;
            }

            // Instantiate the selected prefab as a child of transcriptContent
            GameObject entry = Instantiate(prefab, transcriptContent);

            RTLTextMeshPro tmp = entry.GetComponentInChildren<RTLTextMeshPro>();

            if (tmp == null)
            {
                Debug.LogError("Transcript Entry Prefab is missing a child TextMeshProUGUI component.", entry);
                return;
            }

            string messageWithoutSpeakerPrefix = StripSpeakerPrefix(message);
            TextAlignmentOptions alignment;
            if (applyStandardLayout)
            {
                tmp.margin = new Vector4(50f, 50f, 50f, 0);
                // Right-to-left text is always aligned top-left, even for the user. Otherwise user
                // text aligns top-right and agent text top-left.
                alignment = VXRLTranslationRtl.TextUsesRightToLeftScript(messageWithoutSpeakerPrefix)
                    ? TextAlignmentOptions.TopLeft
                    : isUser
                        ? TextAlignmentOptions.TopRight
                        : TextAlignmentOptions.TopLeft;
            }
            else
            {
                // Bubble entries keep the alignment the prefab already has.
                alignment = tmp.alignment;
            }

            VXRLTranslationRtl.ApplyToTmpForDetectedScript(tmp, messageWithoutSpeakerPrefix, alignment);

            // Receives the raw message, prefix included, not the stripped text.
            onTranscriptUpdated?.Invoke(message); // for any special text on updated transcript
        }

        // Appends a message to the internal transcript
        public void AppendToInternalTranscript(string message, bool isUser = false)
        {
            // Stripping first stops an already-prefixed line from getting a second prefix when it
            // is reloaded.
            message = StripSpeakerPrefix(message);
            if (isUser)
            {
                internalTranscript.AppendLine($"[User]: {message}");
            }
            else
            {
                internalTranscript.AppendLine($"[Agent]: {message}");
            }
        }

        // Opens the transcript page
        public void ShowTranscriptPage()
        {
            if (transcriptFrame != null)
            {
                transcriptFrame.SetActive(true);  // Show the transcript UI
                StartCoroutine(ScrollToBottomNextFrame());  // Ensure transcript scrolls to the bottom when opened
                OnShowTranscriptPage?.Invoke();
            }
            if (transcriptAnimator != null)
            {
                transcriptAnimator.SetBool(transcriptOpenAnimationBool, true);  // Open the transcript
            }
        }

        // Closes the transcript page
        public void HideTranscriptPage()
        {
            if (transcriptFrame != null)
            {
                transcriptFrame.SetActive(false);  // Hide the transcript UI
                OnHideTranscriptPage?.Invoke();
            }
            if(transcriptAnimator != null)
            {
                transcriptAnimator.SetBool(transcriptOpenAnimationBool, false); // Close the transcript
            }
        }

        private static string StripSpeakerPrefix(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }

            // Legacy stored transcript lines may include "[Agent]: " / "[User]: " prefixes.
            return SpeakerPrefixRegex.Replace(message, "");
        }

        // Clears all transcript entries from the display
        public void ClearTranscriptDisplay()
        {
            // Remove all transcript entries from the content area
            if (transcriptContent != null)
            {
                // Goes backwards so the indexes do not shift while children are removed. Destroy
                // takes effect at the end of the frame, so childCount is unchanged right after
                // this.
                for (int i = transcriptContent.childCount - 1; i >= 0; i--)
                {
                    Destroy(transcriptContent.GetChild(i).gameObject);
                }
            }
        }
        
        // Waits until the next frame to scroll to the bottom
        private IEnumerator ScrollToBottomNextFrame()
        {
            if (scrollRect == null)
            {
                yield break;
            }

            // Wait for the end of frame to ensure layout rebuild has completed
            yield return new WaitForEndOfFrame();

            // Set the scroll position to the bottom
            scrollRect.verticalNormalizedPosition = 0f;
        }

        // Returns the full transcript as a string
        public string GetFullTranscript()
        {
            return internalTranscript.ToString();
        }

        // Returns the last message sent by the agent (with speaker prefix stripped).
        public string GetLastAgentMessage()
        {
            string[] lines = internalTranscript.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            // Scans from the end, so the first "[Agent]" line found is the most recent one.
            // Returns null if the agent has said nothing.
            int end = lines.Length;
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                if (lines[i].StartsWith("[Agent]"))
                {
                    return StripSpeakerPrefix(string.Join("\n", lines, i, end - i));
                }
                if (lines[i].StartsWith("[User]"))
                {
                    end = i;
                }
            }
            return null;
        }

        // Helper to format transcript from session data JSON
        public string FormatTranscriptFromSessionData(JObject sessionData)
        {
            if (sessionData == null)
            {
                return string.Empty;
            }

            JArray messages = sessionData["messages"] as JArray;
            if (messages == null || messages.Count == 0)
            {
                Debug.Log($"No messages found in session data");
                return string.Empty;
            }
            Debug.Log($"Messages found in session data: {messages.Count}");

            // Sort messages by idx in ascending order
            var sortedMessages = new List<JToken>(messages);
            sortedMessages.Sort((left, right) =>
            {
                // Entries with no idx or a null idx sort last. List.Sort is not stable, so the
                // order among equal idx values is not fixed.
                int leftIdx = left?["idx"]?.ToObject<int?>() ?? int.MaxValue;
                int rightIdx = right?["idx"]?.ToObject<int?>() ?? int.MaxValue;
                return leftIdx.CompareTo(rightIdx);
            });

            StringBuilder transcriptBuilder = new StringBuilder();
            foreach (JToken message in sortedMessages)
            {
                string content = message?["content"]?.ToString();
                // Empty messages are dropped, so the transcript can hold fewer lines than the
                // array.
                if (string.IsNullOrEmpty(content))
                {
                    continue;
                }

                string role = message?["role"]?.ToString();
                // Only "user", in any case, maps to [User]. Any other or missing role becomes
                // [Agent].
                string speakerPrefix = string.Equals(role, "user", StringComparison.OrdinalIgnoreCase)
                    ? "[User]"
                    : "[Agent]";

                transcriptBuilder.Append(speakerPrefix)
                                .Append(": ")
                                .Append(content)
                                .AppendLine();
            }

            Debug.Log($"Formatted transcript: {transcriptBuilder.ToString()}");
            return transcriptBuilder.ToString();
        }

        // Debugging tool to print the transcript
        [Button]
        public void PrintTranscript()
        {
            Debug.Log($"Transcript: {internalTranscript.ToString()}");
        }



        #region Nexus
        
        /// <summary>
        /// Removes one leading bracketed tag with an optional colon and the spaces around it. For
        /// example, "  [User] : hi" becomes "hi". It also removes any other tag at the start, such
        /// as "[Note]".
        /// </summary>
        private static readonly Regex SpeakerPrefixRegex = new Regex(
            @"^\s*\[[^\]]+\]\s*:?\s*",
            RegexOptions.Compiled);
        
        public void Awake()
        {
            // Uses Awake, unlike ExperienceSessionManager, so Instance is set before any Start
            // runs.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }
        
        private void SendTranscriptMetricsToNexus(string message)
        {
            if(LabReport.Instance)
            {
                // Assumes ExperienceDeserializer.Instance exists whenever LabReport is present.
                LabReport.Instance.AddWithTimeStamp($"{ExperienceDeserializer.Instance.ExperienceName} Transcript - {message}");
            }
        }
        #endregion
    }
}
