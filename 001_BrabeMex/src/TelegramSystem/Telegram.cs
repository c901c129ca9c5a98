/*
 * Routes named calls, called telegrams, between networked clients through one static handler
 * dictionary. Per-object handlers are keyed with a "_ViewID" suffix added by Register, and static
 * ones use their bare name. Per-object telegrams go out as a PUN RPC on the Telegram component's
 * own PhotonView and arrive in SendTelegramRPC. Static ones are raised as a Photon event and
 * arrive in OnEvent. Both receivers check the sender against host, co-host and baton rules, lazily
 * register ILazyTelegram components when a handler is missing, and call it via DynamicInvoke while
 * the sender is exposed statically. ResetTelegram empties the registry on module exit, and Update
 * drives a periodic send-rate log.
 */
using System;
using System.Collections.Generic;
using LazyData;
using Pelvotia;
using NaughtyAttributes;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using MediaScreens;
using ExitGames.Client.Photon;

namespace TelegramSystem
{
    /// <summary>
    /// Handles all telegram calls
    /// </summary>
    public class Telegram : VXRLCallbacksPun, IOnEventCallback
    {
        /// <summary>
        /// Found lazily by InternalSendDoNotUse through the GameObject named "TelegramSystem". Its
        /// photonView carries every per-object RPC. ResetTelegram sets it to null so the next send
        /// looks it up again.
        /// </summary>
        private static Telegram _instance;

        /// <summary>
        /// This is the shared registry for both kinds of handler: keys like "Toggle_1001" for
        /// per-object handlers and bare names for static ones. It is static, so entries stay until
        /// DeregisterForView or ResetTelegram removes them.
        /// </summary>
        private static readonly Dictionary<string, Delegate> Telegrams = new();
        /// <summary>
        /// Holds one destroy hook per ViewID. An entry also records that a hook is already
        /// attached, so repeated Register calls for the same view add no second callback target.
        /// </summary>
        private static readonly Dictionary<int, TelegramViewDeregistration> ViewDeregistrations = new();

        /// <summary>
        /// A callback target added to a PhotonView. Just before the view is network-destroyed, it
        /// removes every telegram keyed with that view's ID. It stores the ID rather than the view.
        /// </summary>
        private sealed class TelegramViewDeregistration : IOnPhotonViewPreNetDestroy
        {
            private readonly int _viewId;

            public TelegramViewDeregistration(int viewId)
            {
                _viewId = viewId;
            }

            /// <summary>
            /// rootView is not used. The ID captured at construction decides which keys go.
            /// </summary>
            public void OnPreNetDestroy(PhotonView rootView)
            {
                DeregisterForView(_viewId);
            }
        }

