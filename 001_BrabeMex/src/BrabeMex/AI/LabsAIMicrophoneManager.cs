/*
 * Decides whether the local microphone listens by combining four mute flags: out of conversation
 * range, muted by the user, an agent busy, and a system mute. Every path ends in _Mute. _Mute
 * stores the range and user flags and then does one of two things. If nothing is muted, it enables
 * the microphone handler and recorder and fires OnStartListening; otherwise it fires
 * OnStopListening. Update polls the current conversation and watches the system and user flags, so
 * that changes made by plain assignment still lead to a recalculation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using BRATAREL;

namespace BrabeMex.AI
{
    public class LabsAIMicrophoneManager : VXRLCallbacksPun
    {
        static LabsAIMicrophoneManager _instance;

        public System.Action OnStartListening;
        public System.Action OnStopListening;

        public System.Runtime.Serialization.ISafeSerializationData s;

        public static LabsAIMicrophoneManager Instance => _instance;
        
        public VoiceRecordingManagerBase voiceRecordingManager;
        [SerializeField] private LabsMicrophoneHandler microphoneHandler;

        // --------------------
        // Events
        // --------------------

        public Action onConversationRangeMute;
        public Action onConversationRangeUnmute;

        public Action onUserMute;
        public Action onUserUnmute;
        
        public Action onAgentActiveMute;
        public Action onAgentActiveUnmute;
        
        public Action onSystemMute;
        public Action onSystemUnmute;

        [SerializeField][ReadOnly]
        private bool conversation_range_mute;
        
        [SerializeField][ReadOnly]

        private bool user_mute;
        
        [SerializeField][ReadOnly]

        private bool _agent_active_mute;
        /// <summary>
        /// Only Update sets this flag, from whether the current conversation is busy.
        /// </summary>
        public bool agent_active_mute => _agent_active_mute;
        
        [SerializeField][ReadOnly]

        private bool system_mute;
        public void SetSystemMute(bool val)
        {
            system_mute = val;
            // Passes the current range and user flags, so only the system flag has changed when
            // the state is recalculated.
            _Mute(conversation_range_mute, user_mute);
        }

        private bool _last_system_mute;
        private bool _last_user_mute;
        
        /// <summary>
        /// Any single flag mutes; listening requires all four to be false.
        /// </summary>
        public bool IsMuted => conversation_range_mute || user_mute || agent_active_mute || system_mute;

        // --------------------
        // Private State
        // --------------------
        
        private AIConversationManager currentConversation;

        void Awake()
        {
            _instance = this;
        }

        void Start()
        {
            if(microphoneHandler != null && voiceRecordingManager != null)
            {
                voiceRecordingManager.SetMicrophoneHandler(microphoneHandler);
            }

            // The manager starts muted for range until something calls
            // ToggleConversationRangeMute(false).
            ToggleConversationRangeMute(true);
        }

        void Update()
        {
            bool change = false;
            
            // --------------------
            // Agent talking
            // --------------------


            if (currentConversation != null)
            {
                // While a conversation is set, agent mute follows its busy state. With no
                // conversation, range mute is forced on.
                if (_agent_active_mute != currentConversation.IsBusy)
                {
                    _agent_active_mute = currentConversation.IsBusy;
                    change = true;
                }
            }
            else
            {
                if (conversation_range_mute == false)
                {
                    conversation_range_mute = true;
                    change = true;
                }
            }

            // The system and user flags can change without _Mute being called; InitRoutine, for
            // example, assigns user_mute directly. These last-seen copies catch such changes on
            // the next frame.
            if (_last_system_mute != system_mute)
            {
                _last_system_mute = system_mute;
                change = true;
            }

            if (_last_user_mute != user_mute)
            {
                _last_user_mute = user_mute;
                change = true;
            }

            if (change)
            {
                // At most one recalculation per frame, however many flags changed.
                _Mute(conversation_range_mute, user_mute);
            }
        }
        public override void OnEnable()
        {
            StartCoroutine(InitRoutine());
        }

        private IEnumerator InitRoutine()
        {
            yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady);
            yield return new WaitUntil(() => LocalPlayerManager.NetworkPlayerRef != null);
            
            // The nametag's flag is inverted before use, so a true value from the nametag unmutes
            // the user here.
            LocalPlayerManager.NetworkPlayerRef.NametagManager.OnMicMuteStatusChanged += delegate(bool b) { ToggleUserMute(!b); };
            
            Debug.Log("InitRoutine");
            
            //User Mute Code
            user_mute = LocalPlayerManager.NetworkPlayerRef.NametagManager.IsMuted;
        }

        public override void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
        {
            Debug.Log("OnPlayerPropertiesUpdate");

            // Only updates for this view's owner count. A missing or non-bool IsMuted value is
            // treated as unmuted.
            if (targetPlayer != photonView.Owner) return;
            bool isMuted = targetPlayer.CustomProperties.TryGetValue("IsMuted", out var value)
                           && value is bool b && b;

            ToggleUserMute(isMuted);
        }

        // --------------------
        // Public API
        // --------------------

        public void Mute(bool system = false)
        {
            // Sets the user flag on and keeps range mute as it is; UnMute clears the same flag.
            _Mute(conversation_range_mute, true);
        }

        public void UnMute(bool system = false)
        {
            _Mute(conversation_range_mute, false);
        }

        public void SetConversation(AIConversationManager conversation)
        {
            currentConversation = conversation;
        }
        public void ToggleConversationRangeMute(bool _conversation_range_mute)
        {
            // Each toggle replaces one flag, keeps the other, and recalculates.
            _Mute(_conversation_range_mute, user_mute);
        }
        
        public void ToggleUserMute(bool _user_mute)
        {
            _Mute(conversation_range_mute, _user_mute);
        }

        public void RecalculateMute()
        {
            Debug.Log("Recalculate Mute!");
            _Mute(conversation_range_mute, user_mute);
        }
        
        private void _Mute(bool _conversation_range_mute, bool _user_mute = false)
        {
            if (_conversation_range_mute != conversation_range_mute)
            {
                conversation_range_mute = _conversation_range_mute;
            }
            
            if (_user_mute != user_mute)
            {
                user_mute = _user_mute;
            }


            if (!IsMuted)
            {
                // Unmuting enables the handler and the recorder. Muting only raises
                // OnStopListening and leaves both as they are. The events fire on every call, even
                // when the outcome has not changed.
                OnStartListening?.Invoke();
                microphoneHandler.enabled = true;
                voiceRecordingManager.enabled = true;
            }
            else
            {
                OnStopListening?.Invoke();
            }
        }
        
        // --------------------
        // Events
        // --------------------

        private void OnConversationSpeakerChanged(AIConversationParticipant newSpeaker)
        {
        }
        
        float NormalizeVolume(float volume)
        {
            const float minDb = -60f;
            const float maxDb = 0f;

            volume = Mathf.Clamp(volume, minDb, maxDb);

            // Maps -60 to 0 dB linearly onto 0 to 1. For example, -30 gives (-30 + 60) / 60 = 0.5,
            // and anything below -60, such as -80, clamps to 0.
            return (volume - minDb) / (maxDb - minDb);
        }
    }
}
