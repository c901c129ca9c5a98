/*
 * Turns a finished voice recording into a networked prompt for the conversation the local user is
 * in. Start subscribes HandleRecordingEnded to OnRecordingReady. The processing method checks
 * three things in order: the local user has a current conversation, is its active speaker, and the
 * conversation is Idle. Only then does it switch the conversation to speech-to-text processing,
 * transcribe the clip with stt and send the text through the conversation interface's
 * LabsAIConversationInterfaceBase component. A failed transcription or a thrown exception returns
 * the conversation to Idle. The clip is destroyed on each discard path and after the transcription
 * attempt.
 */
using System.Threading.Tasks;
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;
using BRATAREL;

namespace BrabeMex.AI
{
    public class LabsVoiceRecordingManager : VoiceRecordingManager
    {
        [SerializeField] private SpeechToText stt;
        
        /// <summary>
        /// Holds the last result of AllowProcessing; NaughtyAttributes shows it read-only in the
        /// inspector.
        /// </summary>
        [SerializeField]  [ReadOnly]
        bool _allow_processing;
        
        /// <summary>
        /// Processing is allowed exactly when the microphone manager is not muted, and the field is
        /// refreshed on each call.
        /// </summary>
        public override bool AllowProcessing()
        {
            if (LabsAIMicrophoneManager.Instance.IsMuted)
            {
                _allow_processing = false;
            }
            else
            {
                _allow_processing = true;
            }
            
            return _allow_processing;
        }
        
        void HandleRecordingEnded(AudioClip audioClip)
        {
            // The returned task is not awaited, so the event handler returns at once while
            // transcription continues asynchronously.
            ProcessRecordingAsync(audioClip);
        }

        async Task ProcessRecordingAsync(AudioClip audioClip) 
        {
            var user = User.LocalUser;
            // A user still carrying the name "User" takes the Photon nickname, but only when that
            // nickname is non-empty.
            if (user != null && !string.IsNullOrEmpty(PhotonNetwork.NickName) && user.Name == "User")
            {
                user.Name = PhotonNetwork.NickName;
            }
            var currConversation = user.CurrentConversation;

            if (currConversation == null)
            {
                // I'm not in a conversation! This should not have happened
                Debug.LogError("Local player is not a participant of any conversation and should not be in recording state. Discarding clip.");
                Destroy(audioClip);
                return;
            }

            Debug.Log("OnRecordingEnded: currentConversation.GetActiveSpeaker: " + currConversation.GetActiveSpeaker + " user: " + user.ConversationParticipant);
            if (currConversation.GetActiveSpeaker != user.ConversationParticipant)
            {
                // I'm not the leading speaker a conversation, do not process transcriptions.
                // This can happen if someone quickly lets go of the mic but our mute logic allows dictation, stop here.
                Debug.Log("Local player is not the leading speaker of the conversation, discarding clip.");
                Destroy(audioClip);
                return;
            }

            // Resets the conversation to Idle as well as discarding the clip, so the next
            // recording starts from Idle.
            if (currConversation.CurrentState != AIConversationManager.ConversationState.Idle)
            {
                Debug.LogWarning("Refusing transcription while agents are processing. Discarding clip.");
                currConversation.SetStateToIdle();
                Destroy(audioClip);
                return;
            }
            
            // Set before the await so the conversation shows it is busy while the clip is being
            // transcribed.
            currConversation.SetStateToProcessingUserSpeechToText();
            try
            {
                string transcription = await stt.ProcessClip(audioClip);
                // A null transcription counts as a failure, which resets to Idle and destroys the
                // clip before returning so it is not destroyed twice.
                if (transcription == null)
                {
                    Debug.LogError("Failed to process clip.");
                    currConversation.SetStateToIdle();
                    Destroy(audioClip);
                    return;
                }
                
                Debug.Log("SENDING PROMPT REQUEST (NETWORKED)...");
                // The transcription is sent on behalf of the local Photon player with false as the
                // final argument.
                currConversation.GetInterface.GetComponent<LabsAIConversationInterfaceBase>().SendPromptRequestNetworked(PhotonNetwork.LocalPlayer, transcription, false);
                Debug.Log("...SENT!");
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Error processing clip: " + ex.Message);
                currConversation.SetStateToIdle();
            }
            // Reached after both a successful send and a caught exception.
            Destroy(audioClip);
        }
        
        private void Start()
        {
            OnRecordingReady += HandleRecordingEnded;
        }

        private void OnDestroy()
        {
            OnRecordingReady -= HandleRecordingEnded;
        }
    }
}
