/*
 * Fills the video-call screen's meeting titles, start message and NPC name from an agent and shows
 * a live clock, kept as one instance.
 */
using System;
using TMPro;
using UnityEngine;

namespace AIPlayer
{
    public class VideoCallSceneController : MonoBehaviour
    {
        #region Variables
        public static VideoCallSceneController Instance { get; private set; }

        public TMP_Text startScreenMeetingTitle;
        public TMP_Text startScreenMessage;

        public TMP_Text meetingTitleB;
        public TMP_Text currentTime;
        public TMP_Text npcName;
        #endregion Variables

        #region Initialization
        private void Start()
        {
            // A second instance removes only this component, not its GameObject.
            if ((Instance != null) && (Instance != this))
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        protected void Update()
        {
            // Update time
            DateTime now = DateTime.Now;
            // Rewritten every frame with 12-hour time and AM/PM, for example "02:05 PM".
            currentTime.text = now.ToString("hh:mm tt"); // 12-hour format with AM/PM
        }

        /// <summary>
        /// All three texts are built from the agent object's name.
        /// </summary>
        public void SetPropertiesFromAgents(ExperienceAgent agent)
        {
            npcName.text = agent.name;

            meetingTitleB.text = $"Session with {agent.name}";
            startScreenMeetingTitle.text = $"Session with {agent.name}";
            startScreenMessage.text = $"{agent.name} is in this call";
        }
        #endregion Initialization
    }
}
