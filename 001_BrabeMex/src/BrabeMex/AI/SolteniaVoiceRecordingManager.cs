/*
 * Turns each finished recording from the assigned VoiceRecordingManager into text and, unless in
 * transcribe-only mode, sends it as a networked prompt to the current conversation's
 * SolteniaAgentInterface. Enabling subscribes to the recorder's OnRecordingReady event, and
 * disabling or destroying unsubscribes and cleans up. Each clip flows from OnRecordingEnded
 * through OnRecordingEndedAsync into ProcessRecordingAsync, and the clip is destroyed once
 * processing finishes, returns early or throws. Processing is allowed only while the shared
 * microphone manager is not muted.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json.Linq;

using BRATAREL;

using UnityEngine.Events;
using tpr.packets.ai.user.audio;
using tpr.packets.ai.agent;
using VXR.AI;
using BRATAREL.Packets;
using NaughtyAttributes;

namespace BrabeMex.AI
{
    public class SolteniaVoiceRecordingManager : VoiceRecordingManager
    {
        public UnityEvent<string> OnTranscriptionCompleted;
        public UnityEvent OnStartTranscription;
        public UnityEvent OnEndJustTranscription;

        [SerializeField] private VoiceRecordingManager vrm;
        [SerializeField] private SpeechToText stt;

        /// <summary>
        /// When true, a clip is transcribed and reported without needing a conversation and without
        /// sending a prompt.
        /// </summary>
        public bool justTranscribe = false;
        public bool dontAddToTranscript = false;

        /// <summary>
        /// Mirrors the last AllowProcessing result so it can be watched in the inspector.
        /// </summary>
        [SerializeField, ReadOnly] private bool _allow_processing;

        public void SetJustTranscribe(bool value)
        {
            this.justTranscribe = value;
        }

        public override bool AllowProcessing()
        {
            // Recomputed on every call from the microphone manager's mute state, so it never goes
            // stale.
            _allow_processing = !LabsAIMicrophoneManager.Instance.IsMuted;
            return _allow_processing;
        }

        private void OnRecordingEnded(AudioClip audioClip)
        {
            try
            {
                // Only exceptions thrown before the async method's first await reach this catch.
                this.OnRecordingEndedAsync(audioClip);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Error processing clip p1: " + e.Message);
                UnityEngine.Debug.LogError("Error processing clip p2: " + e.StackTrace);
            }
        }

        private async void OnRecordingEndedAsync(AudioClip audioClip)
        {
            try
            {
                await ProcessRecordingAsync(audioClip);
            }
            finally
            {
                // Runs on every exit path, so the clip is freed even when processing discards it
                // or fails.
                Destroy(audioClip);
            }
        }

        private async Task ProcessRecordingAsync(AudioClip audioClip)
        {
            Debug.Log("OnRecordingEnded...");

            // Called before any check, so it also runs when the clip is discarded below.
            LabsAIMicrophoneManager.Instance.ToggleConversationRangeMute(false);

            var localUser = User.LocalUser;
            if (localUser == null)
            {
                UnityEngine.Debug.LogError("Local player is not a user, discarding clip.");
                return;
            }

            // Overwritten on every clip, whatever name the user had before.
            localUser.Name = "Patient";

            var conversation = User.LocalUser.CurrentConversation;
            // In transcribe-only mode a missing conversation is allowed, and the null-conditional
            // SetBusy calls are then skipped.
            if (!this.justTranscribe && conversation == null)
            {
                UnityEngine.Debug.LogError("Local player is not a participant of any conversation and should not be in recording state. Discarding clip.");
                return;
            }

            try
            {
                OnStartTranscription.Invoke();
                // Marks the conversation busy during transcription; if ProcessClip throws, the
                // catch below clears the flag.
                conversation?.SetBusy(true);

                string cleanText = await stt.ProcessClip(audioClip);

                conversation?.SetBusy(false);

                // Listeners receive the text before the null check, so a failed transcription
                // still raises this event with null.
                this.OnTranscriptionCompleted.Invoke(cleanText);

                if (this.justTranscribe)
                {
                    OnEndJustTranscription?.Invoke();

                    return;
                }

                if (cleanText == null)
                {
                    UnityEngine.Debug.LogError("Failed to process clip.");
                    return;
                }

                UnityEngine.Debug.Log("SENDING PROMPT REQUEST (NETWORKED)...");
                // Requires a SolteniaAgentInterface on the conversation's interface object;
                // without one this throws and is logged below.
                var rai = conversation.GetInterface.GetComponent<SolteniaAgentInterface>();
                // The conversation is non-null here because the justTranscribe case has returned
                // and the earlier check required one otherwise.
                rai.SendPromptRequestNetworked(Photon.Pun.PhotonNetwork.LocalPlayer, cleanText, false);
                UnityEngine.Debug.Log("...SENT!");
            }
            catch (Exception e)
            {
                // Clears the busy flag set above when transcription or sending throws.
                conversation?.SetBusy(false);
                UnityEngine.Debug.LogError("Error processing clip: " + e.Message);
            }
        }

        private void OnEnable()
        {
            vrm.OnRecordingReady += OnRecordingEnded;
        }

        private void OnDisable()
        {
            // Unsubscribing first stops new clips from arriving while the state is cleared.
            vrm.OnRecordingReady -= OnRecordingEnded;

            this.Cleanup();
            this.ClearBuffersAndState();
        }

        private void OnDestroy()
        {
            // Removing a handler that is not subscribed has no effect, so running after OnDisable
            // is harmless.
            vrm.OnRecordingReady -= OnRecordingEnded;

            this.Cleanup();
        }
    }
}
