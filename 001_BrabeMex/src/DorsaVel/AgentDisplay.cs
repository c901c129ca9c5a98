/*
 * Shows an agent's current activity as one of four status icons and passes some changes on to
 * other players. In Start it subscribes to listening events from the agent interface and to
 * thinking and speaking events from the agent. Each handler picks a sprite and records the
 * matching StatusSpriteType. Some handlers send that state as a byte through the telegram
 * registered in LazyRegister, and the receiving peers apply it with UpdateStatusSprite; the other
 * handlers change only the local image.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Recognissimo.Components;
using Recognissimo;
using Photon.Voice.Unity;
using AI.NPC;
using valvivel.web.ai;
using AIPlayer;
using Photon.Voice.PUN;
using TelegramSystem;

namespace DorsaVel
{
    [RequireComponent(typeof(valvivel.web.ai.Agent), typeof(AgentInterface))]
    public class AgentDisplay : MonoBehaviourPunCallbacks, ILazyTelegram
    {
        [SerializeField][Foldout("Icons")] private Sprite thinking;
        [SerializeField][Foldout("Icons")] private Sprite speaking;
        [SerializeField][Foldout("Icons")] private Sprite listening;
        [SerializeField][Foldout("Icons")] private Sprite deaf;

        [SerializeField][Foldout("UI")] private Image status;
        /// <summary>
        /// Last state shown; its byte value is what gets sent to other peers.
        /// </summary>
        private StatusSpriteType statusSpriteType;

        private Agent agent;
        private AgentInterface _interface;

        public void LazyRegister()
        {
            // Binds the telegram name to UpdateStatusSprite on this photonView, so a telegram for
            // this object arriving on another client runs UpdateStatusSprite there.
            Telegram.Register("update_status_sprite", photonView, UpdateStatusSprite);
        }

        private void Start()
        {
            // Components are looked up and interface events subscribed only when agent is still
            // unassigned; the agent listeners below are added on every Start call.
            if (agent == null)
            {
                _interface = GetComponent<AIPlayer.AgentInterface>();
                agent = GetComponent<Agent>();

                _interface.OnStartListening += OnStartListening;
                _interface.OnStopListening += OnStopListening;

            }

            agent.OnStartThinking.AddListener(OnStartThinking);
            agent.OnStartSpeaking.AddListener(OnStartSpeaking);
            agent.OnStopSpeaking.AddListener(OnStopSpeaking);

        }

        public override void OnJoinedRoom()
        {
            bool isMaster = PhotonNetwork.IsMasterClient;
        }

        /// <summary>
        /// Goes to RpcTarget.Others only, so the sender has to set its own sprite first, which the
        /// callers do before calling this.
        /// </summary>
        private void UpdateStatusSpriteNetworked(byte statusSpriteIndex) => photonView.SendTelegram("update_status_sprite", RpcTarget.Others, statusSpriteIndex);

        private void UpdateStatusSprite(byte statusSpriteIndex)
        {
            // The byte is cast back to StatusSpriteType; a value that matches no case leaves the
            // current sprite unchanged.
            switch ((StatusSpriteType)statusSpriteIndex)
            {
                case StatusSpriteType.Listening:
                    status.sprite = listening;
                    break;
                case StatusSpriteType.Speaking:
                    status.sprite = speaking;
                    break;
                case StatusSpriteType.Thinking:
                    status.sprite = thinking;
                    break;
                case StatusSpriteType.Deaf:
                    status.sprite = deaf;
                    break;
                default:
                    break;
            }
        }

        private void OnStartListening()
        {
            // Skipped while the agent is busy or the interface is muted, so a listening cue does
            // not replace the thinking or speaking icon.
            if (agent.IsBusy == false && _interface.IsMuted == false)
            {
                status.sprite = listening;
                statusSpriteType = StatusSpriteType.Listening;
                // Calls the local handler, not the networked one, so other peers are not told
                // about this change.
                UpdateStatusSprite((byte)statusSpriteType);
            }
        }

        private void OnStartThinking()
        {
            status.sprite = thinking;
            statusSpriteType = StatusSpriteType.Thinking;
        }

        private void OnStartSpeaking()
        {
            status.sprite = speaking;
            statusSpriteType = StatusSpriteType.Speaking;
            UpdateStatusSpriteNetworked((byte)statusSpriteType);
        }

        private void OnStopListening()
        {
            // The deaf icon is shown only when the agent is idle; during a response the current
            // icon stays.
            if (agent.IsBusy == false)
            {
                status.sprite = deaf;
                statusSpriteType = StatusSpriteType.Deaf;
            }
        }

        private void OnStopSpeaking()
        {
            // After speaking, the icon falls back to deaf when muted and to listening otherwise;
            // the result is applied locally only.
            status.sprite = _interface.IsMuted ? deaf : listening;
            statusSpriteType = _interface.IsMuted ? StatusSpriteType.Deaf : StatusSpriteType.Listening;
            UpdateStatusSprite((byte)statusSpriteType);
        }

        private void OnStopThinking()
        {
            status.sprite = _interface.IsMuted ? deaf : listening;
            statusSpriteType = _interface.IsMuted ? StatusSpriteType.Deaf : StatusSpriteType.Listening;
            UpdateStatusSpriteNetworked((byte)statusSpriteType);

        }

    }
}
