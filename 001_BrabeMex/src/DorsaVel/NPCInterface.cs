/*
 * Shows an NPC's transcript and a status icon and keeps both in step across the Photon room. Start
 * subscribes to the NPC and listener events, and each thinking, speaking or listening change sets
 * the local sprite, then sends its StatusSpriteType as a byte telegram to the other clients.
 * Transcript changes are sent only by the master client, which updates its own text and sends the
 * full transcript to the others. LazyRegister registers the telegram handlers that receive both
 * kinds of message. When the text grows past 700 units tall, ScrollToBottom shifts it to keep the
 * latest lines in view.
 */
using Photon.Pun;
using TelegramSystem;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using Recognissimo.Components;
using Recognissimo;
using TMPro;


namespace DorsaVel
{
    [RequireComponent(typeof(NPC), typeof(NPCListener))]
    public class NPCInterface : MonoBehaviourPun, ILazyTelegram
    {
        [SerializeField, Foldout("Icons")] private Sprite thinking, speaking, listening, deaf;
        [SerializeField, Foldout("UI")] private TMP_Text transcript;
        private RectTransform transcriptRect;
        [SerializeField, Foldout("UI")] private Image status;

        [SerializeField, Foldout("STT")] private MicrophoneSpeechSource microphone;

        private StatusSpriteType statusSpriteType;

        private NPC npc;
        private NPCListener listener;

        public GameObject interfaceParent;

        PhotonView photon_view;
        
        /// <summary>
        /// compensating for a lack of getting called when dynamically adding a listener to a static class event probably because of it getting called before this
        /// gameobject/component is active or possibly instantiated on photon network
        /// </summary>
        public void LazyRegister()
        {
            // telegrams can be sent automatically once registered.
            Telegram.Register("send_transcript", photon_view, ReceiveTranscript);
            // Incoming status bytes go to UpdateStatusSprite, which maps them back to sprites.
            Telegram.Register("update_status_sprite", photon_view, UpdateStatusSprite);
        }

        /// <summary>
        /// Runs after the NPC's Awake-time Init, so the NPC's own listeners on these UnityEvents
        /// are added first and run before these.
        /// </summary>
        private void Start()
        {
            photon_view = GetComponent<PhotonView>();
            listener = GetComponent<NPCListener>();
            listener.OnStartListening += OnStartListening;
            listener.OnStopListening += OnStopListening;

            npc = GetComponent<NPC>();
            npc.OnUpdateTranscript += UpdateTranscript;
            npc.OnStartThinking.AddListener(OnStartThinking);
            npc.OnStartSpeaking.AddListener(OnStartSpeaking);
            npc.OnStopSpeaking.AddListener(OnStopSpeaking);
            npc.OnStopThinking.AddListener(OnStopThinking);

            transcriptRect = transcript.rectTransform;
        }

        /// <summary>
        /// Handler for the "send_transcript" telegram on non-master clients. It replaces the whole
        /// text instead of appending, so every message carries the full transcript.
        /// </summary>
        public void ReceiveTranscript(string text)
        {
            transcript.text = text;

            if (transcriptRect.rect.height > 700)
            {
                ScrollToBottom();
            }
        }
        
        public void UpdateTranscript()
        {
            // Clients that are not master ignore local transcript changes and show only what the
            // master sends.
            if (PhotonNetwork.IsMasterClient)
            {
                photon_view.SendTelegram("send_transcript", RpcTarget.Others, npc.conversation_transcript);
                
                //update own transcript
                transcript.text = npc.conversation_transcript;
              
                if (transcriptRect.rect.height > 700)
                {
                    ScrollToBottom();
                }
            }
        }

        /// <summary>
        /// Example: a text rect 1000 units tall is placed at anchored y 500, half its height.
        /// </summary>
        void ScrollToBottom()
        {
            var transcript_anchorpos = transcriptRect.anchoredPosition;
            transcript_anchorpos.y = transcriptRect.rect.height / 2;
            transcriptRect.anchoredPosition = transcript_anchorpos;
        }

        /// <summary>
        /// Sent to the other clients only, because the caller has already set the local sprite.
        /// </summary>
        private void UpdateStatusSpriteNetworked(byte statusSpriteIndex)
        {
            photonView.SendTelegram("update_status_sprite", RpcTarget.Others, statusSpriteIndex);
        }

        /// <summary>
        /// A byte that matches no StatusSpriteType case leaves the current sprite unchanged.
        /// </summary>
        private void UpdateStatusSprite(byte statusSpriteIndex)
        {
            switch (statusSpriteIndex)
            {
                case (byte)StatusSpriteType.Listening:
                    status.sprite = listening;
                    break;

                case (byte)StatusSpriteType.Speaking:
                    status.sprite = speaking;
                    break;

                case (byte)StatusSpriteType.Thinking:
                    status.sprite = thinking;
                    break;

                case (byte)StatusSpriteType.Deaf:
                    status.sprite = deaf;
                    break;
            }
        }

        #region SpriteEventHandlers

        private void OnStartListening()
        {
            // While the listener is muted, the start of listening leaves the icon and the stored
            // state as they are.
            if (listener.isMuted) return;

            status.sprite = listening;
            statusSpriteType = StatusSpriteType.Listening;
            UpdateStatusSpriteNetworked((byte)statusSpriteType);
        }

        private void OnStartThinking()
        {
            status.sprite = thinking;
            statusSpriteType = StatusSpriteType.Thinking;
            UpdateStatusSpriteNetworked((byte)statusSpriteType);
        }

        private void OnStartSpeaking()
        {
            status.sprite = speaking;
            statusSpriteType = StatusSpriteType.Speaking;
            UpdateStatusSpriteNetworked((byte)statusSpriteType);
        }

        private void OnStopListening()
        {
            status.sprite = deaf;
            statusSpriteType = StatusSpriteType.Deaf;
            UpdateStatusSpriteNetworked((byte)statusSpriteType);
        }

        private void OnStopSpeaking()
        {
            // When speech ends, the icon shows listening only if a player is still in range, and
            // deaf otherwise.
            if (listener.IsInRange)
            {
                status.sprite = listening;
                statusSpriteType = StatusSpriteType.Listening;
                UpdateStatusSpriteNetworked((byte)statusSpriteType);
            }
            else
            {
                status.sprite = deaf;
                statusSpriteType = StatusSpriteType.Deaf;
                UpdateStatusSpriteNetworked((byte)statusSpriteType);
            }
        }

        private void OnStopThinking()
        {
            // Uses the same in-range choice as OnStopSpeaking, so a failed run that ends thinking
            // also returns the icon to listening or deaf.
            if (listener.IsInRange)
            {
                status.sprite = listening;
                statusSpriteType = StatusSpriteType.Listening;
                UpdateStatusSpriteNetworked((byte)statusSpriteType);
            }
            else
            {
                status.sprite = deaf;
                statusSpriteType = StatusSpriteType.Deaf;
                UpdateStatusSpriteNetworked((byte)statusSpriteType);
            }
        }

        #endregion

    }
}
