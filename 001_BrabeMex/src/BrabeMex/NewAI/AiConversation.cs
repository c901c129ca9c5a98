using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.NewAI
{
    public class AiConversation : MonoBehaviour
    {
        [TextArea(4, 10)]
        [SerializeField] private string additionalContext;
        [Min(1)]
        [SerializeField] private int maxResponders = 3;
        [SerializeField] private AiAvatar[] avatarsInConversation;
        [SerializeField] private AiListeningMode listeningMode;
        [SerializeField] private bool logPayloads;
        [SerializeField] private bool showReferences;
        [ShowIf("showReferences")][SerializeField] private AiListener listener;
        [ShowIf("showReferences")][SerializeField] private AiHearingZone hearingZone;
        [ShowIf("showReferences")][SerializeField] private GameObject talkButtonRoot;
        [ShowIf("showReferences")][SerializeField] private GameObject stopButtonRoot;
        [ShowIf("showReferences")][SerializeField] private GameObject cancelButtonRoot;
        [ShowIf("showReferences")][SerializeField] private GameObject interruptButtonRoot;
        [ShowIf("showReferences")][SerializeField] private AiStatusView statusView;
        [ShowIf("showReferences")][SerializeField] private AiTranscriptView transcript;
        [ShowIf("showReferences")][SerializeField] private AiPhotonSession photonSession;
        /// True once the conversation both has a free turn and at least one avatar able to speak.
        /// Code prompts check this first.
        public bool CanAcceptPrompt => isActiveAndEnabled && !turnActive && CountAvailable() > 0;

        /// True from the moment an utterance arrives until its turn is fully handed over. The mic watcher
        /// reads this with IsPlayingSpeech so a release that lands in the gap between transcript and reply
        /// doesn't drop the recording it just bought.
        public bool HasPendingUtterance { get; private set; }

        private readonly AiDialogue dialogue = new AiDialogue();
        // Members in authored order.
        private readonly List<AiAvatar> members = new List<AiAvatar>();
        // Conversations currently eligible to join a walking avatar.
        private static readonly List<AiConversation> Enabled = new List<AiConversation>();
        private CancellationTokenSource lifetime = new CancellationTokenSource();
        private AiAvatar speaking;
        private bool turnActive;
        private bool talking;
        private bool clickArmed;
        private bool insideZone;
        private int replyActor = -1;
        private bool announcedDeafened;
        private bool announcedOffline;
        private bool statusOwned;
        private int turnId;
        private int statusActor;
        private string statusState = "idle";

        public AiListeningMode ListeningMode => listeningMode;
        public bool IsDeafened => Deafened;
        public bool IsOffline => AiSpeechClient.IsOffline;

        /// True while any member is still playing synthesized speech.
        /// Reads false once every member is silent, or when the conversation has none.
        /// Polled by the mic watcher so it knows not to drop the recording it just bought.
        public bool IsPlayingSpeech
        {
            get
            {
                for (int i = 0; i < members.Count; i++)
                    if (members[i] != null && members[i].IsPlayingSpeech) return true;
                return false;
            }
        }

        /// Whether the local player is inside the authored hearing zone.
        public bool LocalInsideTrigger => hearingZone != null && hearingZone.LocalPlayerInside;

        private void OnEnable()
        {
            // A cancelled token is dead, so each enable starts a fresh one.
            lifetime?.Dispose();
            lifetime = new CancellationTokenSource();
            if (hearingZone != null) hearingZone.LocalPresenceChanged += OnPresence;
            if (listener != null)
            {
                listener.UtteranceReady += OnUtterance;
                listener.ForcedClosed += OnListenerClosed;
                listener.SpeechStarted += OnSpeechStarted;
                listener.RecordingDropped += OnRecordingDropped;
            }
            ApplyControls();

            // The list guard prevents a second entry when OnEnable runs again without OnDisable.
            if (!Enabled.Contains(this)) Enabled.Add(this);
            // Authored roster. Every replica has it before OnEnable runs.
            if (avatarsInConversation != null)
                for (int i = 0; i < avatarsInConversation.Length; i++) Register(avatarsInConversation[i]);
            if (hearingZone != null) hearingZone.RefreshOccupants();
            PublishStatus();
            if (photonSession != null) photonSession.RequestSnapshot();
        }

        private void Update()
        {
            bool muted = InSpace && listener != null && listener.PlayerMicClosed;
            bool deafened = listener != null && (listener.UserDeafened || listener.SystemDeafened);
            bool offline = AiSpeechClient.IsOffline;
            float level = listener != null ? listener.Level : 0f;
            if (statusView != null)
            {
                statusView.SetPlayerMuted(muted);
                statusView.SetLevel(level);
            }
            // Status is republished only when deafened or offline actually changes, not every
            // frame.
            if (deafened != announcedDeafened || offline != announcedOffline)
            {
                announcedDeafened = deafened;
                announcedOffline = offline;
                PublishStatus();
            }
        }

        private void OnDisable()
        {
            Enabled.Remove(this);
            // The busy flag is read before InterruptLocal clears turnActive; read later, it would
            // always be false.
            bool wasBusy = turnActive;
            if (hearingZone != null) hearingZone.LocalPresenceChanged -= OnPresence;
            if (listener != null)
            {
                listener.UtteranceReady -= OnUtterance;
                listener.ForcedClosed -= OnListenerClosed;
                listener.SpeechStarted -= OnSpeechStarted;
                listener.RecordingDropped -= OnRecordingDropped;
            }
            clickArmed = false;
            if (insideZone && photonSession != null) photonSession.AnnouncePresence(false);
            insideZone = false;
            // Release any recording this conversation is listening on. Void rather than wait for the player
            // to leave the zone or click again: the component is off either way and nothing is listening.
            AiListener.Release(listener);
            InterruptLocal();
            // The new source is in place before the old one is cancelled, so a continuation woken
            // by that cancel which reads lifetime sees a live token.
            var oldLifetime = lifetime;
            lifetime = new CancellationTokenSource();
            oldLifetime?.Cancel();
            // The roster is copied first because Leave and Rejoin can change membership while the
            // loop runs.
            AiAvatar[] joined = members.ToArray();
            members.Clear();
            speaking = null;
            // Every replica removes its disabled members so an avatar on a hidden object cannot keep a stale
            // membership. Only avatars that still point here may rejoin another conversation.
            for (int i = 0; i < joined.Length; i++)
            {
                // An avatar that already moved to another conversation is skipped, so leaving here
                // cannot pull it out of its new one.
                if (joined[i] == null || joined[i].CurrentConversation != this) continue;
                joined[i].Leave(this);
                Rejoin(joined[i]);
            }
            // A reply in flight loses its GameObject here; publish the change so peers
            // don't wait on interact=false until the owner's client times the turn out.
            if (wasBusy && photonSession != null && photonSession.IsAuthoritative) photonSession.BroadcastBusy(false);
        }

        public void SetAdditionalContext(string value) => photonSession.BroadcastSetting("context", value ?? string.Empty);

        public void SetListeningMode(AiListeningMode mode) => photonSession.SetListeningMode(mode);
        public void SetEnabled(bool value) => photonSession.SetEnabled(value);
        public void SetUserDeafened(bool deafened) => photonSession.SetUserDeafened(deafened);
        public void SetSystemDeafened(bool deafened) => photonSession.SetSystemDeafened(deafened);

        public void Interrupt() => photonSession.BroadcastInterrupt();

        /// Ends listening early: whatever was spoken is sent now instead of waiting out the pause.
        public void StopListening()
        {
            if (listener != null) listener.SubmitRecording();
            if (listeningMode != AiListeningMode.Click) return;
            // Stop keeps the mic live until the transcript lands, so click mode stays usable.
            clickArmed = false;
            PublishStatus();
        }

        /// Abandons the spoken reply entirely, even during the final spoken generation.
        public void CancelThinking()
        {
            if (photonSession != null) photonSession.BroadcastCancel();
        }

        public void StopButtonPressed() => StopListening();
        public void CancelButtonPressed() => CancelThinking();
        public void InterruptButtonPressed() => Interrupt();

        /// Opens a recording on an explicit request.
        public void TalkButtonPressed()
        {
            // The component can go off after a button was pressed but before Unity reports its deselect.
            if (!isActiveAndEnabled || listeningMode != AiListeningMode.Click) return;
            if (clickArmed)
            {
                clickArmed = false;
                AiListener.Release(listener);
            }
            else
            {
                clickArmed = true;
                AiListener.Claim(listener, true);
            }
            PublishStatus();
        }

        /// Replies to typed text directly, skipping the microphone and transcription.
        public void SubmitText(string text) => SubmitText(text, null);

        public void SubmitText(string text, string transcriptLine)
        {
            if (!CanAcceptPrompt || string.IsNullOrWhiteSpace(text)) return;
            Reply(text, AiLocalPlayer.SpeakerId, false, false, transcriptLine);
        }

        /// Puts an avatar back into whichever conversations are enabled and currently listing it.
        /// Called when an avatar's object activates, so one that was hidden rejoins.
        public static void Rejoin(AiAvatar avatar)
        {
            for (int i = 0; i < Enabled.Count; i++)
                if (Enabled[i] != null) Enabled[i].Register(avatar);
        }

        // Adds an avatar at its authored place. One that already has a conversation stays with it.
        private void Register(AiAvatar avatar)
        {
            if (!isActiveAndEnabled || avatar == null || !avatar.isActiveAndEnabled) return;
            int listedIndex = ListedIndex(avatar);   // -1 = not in the roster at all
            if (listedIndex < 0) return;
            AiConversation current = avatar.CurrentConversation;
            // An avatar listed in two conversations stays with the first one that registered it,
            // and the second only logs a warning.
            if (current != null && current != this)
            {
                Debug.LogWarning("AI avatar " + avatar.name + " is listed in both " + current.name + " and " + name
                    + ". It stays in " + current.name + ".", this);
                return;
            }
            if (!members.Contains(avatar))
            {
                // Insertion keeps members in authored order: the avatar goes before the first
                // member listed after it. Example: members at roster slots 0 and 3 and a new
                // avatar at slot 2 give 0, 2, 3.
                int point = members.Count;
                for (int i = 0; i < members.Count; i++)
                    if (ListedIndex(members[i]) > listedIndex) { point = i; break; }
                members.Insert(point, avatar);
            }
            avatar.Join(this);
            AiActivity activity = AiStatusView.Parse(statusState);
            // A late joiner is shown the current status at once, instead of waiting for the next
            // broadcast.
            ShowMember(avatar, activity, SpeakerFor(activity, statusActor));
        }

        // Authored order lives on the conversation, not on the avatars, so a
        // stationary avatar in a shared room cannot claim conflicting slots.
        private int ListedIndex(AiAvatar avatar)
        {
            if (avatarsInConversation == null || avatar == null) return -1;
            return System.Array.IndexOf(avatarsInConversation, avatar);
        }

        public void Unregister(AiAvatar avatar)
        {
            if (avatar == null || !members.Remove(avatar)) return;
            if (speaking == avatar) InterruptLocal();
            if (avatar.CurrentConversation == this) avatar.Leave(this);
        }

        public void HandleUtterance(string text, int actorNumber)
        {
            // Dropped, not queued: queuing across owners would reorder living dialogue.
            if (!isActiveAndEnabled || turnActive || CountAvailable() == 0) return;
            Reply(text, actorNumber, false, true);
        }

        public void ShowTranscript(string speaker, string text, bool fromUser)
        {
            dialogue.Remember(speaker, text, fromUser);
            ShowLine(speaker, text, fromUser);
        }

        public void ShowLine(string speaker, string text, bool fromUser)
        {
            if (transcript != null) transcript.Add(speaker, text, fromUser);
        }

        // Backs the player's own line out of the model's history, for a turn the cap denied.
        public void RetractLastUserLine()
        {
            dialogue.ForgetLastUser();
            if (transcript != null) transcript.RemoveLast();
        }

        // Every replica mirrors the owner's busy flag into its mic gate. Peers have no mic claim
        // and ignore it unless the mic happens to be open.
        public void ApplyBusy(bool busy, int version)
        {
            if (listener != null) listener.ApplyBusy(busy, version);
        }

        // Silences the current speaker and cancels any reply generation.
        // Runs on every replica when the owner broadcasts an interrupt, and locally for a stale turn.
        public void InterruptLocal()
        {
            AiAvatar interrupted = speaking;
            // The turn id moves on so any Reply still awaiting stops at its next Stopped check.
            turnId++;
            speaking = null;
            talking = false;
            turnActive = false;
            dialogue.Cancel();
            dialogue.CancelLine();
            if (interrupted != null) interrupted.InterruptLocal();
            // The last responder can already have spoken and handed off, in which case
            // it is no longer the speaker yet still owns queued audio that would resume.
            AiAvatar[] roster = members.ToArray();
            for (int i = 0; i < roster.Length; i++)
                if (roster[i] != null && roster[i] != interrupted) roster[i].InterruptLocal();
            EndOwnTurn();
            // Release the room-wide lock regardless of where the player is standing. Cancel drains the pipe's
            // queued clips, so the release ack that opens the mic also stops anything this replica already buffered.
            if (listeningMode != AiListeningMode.None && photonSession != null)
                photonSession.ClearStaleTurn();
        }

        public void ApplySetting(string key, string value)
        {
            if (key == "context") { additionalContext = value; return; }
            if (key == "listening" && int.TryParse(value, out int mode))
            {
                listeningMode = (AiListeningMode)mode;
                clickArmed = false;
                // The new mode picks which device the mic listens for, and whether it
                // listens at all, so the open stream has to be replaced.
                AiListener.Release(listener);
                ApplyControls();
                if (hearingZone != null) hearingZone.RefreshOccupants();
                PublishStatus();
            }
            if (key == "enabled")
            {
                // Only "1" enables; any other value disables. The comparison avoids re-running
                // OnEnable or OnDisable when nothing changed.
                bool value_ = value == "1";
                if (enabled != value_) enabled = value_;
            }
            if (key == "userDeafened") { if (listener != null) listener.SetUserDeafened(value == "1"); PublishStatus(); }
            if (key == "systemDeafened") { if (listener != null) listener.SetSystemDeafened(value == "1"); PublishStatus(); }
        }

        /// Convenience option for scenes that discuss the player.
        /// Empty context is valid when the model's own instructions are sufficient.
        protected virtual string BuildConversationContext()
        {
            return string.IsNullOrWhiteSpace(additionalContext) ? null : additionalContext.Trim();
        }

        // Overridable so a scene can change how the room is pitched to the model.
        protected virtual string BuildRouterInstructions(IReadOnlyList<string> names, int maxNames) =>
            AiPromptBuilder.RouterInstructions(names, maxNames);

        private bool OwnsTurn() => photonSession == null || photonSession.OwnsTurn(listeningMode);

        // Free our own stale hold before opening a new prompt.
        private void ReleaseOwnTurn()
        {
            if (photonSession != null) photonSession.ReleaseOwnTurn(listeningMode);
        }

        private void EndOwnTurn()
        {
            // In voice-activated mode the turn is ended through the session so every device
            // reopens its mic; other modes just republish status.
            if (listeningMode == AiListeningMode.None && photonSession != null)
                photonSession.EndTurn();
            else
                PublishStatus();
        }

        private async Task<List<AiAvatar>> ChooseResponders(CancellationToken token)
        {
            var available = new List<AiAvatar>();
            for (int i = 0; i < members.Count; i++)
                if (members[i] != null && members[i].isActiveAndEnabled) available.Add(members[i]);

            var chosen = new List<AiAvatar>();
            // With one member or none, the router request is skipped and no network call is made.
            if (available.Count <= 1)
            {
                chosen.AddRange(available);
                return chosen;
            }

            // The cap is at least one even if the serialized value was set below the Min
            // attribute.
            int cap = Mathf.Max(1, maxResponders);
            List<string> names = NamesOf(available);
            string answer = await dialogue.ChooseSpeaker(names, cap, token, logPayloads,
                BuildRouterInstructions(names, cap));
            if (!string.IsNullOrWhiteSpace(answer))
            {
                // The router answer may separate names with newlines or commas. Names that match
                // nobody or repeat are skipped, and reading stops at the cap.
                string[] parts = answer.Split(new[] { '\n', '\r', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length && chosen.Count < cap; i++)
                {
                    AiAvatar match = Match(available, parts[i]);
                    if (match != null && !chosen.Contains(match)) chosen.Add(match);
                }
            }
            // Silence reads as a fault, so an unreadable answer still gets a reply.
            if (chosen.Count == 0) chosen.Add(available[0]);
            return chosen;
        }

        private async void OnUtterance(AudioClip clip)
        {
            HasPendingUtterance = true;
            // The flag is cleared in finally, so a transcription that throws still reopens release
            // handling.
            try { await HandleUtterance(clip); }
            finally { HasPendingUtterance = false; }
        }

        private async Task HandleUtterance(AudioClip clip)
        {
            // The transcription request outlives the component. Checking only OnDisable misses clips already
            // in flight, which let a late spoken reply play after the conversation had been switched off.
            if (!isActiveAndEnabled)
            {
                if (clip != null) Destroy(clip);
                return;
            }

            // Claim the turn before the transcription round trip so
            // no other replica's clip can interleave while the text is pending.
            if (listeningMode == AiListeningMode.Click)
            {
                // Click mode claims locally without waiting on a lock, and the mic closes at once
                // so the reply it is about to hear is not recorded as a new utterance.
                BeginPendingTurn();
                clickArmed = false;
                AiListener.Release(listener);   // a closed mic cannot hear its own reply
            }
            else
            {
                bool won = photonSession != null;
                if (won)
                {
                    // Silence the mic first, then wait an ack round trip
                    // for the last peer's mic to close before claiming, so its tail
                    // cannot interleave with our turn. DC is reliable and ordered.
                    won = await photonSession.WaitForOwnLock();
                }
                if (won) BeginPendingTurn();
                else
                {
                    if (clip != null) Destroy(clip);
                    ReleaseOwnTurn();
                    return;
                }
            }

            // A cooldown recording can finish after the timer ran out. Drop it without another request.
            if (!await AiSpeechClient.BeginInteraction())
            {
                if (clip != null) Destroy(clip);
                NotifyUsageLimitLocal();
                AbortPendingTurn();
                return;
            }
            listener.SetTranscribing(true);
            string text;
            try { text = await AiSpeechClient.Transcribe(clip, lifetime.Token, logPayloads); }
            catch
            {
                AbortPendingTurn();
                throw;
            }
            finally
            {
                listener.SetTranscribing(false);
                if (clip != null) Destroy(clip);
            }
            // While the transcript was pending, an interrupt or another replica's claim can end or
            // take the turn. The result is then thrown away rather than answered.
            if (!turnActive || !OwnsTurn()) { AbortPendingTurn(); return; }
            if (!string.IsNullOrWhiteSpace(text) && isActiveAndEnabled)
                await Reply(text, AiLocalPlayer.SpeakerId, true, true);
            else
            {
                // Empty text may come from the usage limit, so the note is shown when the limit is
                // reached; otherwise the turn is just dropped.
                NotifyUsageLimitLocal();
                AbortPendingTurn();
            }
        }

        private void NotifyUsageLimitLocal()
        {
            if (AiSpeechClient.UsageLimitReached)
                ShowLine(string.Empty, AiUsageLimit.TranscriptNote(), false);
        }

        private void BeginPendingTurn()
        {
            turnActive = true;
            talking = false;
            PublishStatus();
        }

        private void AbortPendingTurn()
        {
            ReleaseOwnTurn();
            if (!turnActive) return;
            turnActive = false;
            EndOwnTurn();
        }

        // Voice-activated mode only: the dialogue has begun, so every other device's
        // recording gate closes and the speaker cannot barge his own answer.
        private void OnSpeechStarted()
        {
            if (listeningMode != AiListeningMode.None || photonSession == null) return;
            photonSession.ClaimSpeaker(AiLocalPlayer.SpeakerId);
        }

        // Silence is leaving too, and the room stays locked until it is released.
        private void OnRecordingDropped()
        {
            if (listeningMode != AiListeningMode.None || photonSession == null) return;
            photonSession.ReleaseClaim();
        }

        private void OnListenerClosed()
        {
            clickArmed = false;
            PublishStatus();
        }

        private void OnPresence(bool inside)
        {
            // Only voice-activated mode ties the mic to the zone. Click mode ignores presence
            // changes.
            if (!isActiveAndEnabled || listeningMode != AiListeningMode.None) return;
            insideZone = inside;
            if (inside) AiListener.Claim(listener, true);
            else AiListener.Release(listener);
            if (photonSession != null) photonSession.AnnouncePresence(inside);
        }

        private void ApplyControls()
        {
            if (hearingZone != null) hearingZone.SetZoneActive(listeningMode != AiListeningMode.Click);
            RefreshButtons();
        }

        // Stop listens, cancel generates, interrupt talks. Click mode owns Talk.
        private void RefreshButtons()
        {
            AiActivity activity = AiStatusView.Parse(statusState);
            if (talkButtonRoot != null)
                talkButtonRoot.SetActive(listeningMode == AiListeningMode.Click && activity == AiActivity.Idle);
            if (stopButtonRoot != null)
                stopButtonRoot.SetActive(activity == AiActivity.Hearing && statusActor != 0
                    && (statusActor < 0 || statusActor == AiLocalPlayer.ActorNumber));
            if (cancelButtonRoot != null) cancelButtonRoot.SetActive(activity == AiActivity.Thinking);
            if (interruptButtonRoot != null) interruptButtonRoot.SetActive(activity == AiActivity.Talking);
        }

        private int CountAvailable()
        {
            int count = 0;
            for (int i = 0; i < members.Count; i++)
                if (members[i] != null && members[i].isActiveAndEnabled) count++;
            return count;
        }

        public void ApplyStatus(string state, int actorNumber, bool fromNetwork = false)
        {
            // A null or empty state counts as idle.
            statusState = string.IsNullOrEmpty(state) ? "idle" : state;
            statusActor = actorNumber;
            AiActivity activity = AiStatusView.Parse(statusState);
            // Aim at the current speaker so the player sees who has the room.
            AiAvatar speaker = SpeakerFor(activity, statusActor);
            if (statusView != null)
                statusView.Show(activity, Acting(activity) ? 0 : statusActor,
                    speaker != null ? speaker.DisplayName : null);
            for (int i = 0; i < members.Count; i++)
                if (members[i] != null) ShowMember(members[i], activity, speaker);
            RefreshButtons();
            if (listener != null) listener.NoteLock(listeningMode, statusState, statusActor, photonSession);
        }

        private void ShowMember(AiAvatar member, AiActivity activity, AiAvatar speaker)
        {
            bool acting = Acting(activity);
            // During thinking or talking, every member but the speaker is held and shown as idle
            // and pointing at the speaker.
            bool holding = acting && member != speaker;
            // Members yield until the authored cue hands them the line. A held member's
            // portrait shows an idle line even mid-turn, since the room is still deciding about it.
            AiActivity own = holding ? AiActivity.Idle : activity;
            member.ShowStatus(activity, acting ? 0 : statusActor,
                own, holding ? speaker : null);
        }

        /// <summary>
        /// The slot is one-based: 0 means no speaker and n means roster entry n-1. It names a
        /// speaker only while thinking or talking.
        /// </summary>
        private AiAvatar SpeakerFor(AiActivity activity, int slot) =>
            !Acting(activity) || avatarsInConversation == null || slot < 1 || slot > avatarsInConversation.Length
                ? null : avatarsInConversation[slot - 1];

        /// <summary>
        /// This is the inverse of SpeakerFor. An avatar not on the roster gives ListedIndex -1 and
        /// so slot 0.
        /// </summary>
        private int SpeakerSlot() => speaking == null ? 0 : ListedIndex(speaking) + 1;

        private static bool Acting(AiActivity activity) =>
            activity == AiActivity.Thinking || activity == AiActivity.Talking;

        public void ApplySnapshot(string state, int actorNumber, bool userDeafened, bool systemDeafened,
            string[] speakers, string[] texts, bool[] fromUsers)
        {
            if (listener != null) { listener.SetUserDeafened(userDeafened); listener.SetSystemDeafened(systemDeafened); }
            // The announced values are synced to the snapshot so Update does not republish at
            // once.
            announcedDeafened = userDeafened || systemDeafened;
            announcedOffline = AiSpeechClient.IsOffline;
            dialogue.Restore(speakers, texts, fromUsers, transcript);
            ApplyStatus(state, actorNumber);
        }

        // Whether this device is currently being heard; every mode is gated by some presence.
        private bool InSpace
        {
            get
            {
                if (listeningMode != AiListeningMode.Click) return insideZone;
                // Click mode's presence is the armed recording, which the listener ends once it is spoken.
                return clickArmed;
            }
        }

        private bool Deafened => listener != null && (listener.UserDeafened || listener.SystemDeafened);

        private void PublishStatus()
        {
            if (photonSession == null) return;
            // Talking outranks thinking and thinking outranks the mic states, so a live turn is
            // never reported as hearing or idle.
            if (talking) { statusOwned = true; photonSession.BroadcastStatus("talking", SpeakerSlot()); return; }
            if (turnActive) { statusOwned = true; photonSession.BroadcastStatus("thinking", SpeakerSlot()); return; }
            // In voice-activated mode the room status is computed by the authoritative session
            // from presence, not from local mic state.
            if (listeningMode == AiListeningMode.None)
            {
                if (photonSession.IsAuthoritative) photonSession.RefreshRoomStatus();
                return;
            }
            if (InSpace && AiSpeechClient.IsOffline)
            {
                replyActor = -1;
                statusOwned = true;
                photonSession.BroadcastStatus("offline", 0);
            }
            else if (InSpace && Deafened)
            {
                replyActor = -1;
                statusOwned = true;
                photonSession.BroadcastStatus("deafened", 0);
            }
            else if (InSpace)
            {
                replyActor = -1;
                statusOwned = true;
                photonSession.BroadcastStatus("hearing", AiLocalPlayer.SpeakerId);
            }
            else if (statusOwned || replyActor >= 0)
            {
                replyActor = -1;
                statusOwned = false;
                photonSession.BroadcastStatus("idle", 0);
            }
        }

        private async Task Reply(string text, int actorNumber, bool interactionReady, bool spoken,
            string transcriptLine = null)
        {
            if (!OwnsTurn()) return;
            if (!interactionReady && !await AiSpeechClient.BeginInteraction())
            {
                NotifyUsageLimitLocal();
                ReleaseOwnTurn();
                return;
            }
            // Incrementing the turn id here makes every older Reply still awaiting see Stopped and
            // return, so only the newest turn keeps speaking.
            int thisTurn = ++turnId;
            replyActor = actorNumber;
            turnActive = true;
            talking = false;
            if (photonSession != null) photonSession.BroadcastBusy(true);
            PublishStatus();
            // Remember who the gaze points at, if it points anywhere.
            for (int i = 0; i < members.Count; i++)
                if (members[i] != null) members[i].RememberGaze(actorNumber);
            CancellationToken token = lifetime.Token;
            string conversationContext = BuildConversationContext();

            // The editor can change personas mid-turn, and each handoff names one of them.
            // Read them once, here, so a concurrent edit cannot split a turn between two sets.
            var personas = new Dictionary<AiAvatar, (string instructions, AiTtsProvider provider, string voice)>();
            for (int i = 0; i < members.Count; i++)
            {
                AiAvatar avatar = members[i];
                if (avatar == null) continue;
                personas[avatar] = (avatar.Instructions, avatar.TtsProvider, avatar.Voice);
            }

            try
            {
                string playerName = AiLocalPlayer.NameFor(actorNumber);
                dialogue.Remember(playerName, text, true);
                // Posting the line rides a task, so the network round trip hides under the router pass.
                Task<bool> posting = dialogue.PostUserLine(photonSession, this, playerName, text, transcriptLine,
                    token, logPayloads);
                List<AiAvatar> responders = await ChooseResponders(token);
                if (responders.Count == 0 || Stopped(thisTurn, token))
                {
                    // An empty router result is the cap decision, not a confused model.
                    if (responders.Count == 0) NotifyUsageLimitLocal();
                    return;
                }
                // A group turn carries the roster and the speaking order.
                List<string> group = responders.Count > 1 ? NamesOf(responders) : null;
                bool started = false, handed = false;
                AiAvatar handedBy = null, received = null;
                for (int pickIndex = 0; pickIndex < responders.Count; pickIndex++)
                {
                    AiAvatar chosen = responders[pickIndex];
                    if (chosen == null || !chosen.isActiveAndEnabled || !members.Contains(chosen)) continue;
                    // The avatar keeps speaking for its whole turn, so the cone stays on it.
                    speaking = chosen;
                    talking = false;
                    PublishStatus();
                    (string instructions, AiTtsProvider provider, string voice) persona =
                        personas.TryGetValue(chosen, out var stored)
                            ? stored : (chosen.Instructions, chosen.TtsProvider, chosen.Voice);
                    string turnContext = conversationContext;
                    List<AiAvatar> handoffTargets = null;
                    // A character that was handed the line gets the handed note in place of the
                    // group and handoff notes, so it cannot hand the line on again.
                    if (chosen == received)
                        turnContext = WithNote(turnContext, AiPromptBuilder.HandedNote(
                            handedBy != null ? handedBy.DisplayName : null));
                    else
                    {
                        if (group != null && group.Contains(chosen.DisplayName))
                            turnContext = WithNote(turnContext, AiPromptBuilder.GroupNote(group,
                                group.IndexOf(chosen.DisplayName)));
                        // A handoff is offered only once per turn and only while the router left
                        // room under the cap. With three responders and maxResponders of three, no
                        // handoff is offered.
                        if (!handed && responders.Count < maxResponders)
                        {
                            handoffTargets = HandoffCandidates(responders);
                            if (handoffTargets.Count > 0)
                                turnContext = WithNote(turnContext,
                                    AiPromptBuilder.HandoffNote(NamesOf(handoffTargets)));
                            else
                                handoffTargets = null;
                        }
                    }
                    bool inGroup = group != null && group.Contains(chosen.DisplayName);
                    string instructions = chosen.BuildPromptInstructions(turnContext, playerName, spoken,
                        members.Count > 1 && !inGroup && chosen != received);
                    // The excerpt is the chosen line verbatim; once the generator rewrites it, spelling drifts.
                    string excerpt = pickIndex == 0 ? null : text;

                    AiSpokenReply reply = await dialogue.CreateReply(instructions, persona.provider,
                        persona.voice, excerpt, chosen.DisplayName,
                        token, logPayloads, chosen.SpokenReplyMaxChars);
                    // A reply that came back empty or whose speaker went inactive skips to the
                    // next responder. It ends the turn only when the turn was stopped or the usage
                    // limit caused the empty reply.
                    if (reply == null || Stopped(thisTurn, token) || !chosen.isActiveAndEnabled)
                    {
                        // Its clip is destroyed here because nothing else plays or frees it once
                        // the loop moves on.
                        if (reply?.Clip != null) UnityEngine.Object.Destroy(reply.Clip);
                        if (Stopped(thisTurn, token)) return;
                        if (reply == null && AiSpeechClient.UsageLimitReached)
                        {
                            NotifyUsageLimitLocal();
                            return;
                        }
                        continue;
                    }
                    // The first reply waits for the player's line to be posted before anything
                    // plays. If posting failed, the whole turn ends rather than answering a line
                    // peers never saw.
                    if (!started && !await posting || Stopped(thisTurn, token) || !chosen.isActiveAndEnabled)
                    {
                        if (reply.Clip != null) UnityEngine.Object.Destroy(reply.Clip);
                        return;
                    }
                    started = true;

                    // A reply that names no allowed target keeps the line with its speaker.
                    AiAvatar target = handoffTargets != null ? Match(handoffTargets, reply.HandoffTo) : null;
                    if (target != null)
                    {
                        handed = true;
                        handedBy = chosen;
                        received = target;
                        // Moving the target to just after the current speaker makes it answer
                        // next. Example: responders [A, C] with A handing to B gives [A, B, C].
                        // Remove runs first, so a target already in the list is never doubled.
                        responders.Remove(target);
                        responders.Insert(pickIndex + 1, target);
                    }

                    // The transcript shows the turn's authored name; the takeover is invisible on purpose.
                    if (photonSession != null) photonSession.BroadcastTranscript(chosen.DisplayName, reply.Text, false);
                    talking = true;
                    PublishStatus();
                    await chosen.PresentSpeech(reply.Clip, reply.Mp3);
                    if (Stopped(thisTurn, token)) return;
                }
            }
            finally
            {
                // A cancelled turn waits for its replacement instead of cutting the new one off.
                if (thisTurn == turnId || !turnActive)
                {
                    speaking = null;
                    talking = false;
                    turnActive = false;
                    if (isActiveAndEnabled && photonSession != null) photonSession.BroadcastBusy(false);
                    EndOwnTurn();
                }
            }
        }

        private bool Stopped(int turn, CancellationToken token) =>
            turn != turnId || token.IsCancellationRequested || !isActiveAndEnabled;

        // Folds a routing or handoff note into the context; the note wins any conflict below it.
        private static string WithNote(string context, string note)
        {
            if (string.IsNullOrWhiteSpace(note)) return context;
            // The note goes after the context, separated by a blank line. With no context, the
            // note stands alone.
            return string.IsNullOrWhiteSpace(context) ? note : context.Trim() + "\n\n" + note;
        }

        private static List<string> NamesOf(List<AiAvatar> avatars)
        {
            var names = new List<string>(avatars.Count);
            for (int i = 0; i < avatars.Count; i++) names.Add(avatars[i].DisplayName);
            return names;
        }

        // Everyone else in the room: listed, live, and not still waiting for a line.
        private List<AiAvatar> HandoffCandidates(List<AiAvatar> responders)
        {
            var candidates = new List<AiAvatar>();
            for (int i = 0; i < members.Count; i++)
            {
                AiAvatar member = members[i];
                if (member == null || !member.isActiveAndEnabled) continue;
                if (responders != null && responders.Contains(member)) continue;
                candidates.Add(member);
            }
            return candidates;
        }

        // Exact name first, then the first name the text contains, so the model can pass its line as
        // "<Name>: text".
        private static AiAvatar Match(List<AiAvatar> avatars, string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            string clean = raw.Trim();
            for (int i = 0; i < avatars.Count; i++)
                if (string.Equals(avatars[i].DisplayName, clean, System.StringComparison.OrdinalIgnoreCase)) return avatars[i];
            for (int i = 0; i < avatars.Count; i++)
            {
                string namedBy = avatars[i].DisplayName;
                if (!string.IsNullOrEmpty(namedBy) && clean.IndexOf(namedBy, System.StringComparison.OrdinalIgnoreCase) >= 0)
                    return avatars[i];
            }
            return null;
        }
    }
}
