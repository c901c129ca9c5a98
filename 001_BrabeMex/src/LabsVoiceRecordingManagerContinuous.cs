using BRATAREL;
using NaughtyAttributes;
using DorsaVel;
using System.Threading.Tasks;
using UnityEngine;
using BrabeMex.AI;
using Photon.Pun;

public class LabsVoiceRecordingManagerContinuous : VoiceRecordingManager
{
    [SerializeField] protected SpeechToText stt;

    /// <summary>
    /// Recomputed on every AllowProcessing call; shown read-only so the current value is visible in
    /// the inspector.
    /// </summary>
    [SerializeField, ReadOnly] private bool _allow_processing = false; // this updates every frame to say whether to call to AI server
    public override bool AllowProcessing() {
        if (LabsAIMicrophoneManager.Instance.IsMuted) _allow_processing = false; // if our microphone is muted, we wont be allowed to transcribe
        else _allow_processing = true;
        return _allow_processing;
    }

    // Called when a recording is ended.
    private void HandleRecordingEnded(AudioClip audioClip){
        // Not awaited, so exceptions outside the try block below are not seen by the caller.
        ProcessRecordingAsync(audioClip);
    }

    // Pass results to conversation manager
    protected virtual async Task ProcessRecordingAsync(AudioClip audioClip){
        User user = User.LocalUser;
        // If we updated the user's name (i.e. they defined it in edit mode), we need to update it in the conversation as well.
        if (user != null && !string.IsNullOrEmpty(PhotonNetwork.NickName) && user.Name == "User"){
            user.Name = PhotonNetwork.NickName;
            Debug.Log($"Updated User name from 'User' to '{PhotonNetwork.NickName}' for Labs AI conversation");
        }

        // Dereferences user without a null check, unlike the condition above.
        AIConversationManager currentConversation = user.CurrentConversation;
        
        // If there are errors, we need to handle it.
        if (currentConversation == null){
            Debug.LogError("Local player is not a participant of any conversation and should not be in recording state. Discarding clip.");
            Destroy(audioClip);
            return;
        }
       
        Debug.Log("OnRecordingEnded: currentConversation.GetActiveSpeaker: " + currentConversation.GetActiveSpeaker + " user: " + user.ConversationParticipant);

        // Only the active speaker's clips are transcribed; everyone else's are dropped so one turn
        // yields one message.
        if (currentConversation.GetActiveSpeaker != User.LocalUser.ConversationParticipant){
            Debug.Log("Local player is not the leading speaker of the conversation, discarding clip.");
            Destroy(audioClip);
            return;
        }

        // The state must be reset to idle on every failure path below, or the conversation stays
        // in speech-to-text processing.
        currentConversation.SetStateToProcessingUserSpeechToText(); // Recording ready for processing.
        try
        {
            string transcription = await stt.ProcessClip(audioClip);
            if (transcription == null)
            {
                Debug.LogError("Failed to process clip.");
                currentConversation.SetStateToIdle();
                Destroy(audioClip);
                return;
            }

            Debug.Log("SENDING PROMPT REQUEST (NETWORKED)...");
            // Adds the message directly to the conversation instead of sending a networked prompt
            // request.
            await currentConversation.AddMessage(new ConversationMessage(User.LocalUser.ConversationParticipant, transcription));
            Debug.Log("...SENT!");
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error processing clip: " + e.Message);
            currentConversation.SetStateToIdle();
        }

        // The clip is destroyed on every path so recorded audio is not kept in memory.
        Destroy(audioClip);
        
    }
    

    #region Unity Functions
    void Start() {
        OnRecordingReady += HandleRecordingEnded;
    }
    
    void OnDestroy() {
        OnRecordingReady -= HandleRecordingEnded;
    }
    #endregion
}