        // The typed forms of Register for the handler shapes its callers pass: under C# 9 a method group or lambda only
        // converts to a delegate type it fits, never to System.Delegate itself.
        public static void Register(string telegramName, PhotonView owner, Action method) => Register(telegramName, owner, (Delegate)method);
        public static void Register(string telegramName, PhotonView owner, Action<int> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register(string telegramName, PhotonView owner, Action<bool> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register(string telegramName, PhotonView owner, Action<string> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register(string telegramName, PhotonView owner, Action<float> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register(string telegramName, PhotonView owner, Action<double> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register(string telegramName, PhotonView owner, Action<byte> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register(string telegramName, PhotonView owner, Action<Player> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register(string telegramName, PhotonView owner, Action<int, int> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register(string telegramName, PhotonView owner, Action<int, bool> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register(string telegramName, PhotonView owner, Action<string, string> method) => Register(telegramName, owner, (Delegate)method);
        // Callers that name the handler's argument types use the generic forms.
        public static void Register<T1>(string telegramName, PhotonView owner, Action<T1> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register<T1, T2>(string telegramName, PhotonView owner, Action<T1, T2> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register<T1, T2, T3>(string telegramName, PhotonView owner, Action<T1, T2, T3> method) => Register(telegramName, owner, (Delegate)method);
        public static void Register<T1, T2, T3, T4>(string telegramName, PhotonView owner, Action<T1, T2, T3, T4> method) => Register(telegramName, owner, (Delegate)method);
        /// <summary>
        /// No generic form exists for five to seven arguments. Such handlers go through the
        /// Delegate overload below.
        /// </summary>
        public static void Register<T1, T2, T3, T4, T5, T6, T7, T8>(string telegramName, PhotonView owner, Action<T1, T2, T3, T4, T5, T6, T7, T8> method) => Register(telegramName, owner, (Delegate)method);

        /// <summary>
        /// Stores the handler under the name plus "_" and the ViewID, so "Toggle" on view 1001
        /// becomes "Toggle_1001". TryAdd keeps the first handler: a second registration of the same
        /// name on the same view is ignored without any log. A null owner is only logged, and
        /// nothing is stored.
        /// </summary>
        public static void Register(string telegramName, PhotonView owner, Delegate method)
        {
            if (owner == null)
            {
                Debug.LogError($"Attempted to register telegram \"{telegramName}_???\" but no PhotonView was found!");
                VXRLDebugLogger.Logger?.NexusLog($"Attempted to register telegram \"{telegramName}_???\" but no PhotonView was found!", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
                VXRLDebugLogger.Logger?.Log($"Attempted to register telegram \"{telegramName}_???\" but no PhotonView was found!", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                return;
            }

            telegramName += "_" + owner.ViewID;
            // The hook is attached before the add, so it is set up even when the key already
            // existed.
            EnsureViewDeregistrationHook(owner);

            if (Telegrams.TryAdd(telegramName, method))
                VXRLDebugLogger.Logger?.Log($"Registered Telegram \"{telegramName}\"", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Log);
        }

        /// <summary>
        /// Removes all telegrams registered by <paramref name="owner"/> (they were keyed with the same ViewID suffix as SendTelegram).
        /// Call before or about when the owning object is destroyed to avoid leaving dead entries in the global Telegrams dictionary.
        /// Registration also auto-subscribes to the view's OnPreNetDestroy callback.
        /// </summary>
        public static void Deregister(PhotonView owner)
        {
            // A null view, or a destroyed one by Unity's equality, removes nothing.
            if (owner == null)
                return;
            DeregisterForView(owner.ViewID);
        }

        /// <summary>
        /// Attaches the destroy hook at most once per ViewID. A ViewID of 0 or less gets no hook.
        /// Keys ending in such an ID are never matched by DeregisterForView either, so only
        /// ResetTelegram clears them.
        /// </summary>
        private static void EnsureViewDeregistrationHook(PhotonView owner)
        {
            int viewId = owner.ViewID;
            if (viewId <= 0)
                return;
            if (ViewDeregistrations.ContainsKey(viewId))
                return;

            var hook = new TelegramViewDeregistration(viewId);
            ViewDeregistrations[viewId] = hook;
            owner.AddCallbackTarget(hook);
        }

        /// <summary>
        /// Removes every key ending in "_" plus the ID, compared ordinally. For ID 1001 it removes
        /// "Toggle_1001" but not "Toggle_11001". The keys are copied first because a Dictionary
        /// cannot be modified while its key collection is enumerated.
        /// </summary>
        private static void DeregisterForView(int viewId)
        {
            if (viewId <= 0)
                return;
            // The hook record is dropped first, so a later Register on the same ID attaches a
            // fresh hook.
            ViewDeregistrations.Remove(viewId);

            string suffix = "_" + viewId;
            int removed = 0;
            var keys = new List<string>(Telegrams.Keys);
            foreach (string key in keys)
            {
                if (!key.EndsWith(suffix, StringComparison.Ordinal))
                    continue;
                if (Telegrams.Remove(key))
                    removed++;
            }

            // Logs only when something was removed, so repeated calls for the same view stay
            // quiet.
            if (removed > 0)
            {
                VXRLDebugLogger.Logger?.Log(
                    $"Deregistered {removed} telegram(s) for PhotonView {viewId}",
                    VXRLDebugLogger.LogType.TELEGRAMS,
                    LogType.Log);
            }
        }

        /// <summary>
        /// Static handlers use the bare name with no ViewID suffix. Unlike Register, a duplicate
        /// name is reported as an error, and the existing handler is kept.
        /// </summary>
        public static void RegisterStatic(string staticTelegramName, Delegate method)
        {
            if (!Telegrams.TryAdd(staticTelegramName, method))
            {
                Debug.LogError($"Already registered static telegram with the name \"{staticTelegramName}\"!");
                VXRLDebugLogger.Logger?.Log($"Already registered static telegram with the name \"{staticTelegramName}\"!", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                return;
            }
            VXRLDebugLogger.Logger?.Log($"Registered Static Telegram \"{staticTelegramName}\"", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Log);
        }

        /// <summary>
        /// Static telegrams are useful to send events indirectly. With the PhotonViewExtension, which simplifies
        /// sending telegrams, you can send telegrams belonging only to the appropriate object(s), which may be
        /// kinder to the framerate and networking.
        /// </summary>
        public static void SendStaticTelegram(string telegramName, SendOptions sendOptions, params object[] data)
        {
            SendStaticTelegram(telegramName, RaiseEventOptions.Default, sendOptions, data);
        }

        public static void SendStaticTelegram(string telegramName, RaiseEventOptions raiseOptions, params object[] data)
        {
            SendStaticTelegram(telegramName, raiseOptions, SendOptions.SendReliable, data);
        }

        /// <summary>
        /// Uses the defaults of the other overloads: RaiseEventOptions.Default and reliable
        /// delivery.
        /// </summary>
        public static void SendStaticTelegram(string telegramName, params object[] data)
        {
            SendStaticTelegram(telegramName, RaiseEventOptions.Default, SendOptions.SendReliable, data);
        }

        /// <summary>
        /// The payload is an object array that starts with the name, so ("cast_media", 3, true) is
        /// raised as ["cast_media", 3, true], and OnEvent splits it back. Unlike per-object sends,
        /// this makes no room or registry check of its own and is not counted in _telegramCount.
        /// </summary>
        public static void SendStaticTelegram(string telegramName, RaiseEventOptions raiseOptions, SendOptions sendOptions, params object[] data)
        {
            // Prepend telegramName to data - This is what we on the other side will expect.
            var packagedData = new object[data.Length + 1];

            packagedData[0] = telegramName;
            data.CopyTo(packagedData, 1);

            // StaticEventCode is the only code OnEvent accepts. Any other event code is ignored
            // there.
            PhotonNetwork.RaiseEvent(StaticEventCode, packagedData, raiseOptions, sendOptions);
            VXRLDebugLogger.Logger?.Log($"Sent Static Telegram \"{telegramName}\" to {raiseOptions.Receivers}", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Log);
        }

        /// <summary>
        /// Both sender properties are set only while a received telegram is being handled and are
        /// reset to null in finally blocks. Handlers must read them synchronously during their own
        /// call.
        /// </summary>
        public static Player LastStaticTelegramSender { get; private set; }
        public static Player LastTelegramSender { get; private set; }

        /// <summary>
        /// Reads LastTelegramSender, so it returns false outside a per-object handler. The same
        /// holds for the two checks below, each of which reads one of the sender properties.
        /// </summary>
        public static bool WasSentByMasterClient => LastTelegramSender is { IsMasterClient: true };

        /// <summary>
        /// Sender's host coordinator status (master client or designated co-host). Use for permission-gated
        /// telegram handlers (e.g. co-host world management actions).
        /// </summary>
        public static bool WasSentByHostOrCoHost =>
            LastTelegramSender != null && PhotonPlayerDataHolder.IsPlayerHostOrCoHost(LastTelegramSender);

        public static bool WasStaticSentByMasterClient =>
            LastStaticTelegramSender is { IsMasterClient: true };

        /// <summary>
        /// Matches by ordinal prefix on the full key, so "RequestPoliteLeave_1001" matches whatever
        /// view suffix follows.
        /// </summary>
        private static bool IsHostOnlyTelegram(string telegramName)
        {
            // Only the host may land a final verdict (polite leave), start a new media distribution or abort one.
            return telegramName.StartsWith("RequestPoliteLeave_", StringComparison.Ordinal) ||
                   telegramName.StartsWith("RequestStartDownload_", StringComparison.Ordinal) ||
                   telegramName.StartsWith("RequestAbortDownload_", StringComparison.Ordinal);
        }

        /// <summary>
        /// Both receivers use this check. SendTelegramRPC checks the sender through
        /// WasSentByHostOrCoHost, and OnEvent checks it through AllowStaticTelegram.
        /// </summary>
        private static bool IsHostOrCoHostTelegram(string telegramName)
        {
            // Reversible/utility actions are open to host AND co-host,
            // but non-coordinators must still not be able to send them by typing a prefix.
            return telegramName.StartsWith("RequestTeleport_", StringComparison.Ordinal) ||
                   telegramName.StartsWith("RequestKickLeave_", StringComparison.Ordinal) ||
                   telegramName.StartsWith("RequestDeleteSpawnables_", StringComparison.Ordinal) ||
                   telegramName.StartsWith("RequestDeleteDrawings_", StringComparison.Ordinal) ||
                   telegramName.StartsWith("RequestSweepPenDrawings_", StringComparison.Ordinal);
        }

        /// <summary>
        /// This is an exact-name match, unlike the prefix checks above.
        /// </summary>
        private static bool IsHostOnlyStaticTelegram(string telegramName)
        {
            // Baton handoff stays master-client only
            return telegramName == "give_baton";
        }

        /// <summary>
        /// AllowStaticTelegram checks these names against MediaTablet.WhoHasBaton by actor number.
        /// </summary>
        private static bool IsBatonHolderStaticTelegram(string telegramName)
        {
            // Once a user holds the baton, no one but that holder may drive shared
            // video/PDF surfaces from the sender side.
            return telegramName == "relinquish_baton" ||
                   telegramName == "cast_media" ||
                   telegramName == "clear_media" ||
                   telegramName == "toggle_media_mute" ||
                   telegramName == "media_scrub_and_playback" ||
                   telegramName == "toggle_gif_playback" ||
                   telegramName == "pdf_page_change" ||
                   telegramName == "toggle_ratio";
        }

        /// <summary>
        /// The order matters. The master client passes everything, including baton telegrams, even
        /// when someone else holds the baton. Names in none of the lists are open to every sender who
        /// is not null.
        /// </summary>
        private static bool AllowStaticTelegram(string telegramName, Player sender)
        {
            // An event whose sender is not found in the current room has a null sender and is
            // refused.
            if (sender == null)
                return false;
            if (sender.IsMasterClient)
                return true;
            // Host-only names are refused for everyone else, co-hosts included, before the co-host
            // check below could allow them.
            if (IsHostOnlyStaticTelegram(telegramName) || IsHostOnlyTelegram(telegramName))
                return false;
            if (IsHostOrCoHostTelegram(telegramName))
                return PhotonPlayerDataHolder.IsPlayerHostOrCoHost(sender);
            // For example, a non-master sender of "cast_media" passes only if WhoHasBaton has the
            // same ActorNumber. With nobody holding the baton, the telegram is refused.
            if (IsBatonHolderStaticTelegram(telegramName))
            {
                Player holder = MediaTablet.WhoHasBaton;
                return holder != null && holder.ActorNumber == sender.ActorNumber;
            }

            return true;
        }

        /// <summary>
        /// Receives every Photon event delivered to this client, so it first filters by code. The
        /// payload is read as an object array whose first element is the telegram name.
        /// </summary>
        public void OnEvent(EventData photonEvent)
        {
            if (photonEvent.Code != StaticEventCode) return;

            // The sender is set before the try, so the finally clears it on every exit: early
            // returns and rethrown handler exceptions alike.
            Player staticSender = PhotonNetwork.CurrentRoom?.GetPlayer(photonEvent.Sender);
            LastStaticTelegramSender = staticSender;
            try
            {
                // GetPhotonView is passed the event's sender number. A view found there supplies
                // the object searched for lazy registration when no handler is registered yet.
                PhotonView contextView = PhotonNetwork.GetPhotonView(photonEvent.Sender);
                GameObject target = contextView ? contextView.gameObject : null;
                var data = (object[])photonEvent.CustomData;
                var telegramName = (string)data[0];
                // Strips the name: ["cast_media", 3] yields [3], and a bare ["clear_media"] yields
                // an empty array, which suits a parameterless handler.
                object[] cleanedData = data.Length > 1 ? data[1..] : Array.Empty<object>();

                if (!AllowStaticTelegram(telegramName, staticSender))
                {
                    Debug.LogWarning($"Ignored static telegram \"{telegramName}\" from non-authorized actor {staticSender?.ActorNumber.ToString() ?? "?"}.");
                    VXRLDebugLogger.Logger?.Log($"Ignored static telegram \"{telegramName}\" from non-authorized sender", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Warning);
                    return;
                }

                // Had to do this so that the registering of static telegrams could be made after the telegrams were cleared with Clear()
                if (Telegrams.TryGetValue(telegramName, out Delegate method))
                {
                    try
                    {
                        // DynamicInvoke matches arguments by position and runtime type. A count or
                        // type mismatch with the registered delegate throws, as does the handler
                        // itself, whose exceptions arrive wrapped in TargetInvocationException.
                        method.DynamicInvoke(cleanedData);
                        VXRLDebugLogger.Logger?.Log($"Received Static Telegram \"{telegramName}\"", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Log);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"Error in static telegram {telegramName}:\n{ex}");
                        VXRLDebugLogger.Logger?.NexusLog($"Error in static telegram {telegramName}:\n{ex}", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
                        VXRLDebugLogger.Logger?.Log($"Error in static telegram {telegramName}:\n{ex}", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                        // Logged and then rethrown, so the exception still leaves OnEvent after
                        // the finally clears the sender.
                        throw;
                    }
                }
                else if (target)
                {
                    // Recursively register every ILazyTelegram in the target subtree. The PhotonView and descendants
                    // can differ (e.g. PhotonView on the "Mute Robot" switch transform while ILazyTelegram lives on a
                    // parent), so per-component checks would never register the handler.
                    var pendingRegistrations = new List<ILazyTelegram>();
                    NestedComponentUtilities.GetNestedComponentsInChildren<ILazyTelegram, PhotonView>(target.transform, pendingRegistrations, true);

                    // If no ILazyTelegram is found under the object, the telegram is dropped
                    // without any log.
                    if (pendingRegistrations.Count <= 0)
                        return;

                    foreach (ILazyTelegram nestedObj in pendingRegistrations)
                    {
                        // The retry below succeeds only if one of these LazyRegister calls added
                        // this exact name to Telegrams.
                        nestedObj.LazyRegister();
                    }

                    if (!Telegrams.TryGetValue(telegramName, out method))
                    {
                        Debug.LogError("No static telegram with the name \"" + telegramName + "\" has been registered!");
                        VXRLDebugLogger.Logger?.NexusLog("Telegram: No telegram with the name \"" + telegramName + "\" has been registered!", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
                        VXRLDebugLogger.Logger?.Log("No static telegram with the name \"" + telegramName + "\" has been registered!", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                        return;
                    }

                    try
                    {
                        method.DynamicInvoke(cleanedData);
                        VXRLDebugLogger.Logger?.Log("Received Static Telegram \"" + telegramName + "\"", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Log);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"Error in static telegram {telegramName}:\n{ex}");
                        VXRLDebugLogger.Logger?.NexusLog($"Error in static telegram {telegramName}:\n{ex}", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
                        VXRLDebugLogger.Logger?.Log($"Error in static telegram {telegramName}:\n{ex}", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                        throw;
                    }
                }
                else
                {
                    // Reached when there is no handler and no object to search. Only the Unity
                    // console is told.
                    Debug.LogError("Static Telegram \"" + telegramName + "\" not found!");
                    return;
                }
            }
            finally
            {
                LastStaticTelegramSender = null;
            }
        }

        /// <summary>
        /// Empties both registries and forgets the cached instance, so static handlers are
        /// discarded too and must be registered again. Hooks already added to views are not removed
        /// from them. After the clear, a new Register on such a view attaches another hook.
        /// </summary>
        public static void ResetTelegram()
        {
            _instance = null;
            Telegrams?.Clear();
            ViewDeregistrations.Clear();

            VXRLDebugLogger.Logger?.NexusLog("Reset Telegrams", VXRLDebugLogger.LogType.RELOAD, LogType.Log);
            VXRLDebugLogger.Logger?.Log("Reset Telegrams", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Log);

            // Clearing telegrams leaves edge components that relied on RegisterTelegrams() in a dead-but-enabled
            // state — force them to re-register on their next LazyRegister so per-instance callbacks still fire
            // (e.g. TabletHelper Reset) after a module exit/reopen.
            WiringManager.InvalidateAndRegisterTelegrams();
            MediaTablet.InvalidateAndRegisterTelegrams();
        }

        /// <summary>
        /// Every module exit runs the full reset, so no handler registered before the exit survives
        /// it.
        /// </summary>
        public override void OnModuleExited()
        {
            ResetTelegram();
        }

        /// <summary>
        /// RPC to get the telegram
        /// </summary>
        [PunRPC]
        void SendTelegramRPC(string telegramName, int vId, object[] data, PhotonMessageInfo info)
        {
            // info.Sender is the caller of the RPC. It is exposed to the handler through
            // LastTelegramSender and cleared in the finally.
            LastTelegramSender = info.Sender;
            try
            {
                // Authorization runs before the view lookup, in this order. Host-only prefixes
                // need the master client, co-hosts excluded. Host/co-host prefixes need
                // PhotonPlayerDataHolder's check. Names in the static baton lists go through
                // AllowStaticTelegram. Names in none of these pass.
                if (IsHostOnlyTelegram(telegramName))
                {
                    if (info.Sender == null || !info.Sender.IsMasterClient)
                    {
                        Debug.LogWarning($"Ignored host-only telegram \"{telegramName}\" from non-master actor {info.Sender?.ActorNumber.ToString() ?? "?"}.");
                        VXRLDebugLogger.Logger?.Log($"Ignored host-only telegram \"{telegramName}\" from non-master", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Warning);
                        return;
                    }
                }
                else if (IsHostOrCoHostTelegram(telegramName))
                {
                    if (!WasSentByHostOrCoHost)
                    {
                        Debug.LogWarning($"Ignored host/co-host telegram \"{telegramName}\" from unauthorized actor {info.Sender?.ActorNumber.ToString() ?? "?"}.");
                        VXRLDebugLogger.Logger?.Log($"Ignored host/co-host telegram \"{telegramName}\" from unauthorized sender", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Warning);
                        return;
                    }
                }
                else if ((IsHostOnlyStaticTelegram(telegramName) || IsBatonHolderStaticTelegram(telegramName)) &&
                         !AllowStaticTelegram(telegramName, info.Sender))
                {
                    Debug.LogWarning($"Ignored static telegram \"{telegramName}\" from non-authorized actor {info.Sender?.ActorNumber.ToString() ?? "?"}.");
                    VXRLDebugLogger.Logger?.Log($"Ignored static telegram \"{telegramName}\" from non-authorized sender", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Warning);
                    return;
                }

                // vId travels separately from the suffix inside telegramName. The handler is found
                // by name alone, and the view only supplies the object for lazy registration and
                // error text.
                PhotonView view = PhotonNetwork.GetPhotonView(vId);

                // A missing view stops delivery even when a handler for the name is registered.
                if (view == null)
                {
                    Debug.LogError($"Telegram \"{telegramName}\" received for destroyed or missing PhotonView {vId}!");
                    VXRLDebugLogger.Logger?.NexusLog(
                        $"Telegram: \"{telegramName}\" received for destroyed or missing PhotonView {vId}!",
                        VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
                    VXRLDebugLogger.Logger?.Log(
                        $"Telegram \"{telegramName}\" received for destroyed or missing PhotonView {vId}!",
                        VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                    return;
                }

                var target = view.gameObject;
                // A null payload becomes an empty array, so a parameterless handler is still
                // called.
                var cleanedData = data ?? Array.Empty<object>();

                if (Telegrams.TryGetValue(telegramName, out Delegate method))
                {
                    try
                    {
                        method.DynamicInvoke(cleanedData);
                        VXRLDebugLogger.Logger?.Log(
                            "Received Telegram \"" + telegramName + "\"", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Log);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"Error in telegram {telegramName} on {target}:\n{ex}");
                        VXRLDebugLogger.Logger?.NexusLog(
                            $"Error in telegram {telegramName} on {target}:\n{ex}",
                            VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
                        VXRLDebugLogger.Logger?.Log(
                            $"Error in telegram {telegramName} on {target}:\n{ex}",
                            VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                        throw;
                    }
                }
                else
                {
                    // Recursively register every ILazyTelegram in the target subtree. The PhotonView and descendants
                    // can differ (e.g. PhotonView on the "Mute Robot" switch transform while ILazyTelegram lives on a
                    // parent), so per-component checks would never register the handler.
                    var pendingRegistrations = new List<ILazyTelegram>();
                    NestedComponentUtilities.GetNestedComponentsInChildren<ILazyTelegram, PhotonView>(target.transform, pendingRegistrations, true);

                    // Unlike OnEvent, an empty search is not a silent drop. It falls through to
                    // the lookup below, which logs a missing-handler error.
                    if (pendingRegistrations.Count > 0)
                    {
                        foreach (ILazyTelegram nestedObj in pendingRegistrations)
                        {
                            nestedObj.LazyRegister();
                        }
                    }

                    if (!Telegrams.TryGetValue(telegramName, out method))
                    {
                        Debug.LogError("No telegram with the name \"" + telegramName + "\" has been registered for " + PhotonNetwork.GetPhotonView(vId).gameObject.name + "!");
                        VXRLDebugLogger.Logger?.NexusLog("Telegram: No telegram with the name \"" + telegramName + "\" has been registered for " + PhotonNetwork.GetPhotonView(vId).gameObject.name + "!", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
                        VXRLDebugLogger.Logger?.Log("Telegram: No telegram with the name \"" + telegramName + "\" has been registered for " + PhotonNetwork.GetPhotonView(vId).gameObject.name + "!", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                        return;
                    }

                    try
                    {
                        method.DynamicInvoke(cleanedData);
                        VXRLDebugLogger.Logger?.Log("Received Telegram \"" + telegramName + "\"", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Log);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"Error in telegram {telegramName} on {target}:\n{ex}");
                        VXRLDebugLogger.Logger?.NexusLog($"Error in telegram {telegramName} on {target}:\n{ex}", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
                        VXRLDebugLogger.Logger?.Log($"Error in telegram {telegramName} on {target}:\n{ex}", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                        throw;
                    }
                }
            }
            finally
            {
                LastTelegramSender = null;
            }
        }

        /// <summary>
        /// Calling SendTelegram for this object will send the event with the given name to the target
        /// PhotonView/Network object. No other objects will receive the event with this name sent from this object.
        /// </summary>
        protected internal static void InternalSendDoNotUse(string telegramName, int vId, object target, params object[] data)
        {
            // Unity's bool conversion makes a destroyed cached instance count as missing, so it is
            // looked up again. GetComponent is called on the Find result without a null check, so
            // a scene with no "TelegramSystem" object throws here.
            if (!_instance)
                _instance = GameObject.Find("TelegramSystem").GetComponent<Telegram>();

            // This is a sender-side check: the name must also be registered locally, so sending
            // triggers the same lazy ILazyTelegram registration on the sender's copy of the
            // object. When the key already exists, the view is not looked up at all.
            if (!Telegrams.ContainsKey(telegramName))
            {
                var view = PhotonNetwork.GetPhotonView(vId);

                if (view == null)
                {
                    Debug.LogError($"Telegram \"{telegramName}\" received for null PhotonView with id {vId}!");
                    VXRLDebugLogger.Logger?.NexusLog($"Telegram: Telegram \"{telegramName}\" received for null PhotonView with id {vId}!", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
                    VXRLDebugLogger.Logger?.Log($"Telegram: Telegram \"{telegramName}\" received for null PhotonView with id {vId}!", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                    return;
                }

                var obj = view.gameObject;

                // Recursively register every ILazyTelegram in the target subtree. The PhotonView and descendants
                // can differ (e.g. PhotonView on the "Mute Robot" switch transform while ILazyTelegram lives on a
                // parent), so per-component checks would never register the handler.
                var pendingRegistrations = new List<ILazyTelegram>();
                NestedComponentUtilities.GetNestedComponentsInChildren<ILazyTelegram, PhotonView>(obj.transform, pendingRegistrations, true);
                if (pendingRegistrations.Count > 0)
                {
                    foreach (ILazyTelegram nestedObj in pendingRegistrations)
                    {
                        nestedObj.LazyRegister();
                    }
                }

                // Still missing after lazy registration, so nothing is sent or counted.
                if (!Telegrams.ContainsKey(telegramName))
                {
                    Debug.LogError("No telegram with the name \"" + telegramName + "\" has been registered for " + PhotonNetwork.GetPhotonView(vId).gameObject.name + "!");
                    VXRLDebugLogger.Logger?.NexusLog("Telegram: No telegram with the name \"" + telegramName + "\" has been registered for " + PhotonNetwork.GetPhotonView(vId).gameObject.name + "!", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
                    VXRLDebugLogger.Logger?.Log("Telegram: No telegram with the name \"" + telegramName + "\" has been registered for " + PhotonNetwork.GetPhotonView(vId).gameObject.name + "!", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Error);
                    return;
                }
            }

            // Counts every send that passed the registry check, for the rate log in
            // CheckForTooManyTelegrams.
            _telegramCount++;

            // target is typed as object so both extension overloads share this method. An
            // RpcTarget fans out through PUN, a Player receives alone, and any other value sends
            // nothing.
            switch (target)
            {
                case RpcTarget rpcTarget:
                    // The RPC runs on the Telegram component's own PhotonView, not on the sending
                    // object's view. vId carries the object's identity instead.
                    _instance.photonView.RPC(nameof(SendTelegramRPC), rpcTarget, telegramName, vId, data ?? Array.Empty<object>());
                    VXRLDebugLogger.Logger?.Log(
                        $"Sent Telegram \"{telegramName}\" to {rpcTarget}", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Log);
                    break;
                case Player player:
                    _instance.photonView.RPC(nameof(SendTelegramRPC), player, telegramName, vId, data ?? Array.Empty<object>());
                    VXRLDebugLogger.Logger?.Log(
                        "Sent Telegram \"" + telegramName + "\" to " + player.NickName, VXRLDebugLogger.LogType.TELEGRAMS, LogType.Log);
                    break;
                default:
                    break;
            }

            // Watchdog receives each sent name with Time.time, in seconds, but only while its
            // instance exists.
            if (Watchdog.Instance)
                Watchdog.TelegramQueue.Enqueue(new Watchdog.Telegram() {Message = telegramName, Time = Time.time});
        }

        /// <summary>
        /// Counts sends since the last logged check. A window below the threshold does not reset
        /// it, so its count carries into later windows.
        /// </summary>
        private static int _telegramCount;
        private float _timeSinceLastCheck;
        private const byte StaticEventCode = 197;
        private const int MaxTelegramsPerSecond = 20;
        private const float CheckThisManySeconds = 5.0f;

        /// <summary>
        /// Checks for spamming
        /// </summary>
        private void CheckForTooManyTelegrams()
        {
            _timeSinceLastCheck = 0;

            // The threshold is 20 * 5.0 = 100 sends. For example, 150 counted logs an average of
            // 30 per second, then resets the count.
            if (_telegramCount < MaxTelegramsPerSecond * CheckThisManySeconds)
                return;

            VXRLDebugLogger.Logger?.NexusLog($"Telegram: Averaging {_telegramCount/CheckThisManySeconds} telegrams per second... ({_telegramCount} in {CheckThisManySeconds} seconds)", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
            VXRLDebugLogger.Logger?.Log($"Averaging {_telegramCount/CheckThisManySeconds} telegrams per second... ({_telegramCount} in {CheckThisManySeconds} seconds)", VXRLDebugLogger.LogType.TELEGRAMS, LogType.Log);
            _telegramCount = 0;
        }

        /// <summary>
        /// A check runs once the accumulated frame time exceeds five seconds. The timer is set back
        /// to zero, dropping any overshoot.
        /// </summary>
        private void Update()
        {
            _timeSinceLastCheck += Time.deltaTime;

            if (_timeSinceLastCheck > CheckThisManySeconds)
                CheckForTooManyTelegrams();
        }

        #region Debugging
        /// <summary>
        /// NaughtyAttributes shows this as an inspector button. It prints every registry key,
        /// per-object ones with their ViewID suffix.
        /// </summary>
        [Button]
        private void DebugListAllTelegrams()
        {
            Debug.Log($"Listing {Telegrams.Count} Telegrams");
            foreach (var telegram in Telegrams)
            {
                Debug.Log(telegram.Key);
            }
        }

        [Button]
        private void DebugListPrefabPool()
        {
            // Prints the key of each entry in the prefab pool's resource cache, after their count.
            Debug.Log($"Listing {PhotonNetwork.PrefabPool.GetResourceCache().Count} Prefabs");
            foreach (var pair in PhotonNetwork.PrefabPool.GetResourceCache())
            {
                Debug.Log(pair.Key);
            }
        }
        #endregion
    }
}
