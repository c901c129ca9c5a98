/*
 * Runs one AI character's spoken turns on its own, or hands them to an AiConversation that drives
 * it while currentConversation is set. A spoken turn flows from the listener's UtteranceReady
 * event through OnUtterance and HandleUtterance, which secure the turn, transcribe the clip and
 * call Reply. Reply builds the block-structured prompt, gets a spoken reply from the dialogue,
 * broadcasts the transcript and plays the clip through PlayClip. The public setters only send keys
 * through the session, and the local fields change in ApplySetting when those keys arrive. The
 * turnActive and talking flags feed PublishStatus, and incoming status passes through ApplyStatus
 * and ShowStatus to drive the status view, the buttons and the head's gaze.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NaughtyAttributes;
using TMPro;
using UnityEngine;

namespace BrabeMex.NewAI
{
    /// <summary>Orchestrates one AI character conversation end to end.</summary>
    public class AiAvatar : MonoBehaviour
    {
        [SerializeField] private string displayName = "Guide";
        [SerializeField] private AiTtsProvider ttsProvider = AiTtsProvider.ElevenLabs;
        /// <summary>
        /// Both voice fields are kept at all times; the inspector shows only the one for the
        /// selected provider, and Voice reads that same one.
        /// </summary>
        [ShowIf(nameof(UseElevenLabs))]
        [Tooltip("Bare ElevenLabs voice id (e.g. TX3LPaxmHKxFdv7VOQHJ).")]
        [SerializeField] private string elevenLabsVoice = "TX3LPaxmHKxFdv7VOQHJ";
        [ShowIf(nameof(UseXai))]
        [Tooltip("xAI voice id (e.g. eve, ara, rex).")]
        [SerializeField] private string xaiVoice = "eve";
        [Tooltip("CHARACTER block: who this avatar is. Identity and facts only.")]
        [TextArea(4, 10)]
        [SerializeField] [NaughtyAttributes.Label("Character Instructions / Personality")]
        private string instructions = "You are a helpful classroom guide.";
        /// <summary>
        /// With the flag off, Guidelines returns an empty string and BuildGuidelines passes null.
        /// With the flag on, the value is passed even when it is empty.
        /// </summary>
        [Tooltip("Additional GUIDELINES appended on top of shared core (and multi-agent handoff rules in conversations). Off = none.")]
        [SerializeField] [TextAreaFlaggable(3, 12)] [FlaggableDefault("(none)", false), NaughtyAttributes.Label("Response Guidelines")]
        private Flaggable<string> guidelines;
        /// <summary>
        /// SpokenReplyMaxChars turns this into 0 when the flag is off. With the flag on and a value
        /// of 300 it yields 300, and with -1 it yields -1.
        /// </summary>
        [Tooltip("Override max spoken reply characters. Off = default 800; on = custom value (-1 = no hard cap, test TTS carefully).")]
        [SerializeField] [FlaggableDefault("800", true)]
        private Flaggable<int> spokenReplyMaxChars;
        /// <summary>Effective max speech chars; <c>0</c> when the override is off (engine uses the default).</summary>
        public int SpokenReplyMaxChars => spokenReplyMaxChars.flag ? spokenReplyMaxChars.value : 0;
        /// <summary>
        /// Trigger mode claims the listener on hearing-zone presence and ends turns through the
        /// session. Click mode arms from the talk button. PublishStatus treats every mode other
        /// than Trigger the way it treats Click.
        /// </summary>
        [SerializeField] private AiListeningMode listeningMode = AiListeningMode.Trigger;
        [SerializeField] private AiAvatarPreset preset = AiAvatarPreset.Amina;
        [SerializeField] private GameObject appearancePrefab;
        [SerializeField] private bool sitting;
        [SerializeField] private bool logPayloads;
        /// <summary>
        /// Inspector-only toggle that reveals the component references below.
        /// </summary>
        [SerializeField] private bool showReferences;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private AiAppearance appearance;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private AiListener listener;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private AiHearingZone hearingZone;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private GameObject talkButtonRoot;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private GameObject stopButtonRoot;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private GameObject cancelButtonRoot;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private GameObject interruptButtonRoot;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private AiTranscriptView transcript;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private AudioSource audioSource;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private AiVoiceBroadcast voiceBroadcast;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private AiPhotonSession photonSession;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private AiStatusView statusView;
        [ShowIf(nameof(showReferences))]
        [SerializeField] private TMP_Text nameLabel;
        /// <summary>
        /// Holds this character's remembered lines and produces replies. InterruptLocal cancels its
        /// pending work.
        /// </summary>
        private readonly AiDialogue dialogue = new AiDialogue();
        private AiConversation currentConversation;
        private AudioClip playingClip;
        /// <summary>
        /// Reply and HandleUtterance take this token. OnDisable cancels the source and swaps in a
        /// fresh one, so work started before a disable sees cancellation and work started later
        /// does not.
        /// </summary>
        private CancellationTokenSource lifetime = new CancellationTokenSource();
        /// <summary>
        /// Generation counter. PlayClip and InterruptLocal both increment it, so an older playback
        /// loop sees a mismatch, exits, and skips its own cleanup.
        /// </summary>
        private int playbackId;
        private bool playbackCancelled;
        /// <summary>
        /// True from the moment a turn is taken (pending transcription or reply) until Reply's
        /// finally or an interrupt clears it. PublishStatus reads it as "thinking".
        /// </summary>
        private bool turnActive;
        private bool talking;
        /// <summary>
        /// -1 means no reply target. Reply sets it to the speaking actor, and PublishStatus uses a
        /// value of 0 or more as a reason to broadcast idle once.
        /// </summary>
        private int replyActor = -1;
        private bool clickArmed;
        private bool insideZone;
        /// <summary>
        /// Last deafened and offline values that Update published, so it republishes only when one
        /// of them changes.
        /// </summary>
        private bool announcedDeafened;
        private bool announcedOffline;
        /// <summary>
        /// Set when this client broadcast a non-idle status in a non-Trigger mode. It means an idle
        /// broadcast is still owed.
        /// </summary>
        private bool statusOwned;
        /// <summary>
        /// Captured in Awake from the transcript's initial active state, so ApplyControls can
        /// restore that state after a conversation hides it.
        /// </summary>
        private bool transcriptShown;
        /// <summary>
        /// Actor from the latest shown status. 0 means nobody, and ListeningToLocalUser treats a
        /// negative value as the local user.
        /// </summary>
        private int shownActor;
        /// <summary>
        /// Who the head looks at while talking. It is kept through the thinking pause (see
        /// ShowStatus and RememberGaze).
        /// </summary>
        private int gazeActor;
        private AiAvatar watchedAvatar;
        private AiActivity shownActivity;
        /// <summary>
        /// In Click mode, LocalUserNearby counts the local body as near when it is within this
        /// distance of the zone center, or of this transform when there is no zone.
        /// </summary>
        private const float ClickLookRadius = 2.25f;

        public string DisplayName => displayName;
        public AiTtsProvider TtsProvider => ttsProvider;
        /// <summary>The voice this character speaks with; the selected provider picks which voice setting it reads.</summary>
        public string Voice => ttsProvider == AiTtsProvider.Xai ? xaiVoice : elevenLabsVoice;
        public string Instructions => instructions;
        /// <summary>Toggle on to use this character's guidelines; off for shared-core-only behavior.</summary>
        public string Guidelines => guidelines.flag ? guidelines.value : string.Empty;
        public bool IsDeafened => Deafened;
        public bool IsOffline => AiSpeechClient.IsOffline;
        /// <summary>
        /// Stays true from the listener's UtteranceReady event until transcription and any reply it
        /// starts have finished.
        /// </summary>
        public bool HasPendingUtterance { get; private set; }
        public AiListeningMode ListeningMode => listeningMode;
        public AiConversation CurrentConversation => currentConversation;
        public Transform Head => appearance != null ? appearance.Head : null;
        public AiActivity Activity => shownActivity;
        public bool IsPlayingSpeech => playingClip != null;
        private bool UseElevenLabs => ttsProvider == AiTtsProvider.ElevenLabs;
        private bool UseXai => ttsProvider == AiTtsProvider.Xai;

        /// <summary>True while a controller can drive this character: enabled and idle in both direction and self modes.</summary>
        public bool CanAcceptPrompt => isActiveAndEnabled && (currentConversation != null ? currentConversation.CanAcceptPrompt : !turnActive);

        void Awake()
        {
            // Runs before any ApplyControls call, so it records the state the scene was authored
            // with rather than one this class set.
            transcriptShown = transcript != null && transcript.gameObject.activeSelf;
        }

        void OnEnable()
        {
            // Replaces whichever source is present (the field initializer's or the one OnDisable
            // left), so each enabled period gets its own token.
            lifetime?.Dispose();
            lifetime = new CancellationTokenSource();
            ApplyAppearance();
            if (hearingZone != null)
                hearingZone.LocalPresenceChanged += OnPresence;
            if (listener != null)
            {
                listener.UtteranceReady += OnUtterance;
                listener.ForcedClosed += OnListenerClosed;
                listener.SpeechStarted += OnSpeechStarted;
                listener.RecordingDropped += OnRecordingDropped;
            }
            // Static event, so it must be removed in OnDisable. Otherwise a disabled avatar would
            // keep reacting to releases.
            AiListener.Released += OnGateReleased;
            ApplyControls();
            // Speech output is forced to non-spatial here and again in PlayClip before each clip.
            if (audioSource != null)
                audioSource.spatialize = false;
            if (hearingZone != null)
                hearingZone.RefreshOccupants();
            // Comes before PublishStatus. If rejoining calls Join, PublishStatus then sees
            // currentConversation and broadcasts nothing.
            AiConversation.Rejoin(this);
            ApplyName(displayName);
            PublishStatus();
            if (photonSession != null)
                photonSession.RequestSnapshot();
        }

        void Update()
        {
            // While a conversation drives this character, it owns the status and the meters, so
            // nothing here runs.
            if (currentConversation != null)
                return;
            bool deafened = listener != null && (listener.UserDeafened || listener.SystemDeafened);
            bool offline = AiSpeechClient.IsOffline;
            // Publishing only on a change keeps this per-frame check from broadcasting status
            // every frame.
            if (deafened != announcedDeafened || offline != announcedOffline)
            {
                announcedDeafened = deafened;
                announcedOffline = offline;
                PublishStatus();
            }
            if (statusView != null)
            {
                // The muted badge shows only while the local player is in this character's space
                // (armed in Click mode, inside the zone otherwise) and their mic is closed.
                statusView.SetPlayerMuted(InSpace && listener != null && listener.PlayerMicClosed);
                statusView.SetLevel(listener != null ? listener.Level : 0f);
            }
        }

        void LateUpdate()
        {
            // LateUpdate aims after this frame's Update and status changes have run. GazeTarget
            // may return null when nothing should be looked at.
            if (appearance != null)
                appearance.Aim(GazeTarget());
        }

        void OnDisable()
        {
            // Captured before InterruptLocal clears turnActive, so the busy flag can still be
            // cleared for the room below.
            bool wasTurnActive = turnActive;
            if (hearingZone != null)
                hearingZone.LocalPresenceChanged -= OnPresence;
            if (listener != null)
            {
                listener.UtteranceReady -= OnUtterance;
                listener.ForcedClosed -= OnListenerClosed;
                listener.SpeechStarted -= OnSpeechStarted;
                listener.RecordingDropped -= OnRecordingDropped;
            }
            AiListener.Released -= OnGateReleased;
            clickArmed = false;
            // Tells the room the local player left only if this avatar had recorded them inside.
            if (insideZone && photonSession != null)
                photonSession.AnnouncePresence(false);
            insideZone = false;
            AiListener.Release(listener);
            // Stops playback, resets the turn flags and, outside a conversation, ends the own
            // turn.
            InterruptLocal();
            // Cancelling wakes any awaiting Reply or transcription with a cancelled token. A fresh
            // source is then put in place so a later enable does not inherit the cancellation.
            lifetime?.Cancel();
            lifetime?.Dispose();
            lifetime = new CancellationTokenSource();
            AiConversation conversation = currentConversation;
            // The field is cleared before Unregister. If Unregister calls Leave, Leave sees a
            // different conversation and returns early.
            currentConversation = null;
            conversation?.Unregister(this);
            if (wasTurnActive && photonSession != null && photonSession.IsAuthoritative)
                photonSession.BroadcastBusy(false);
        }

        /// <summary>Change the name, here and for every player in the room.</summary>
        public void SetName(string value)
        {
            // Only broadcasts. displayName and the label change when the "name" key reaches
            // ApplySetting.
            photonSession.BroadcastSetting("name", value);
        }

        public void SetTtsProvider(AiTtsProvider provider)
        {
            // ApplySetting maps "xai" to Xai and every other string to ElevenLabs.
            photonSession.BroadcastSetting("ttsProvider", provider == AiTtsProvider.Xai ? "xai" : "elevenlabs");
        }

        /// <summary>Set the voice for the character's CURRENT TTS provider (one call; ElevenLabs vs xAI handled automatically).</summary>
        public void SetVoice(string value)
        {
            // On each client, ApplySetting writes the value into the field for the provider
            // selected at that moment. Change the provider first, then set the voice.
            photonSession.BroadcastSetting("voice", value);
        }

        public void SetInstructions(string value)
        {
            photonSession.BroadcastSetting("instructions", value);
        }

        /// <summary>Guidelines are character-specific behavior; pass empty to send none.</summary>
        public void SetGuidelines(string value)
        {
            // Null becomes empty. ApplySetting always turns the flag on, so an empty value reaches
            // ComposeGuidelines as "" rather than null.
            photonSession.BroadcastSetting("guidelines", value ?? string.Empty);
        }

        /// <summary>Speech brevity char cap for this character; <c>-1</c> = no cap.</summary>
        public void SetSpokenReplyMaxChars(int value)
        {
            // Sent as decimal text. ApplySetting drops text that fails to parse and otherwise
            // turns the override on; for example, -1 arrives as "-1" and sets flag on, value -1.
            photonSession.BroadcastSetting("spokenReplyMaxChars", value.ToString());
        }

        public void SetListeningMode(AiListeningMode mode)
        {
            photonSession.SetListeningMode(mode);
        }

        public void SetEnabled(bool value)
        {
            photonSession.SetEnabled(value);
        }

        /// <summary>Toggle the student's own mic, here and for every player in the room.</summary>
        public void SetUserDeafened(bool deafened)
        {
            photonSession.SetUserDeafened(deafened);
        }

        public void SetSystemDeafened(bool deafened)
        {
            photonSession.SetSystemDeafened(deafened);
        }

        /// <summary>Swap to a built-in character UMA, here and for every player in the room.</summary>
        public void SetAppearance(AiAvatarPreset next)
        {
            // The local fields are set at once, and ApplySetting sets them again and applies the
            // preset when "preset" arrives, carried as the enum's integer value.
            preset = next;
            appearancePrefab = null;
            photonSession.BroadcastSetting("preset", ((int)next).ToString());
        }

        /// <summary>Swap to a custom body on this client.</summary>
        public void SetAppearance(GameObject prefab)
        {
            // Local only. The prefab is remembered even without an appearance component, and
            // ApplyAppearance uses it on the next enable. Null falls back to the preset.
            appearancePrefab = prefab;
            if (appearance == null)
                return;
            if (prefab != null)
                appearance.SetPrefab(prefab);
            else
                appearance.SetPreset(preset);
        }

        /// <summary>Stop speaking now. No busy state involved.</summary>
        public void Interrupt()
        {
            if (currentConversation != null)
                currentConversation.Interrupt();
            else
                photonSession.BroadcastInterrupt();
        }

        /// <summary>Button target: stop speaking now (same as <see cref="Interrupt"/>).</summary>
        public void InterruptButtonPressed()
        {
            Interrupt();
        }

        /// <summary>STOP button: submit the current recording; in click mode this also disarms listening.</summary>
        public void StopButtonPressed()
        {
            // In a conversation, the conversation decides what stopping means. Otherwise the
            // recording is submitted, and in Click mode HandleUtterance releases the listener when
            // the submitted clip arrives.
            if (currentConversation != null)
            {
                currentConversation.StopListening();
                return;
            }
            if (listener != null)
                listener.SubmitRecording();
            if (listeningMode != AiListeningMode.Click)
                return;
            // Disarming flips InSpace to false, so PublishStatus moves the status off "hearing".
            clickArmed = false;
            PublishStatus();
        }

        /// <summary>CANCEL button: cancel this character's thinking, for every player in the room.</summary>
        public void CancelButtonPressed()
        {
            if (currentConversation != null)
            {
                currentConversation.CancelThinking();
                return;
            }
            if (photonSession != null)
                photonSession.BroadcastCancel();
        }

        /// <summary>Talk button in click mode. First press claims the listener; a second press releases it.</summary>
        public void TalkButtonPressed()
        {
            // Only Click mode outside a conversation uses the talk button. Each press toggles
            // clickArmed, and PublishStatus then broadcasts "hearing" or idle based on it.
            if (!isActiveAndEnabled || currentConversation != null || listeningMode != AiListeningMode.Click)
                return;
            if (clickArmed)
            {
                clickArmed = false;
                AiListener.Release(listener);
                PublishStatus();
                return;
            }
            clickArmed = true;
            AiListener.Claim(listener, false);
            PublishStatus();
        }

        // --- utilities for external controllers (script mode) ---

        /// <summary>Script mode: the text is answered and spoken like any reply. Ignored unless ready; caller checks <c>CanAcceptPrompt</c> first. Runs in the context of the player speaking in this client.</summary>
        public void SubmitPrompt(string text)
        {
            SubmitPrompt(text, null);
        }

        /// <summary>Same as <see cref="SubmitPrompt(string)"/>, with an optional line to show in the transcript.</summary>
        public void SubmitPrompt(string text, string transcriptLine)
        {
            // Outside a conversation, Reply is started with interactionReady false, so it begins
            // the interaction itself, and with spoken false, so the typed-language rules are used.
            // Its Task is not awaited.
            if (!CanAcceptPrompt || string.IsNullOrWhiteSpace(text))
                return;
            // Direction mode: the prompt goes through the conversation.
            if (currentConversation != null)
                currentConversation.SubmitText(text, transcriptLine);
            else
                Reply(text, AiLocalPlayer.SpeakerId, false, false, transcriptLine);
        }

        /// <summary>A controller starts driving this character; its own listening is released.</summary>
        public void Join(AiConversation conversation)
        {
            // Null and repeat joins are ignored. The new conversation is stored before the
            // previous one is unregistered, so a Leave coming back from that old conversation
            // returns early.
            if (conversation == null || currentConversation == conversation)
                return;
            AiConversation previous = currentConversation;
            currentConversation = conversation;
            previous?.Unregister(this);
            clickArmed = false;
            AiListener.Release(listener);
            // With currentConversation set, this hides the zone, status view, transcript and
            // buttons.
            ApplyControls();
        }

        /// <summary>The controller has released this character: it resumes its own listening, triggers, and interface.</summary>
        public void Leave(AiConversation conversation)
        {
            // Ignores a Leave from a conversation that no longer drives this character.
            if (currentConversation != conversation)
                return;
            currentConversation = null;
            // A disabled avatar only forgets the conversation; OnEnable reapplies controls and
            // status later.
            if (!isActiveAndEnabled)
                return;
            ApplyControls();
            if (hearingZone != null)
                hearingZone.RefreshOccupants();
            PublishStatus();
        }

        public void HandleUtterance(string text, int actorNumber)
        {
            // Answers an already transcribed line. It is dropped while a turn is running or a
            // conversation drives this character. spoken is true, so the voice-repair language
            // rules apply.
            if (!isActiveAndEnabled || currentConversation != null || turnActive)
                return;
            Reply(text, actorNumber, false, true);
        }

        /// <summary>Remember a spoken line and show it in the transcript.</summary>
        public void ShowTranscript(string speaker, string text, bool fromUser)
        {
            // Unlike ShowLine, this also enters the line into the history used for the next
            // prompt.
            dialogue.Remember(speaker, text, fromUser);
            ShowLine(speaker, text, fromUser);
        }

        /// <summary>Add a UI-only log line without changing AI conversation history.</summary>
        public void ShowLine(string speaker, string text, bool fromUser)
        {
            if (transcript != null)
                transcript.Add(speaker, text, fromUser);
        }

        public void ApplyBusy(bool busy, int version)
        {
            if (listener != null)
                listener.ApplyBusy(busy, version);
        }

        /// <summary>Stop this client's speech immediately.</summary>
        public void InterruptLocal()
        {
            // Both flags stop the PlayClip loop. The id change also makes that loop skip its
            // cleanup, because the code below stops the output and destroys the clip itself.
            playbackCancelled = true;
            playbackId++;
            talking = false;
            turnActive = false;
            dialogue.Cancel();
            dialogue.CancelLine();
            if (voiceBroadcast != null)
                voiceBroadcast.Stop();
            if (audioSource != null)
            {
                audioSource.Stop();
                audioSource.clip = null;
            }
            AudioClip clip = playingClip;
            playingClip = null;
            if (clip != null)
                Destroy(clip);
            // Direction mode: the controller owns the turn.
            if (currentConversation != null)
                return;
            EndOwnTurn();
            // Non-Trigger turns are tracked by the session and cleared here. In Trigger mode,
            // EndOwnTurn has already ended the turn through the session.
            if (listeningMode != AiListeningMode.Trigger && photonSession != null)
                photonSession.ClearStaleTurn();
        }

        public void ApplySetting(string key, string value)
        {
            // Applies one setting key on this client. Keys that are not listed and values that
            // fail to parse are ignored without change.
            switch (key)
            {
                case "name":
                    displayName = value;
                    ApplyName(displayName);
                    break;
                case "ttsProvider":
                    ttsProvider = value == "xai" ? AiTtsProvider.Xai : AiTtsProvider.ElevenLabs;
                    break;
                case "voice":
                    if (ttsProvider == AiTtsProvider.Xai)
                        xaiVoice = value;
                    else
                        elevenLabsVoice = value;
                    break;
                case "instructions":
                    instructions = value;
                    break;
                case "guidelines":
                    // Any incoming value, empty included, turns the guidelines override on.
                    guidelines = new Flaggable<string> { flag = true, value = value ?? string.Empty };
                    break;
                case "spokenReplyMaxChars":
                    if (int.TryParse(value, out int maxChars))
                        spokenReplyMaxChars = new Flaggable<int> { flag = true, value = maxChars };
                    break;
                case "listening":
                    if (!int.TryParse(value, out int mode))
                        break;
                    listeningMode = (AiListeningMode)mode;
                    // A mode change drops any click arming and the held listener, then reapplies
                    // zone, buttons and status for the new mode.
                    clickArmed = false;
                    AiListener.Release(listener);
                    ApplyControls();
                    if (hearingZone != null)
                        hearingZone.RefreshOccupants();
                    PublishStatus();
                    break;
                case "preset":
                    if (!int.TryParse(value, out int index))
                        break;
                    preset = (AiAvatarPreset)index;
                    appearancePrefab = null;
                    if (appearance != null)
                        appearance.SetPreset(preset);
                    break;
                case "enabled":
                    // "1" enables and any other value disables. Changing enabled runs OnEnable or
                    // OnDisable.
                    bool wanted = value == "1";
                    if (enabled != wanted)
                        enabled = wanted;
                    break;
                case "userDeafened":
                    if (listener != null)
                        listener.SetUserDeafened(value == "1");
                    PublishStatus();
                    break;
                case "systemDeafened":
                    if (listener != null)
                        listener.SetSystemDeafened(value == "1");
                    PublishStatus();
                    break;
            }
        }

        public async Task PlayClip(AudioClip clip)
        {
            if (clip == null)
                return;
            // Each call takes a new id. Later calls or InterruptLocal change playbackId, and the
            // loop below and the finally compare against that id.
            playbackCancelled = false;
            int id = ++playbackId;
            playingClip = clip;
            try
            {
                if (voiceBroadcast != null)
                    voiceBroadcast.Transmit(clip);
                if (audioSource != null)
                {
                    audioSource.spatialize = false;
                    audioSource.loop = false;
                    audioSource.clip = clip;
                    audioSource.Play();
                }
                float start = Time.time;
                // Waits one frame at a time for the clip length plus 0.15 s, unless cancelled or
                // superseded first; a 3.2 s clip ends about 3.35 s after start.
                while (!playbackCancelled && playbackId == id && Time.time - start < clip.length + 0.15f)
                    await Awaitable.NextFrameAsync();
            }
            finally
            {
                // Only the still-current playback cleans up. A superseded call leaves the output
                // to whoever replaced it.
                if (playbackId == id)
                {
                    if (voiceBroadcast != null)
                        voiceBroadcast.Stop();
                    if (audioSource != null)
                    {
                        audioSource.Stop();
                        audioSource.clip = null;
                    }
                    if (playingClip == clip)
                        playingClip = null;
                    // The clip is destroyed one frame after the output has been stopped and
                    // cleared.
                    await Awaitable.NextFrameAsync();
                    if (clip != null)
                        Destroy(clip);
                }
            }
        }

        async Task Reply(string text, int actorNumber, bool interactionReady, bool spoken, string transcriptLine = null)
        {
            // Without the session's turn, the reply is skipped without touching any state.
            if (!OwnsTurn())
                return;
            // HandleUtterance passes true because it has already begun the interaction. On
            // refusal, the usage note shows only if the limit was reached, and the turn is
            // released.
            if (!interactionReady && !await AiSpeechClient.BeginInteraction())
            {
                NotifyUsageLimitLocal();
                ReleaseOwnTurn();
                return;
            }
            replyActor = actorNumber;
            turnActive = true;
            talking = false;
            // The turn is marked busy for the room before the slow work, and the status becomes
            // "thinking".
            if (photonSession != null)
                photonSession.BroadcastBusy(true);
            PublishStatus();
            RememberGaze(actorNumber);
            // Captured once, so the cancellation OnDisable triggers reaches this turn even though
            // the source is replaced.
            CancellationToken token = lifetime.Token;
            try
            {
                string studentName = AiLocalPlayer.NameFor(actorNumber);
                dialogue.Remember(studentName, text, true);
                // Posting the user line starts here but is awaited only after the reply arrives,
                // so the two requests overlap.
                Task<bool> posted = dialogue.PostUserLine(photonSession, this, studentName, text, transcriptLine, token, logPayloads);
                // This local hides the field only inside this method; BuildCharacter still reads
                // the instructions field.
                string instructions = BuildPromptInstructions(null, studentName, spoken, false);
                AiSpokenReply reply = await dialogue.CreateReply(instructions, ttsProvider, Voice, null, displayName, token, logPayloads, SpokenReplyMaxChars);
                // A reply that cannot be used has its clip destroyed here because it never reaches
                // PlayClip. Only a null reply prompts the usage note.
                if (reply == null || token.IsCancellationRequested || !isActiveAndEnabled)
                {
                    if (reply?.Clip != null)
                        Destroy(reply.Clip);
                    if (reply == null)
                        NotifyUsageLimitLocal();
                    return;
                }
                // If posting the user line failed, the reply is dropped unheard.
                if (!await posted || token.IsCancellationRequested || !isActiveAndEnabled)
                {
                    if (reply.Clip != null)
                        Destroy(reply.Clip);
                    return;
                }
                if (photonSession != null)
                    photonSession.BroadcastTranscript(displayName, reply.Text, false);
                // talking is set before publishing, so the status goes from "thinking" to
                // "talking" as playback starts.
                talking = true;
                PublishStatus();
                await PresentSpeech(reply.Clip, reply.Mp3);
            }
            finally
            {
                talking = false;
                turnActive = false;
                // When disabled, OnDisable has already cleared the busy flag for the room based on
                // wasTurnActive.
                if (isActiveAndEnabled && photonSession != null)
                    photonSession.BroadcastBusy(false);
                EndOwnTurn();
            }
        }

        /// <summary>
        /// Assemble the block-structured instructions sent with each request: ROLE, CONTEXT, CHARACTER,
        /// then GUIDELINES (shared core, this character's additions, multi-agent rules), then BOUNDARIES
        /// and LANGUAGE. Override the small Build* helpers to change just one section.
        /// </summary>
        /// <param name="conversationContext">Recent transcript for echo-chamber awareness; null for the single-character convo mode.</param>
        /// <param name="studentName">Who is speaking, or null when unknown.</param>
        /// <param name="spoken">True when the user's line was voice-recognized; false for typed or scripted prompts.</param>
        /// <param name="multiAgent">True for a multicharacter conversation.</param>
        public virtual string BuildPromptInstructions(string conversationContext, string studentName, bool spoken, bool multiAgent = false)
        {
            // The blocks are passed in prompt order. The cap is 0 when the override is off.
            return AiPromptBuilder.Assemble(
                BuildRole(),
                BuildContext(conversationContext, studentName),
                BuildCharacter(),
                BuildGuidelines(multiAgent),
                BuildBoundaries(),
                BuildLanguage(studentName, spoken),
                SpokenReplyMaxChars);
        }

        /// <summary>The ROLE block: who the model is and the spoken mode contract.</summary>
        protected virtual string BuildRole()
        {
            return "You are speaking aloud with a student in a classroom. "
                + "This is a live spoken conversation. The student's words come from a microphone transcript, not from typing. "
                + "You can hear them. Do not say you can only read typed text. "
                + "Mimic natural speech. "
                + "Reply with only the words you would say out loud. "
                + "Do not start a reply with your name, a Name: label, or brackets.";
        }

        /// <summary>The CONTEXT block: classroom framing, shared transcript, and who is at the desk.</summary>
        protected virtual string BuildContext(string conversationContext, string studentName)
        {
            return AiPromptBuilder.BuildContextBlock(conversationContext, studentName);
        }

        /// <summary>The CHARACTER block: identity and facts only. Behavior rules live in Guidelines.</summary>
        protected virtual string BuildCharacter()
        {
            return AiPromptBuilder.BuildCharacterBlock(displayName, instructions);
        }

        /// <summary>The GUIDELINES block: shared core, optional per-character rules, and multi-agent handoff when needed.</summary>
        protected virtual string BuildGuidelines(bool multiAgent)
        {
            return AiPromptBuilder.ComposeGuidelines(multiAgent, guidelines.flag ? guidelines.value : null);
        }

        /// <summary>The BOUNDARIES block: content and formatting rules.</summary>
        protected virtual string BuildBoundaries()
        {
            return "Keep every reply appropriate for school. "
                + "Do not include sexual content, graphic violence, hate, or instructions for dangerous or illegal activity. "
                + "Never use emojis or emoticons. "
                + "Never use markdown or rich formatting: no bold, italics, headings, bullet lists, numbered lists, code fences, or links. Write plain spoken sentences only.";
        }

        /// <summary>The LANGUAGE block: which language to use, and the voice-recognition repair rules when the line was spoken.</summary>
        protected virtual string BuildLanguage(string studentName, bool spoken)
        {
            return AiPromptBuilder.BuildLanguageBlock(studentName, spoken);
        }

        bool OwnsTurn()
        {
            // With no session, this client always owns the turn.
            return photonSession == null || photonSession.OwnsTurn(listeningMode);
        }

        void ReleaseOwnTurn()
        {
            if (photonSession != null)
                photonSession.ReleaseOwnTurn(listeningMode);
        }

        void EndOwnTurn()
        {
            // Outside Trigger mode, or without a session, ending the turn only republishes status,
            // which is now idle or hearing because the turn flags are already cleared.
            if (listeningMode != AiListeningMode.Trigger || photonSession == null)
            {
                PublishStatus();
                return;
            }
            photonSession.EndTurn();
        }

        public async Task PresentSpeech(AudioClip clip, byte[] mp3)
        {
            // Playback uses only the clip, and awaiting this lasts until the clip finishes or is
            // interrupted.
            if (clip == null)
                return;
            await PlayClip(clip);
        }

        /// <summary>
        /// async void event handler. The flag covers the whole chain, including transcription and
        /// any reply.
        /// </summary>
        async void OnUtterance(AudioClip clip)
        {
            HasPendingUtterance = true;
            try
            {
                await HandleUtterance(clip);
            }
            finally
            {
                HasPendingUtterance = false;
            }
        }

        /// <summary>
        /// This method owns the clip and destroys it on every path, early return or not.
        /// </summary>
        async Task HandleUtterance(AudioClip clip)
        {
            if (currentConversation != null || !isActiveAndEnabled)
            {
                if (clip != null)
                    Destroy(clip);
                return;
            }
            // Click mode takes the turn directly and hands the listener back. Other modes first
            // wait for the room lock, and without a session they never get one.
            if (listeningMode == AiListeningMode.Click)
            {
                BeginPendingTurn();
                clickArmed = false;
                AiListener.Release(listener);
            }
            else
            {
                bool locked = photonSession != null && await photonSession.WaitForOwnLock();
                if (locked)
                    BeginPendingTurn();
                else
                {
                    if (clip != null)
                        Destroy(clip);
                    ReleaseOwnTurn();
                    return;
                }
            }
            // Interaction is begun here, so the later Reply call passes interactionReady true.
            if (!await AiSpeechClient.BeginInteraction())
            {
                if (clip != null)
                    Destroy(clip);
                NotifyUsageLimitLocal();
                AbortPendingTurn();
                return;
            }
            listener.SetTranscribing(true);
            string transcript = null;
            try
            {
                transcript = await AiSpeechClient.Transcribe(clip, lifetime.Token, logPayloads);
            }
            finally
            {
                listener.SetTranscribing(false);
                if (clip != null)
                    Destroy(clip);
            }
            // An interrupt during transcription clears turnActive, and the room may have moved the
            // turn elsewhere, so the result is dropped in either case.
            if (!turnActive || !OwnsTurn())
            {
                AbortPendingTurn();
                return;
            }
            // An empty transcript also ends the turn. NotifyUsageLimitLocal adds its note only if
            // the usage limit was reached.
            if (!string.IsNullOrWhiteSpace(transcript) && isActiveAndEnabled && currentConversation == null)
                await Reply(transcript, AiLocalPlayer.SpeakerId, true, true);
            else
            {
                NotifyUsageLimitLocal();
                AbortPendingTurn();
            }
        }

        /// <summary>Show the usage-limit note in the local transcript once the cap is reached.</summary>
        void NotifyUsageLimitLocal()
        {
            if (!AiSpeechClient.UsageLimitReached)
                return;
            ShowLine(string.Empty, AiUsageLimit.TranscriptNote(), false);
        }

        void BeginPendingTurn()
        {
            // Shows "thinking" during transcription, before any reply text exists.
            turnActive = true;
            talking = false;
            PublishStatus();
        }

        void AbortPendingTurn()
        {
            // The turn is always released, but it is ended only once, because turnActive is
            // cleared before EndOwnTurn.
            ReleaseOwnTurn();
            if (!turnActive)
                return;
            turnActive = false;
            EndOwnTurn();
        }

        void OnSpeechStarted()
        {
            // In Trigger mode, the local player claims the speaker slot as soon as voice starts,
            // and OnRecordingDropped gives it back when the recording is discarded.
            if (currentConversation != null || listeningMode != AiListeningMode.Trigger || photonSession == null)
                return;
            photonSession.ClaimSpeaker(AiLocalPlayer.SpeakerId);
        }

        void OnRecordingDropped()
        {
            if (currentConversation != null || listeningMode != AiListeningMode.Trigger || photonSession == null)
                return;
            photonSession.ReleaseClaim();
        }

        void OnListenerClosed()
        {
            clickArmed = false;
            PublishStatus();
        }

        void OnPresence(bool inside)
        {
            // Presence matters only in Trigger mode outside a conversation. insideZone feeds
            // InSpace and tells OnDisable whether to announce leaving.
            if (!isActiveAndEnabled || currentConversation != null || listeningMode != AiListeningMode.Trigger)
                return;
            insideZone = inside;
            if (inside)
            {
                // A conversation holding the listener gate blocks this character's claim.
                if (!AiListener.HeldByConversation)
                    AiListener.Claim(listener, false);
            }
            else
                AiListener.Release(listener);
            if (photonSession != null)
                photonSession.AnnouncePresence(inside);
        }

        void OnGateReleased()
        {
            // Any listener release raises this static event. A Trigger-mode avatar whose zone
            // still holds the local player takes the gate back.
            if (!isActiveAndEnabled || currentConversation != null || listeningMode != AiListeningMode.Trigger)
                return;
            if (hearingZone != null && hearingZone.LocalPlayerInside && !AiListener.HeldByConversation)
                AiListener.Claim(listener, false);
        }

        void OnValidate()
        {
            // Lets inspector edits to sitting show up without entering play mode.
            if (appearance != null)
                appearance.SetSitting(sitting);
        }

        void ApplyName(string value)
        {
            if (nameLabel != null)
                nameLabel.text = value;
        }

        void ApplyAppearance()
        {
            if (appearance == null)
                return;
            appearance.SetSitting(sitting);
            if (appearancePrefab != null)
                appearance.SetPrefab(appearancePrefab);
            else
                appearance.SetPreset(preset);
        }

        void ApplyControls()
        {
            // Outside a conversation, the zone is active only in Trigger mode, and the transcript
            // returns only if it was active when Awake ran.
            bool display = currentConversation == null;
            if (hearingZone != null)
                hearingZone.SetZoneActive(display && listeningMode == AiListeningMode.Trigger);
            if (statusView != null)
                statusView.SetHidden(currentConversation != null);
            if (transcript != null)
                transcript.gameObject.SetActive(transcriptShown && display);
            RefreshButtons();
        }

        UnityEngine.Transform GazeTarget()
        {
            // while watching another character, look at its head
            if (watchedAvatar != null)
            {
                // A watched character's head wins when this character can see it. Otherwise the
                // activity decides below.
                UnityEngine.Transform watched = Visible(watchedAvatar.Head);
                if (watched != null)
                    return watched;
            }
            // Deafened, Offline and Thinking look at nothing.
            if (shownActivity == AiActivity.Deafened || shownActivity == AiActivity.Offline || shownActivity == AiActivity.Thinking)
                return null;
            int actor;
            // Talking looks at the last speaker, Hearing at the current one, and Idle falls
            // straight back to the nearby local head. For example, Talking with gazeActor 5 whose
            // head cannot be seen looks at the local head if the local user is nearby.
            if (shownActivity == AiActivity.Talking)
                actor = gazeActor;
            else if (shownActivity == AiActivity.Hearing)
                actor = shownActor;
            else if (shownActivity == AiActivity.Idle)
                actor = 0;
            else
                return null;
            UnityEngine.Transform head = actor != 0 ? Visible(AiLocalPlayer.HeadFor(actor)) : null;
            return head != null ? head : NearbyLocalHead();
        }

        UnityEngine.Transform NearbyLocalHead()
        {
            if (!LocalUserNearby())
                return null;
            return Visible(AiLocalPlayer.HeadFor(AiLocalPlayer.SpeakerId));
        }

        UnityEngine.Transform Visible(UnityEngine.Transform head)
        {
            // GazeTarget runs only from LateUpdate after checking that appearance is set, so
            // appearance is non-null here.
            if (head == null || !appearance.CanSee(head.position))
                return null;
            return head;
        }

        bool LocalUserNearby()
        {
            // In a conversation, that conversation's mode and trigger flag are used instead of
            // this avatar's own.
            AiListeningMode mode = currentConversation != null ? currentConversation.ListeningMode : listeningMode;
            if (mode == AiListeningMode.Click)
            {
                Vector3 center = hearingZone != null ? hearingZone.WorldCenter : transform.position;
                return AiHearingZone.LocalBodyWithin(center, ClickLookRadius);
            }
            if (currentConversation != null)
                return currentConversation.LocalInsideTrigger;
            return hearingZone != null && hearingZone.LocalPlayerInside;
        }

        /// <summary>
        /// True while hearing someone who is the local actor. A negative actor also counts as
        /// local, so shownActor 3 with local ActorNumber 3 gives true and 0 gives false.
        /// </summary>
        bool ListeningToLocalUser => shownActivity == AiActivity.Hearing
            && shownActor != 0
            && (shownActor < 0 || shownActor == AiLocalPlayer.ActorNumber);

        /// <summary>Remove this user's last line from the next prompt and from the log.</summary>
        public void RetractLastUserLine()
        {
            // Both the prompt history and the visible log drop the last user line.
            dialogue.ForgetLastUser();
            if (transcript != null)
                transcript.RemoveLast();
        }

        /// <summary>The person who last spoke is who the head keeps looking at, even through the thinking pause.</summary>
        public void RememberGaze(int actorNumber)
        {
            // Actor 0 is ignored, so the previous gaze target is kept.
            if (actorNumber != 0)
                gazeActor = actorNumber;
        }

        public void ShowStatus(AiActivity activity, int actorNumber)
        {
            ShowStatus(activity, actorNumber, activity, null);
        }

        /// <summary>glow and line describe <paramref name="activity"/> (the integrated conversation's combined state); the head pose is the per-character aggregate, passed separately.</summary>
        public void ShowStatus(AiActivity activity, int actorNumber, AiActivity pose, AiAvatar watch)
        {
            // Watching itself counts as watching nobody.
            watchedAvatar = watch != this ? watch : null;
            // Hearing with a known actor retargets the gaze. Entering Thinking keeps a heard
            // speaker's gaze but clears it otherwise; for example, Hearing actor 4 then Thinking
            // keeps 4, while Idle then Thinking gives 0.
            if (activity == AiActivity.Hearing && actorNumber != 0)
                gazeActor = actorNumber;
            else if (activity == AiActivity.Thinking && shownActivity != AiActivity.Thinking)
            {
                if (shownActivity != AiActivity.Hearing || shownActor == 0)
                    gazeActor = 0;
            }
            shownActivity = activity;
            shownActor = actorNumber;
            if (statusView != null)
                statusView.Show(activity, actorNumber);
            if (appearance != null)
                appearance.SetActivity(pose);
            RefreshButtons();
        }

        public void ApplyStatus(string state, int actorNumber, bool fromNetwork = false)
        {
            // Direction mode: the controller owns this character's state.
            if (currentConversation != null)
                return;
            // The state string is parsed before ShowStatus uses it, and the listener then records
            // the lock state for this mode.
            shownActivity = AiStatusView.Parse(state);
            ShowStatus(shownActivity, actorNumber);
            if (listener != null)
                listener.NoteLock(listeningMode, state, actorNumber, photonSession);
        }

        public void ApplySnapshot(string state, int actorNumber, bool userDeafened, bool systemDeafened, string[] speakers, string[] texts, bool[] fromUsers)
        {
            if (listener != null)
            {
                listener.SetUserDeafened(userDeafened);
                listener.SetSystemDeafened(systemDeafened);
            }
            // Setting the announced values to the snapshot's state keeps Update from republishing
            // straight away.
            announcedDeafened = userDeafened || systemDeafened;
            announcedOffline = AiSpeechClient.IsOffline;
            // Rebuilds the history and the transcript from parallel arrays, one entry per line,
            // before the status is applied.
            dialogue.Restore(speakers, texts, fromUsers, transcript);
            ApplyStatus(state, actorNumber);
        }

        /// <summary>
        /// Click mode counts as "in space" while armed, and every other mode while the local player
        /// is inside the zone.
        /// </summary>
        bool InSpace => listeningMode == AiListeningMode.Click ? clickArmed : insideZone;
        bool Deafened => listener != null && (listener.UserDeafened || listener.SystemDeafened);

        void PublishStatus()
        {
            // The broadcast follows a priority order: talking, thinking, then for non-Trigger
            // modes offline, deafened, hearing or an owed idle. In Trigger mode, only the
            // authoritative client refreshes the room status.
            if (photonSession == null || currentConversation != null)
                return;
            if (talking)
            {
                statusOwned = true;
                photonSession.BroadcastStatus("talking", 0);
            }
            else if (turnActive)
            {
                statusOwned = true;
                photonSession.BroadcastStatus("thinking", 0);
            }
            else if (listeningMode != AiListeningMode.Trigger)
            {
                // For example, Click mode armed while the speech client is offline broadcasts
                // "offline" even when the user is also deafened.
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
            else if (photonSession.IsAuthoritative)
                photonSession.RefreshRoomStatus();
        }

        void RefreshButtons()
        {
            // Outside a conversation, each button matches one state: talk when Click-idle, stop
            // while hearing the local user, cancel while thinking, and interrupt while talking.
            bool display = currentConversation == null;
            if (talkButtonRoot != null)
                talkButtonRoot.SetActive(display && listeningMode == AiListeningMode.Click && shownActivity == AiActivity.Idle);
            if (stopButtonRoot != null)
                stopButtonRoot.SetActive(display && ListeningToLocalUser);
            if (cancelButtonRoot != null)
                cancelButtonRoot.SetActive(display && shownActivity == AiActivity.Thinking);
            if (interruptButtonRoot != null)
                interruptButtonRoot.SetActive(display && shownActivity == AiActivity.Talking);
        }
    }
}
