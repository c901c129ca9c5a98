using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AIPlayer
{
    /// <summary>
    /// The panel of the multi-agent chat: the transcript, the shared prompt field with its send
    /// button, the raised-hand marker and the microphone toggle. Prompts are answered by the
    /// AgentManager of the master client.
    /// </summary>
    public class AgentInterface : MonoBehaviourPun
    {
        [SerializeField] private valvivel.web.ai.AgentManager agentManager;
        [SerializeField] private TMP_Text transcriptText;
        [SerializeField] private ScrollRect transcriptScroll;
        [SerializeField] private TMP_InputField promptInput;
        [SerializeField] private Button sendButton;
        [SerializeField] private GameObject raisedHandMarker;
        [SerializeField] private Toggle microphoneToggle;

        private readonly List<string> lines = new List<string>();

        public event Action OnStartListening;
        public event Action OnStopListening;

        /// <summary>
        /// True while the microphone toggle is off (or there is none).
        /// </summary>
        public bool IsMuted => microphoneToggle == null || !microphoneToggle.isOn;

        private void Awake()
        {
            if (agentManager == null) agentManager = FindAnyObjectByType<valvivel.web.ai.AgentManager>();
        }

        private void Start()
        {
            if (sendButton != null)
                sendButton.onClick.AddListener(() => SendPromptRequestNetworked(PhotonNetwork.LocalPlayer, promptInput.text, true));
            if (microphoneToggle != null)
                microphoneToggle.onValueChanged.AddListener(on =>
                {
                    if (on) OnStartListening?.Invoke();
                    else OnStopListening?.Invoke();
                });
        }

        public void AddToTranscript(string username, string text)
        {
            AddLine("<b>" + username + ":</b> " + text);
        }

        public void AddToTranscript(string text)
        {
            AddLine(text);
        }

        private void AddLine(string line)
        {
            lines.Add(line);
            if (transcriptText != null) transcriptText.text = string.Join("\n", lines);
        }

        public void ClearTranscript()
        {
            lines.Clear();
            if (transcriptText != null) transcriptText.text = "";
        }

        public void ScrollToBottom()
        {
            if (transcriptScroll != null) transcriptScroll.verticalNormalizedPosition = 0f;
        }

        public void ClearInput()
        {
            if (promptInput != null) promptInput.text = "";
        }

        public void RaiseHand()
        {
            if (raisedHandMarker != null) raisedHandMarker.SetActive(true);
        }

        public void LowerHand()
        {
            if (raisedHandMarker != null) raisedHandMarker.SetActive(false);
        }

        /// <summary>
        /// Hands a prompt, in the name of the player who sent it, to the agents: a client sends it
        /// to the master client, which alone runs the agents. Blank prompts are dropped, and so are
        /// prompts while the microphone is muted unless overrideMute (typed and scripted prompts).
        /// </summary>
        public void SendPromptRequestNetworked(Player sender, string prompt, bool overrideMute = false)
        {
            if (string.IsNullOrWhiteSpace(prompt) || (IsMuted && !overrideMute)) return;
            string username = sender != null ? sender.NickName : "";
            if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient)
                photonView.RPC(nameof(ReceivePromptRequest), RpcTarget.MasterClient, prompt, username);
            else
                ReceivePromptRequest(prompt, username);
        }

        [PunRPC]
        private void ReceivePromptRequest(string prompt, string username)
        {
            agentManager.SendUserInput(prompt, username);
        }
    }
}
