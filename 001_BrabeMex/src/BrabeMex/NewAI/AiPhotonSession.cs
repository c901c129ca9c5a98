/*
 * Keeps one AI conversation in step across a Photon room: the transcript lines, which actors are
 * inside the zone, which actor holds the speaking lock, and a shared status string. Public methods
 * apply a change locally first and then send it to the other clients as a named telegram. The
 * master client, or any instance not in a room, is the authority for claims, releases, turn ends
 * and the status derived from who is present. Incoming telegrams reach the private Receive methods
 * bound in LazyRegister, and those forward to the conversation component if one is set, otherwise
 * to the avatar. Late joiners get the whole state as one snapshot, sent when they enter or when
 * they ask for it.
 */
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace BrabeMex.NewAI
{
    public class AiPhotonSession : MonoBehaviourPunCallbacks, TelegramSystem.ILazyTelegram
    {
        [SerializeField] private AiAvatar avatar;
        [SerializeField] private AiConversation conversation;

        /// <summary>
        /// Local copy of the transcript. It is packed into snapshots, and ReceiveRetract reads it
        /// to check whether the last line came from a user.
        /// </summary>
        private readonly List<Line> lines = new List<Line>();
        /// <summary>
        /// Actor ids currently inside. Because it is a set, a repeated enter message never counts
        /// an actor twice. Whether it is empty decides between "idle" and the other derived
        /// statuses.
        /// </summary>
        private readonly HashSet<int> occupants = new HashSet<int>();
        private string status = "idle";
        /// <summary>
        /// Rises by one on each BroadcastBusy, and the new value travels with the busy flag to
        /// local and remote receivers alike.
        /// </summary>
        private int busyVersion;
        /// <summary>
        /// Claim stamp of the current lock holder. ReceiveClaim compares it through Earlier.
        /// </summary>
        private int lockedStamp;
        /// <summary>
        /// Pre-incremented per ClaimSpeaker, so the first token is 1 and 0 means no claim has been
        /// made yet.
        /// </summary>
        private int claimToken;
        /// <summary>
        /// The actor and token of the last release the authority handled. A claim that arrives
        /// afterwards with the same pair is ignored, so a claim delayed behind its own release
        /// cannot take the lock back.
        /// </summary>
        private int retiredActor;
        private int retiredToken;
        /// <summary>
        /// The actor id under which this client last published itself as inside. It is used to
        /// withdraw that same id later, even if SpeakerId has changed.
        /// </summary>
        private int localPresenceActor;
        private bool localInside;
        /// <summary>
        /// True from ClaimSpeaker until ReleaseClaim or EndTurn, so each claim sends at most one
        /// release.
        /// </summary>
        private bool claimOpen;

        public bool IsAuthoritative
        {
            // With no view, or outside a room, every instance counts as authoritative and runs the
            // whole flow locally.
            get { return photonView == null || !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient; }
        }
        public int LockedActor { get; private set; }
        public string Status { get { return status; } }
        public int StatusActor { get; private set; }
        public bool UserDeafened { get; private set; }
        public bool SystemDeafened { get; private set; }

        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            // Only the authority answers. The local player never needs a snapshot of its own
            // state.
            if (!IsAuthoritative || newPlayer == null || newPlayer.IsLocal) { return; }
            SendSnapshot(newPlayer);
        }

        private void ReceiveSnapshotRequest(int actorNumber)
        {
            if (!IsAuthoritative) { return; }
            // A player who has already left, or a missing room, gives null, and then nothing is
            // sent.
            Player player = PhotonNetwork.CurrentRoom?.GetPlayer(actorNumber);
            if (player != null) { SendSnapshot(player); }
        }

        private void SendSnapshot(Player player)
        {
            // Lines are split into three parallel arrays of equal length, and ReceiveSnapshot
            // rebuilds them by index.
            string[] speakers = new string[lines.Count];
            string[] texts = new string[lines.Count];
            bool[] fromUsers = new bool[lines.Count];
            for (int i = 0; i < lines.Count; i++)
            {
                speakers[i] = lines[i].Speaker;
                texts[i] = lines[i].Text;
                fromUsers[i] = lines[i].FromUser;
            }
            int[] present = new int[occupants.Count];
            occupants.CopyTo(present);
            // The argument order must match the Action signature registered for "ai_snapshot".
            photonView.SendTelegram("ai_snapshot", player, status, StatusActor, UserDeafened, SystemDeafened,
                                    LockedActor, speakers, texts, fromUsers, present);
        }

        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            if (otherPlayer == null) { return; }
            // Every client, not only the authority, drops the leaver from the occupants and the
            // lock. mid_inference is worked out before the lock is cleared.
            bool holder = LockedActor == otherPlayer.ActorNumber;
            bool mid_inference = holder && status == "thinking";
            bool was_present = occupants.Remove(otherPlayer.ActorNumber);
            if (holder) { LockedActor = 0; }
            if (!IsAuthoritative) { return; }
            // If the leaver held the lock while thinking, the turn is interrupted and its user
            // line retracted. If the leaver was talking and speech has already ended, the turn is
            // stale. If the leaver was talking and speech is still playing, RefreshRoomStatus
            // returns early, so "talking" stays but the lock is gone.
            if (mid_inference)
            {
                BroadcastCancel();
            }
            else if (holder && status == "talking" && !SpeechPlaying())
            {
                ClearStaleTurn();
            }
            else if (was_present || holder)
            {
                RefreshRoomStatus();
            }
        }

        public void ClearStaleTurn()
        {
            // Only a thinking or talking turn is ended. Status has to be set to idle before
            // RefreshRoomStatus, because that method returns early during those two states.
            if (!IsAuthoritative || (status != "thinking" && status != "talking")) { return; }
            LockedActor = 0;
            status = "idle";
            RefreshRoomStatus();
        }

        private bool SpeechPlaying()
        {
            // The conversation component takes precedence over the avatar, the same order used by
            // every forwarding method below.
            if (conversation != null) { return conversation.IsPlayingSpeech; }
            return avatar != null && avatar.IsPlayingSpeech;
        }

        public void LazyRegister()
        {
            if (photonView == null) { return; }
            // Each name is bound to a delegate whose parameter types must match the argument order
            // the sender uses.
            TelegramSystem.Telegram.Register("ai_utterance", photonView, new Action<string, int>(ReceiveUtterance));
            TelegramSystem.Telegram.Register("ai_transcript", photonView, new Action<string, string, bool>(ReceiveTranscript));
            TelegramSystem.Telegram.Register("ai_busy", photonView, new Action<bool, int>(ReceiveBusy));
            TelegramSystem.Telegram.Register("ai_interrupt", photonView, new Action(ReceiveInterrupt));
            TelegramSystem.Telegram.Register("ai_retract", photonView, new Action(ReceiveRetract));
            TelegramSystem.Telegram.Register("ai_setting", photonView, new Action<string, string>(ReceiveSetting));
            TelegramSystem.Telegram.Register("ai_status", photonView, new Action<string, int>(ReceiveStatus));
            TelegramSystem.Telegram.Register("ai_presence", photonView, new Action<int, bool>(ReceivePresence));
            TelegramSystem.Telegram.Register("ai_claim", photonView, new Action<int, int, int>(ReceiveClaim));
            TelegramSystem.Telegram.Register("ai_release", photonView, new Action<int, int>(ReceiveRelease));
            TelegramSystem.Telegram.Register("ai_endturn", photonView, new Action(ReceiveEndTurn));
            TelegramSystem.Telegram.Register("ai_snapshot", photonView, new Action<string, int, bool, bool, int, string[], string[], bool[], int[]>(ReceiveSnapshot));
            TelegramSystem.Telegram.Register("ai_snapshot_request", photonView, new Action<int>(ReceiveSnapshotRequest));
            // The snapshot is requested only after the handlers exist, so the reply can be
            // received.
            RequestSnapshot();
        }

        public void RequestSnapshot()
        {
            // Only a non-authoritative client in a room asks. The master already holds the state.
            if (!PhotonNetwork.InRoom || IsAuthoritative || photonView == null) { return; }
            photonView.SendTelegram("ai_snapshot_request", RpcTarget.MasterClient,
                                    PhotonNetwork.LocalPlayer.ActorNumber);
        }

        public void AnnouncePresence(bool inside)
        {
            // On leaving, absence is published under the id used when entering, not the current
            // SpeakerId.
            if (localInside && !inside)
            {
                PublishPresence(localPresenceActor, false);
                localInside = false;
                return;
            }

            int current = AiLocalPlayer.SpeakerId;
            // When entering again under a new id, the old id is withdrawn first, so occupants
            // never holds both.
            if (inside && localInside && localPresenceActor != current)
            {
                PublishPresence(localPresenceActor, false);
            }
            if (inside) { localPresenceActor = current; }
            localInside = inside;
            PublishPresence(current, inside);
        }

        private void LateUpdate()
        {
            // Each frame while inside, a change of SpeakerId moves presence to the new id. For
            // example, inside as 3 and holding the lock, becoming 5 publishes (3, false), sets the
            // local lock to 5 because held was read beforehand, then publishes (5, true).
            if (!localInside) { return; }

            int current = AiLocalPlayer.SpeakerId;
            if (current == localPresenceActor) { return; }
            bool held = LockedActor == localPresenceActor;
            PublishPresence(localPresenceActor, false);
            localPresenceActor = current;
            if (held) { LockedActor = current; }
            PublishPresence(current, true);
        }

        private void PublishPresence(int actor, bool inside)
        {
            // Applied locally first, because RpcTarget.Others never echoes back to the sender.
            ApplyPresence(actor, inside);
            if (PhotonNetwork.InRoom && photonView != null)
            {
                photonView.SendTelegram("ai_presence", RpcTarget.Others, actor, inside);
            }
        }

        public void ClaimSpeaker(int actor)
        {
            claimOpen = true;
            int token = ++claimToken;
            // Server time in a room makes stamps from different clients comparable. Offline it
            // uses TickCount. Both can wrap, which Earlier allows for.
            int stamp = PhotonNetwork.InRoom ? PhotonNetwork.ServerTimestamp : Environment.TickCount;
            // The authority handles the claim directly and sends nothing.
            if (!PhotonNetwork.InRoom || IsAuthoritative) { ReceiveClaim(actor, stamp, token); return; }
            photonView.SendTelegram("ai_claim", RpcTarget.MasterClient, actor, stamp, token);
        }

        public void ReleaseClaim()
        {
            if (!claimOpen) { return; }
            claimOpen = false;
            int token = claimToken;
            // A token of 0 means ClaimSpeaker never ran, so there is nothing to release.
            if (token == 0) { return; }
            // The release names the current SpeakerId. ReceiveRelease clears the lock only if that
            // id is the holder.
            int actor = AiLocalPlayer.SpeakerId;
            if (!PhotonNetwork.InRoom || IsAuthoritative) { ReceiveRelease(actor, token); return; }
            photonView.SendTelegram("ai_release", RpcTarget.MasterClient, actor, token);
        }

        public bool OwnsTurn(AiListeningMode mode)
        {
            // Other modes do not use the lock, so the turn always counts as owned.
            if (mode != AiListeningMode.UnlockMic) { return true; }
            // A free lock also counts as owned.
            return LockedActor == 0 || LockedActor == AiLocalPlayer.SpeakerId;
        }

        public void ReleaseOwnTurn(AiListeningMode mode)
        {
            if (mode == AiListeningMode.UnlockMic) { ReleaseClaim(); }
        }

        public async Task<bool> WaitForOwnLock()
        {
            // Polls once per frame until the lock reaches the local SpeakerId or about one second
            // of deltaTime has passed. The this != null check stops the loop once the component is
            // destroyed. It returns false on timeout.
            for (float waited = 0f; this != null && LockedActor != AiLocalPlayer.SpeakerId && waited < 1f;
                 waited += Time.deltaTime)
            {
                await Awaitable.NextFrameAsync();
            }
            return this != null && LockedActor == AiLocalPlayer.SpeakerId;
        }

        public void SetListeningMode(AiListeningMode mode)
        {
            // The mode travels as the text of its enum integer value.
            BroadcastSetting("listening", ((int)mode).ToString());
        }

        public void SetEnabled(bool value)
        {
            // Booleans are encoded as "1" or "0". ReceiveSetting treats only "1" as true.
            BroadcastSetting("enabled", value ? "1" : "0");
        }

        public void SetUserDeafened(bool deafened)
        {
            BroadcastSetting("userDeafened", deafened ? "1" : "0");
        }

        public void SetSystemDeafened(bool deafened)
        {
            BroadcastSetting("systemDeafened", deafened ? "1" : "0");
        }

        public void EndTurn()
        {
            // Closing the claim here means a later ReleaseClaim sends nothing.
            claimOpen = false;
            if (!PhotonNetwork.InRoom || IsAuthoritative) { ReceiveEndTurn(); return; }
            photonView.SendTelegram("ai_endturn", RpcTarget.MasterClient);
        }

        public void SubmitUtterance(string text, int actorNumber)
        {
            // Empty or whitespace-only text is dropped.
            if (string.IsNullOrWhiteSpace(text)) { return; }
            // The authority handles the utterance itself. Other clients forward it to the master.
            if (IsAuthoritative) { ReceiveUtterance(text, actorNumber); return; }
            photonView.SendTelegram("ai_utterance", RpcTarget.MasterClient, text, actorNumber);
        }

        public void BroadcastTranscript(string speaker, string text, bool fromUser)
        {
            // Shown locally first, then sent to the others, who append it through the same
            // ReceiveTranscript.
            ReceiveTranscript(speaker, text, fromUser);
            if (PhotonNetwork.InRoom && photonView != null)
            {
                photonView.SendTelegram("ai_transcript", RpcTarget.Others, speaker, text, fromUser);
            }
        }

        public void BroadcastUserLine(string speaker, string shown)
        {
            // Locally the line goes through ShowLine, not ShowTranscript, while remote clients
            // receive it as an ordinary "ai_transcript".
            lines.Add(new Line { Speaker = speaker, Text = shown, FromUser = true });
            if (conversation != null) { conversation.ShowLine(speaker, shown, true); }
            else if (avatar != null) { avatar.ShowLine(speaker, shown, true); }
            if (PhotonNetwork.InRoom && photonView != null)
            {
                photonView.SendTelegram("ai_transcript", RpcTarget.Others, speaker, shown, true);
            }
        }

        public void BroadcastBusy(bool busy)
        {
            // The version is bumped before the local apply, so local and remote receivers see the
            // same number.
            busyVersion++;
            ReceiveBusy(busy, busyVersion);
            if (PhotonNetwork.InRoom && photonView != null)
            {
                photonView.SendTelegram("ai_busy", RpcTarget.Others, busy, busyVersion);
            }
        }

        public void BroadcastInterrupt()
        {
            ReceiveInterrupt();
            if (PhotonNetwork.InRoom && photonView != null)
            {
                photonView.SendTelegram("ai_interrupt", RpcTarget.Others);
            }
        }

        public void BroadcastCancel()
        {
            // Stops playback, then removes the last user line if the transcript ends with one.
            BroadcastInterrupt();
            BroadcastRetract();
        }

        public void BroadcastRetract()
        {
            ReceiveRetract();
            if (PhotonNetwork.InRoom && photonView != null)
            {
                photonView.SendTelegram("ai_retract", RpcTarget.Others);
            }
        }

        public void BroadcastStatus(string state, int actorNumber)
        {
            // RememberStatus normalises the values first, so the local delivery and the telegram
            // carry the normalised status. The local delivery is flagged as not from the network.
            RememberStatus(state, actorNumber);
            DeliverStatus(status, StatusActor, false);
            if (PhotonNetwork.InRoom && photonView != null)
            {
                photonView.SendTelegram("ai_status", RpcTarget.Others, status, StatusActor);
            }
        }

        public void BroadcastSetting(string key, string value)
        {
            // Locally a null value passes through unchanged. Over the network it is sent as an
            // empty string.
            ReceiveSetting(key, value);
            if (PhotonNetwork.InRoom && photonView != null)
            {
                photonView.SendTelegram("ai_setting", RpcTarget.Others, key, value ?? string.Empty);
            }
        }

        // Authority-only: derives the shared status from the room's actual population.
        public void RefreshRoomStatus()
        {
            if (!IsAuthoritative) { return; }
            // While a turn runs, status is left alone and not derived from the population.
            if (status == "thinking" || status == "talking") { return; }

            // The deafened flags are read from the component, not from the UserDeafened and
            // SystemDeafened properties.
            bool systemDeafened = conversation != null ? conversation.IsOffline
                                                       : avatar != null && avatar.IsOffline;
            bool userDeafened = conversation != null ? conversation.IsDeafened
                                                     : avatar != null && avatar.IsDeafened;
            // Priority is offline, then deafened (both only when someone is present), then hearing
            // with the lock holder, then open hearing, then idle. For example, two occupants with
            // lock 7 give "hearing"/7. No occupants and no lock give "idle"/0.
            if (systemDeafened && occupants.Count > 0) { BroadcastStatus("offline", 0); return; }
            if (userDeafened && occupants.Count > 0) { BroadcastStatus("deafened", 0); return; }
            if (LockedActor != 0) { BroadcastStatus("hearing", LockedActor); return; }
            if (occupants.Count > 0) { BroadcastStatus("hearing", 0); return; }
            BroadcastStatus("idle", 0);
        }

        private void ApplyPresence(int actor, bool inside)
        {
            if (inside) { occupants.Add(actor); } else { occupants.Remove(actor); }
            // A departing holder keeps the lock while its turn is still in flight.
            if (!inside && LockedActor == actor && !TurnInFlight()) { LockedActor = 0; }
            RefreshRoomStatus();
        }

        // A body that walked off already transcribed; only a turn still in the pipeline keeps the lock.
        private bool TurnInFlight()
        {
            if (status == "thinking" || status == "talking") { return true; }
            // Both components are checked here, unlike the forwarding methods, which use only one.
            if (avatar != null && avatar.HasPendingUtterance) { return true; }
            return conversation != null && conversation.HasPendingUtterance;
        }

        private void ReceivePresence(int actor, bool inside)
        {
            ApplyPresence(actor, inside);
        }

        // Earliest stamp wins.
        private void ReceiveClaim(int actor, int stamp, int token)
        {
            if (!IsAuthoritative) { return; }
            // A token of 0 bypasses the retired check.
            if (token != 0 && actor == retiredActor && token == retiredToken) { return; }
            // No lock can be taken while a turn runs or while the AI cannot hear.
            if (status == "thinking" || status == "talking" || status == "deafened" || status == "offline") { return; }
            // An existing lock is replaced only by a strictly earlier stamp. With a lock stamped
            // 1000, a claim stamped 990 takes it (990 − 1000 = −10), while 1010 is rejected.
            if (LockedActor != 0 && !Earlier(stamp, lockedStamp)) { return; }
            LockedActor = actor;
            lockedStamp = stamp;
            BroadcastStatus("hearing", actor);
        }

        private void ReceiveRelease(int actor, int token)
        {
            if (!IsAuthoritative) { return; }
            // The retirement is recorded even when this release does not clear the lock.
            retiredActor = actor;
            retiredToken = token;
            // A release from anyone but the holder is ignored.
            if (LockedActor != 0 && LockedActor != actor) { return; }
            if (LockedActor == 0) { return; }
            LockedActor = 0;
            // Forcing idle lets RefreshRoomStatus derive the new status, since it skips thinking
            // and talking.
            if (status == "thinking" || status == "talking") { status = "idle"; }
            RefreshRoomStatus();
        }

        private void ReceiveEndTurn()
        {
            if (!IsAuthoritative) { return; }
            // Clears the lock whoever holds it.
            LockedActor = 0;
            if (status == "thinking" || status == "talking") { status = "idle"; }
            RefreshRoomStatus();
        }

        private void ReceiveSnapshot(string state, int actorNumber, bool userDeafened, bool systemDeafened,
                                     int lockedActor, string[] speakers, string[] texts,
                                     bool[] fromUsers, int[] present)
        {
            // The snapshot replaces occupants, flags, lock and lines wholesale.
            occupants.Clear();
            if (present != null)
            {
                for (int i = 0; i < present.Length; i++) { occupants.Add(present[i]); }
            }
            UserDeafened = userDeafened;
            SystemDeafened = systemDeafened;
            // RememberStatus may overwrite this value: "hearing" sets the lock to the status
            // actor, and "idle", "deafened" and "offline" clear it.
            LockedActor = lockedActor;
            RememberStatus(state, actorNumber);
            lines.Clear();
            // The length of speakers sets the line count. A missing text becomes empty and a
            // missing flag becomes false.
            int count = speakers != null ? speakers.Length : 0;
            for (int i = 0; i < count; i++)
            {
                bool fromUser = fromUsers != null && i < fromUsers.Length && fromUsers[i];
                string text = texts != null && i < texts.Length ? texts[i] : string.Empty;
                lines.Add(new Line { Speaker = speakers[i], Text = text, FromUser = fromUser });
            }
            if (conversation != null)
            {
                // The raw arrays are passed on, not the rebuilt lines.
                conversation.ApplySnapshot(status, StatusActor, userDeafened, systemDeafened,
                                           speakers, texts, fromUsers);
            }
            else if (avatar != null)
            {
                avatar.ApplySnapshot(status, StatusActor, userDeafened, systemDeafened,
                                     speakers, texts, fromUsers);
            }
        }

        private void ReceiveUtterance(string text, int actorNumber)
        {
            if (conversation != null) { conversation.HandleUtterance(text, actorNumber); return; }
            if (avatar != null) { avatar.HandleUtterance(text, actorNumber); }
        }

        private void ReceiveTranscript(string speaker, string text, bool fromUser)
        {
            // Every transcript is appended, including lines the authority produced itself.
            lines.Add(new Line { Speaker = speaker, Text = text, FromUser = fromUser });
            if (conversation != null) { conversation.ShowTranscript(speaker, text, fromUser); return; }
            if (avatar != null) { avatar.ShowTranscript(speaker, text, fromUser); }
        }

        private void ReceiveBusy(bool busy, int version)
        {
            if (conversation != null) { conversation.ApplyBusy(busy, version); return; }
            if (avatar != null) { avatar.ApplyBusy(busy, version); }
        }

        private void ReceiveInterrupt()
        {
            if (conversation != null) { conversation.InterruptLocal(); return; }
            if (avatar != null) { avatar.InterruptLocal(); }
        }

        private void ReceiveRetract()
        {
            // Does nothing, not even to the UI, unless the last line is a user line.
            if (lines.Count == 0 || !lines[lines.Count - 1].FromUser) { return; }
            lines.RemoveAt(lines.Count - 1);
            if (conversation != null) { conversation.RetractLastUserLine(); return; }
            if (avatar != null) { avatar.RetractLastUserLine(); }
        }

        private void ReceiveStatus(string state, int actorNumber)
        {
            DeliverStatus(state, actorNumber, true);
        }

        private void DeliverStatus(string state, int actorNumber, bool fromNetwork)
        {
            RememberStatus(state, actorNumber);
            if (conversation != null) { conversation.ApplyStatus(status, StatusActor, fromNetwork); return; }
            if (avatar != null) { avatar.ApplyStatus(status, StatusActor, fromNetwork); }
        }

        private void ReceiveSetting(string key, string value)
        {
            if (key == "userDeafened") { UserDeafened = value == "1"; }
            else if (key == "systemDeafened") { SystemDeafened = value == "1"; }
            if (conversation != null) { conversation.ApplySetting(key, value); return; }
            if (avatar != null) { avatar.ApplySetting(key, value); }
        }

        private void RememberStatus(string state, int actorNumber)
        {
            // A null or empty state becomes "idle".
            status = string.IsNullOrEmpty(state) ? "idle" : state;
            StatusActor = actorNumber;
            // Thinking and talking leave the lock as it was.
            if (status == "hearing")
            {
                LockedActor = actorNumber;
            }
            else if (status == "idle" || status == "deafened" || status == "offline")
            {
                LockedActor = 0;
            }
        }

        private static bool Earlier(int stamp, int current)
        {
            // Subtracting rather than comparing keeps ordering right across wraparound in the
            // default unchecked context. With current = int.MaxValue − 5 and a wrapped stamp of
            // int.MinValue + 4, the difference is 10, so the stamp counts as later.
            return stamp - current < 0;
        }

        /// <summary>
        /// One transcript entry, kept in the order it arrived.
        /// </summary>
        private struct Line
        {
            public string Speaker;
            public string Text;
            public bool FromUser;
        }
    }
}
