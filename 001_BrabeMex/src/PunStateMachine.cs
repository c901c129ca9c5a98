/*
 * Runs a named-state machine on a Unity component. Subclasses register states as bundles of
 * optional callbacks, register transitions between them, and then call StartMachine; after that,
 * every Unity message, Photon callback and application callback goes to the current state only.
 * Each tick of the chosen mode adds time to GetTimer, and DoTransitions tries universal, then
 * state-specific, then pending timed keyed transitions, taking at most one. A synced change is
 * sent to the master client as a request, and the master broadcasts the result to all clients.
 * Late joiners first ask the master for its current state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ValriFen.Participle;
using ExitGames.Client.Photon;
using JetBrains.Annotations;
using NaughtyAttributes;
using Nexus;
using Nexus.Logging;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// A network-aware Finite State Machine for Unity.
/// <para /> 
/// States are registered with callbacks for Unity lifecycle functions (Update, OnCollisionEnter, etc.),
/// Photon callbacks and application events. Once the machine has started, each event is forwarded to the current state.
/// <para /> 
/// Network Synchronization:<br />
/// - Synced state changes are sent as a request to the master client, which broadcasts the new state to all clients.<br />
/// - Clients that are not the master client request the starting state from the master client.<br />
/// - Requirement: To use state synchronization, attach a <see cref="PhotonView"/> to the same GameObject
/// and assign it to the <see cref="stateMachineView"/> field in the Inspector.
/// </summary>
[DisallowMultipleComponent]
public abstract class PunStateMachine : MonoBehaviourPunCallbacks, ILazyTelegram, IPunOwnershipCallbacks, IVXRLCallbacks
{
    /// <summary>
    /// Holds one registered edge. RegisterTransition files it in exactly one place: the keyed
    /// dictionary when InvokeKey is set, otherwise the source state's list, otherwise the universal
    /// list when SourceState is null. Nothing in this class changes a Transition's fields after
    /// registration.
    /// </summary>
    private class Transition
    {
        /// <summary>
        /// Called on every evaluation, before any state or timer check, so it runs even when the
        /// transition is then rejected. It must not be null, because EvaluateTransition invokes it
        /// without a null check.
        /// </summary>
        public Func<bool> Predicate;
        /// <summary>
        /// Only invoked when Predicate returned true, and only to build the log line. A null
        /// delegate yields an empty string, and an exception yields the text "failed to parse"
        /// instead of propagating.
        /// </summary>
        public Func<string> ConditionInfo;
        /// <summary>
        /// Runs just before SetState, so it still sees the old state as current. For a synced
        /// transition it runs on the requesting client even though the state change itself waits
        /// for the master client's broadcast.
        /// </summary>
        public Action OnTransition;
        /// <summary>
        /// Passed straight to SetState as its sync argument.
        /// </summary>
        public bool Sync;
        /// <summary>
        /// Null means the transition may fire from any state. Otherwise EvaluateTransition refuses
        /// it unless this equals GetCurrentState, and that check applies to keyed transitions too.
        /// </summary>
        public string SourceState;
        public string TargetState;
        /// <summary>
        /// Set only for keyed transitions. It is also the key under which a timed keyed
        /// transition's start time is kept in _timedInvokes, so at most one timer per key is
        /// pending at a time.
        /// </summary>
        public string InvokeKey;

        /// <summary>
        ///     If this is a timed transition, this is the time in seconds.
        ///     If this is not a timed transition, this is -1.
        /// </summary>
        public float Timer;
    }

    /// <summary>
    /// Flags for filtering the <see cref="PunStateMachine"/> log output.
    /// </summary>
    [Flags]
    protected enum StateMachineLogType
    {
        /// <summary>
        /// Bit values 1, 2 and 4 let the Inspector combine categories. For example, STARTING |
        /// TRANSITION is 3 and shows start-up and transition messages while hiding OTHER.
        /// </summary>
        STARTING = 1 << 0,

        TRANSITION = 1 << 1,

        OTHER = 1 << 2
    }

    /// <summary>
    /// When should the state machine be updating?
    /// </summary>
    public enum StateMachineMode
    {
        /// <summary>
        /// Being the enum's zero value, this is the mode a new instance has until a subclass
        /// assigns Mode.
        /// </summary>
        UPDATE,
        FIXED_UPDATE,
        LATE_UPDATE,
        /// <summary>
        /// In this mode no Unity loop advances the timer or checks transitions; the subclass must
        /// call ManualUpdate itself.
        /// </summary>
        MANUAL_TRANSITIONS
    }

    /// <summary>
    /// Read when Logger is first built and re-applied from Update whenever it differs from the last
    /// applied value, so Inspector edits during play take effect within a frame.
    /// </summary>
    [FoldoutAttribute("State Machine Settings")]
    [SerializeField]
    private StateMachineLogType stateMachineLogSettings;

    /// <summary>
    /// Optional. If it is empty, LazyRegister looks for a PhotonView on the same GameObject and
    /// stores it here. When it stays null, StartMachine does not wait for a room, and synced state
    /// changes fall back to local ones with a warning.
    /// </summary>
    [FoldoutAttribute("State Machine Settings")]
    [SerializeField]
    private PhotonView stateMachineView;

    /// <summary>
    /// Inverted into the skipNexus argument of every log call in this class; it has no effect on
    /// the StateMachineLogType filter.
    /// </summary>
    [FoldoutAttribute("State Machine Settings")]
    [SerializeField]
    private bool logToNexus;

    /// <summary>
    /// Maps a state name to its state. Keys are unique because RegisterState uses Add, which throws
    /// on a repeated name.
    /// </summary>
    private readonly Dictionary<string, State> _states = new();
    /// <summary>
    /// Transitions registered with a null source and no invoke key. DoTransitions checks these
    /// first every tick, before the current state's own list.
    /// </summary>
    private readonly List<Transition> _universalTransitions = new();
    /// <summary>
    /// Keyed transitions grouped by invoke key in registration order. DoTransitions never walks
    /// these lists; they run only through InvokeKeyedTransitions or, once a timer has started,
    /// through _timedInvokes.
    /// </summary>
    private readonly Dictionary<string, List<Transition>> _invokableTransitions = new();
    /// <summary>
    /// Pending timers of keyed timed transitions, one per invoke key. An entry is added when such a
    /// transition is invoked before its predicate or timer is satisfied, and it is removed when the
    /// transition fires.
    /// </summary>
    private readonly Dictionary<string, TimedInvoke> _timedInvokes = new();
    /// <summary>
    /// Null until InitMachine runs. Every forwarding method uses ?. on it, so calls before then do
    /// nothing.
    /// </summary>
    private State _currentState;
    /// <summary>
    /// Used only on the master client: the last request it approved, so a repeat of that same
    /// request after the state has already changed can be dropped.
    /// </summary>
    private (string previousState, string targetState) _previousTransition;
    /// <summary>
    /// On the requesting client, the change it has asked the master for and not yet seen broadcast;
    /// reset to default when set_state arrives.
    /// </summary>
    private (string previousState, string targetState) _currentTransition;
    /// <summary>
    /// Created by the Logger property on first access; read it through Logger rather than directly.
    /// </summary>
    private FilteredLogger<StateMachineLogType> _stateMachineLogger;
    /// <summary>
    /// Works with _hasAppliedLogSettings so that ApplyLoggerFilterIfChanged can skip SetFilter when
    /// the Inspector value is unchanged. The flag is needed because the enum's default of 0 would
    /// otherwise look already applied.
    /// </summary>
    private StateMachineLogType _lastAppliedLogSettings;
    private bool _hasAppliedLogSettings;
    /// <summary>
    /// Guards against adding HandleSceneLoaded to SceneManager.sceneLoaded twice when OnEnable runs
    /// again after OnDisable.
    /// </summary>
    private bool _sceneLoadedHooked;

    /// <summary>
    /// Built on first use because its prefix includes gameObject.name, which a field initializer
    /// cannot read. The current filter is applied at creation.
    /// </summary>
    protected FilteredLogger<StateMachineLogType> Logger
    {
        get
        {
            if (_stateMachineLogger != null)
            {
                return _stateMachineLogger;
            }

            _stateMachineLogger = new FilteredLogger<StateMachineLogType>(
                $"State Machine: \"{gameObject.name}\"", this);

            _stateMachineLogger.SetFilter(stateMachineLogSettings);

            return _stateMachineLogger;
        }
    }

    /// <summary>
    /// Called from Update every frame. The first call always applies the filter; later calls apply
    /// it only when stateMachineLogSettings has changed, for example from STARTING (1) to STARTING
    /// | TRANSITION (3).
    /// </summary>
    private void ApplyLoggerFilterIfChanged()
    {
        if (_hasAppliedLogSettings && _lastAppliedLogSettings == stateMachineLogSettings)
        {
            return;
        }

        Logger.SetFilter(stateMachineLogSettings);

        _lastAppliedLogSettings = stateMachineLogSettings;
        _hasAppliedLogSettings = true;
    }

    /// <summary>
    /// Paired with UnsubscribeSceneLoaded, which is called from OnDisable and OnDestroy. The flag
    /// makes both calls idempotent, so the handler is registered at most once.
    /// </summary>
    private void SubscribeSceneLoaded()
    {
        if (_sceneLoadedHooked)
        {
            return;
        }

        SceneManager.sceneLoaded += HandleSceneLoaded;
        _sceneLoadedHooked = true;
    }

    private void UnsubscribeSceneLoaded()
    {
        if (!_sceneLoadedHooked)
        {
            return;
        }

        SceneManager.sceneLoaded -= HandleSceneLoaded;
        _sceneLoadedHooked = false;
    }

    /// <summary>
    /// Forwards Unity's sceneLoaded event to the current state's OnSceneLoaded. Scenes that load
    /// before the machine has started are not delivered.
    /// </summary>
    private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (HasStarted)
        {
            _currentState?.OnSceneLoaded?.Invoke(scene, mode);
        }
    }

    /// <summary>
    /// Name of the current state, null until InitMachine runs. HandleStartingStateRequestRPC relies
    /// on that null to tell that the master has not started yet.
    /// </summary>
    [DebugGUIPrint]
    public string GetCurrentState { get; private set; }
    /// <summary>
    /// Seconds spent in the current state, counted by whichever loop matches Mode. SetState resets
    /// it to 0, and timed transitions compare against it.
    /// </summary>
    public float GetTimer { get; private set; }
    /// <summary>
    /// Selects which Unity loop, or ManualUpdate, advances GetTimer and runs DoTransitions. The
    /// state callbacks for Update, LateUpdate and FixedUpdate are forwarded in every mode.
    /// </summary>
    public StateMachineMode Mode { get; protected set; }
    /// <summary>
    /// Set by InitMachine only after the initial state's OnEnter has run. As a result, a SetState
    /// call made inside that first OnEnter logs a not-started error and does nothing.
    /// </summary>
    public bool HasStarted { get; private set; }
    /// <summary>
    /// True once InitMachine has subscribed OnBeforeRender to Application.onBeforeRender. The
    /// master sends this flag to late joiners so they subscribe the same way, and OnDestroy uses it
    /// to unsubscribe.
    /// </summary>
    public bool UsingEarlyUpdate { get; private set; }

    /// <summary>
    /// Registers the network calls used by the state machine on its photon view.
    /// </summary>
    public virtual void LazyRegister()
    {
        // TryGetComponent writes into the serialized field, so later code sees the found view.
        // Without any view nothing is registered, and the remote handlers below never run for this
        // object.
        if (!stateMachineView && !gameObject.TryGetComponent(out stateMachineView))
        {
            //Can't/shouldn't proceed without a photon view
            return;
        }

        // These four names must match the strings passed to SendTelegram elsewhere in this class.
        // Each delegate's parameter types fix what the matching send must supply.
        Telegram.Register("set_state", stateMachineView, new Action<string>(SetStateFromMasterRPC));

        Telegram.Register("request_state_change", stateMachineView, new Action<string, string>(HandleStateChangeRequestRPC));

        // The requester sends its own Player so the master can reply to that one player rather
        // than to everyone.
        Telegram.Register("request_starting_state", stateMachineView, new Action<Player>(HandleStartingStateRequestRPC));
        Telegram.Register("send_starting_state", stateMachineView, new Action<string, bool>(
                ReceiveStartingStateFromMasterRPC));
    }

    /// <summary>
    /// Runs on the master client. If the master has already started, it answers at once with its
    /// current state and its early-update flag; otherwise a coroutine waits until GetCurrentState
    /// is set and answers then.
    /// </summary>
    private void HandleStartingStateRequestRPC(Player player)
    {
        Logger.NexusLog("Received starting state request", StateMachineLogType.STARTING, LogType.Log, skipNexus: !logToNexus);

        if (GetCurrentState != null)
        {
            stateMachineView.SendTelegram("send_starting_state", player, GetCurrentState, UsingEarlyUpdate);
        }
        else
        {
            StartCoroutine(DelayedSendStartingState());

            IEnumerator DelayedSendStartingState()
            {
                // WaitUntil checks its condition once per frame, so the reply goes out on the
                // first frame after the master's InitMachine has run.
                yield return new WaitUntil(() => GetCurrentState != null);
                stateMachineView.SendTelegram("send_starting_state", player, GetCurrentState, UsingEarlyUpdate);
            }
        }
    }

    /// <summary>
    /// Runs on a non-master client that asked for the starting state. It starts from the master's
    /// state instead of the initial state it passed to StartMachine, and it adopts the master's
    /// early-update flag rather than its own onBeforeRender argument.
    /// </summary>
    private void ReceiveStartingStateFromMasterRPC(string state, bool earlyUpdate)
    {
        Logger.NexusLog("Received starting state from master client", StateMachineLogType.STARTING, LogType.Log, skipNexus: !logToNexus);
        // InitMachine runs OnEnter of the master's state on this client, even when that state
        // differs from the one this client would have chosen.
        InitMachine(state, earlyUpdate);
    }

    /// <summary>
    /// Runs on the master client for every synced change request, including requests the master
    /// sends to itself. Approval is a broadcast of set_state, so the master changes state through
    /// the same path as every other client.
    /// </summary>
    private void HandleStateChangeRequestRPC(string oldStateOnClient, string newStateFromClient)
    {
        if (!stateMachineView)
        {
            return;
        }

        Logger.NexusLog($"Received state change request from client to change from \"{oldStateOnClient}\" to \"{newStateFromClient}\"", StateMachineLogType.TRANSITION, LogType.Log, skipNexus: !logToNexus);

        //prevent the same transition from being followed twice
        if (oldStateOnClient == _previousTransition.previousState && newStateFromClient == _previousTransition.targetState && GetCurrentState == newStateFromClient)
        {
            // All three conditions must hold: the same source and target as the last approved
            // request, and the master already in that target. Example: after approving and
            // applying "Idle" to "Run", a second "Idle" to "Run" request is dropped, while "Run"
            // to "Idle" is approved.
            Logger.NexusLog($"Ignoring state change request from \"{oldStateOnClient}\" to \"{newStateFromClient}\"! Transition already followed!", StateMachineLogType.TRANSITION, LogType.Warning, skipNexus: !logToNexus);
            return;
        }

        // Recorded before the broadcast so the next duplicate can be compared against it.
        _previousTransition = (oldStateOnClient, newStateFromClient);

        Logger.NexusLog($"Approving state change request from \"{oldStateOnClient}\" to \"{newStateFromClient}\"", StateMachineLogType.TRANSITION, LogType.Log, skipNexus: !logToNexus);
        // RpcTarget.All includes the master itself, which then applies the change in
        // SetStateFromMasterRPC like every other client.
        stateMachineView.SendTelegram("set_state", RpcTarget.All, newStateFromClient);
    }

    /// <summary>
    /// Runs on every client, the master included, when set_state arrives.
    /// </summary>
    private void SetStateFromMasterRPC(string newState)
    {
        if (!stateMachineView)
        {
            Logger.NexusLog($"Cannot set state from master client to \"{newState}\"! No photon view found", StateMachineLogType.TRANSITION, LogType.Warning, skipNexus: !logToNexus);
            return;
        }

        Logger.NexusLog($"Received state change from master client to state \"{newState}\"", StateMachineLogType.TRANSITION, LogType.Log, skipNexus: !logToNexus);

        // Sync is false here, because syncing again would send a fresh request to the master
        // instead of applying its decision.
        SetState(newState, false);

        // Resetting the pending request lets this client send a new synced request later, even one
        // identical to the last. This reset happens even when SetState ignored the change because
        // the state already matched.
        _currentTransition = default;
    }

    /// <summary>
    /// Registers a state in this state machine.
    /// </summary>
    protected void RegisterState(string stateName,
        Action onEnter = null,
        Action onExit = null,
        Action onAwake = null,
        Action onFixedUpdate = null,
        Action onLateUpdate = null,
        Action<int> onAnimatorIK = null,
        Action onAnimatorMove = null,
        Action onApplicationFocus = null,
        Action onApplicationPause = null,
        Action onApplicationQuit = null,
        Action<float[], int> onAudioFilterRead = null,
        Action onBecameInvisible = null,
        Action onBecameVisible = null,
        Action<Collision> onCollisionEnter = null,
        Action<Collision2D> onCollisionEnter2D = null,
        Action<Collision> onCollisionExit = null,
        Action<Collision2D> onCollisionExit2D = null,
        Action<Collision> onCollisionStay = null,
        Action<Collision2D> onCollisionStay2D = null,
        Action<ControllerColliderHit> onControllerColliderHit = null,
        Action onDestroy = null,
        Action onDisable = null,
        Action onEnable = null,
        Action<float> onJointBreak = null,
        Action<Joint2D> onJointBreak2D = null,
        Action onMouseDown = null,
        Action onMouseDrag = null,
        Action onMouseEnter = null,
        Action onMouseExit = null,
        Action onMouseOver = null,
        Action onMouseUp = null,
        Action onMouseUpAsButton = null,
        Action<GameObject> onParticleCollision = null,
        Action onParticleSystemStopped = null,
        Action onParticleTrigger = null,
        Action onParticleUpdateJobScheduled = null,
        Action onPostRender = null,
        Action onPreCull = null,
        Action onPreRender = null,
        Action<RenderTexture, RenderTexture> onRenderImage = null,
        Action onRenderObject = null,
        Action onTransformChildrenChanged = null,
        Action onTransformParentChanged = null,
        Action<Collider> onTriggerEnter = null,
        Action<Collider2D> onTriggerEnter2D = null,
        Action<Collider> onTriggerExit = null,
        Action<Collider2D> onTriggerExit2D = null,
        Action<Collider> onTriggerStay = null,
        Action<Collider2D> onTriggerStay2D = null,
        Action onValidate = null,
        Action onWillRenderObject = null,
        Action onReset = null,
        Action onStart = null,
        Action onUpdate = null,
        Action onBeforeRender = null,
        Action onConnected = null,
        Action onLeftRoom = null,
        Action<Player> onMasterClientSwitched = null,
        Action<short, string> onCreateRoomFailed = null,
        Action<short, string> onJoinRoomFailed = null,
        Action onCreatedRoom = null,
        Action onJoinedLobby = null,
        Action onLeftLobby = null,
        Action<DisconnectCause> onDisconnected = null,
        Action<RegionHandler> onRegionListReceived = null,
        Action<List<RoomInfo>> onRoomListUpdate = null,
        Action onJoinedRoom = null,
        Action<Player> onPlayerEnteredRoom = null,
        Action<Player> onPlayerLeftRoom = null,
        Action<short, string> onJoinRandomFailed = null,
        Action onConnectedToMaster = null,
        Action<Hashtable> onRoomPropertiesUpdate = null,
        Action<Player, Hashtable> onPlayerPropertiesUpdate = null,
        Action<List<FriendInfo>> onFriendListUpdate = null,
        Action<Dictionary<string, object>> onCustomAuthenticationResponse = null,
        Action<string> onCustomAuthenticationFailed = null,
        Action<OperationResponse> onWebRpcResponse = null,
        Action<List<TypedLobbyInfo>> onLobbyStatisticsUpdate = null,
        Action<ErrorInfo> onErrorInfo = null,
        Action<PhotonView, Player> onOwnershipRequest = null,
        Action<PhotonView, Player> onOwnershipTransferred = null,
        Action<PhotonView, Player> onOwnershipTransferFailed = null,
        Action onModulesLoaded = null,
        Action onSpawnablesLoaded = null,
        Action onReloadComplete = null,
        Action<string> onLanguageChanged = null,
        Action onBeforeReload = null,
        Action onLoginSuccessful = null,
        Action onDevCheats = null,
        Action onForcedLogout = null,
        Action onLogoutSuccessful = null,
        Action onPauseOrLoseFocus = null,
        Action onResumeOrGainFocus = null,
        Action onLocalSettingsUpdated = null,
        Action onUserSettingsUpdated = null,
        Action onRemoteSettingsReceived = null,
        Action onUserFilesFetched = null,
        Action onAvatarUpdated = null,
        Action onUpdatedRoomList = null,
        Action onNickNameChanged = null,
        Action onHandsInitialized = null,
        Action onDevRoomLoaded = null,
        Action<VXRLModuleInfo> onModuleJoinedAndEntered = null,
        Action onModuleExited = null,
        Action onSessionEndedByHost = null,
        Action<Scene, LoadSceneMode> onSceneLoaded = null,
        Action<ParticleEventDispatcher.ParticleBirthInfo> onParticleSpawn = null)
    {
        // Each argument becomes the matching callback on the new State. Any callback left null is
        // skipped by the ?. invocations in the forwarding methods.
        State state = new()
        {
            OnEnter = onEnter,
            OnExit = onExit,
            OnAwake = onAwake,
            OnFixedUpdate = onFixedUpdate,
            OnLateUpdate = onLateUpdate,
            OnAnimatorIK = onAnimatorIK,
            OnAnimatorMove = onAnimatorMove,
            OnApplicationFocus = onApplicationFocus,
            OnApplicationPause = onApplicationPause,
            OnApplicationQuit = onApplicationQuit,
            OnAudioFilterRead = onAudioFilterRead,
            OnBecameInvisible = onBecameInvisible,
            OnBecameVisible = onBecameVisible,
            OnCollisionEnter = onCollisionEnter,
            OnCollisionEnter2D = onCollisionEnter2D,
            OnCollisionExit = onCollisionExit,
            OnCollisionExit2D = onCollisionExit2D,
            OnCollisionStay = onCollisionStay,
            OnCollisionStay2D = onCollisionStay2D,
            OnControllerColliderHit = onControllerColliderHit,
            OnDestroy = onDestroy,
            OnDisable = onDisable,
            OnEnable = onEnable,
            OnJointBreak = onJointBreak,
            OnJointBreak2D = onJointBreak2D,
            OnMouseDown = onMouseDown,
            OnMouseDrag = onMouseDrag,
            OnMouseEnter = onMouseEnter,
            OnMouseExit = onMouseExit,
            OnMouseOver = onMouseOver,
            OnMouseUp = onMouseUp,
            OnMouseUpAsButton = onMouseUpAsButton,
            OnParticleCollision = onParticleCollision,
            OnParticleSystemStopped = onParticleSystemStopped,
            OnParticleTrigger = onParticleTrigger,
            OnParticleUpdateJobScheduled = onParticleUpdateJobScheduled,
            OnPostRender = onPostRender,
            OnPreCull = onPreCull,
            OnPreRender = onPreRender,
            OnRenderImage = onRenderImage,
            OnRenderObject = onRenderObject,
            OnTransformChildrenChanged = onTransformChildrenChanged,
            OnTransformParentChanged = onTransformParentChanged,
            OnTriggerEnter = onTriggerEnter,
            OnTriggerEnter2D = onTriggerEnter2D,
            OnTriggerExit = onTriggerExit,
            OnTriggerExit2D = onTriggerExit2D,
            OnTriggerStay = onTriggerStay,
            OnTriggerStay2D = onTriggerStay2D,
            OnWillRenderObject = onWillRenderObject,
            OnReset = onReset,
            OnStart = onStart,
            OnUpdate = onUpdate,
            OnBeforeRender = onBeforeRender,

            OnConnected = onConnected,
            OnLeftRoom = onLeftRoom,
            OnMasterClientSwitched = onMasterClientSwitched,
            OnCreateRoomFailed = onCreateRoomFailed,
            OnJoinRoomFailed = onJoinRoomFailed,
            OnCreatedRoom = onCreatedRoom,
            OnJoinedLobby = onJoinedLobby,
            OnLeftLobby = onLeftLobby,
            OnDisconnected = onDisconnected,
            OnRegionListReceived = onRegionListReceived,
            OnRoomListUpdate = onRoomListUpdate,
            OnJoinedRoom = onJoinedRoom,
            OnPlayerEnteredRoom = onPlayerEnteredRoom,
            OnPlayerLeftRoom = onPlayerLeftRoom,
            OnJoinRandomFailed = onJoinRandomFailed,
            OnConnectedToMaster = onConnectedToMaster,
            OnRoomPropertiesUpdate = onRoomPropertiesUpdate,
            OnPlayerPropertiesUpdate = onPlayerPropertiesUpdate,
            OnFriendListUpdate = onFriendListUpdate,
            OnCustomAuthenticationResponse = onCustomAuthenticationResponse,
            OnCustomAuthenticationFailed = onCustomAuthenticationFailed,
            OnWebRpcResponse = onWebRpcResponse,
            OnLobbyStatisticsUpdate = onLobbyStatisticsUpdate,
            OnErrorInfo = onErrorInfo,
            OnOwnershipRequest = onOwnershipRequest,
            OnOwnershipTransferred = onOwnershipTransferred,
            OnOwnershipTransferFailed = onOwnershipTransferFailed,

            OnModulesLoaded = onModulesLoaded,
            OnSpawnablesLoaded = onSpawnablesLoaded,
            OnBeforeReload = onBeforeReload,
            OnReloadComplete = onReloadComplete,
            OnLanguageChanged = onLanguageChanged,
            OnLoginSuccessful = onLoginSuccessful,
            OnDevCheats = onDevCheats,
            OnForcedLogout = onForcedLogout,
            OnLogoutSuccessful = onLogoutSuccessful,
            OnPauseOrLoseFocus = onPauseOrLoseFocus,
            OnResumeOrGainFocus = onResumeOrGainFocus,
            OnLocalSettingsUpdated = onLocalSettingsUpdated,
            OnUserSettingsUpdated = onUserSettingsUpdated,
            OnRemoteSettingsReceived = onRemoteSettingsReceived,
            OnUserFilesFetched = onUserFilesFetched,
            OnAvatarUpdated = onAvatarUpdated,
            OnUpdatedRoomList = onUpdatedRoomList,
            OnNickNameChanged = onNickNameChanged,
            OnHandsInitialized = onHandsInitialized,
            OnDevRoomLoaded = onDevRoomLoaded,
            OnModuleJoinedAndEntered = onModuleJoinedAndEntered,
            OnModuleExited = onModuleExited,
            OnSessionEndedByHost = onSessionEndedByHost,

            OnSceneLoaded = onSceneLoaded,
            OnParticleSpawn = onParticleSpawn
        };

        // Dictionary.Add throws on a name that is already registered and on a null name. Each
        // state must therefore be registered exactly once, and before any transition that names
        // it.
        _states.Add(stateName, state);
    }

    /// <summary>
    /// Registers state transitions for this state machine.
    /// </summary>
    /// <param name="sourceState"> If this is an universal transition, this should be null. </param>
    /// <param name="invokeKey">
    /// Use this if you only want the transition to be evaluated when <see cref="InvokeKeyedTransitions"/> is called with this key.
    /// </param>
    /// <param name="sync">
    /// Only set this to true if you are sure that the states this transition is connected to are registered!
    /// </param>
    /// <param name="timer">
    /// If this is <c>> 0f</c>, the transition will also be taken once the internal timer has passed the specified time.
    /// Changing states ALWAYS resets the timer.
    /// </param>
    protected void RegisterTransition([CanBeNull] string sourceState,
        string targetState,
        bool sync,
        Func<bool> condition,
        Action onTransition = null,
        Func<string> conditionInfo = null,
        string invokeKey = null,
        float timer = -1f)
    {
        // This also rejects a null target paired with a null source, since two nulls compare
        // equal.
        if (sourceState == targetState)
        {
            throw new ArgumentException(
                $"Cannot register transition \"{sourceState} -> {targetState}\" for state machine on object \"{gameObject.name}\"" + "! " +
                "Source and target states are the same");
        }

        // A null source marks a universal or any-state keyed transition, so only a named source is
        // looked up.
        if (sourceState != null && !_states.ContainsKey(sourceState))
        {
            throw new ArgumentException(
                $"Cannot register transition \"{sourceState} -> {targetState}\" for state machine on object \"{gameObject.name}\"" + "! " +
                $"State \"{sourceState}\" does not exist");
        }

        if (!_states.ContainsKey(targetState))
        {
            throw new ArgumentException(
                $"Cannot register transition \"{sourceState} -> {targetState}\" for state machine on object \"{gameObject.name}\"" + "! " +
                $"State \"{targetState}\" does not exist");
        }

        // Keyed transitions are stored only here, whatever their source, and DoTransitions never
        // sees them directly.
        if (invokeKey != null)
        {
            if (!_invokableTransitions.ContainsKey(invokeKey))
            {
                _invokableTransitions.Add(invokeKey, new List<Transition>());
            }

            _invokableTransitions[invokeKey].Add(new Transition
            {
                Predicate = condition,
                OnTransition = onTransition,
                ConditionInfo = conditionInfo,
                Sync = sync,
                SourceState = sourceState,
                TargetState = targetState,
                Timer = timer,
                InvokeKey = invokeKey
            });
            // Returning keeps a keyed transition out of the per-state and universal lists. It then
            // fires only when its key is invoked, or when its timer, once started, runs out.
            return;
        }

        // This is the source state's own list, which DoTransitions checks only while that state is
        // current.
        if (sourceState != null)
        {
            _states[sourceState].Transitions.Add(new Transition
            {
                Predicate = condition,
                OnTransition = onTransition,
                ConditionInfo = conditionInfo,
                Sync = sync,
                SourceState = sourceState,
                TargetState = targetState,
                Timer = timer
            });
            return;
        }

        // The remaining case, with no source and no key, is checked every tick whatever the
        // current state is.
        _universalTransitions.Add(new Transition
        {
            Predicate = condition,
            OnTransition = onTransition,
            ConditionInfo = conditionInfo,
            Sync = sync,
            SourceState = null,
            TargetState = targetState,
            Timer = timer
        });
    }

    /// <summary>
    /// Advances the internal timer and evaluates the transitions when the mode is <see cref="StateMachineMode.MANUAL_TRANSITIONS"/>.
    /// </summary>
    /// <param name="deltaTime"> The time to add to the internal timer </param>
    protected void ManualUpdate(float deltaTime = 0f)
    {
        // Before start there is no current state to evaluate, so the call is ignored.
        if (!HasStarted)
        {
            return;
        }

        // In the loop-driven modes the Unity callbacks already advance the timer, so skipping here
        // keeps time from being counted twice.
        if (Mode != StateMachineMode.MANUAL_TRANSITIONS)
        {
            return;
        }

        // With the default deltaTime of 0, transitions are checked without moving the timer. For
        // example, calling ManualUpdate(0.5f) four times satisfies a 2-second timed transition.
        GetTimer += deltaTime;

        // DoTransitions applies the same priority order here as in the loop-driven modes.
        DoTransitions();
    }

    /// <summary>
    /// Invokes the specified transition, used to define a specific moment to change a state.
    /// </summary>
    /// <param name="invokeKey"> This key is used to identify the transition </param>
    protected void InvokeKeyedTransitions(string invokeKey)
    {
        // A key with no registered transitions is ignored without any log.
        if (!_invokableTransitions.TryGetValue(invokeKey, out List<Transition> transitions))
        {
            return;
        }

        // Checked in registration order, and the first transition that fires ends the loop. A
        // timed keyed transition that is refused only because neither its predicate nor its timer
        // is satisfied gets a timer entry, after which DoTransitions rechecks it every tick.
        for (int i = 0; i < transitions.Count; ++i)
        {
            if (!EvaluateTransition(transitions[i]))
            {
                continue;
            }

            Logger.NexusLog($"Completed transition with invoke key \"{invokeKey}\"", StateMachineLogType.TRANSITION, LogType.Log, skipNexus: !logToNexus);
            break;
        }
    }

    /// <summary>
    /// Starts the state machine with the given initial state, autoSync lets you request the starting state from the master client
    /// </summary>
    protected void StartMachine(string initialState,
        bool autoSync = true,
        bool onBeforeRender = true)
    {
        // Checked before any waiting, so a bad name throws on the caller's stack rather than later
        // inside the async method.
        if (!_states.ContainsKey(initialState))
        {
            throw new ArgumentException(
                $"Cannot start state machine for object \"{gameObject.name}\"" + "! " +
                $"Initial state \"{initialState}\" does not exist");
        }

        // Not awaited. When no wait is needed, the machine starts within this call; otherwise
        // StartMachine returns at once and the start happens on a later frame.
        WaitForRoomAndStart();

        async Awaitable WaitForRoomAndStart()
        {
            // The loop only runs when a PhotonView exists; without one the machine starts at once
            // as a purely local machine. NextFrameAsync resumes one frame later, so the room check
            // runs once per frame.
            while (stateMachineView && !PhotonNetwork.InRoom)
            {
                //We can't do anything without being in a room
                await Awaitable.NextFrameAsync();
            }

            //Scene might have been unloaded for whatever reason
            if (!Application.isPlaying || !gameObject)
            {
                return;
            }

            //Request starting state, only set the starting state if this is the master client
            if (autoSync && stateMachineView && !PhotonNetwork.IsMasterClient)
            {
                // A non-master client with autoSync does not call InitMachine here. It starts
                // later in ReceiveStartingStateFromMasterRPC with the master's state, and its own
                // initialState and onBeforeRender are not used.
                Logger.NexusLog("Requesting starting state from master client", StateMachineLogType.STARTING, LogType.Log, skipNexus: !logToNexus);
                stateMachineView.SendTelegram("request_starting_state", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer);
                return;
            }

            // Reached by the master client, by any client with autoSync set to false, and by any
            // machine without a view.
            InitMachine(initialState, onBeforeRender);
        }
    }

    /// <summary>
    /// The only place a machine starts. It enters initialState directly, with no previous state to
    /// exit.
    /// </summary>
    private void InitMachine(string initialState, bool onBeforeRender = false)
    {
        Logger.NexusLog($"Starting state machine with initial state \"{initialState}\"", StateMachineLogType.STARTING, LogType.Log, skipNexus: !logToNexus);

        _currentState = _states[initialState];
        GetCurrentState = initialState;
        // OnEnter runs before HasStarted is set, so the forwarding methods and SetState still
        // treat the machine as not started while it runs.
        _currentState.OnEnter?.Invoke();
        HasStarted = true;

        // Subscribing OnBeforeRender is optional. When it is skipped, UsingEarlyUpdate stays false
        // and OnDestroy has nothing to remove.
        if (!onBeforeRender)
        {
            return;
        }

        UsingEarlyUpdate = true;
        // From here on, the state's OnBeforeRender callback also runs each frame, through the same
        // HasStarted check as the other forwarders.
        Application.onBeforeRender += OnBeforeRender;
    }

    /// <summary>
    /// Used to manually change the state of the state machine
    /// </summary>
    protected void SetState(string state, bool sync = false)
    {
        // Checked before the start check. Before start, GetCurrentState is null, so any real state
        // name passes on to the next check.
        if (state == GetCurrentState)
        {
            Logger.NexusLog($"Ignoring state change to \"{state}\"! Already in that state", StateMachineLogType.TRANSITION, LogType.Log, skipNexus: !logToNexus);
            return;
        }

        // Logged as an error rather than thrown, so early calls are dropped without interrupting
        // the caller.
        if (!HasStarted)
        {
            Logger.NexusLog($"Cannot set state for object \"{gameObject.name}\"! State machine has not been started", StateMachineLogType.TRANSITION, LogType.Error, skipNexus: !logToNexus);
            return;
        }

        // An unknown name, by contrast, throws, since it refers to a state that was never
        // registered.
        if (!_states.ContainsKey(state))
        {
            throw new ArgumentException(
                $"Error in state machine for object \"{gameObject.name}\"" + "! " +
                $"State \"{state}\" does not exist");
        }

        // While a view exists, a synced change never reaches the local switch below: it either
        // sends a request or waits for one already sent.
        if (sync)
        {
            // Compares both names as a tuple, so a second request for the same change is not sent
            // until set_state resets _currentTransition. Example: two ticks that both ask for
            // "Idle" to "Run" send only one request.
            if (stateMachineView && _currentTransition != (GetCurrentState, state))
            {
                //Dispatch the state change request to the master client, which broadcasts the new state
                Logger.NexusLog($"Sending state change request from \"{GetCurrentState}\" to \"{state}\"", StateMachineLogType.TRANSITION, LogType.Log, skipNexus: !logToNexus);
                stateMachineView.SendTelegram("request_state_change", RpcTarget.MasterClient, GetCurrentState, state);
                // Remembered so the duplicate check above recognises later identical requests.
                _currentTransition = (GetCurrentState, state);

                return;
            }

            if (stateMachineView)
            {
                //Request already sent, waiting for the master client to broadcast the new state
                return;
            }

            // Without a view, the change is logged as unsyncable and then applied locally, so a
            // synced transition still works without networking.
            Logger.NexusLog(
                $"Cannot net sync state change for object \"{gameObject.name}\"" + "! " +
                $"No photon view found",
                StateMachineLogType.TRANSITION, LogType.Warning, skipNexus: !logToNexus);
        }

        Logger.NexusLog($"Setting state from \"{GetCurrentState}\" to \"{state}\"", StateMachineLogType.TRANSITION, LogType.Log, skipNexus: !logToNexus);

        // Order matters here. The old state's OnExit runs while GetCurrentState still holds the
        // old name, and the new OnEnter runs after the timer reset, so it sees GetTimer at 0.
        _currentState.OnExit?.Invoke();
        _currentState = _states[state];
        GetCurrentState = state;
        GetTimer = 0f;
        _currentState.OnEnter?.Invoke();
    }

    /// <summary>
    /// Takes at most one transition per call. The priority is fixed: universal transitions, then
    /// the current state's, then pending timed keyed transitions, each in registration or insertion
    /// order. The first that fires stops the search.
    /// </summary>
    private void DoTransitions()
    {
        if (!HasStarted)
        {
            return;
        }

        if (_currentState == null)
        {
            return;
        }

        bool transitioned = false;

        // Because universal transitions come first, one whose condition stays true beats every
        // state-specific transition. It does not re-enter repeatedly, since EvaluateTransition
        // rejects a target equal to the current state.
        foreach (Transition transition in _universalTransitions)
        {
            if (EvaluateTransition(transition))
            {
                transitioned = true;
                break;
            }
        }

        if (!transitioned)
        {
            foreach (Transition transition in _currentState.Transitions)
            {
                if (EvaluateTransition(transition))
                {
                    transitioned = true;
                    break;
                }
            }
        }

        if (!transitioned)
        {
            // Keyed transitions whose timers were started by InvokeKeyedTransitions are rechecked
            // here every tick until they fire. The key is discarded because each TimedInvoke
            // carries its own Transition.
            foreach ((_, TimedInvoke timedInvoke) in _timedInvokes)
            {
                Transition timedTransition = timedInvoke.Transition;

                if (EvaluateTransition(timedTransition))
                {
                    transitioned = true;
                    break;
                }
            }
        }

        // For a synced transition, GetCurrentState still holds the old state at this point,
        // because the change waits for the master's broadcast.
        if (transitioned)
        {
            Logger.NexusLog($"Completed transition to state \"{GetCurrentState}\"", StateMachineLogType.TRANSITION, LogType.Log, skipNexus: !logToNexus);
        }
    }

    /// <summary>
    /// Decides whether one transition should fire and, if so, performs it, returning true when it
    /// did. It fires when its predicate is true, or when it has a timer above 0 that has run out.
    /// It also needs the machine to be in its source state (or to have no source) and not already
    /// in its target.
    /// </summary>
    private bool EvaluateTransition(Transition transition)
    {
        bool shouldTransition = transition.Predicate();

        string conditionInfo = "";

        try
        {
            conditionInfo = !shouldTransition ? "" : transition.ConditionInfo?.Invoke() ?? "";
        }
        catch
        {
            conditionInfo = "failed to parse";
        }

        bool shouldSync = transition.Sync;
        string targetState = transition.TargetState;
        float requiredTime = transition.Timer;
        string sourceState = transition.SourceState;

        // Blocks self-transitions, such as a universal transition into the state the machine is
        // already in, from re-entering that state every tick.
        if (targetState == GetCurrentState)
        {
            return false;
        }

        // A null source passes this check, which is what makes universal transitions apply in
        // every state.
        if (sourceState != null && sourceState != GetCurrentState)
        {
            return false;
        }

        // Any value of 0 or less, including the default -1, means no timer.
        bool transitionWithTimer = requiredTime > 0f;

        bool metTimer = false;

        if (transitionWithTimer)
        {
            float start = -1f;

            // For a keyed transition with a running entry, time counts from when its key was first
            // invoked. Example: invoked at GetTimer 0.5 with Timer 2, it fires once GetTimer
            // reaches 2.5.
            if (transition.InvokeKey != null && _timedInvokes.ContainsKey(transition.InvokeKey))
            {
                start = _timedInvokes[transition.InvokeKey].StartTime;
                metTimer = GetTimer - start >= requiredTime;
            }
            else
            {
                // Otherwise, time counts from entry into the current state. This branch also
                // covers a keyed transition's first invoke, before its entry exists. Example:
                // Timer 3 in UPDATE mode at 60 frames per second fires after about 180 frames,
                // whatever the predicate returns.
                metTimer = GetTimer >= requiredTime;
            }
        }

        // Only when neither condition holds does the method bail out, possibly starting a keyed
        // timer on the way.
        if ((!transitionWithTimer || !metTimer) && !shouldTransition)
        {
            // The entry is added only when it is missing, which keeps the first invoke time, so
            // invoking the same key again does not restart the countdown.
            if (transitionWithTimer && transition.InvokeKey != null &&
                !_timedInvokes.ContainsKey(transition.InvokeKey))
            {
                //Start the timer externally on the invoke key and wait for the timer to pass

                _timedInvokes.Add(transition.InvokeKey, new TimedInvoke(transition, GetTimer));
            }

            return false;
        }

        transition.OnTransition?.Invoke();

        Logger.NexusLog(
            $"Successfully evaluated transition from \"{(string.IsNullOrEmpty(sourceState) ? "Any State" : sourceState)}\" to \"{targetState}\", current state is \"{GetCurrentState}\", condition info is \"{conditionInfo}\"",
            StateMachineLogType.TRANSITION, LogType.Log, skipNexus: !logToNexus);

        // For a synced transition this only sends a request. OnTransition and the log above
        // therefore run on every tick that re-evaluates it before the broadcast arrives, although
        // only one request is sent.
        SetState(targetState, shouldSync);

        // The timer entry is removed whether the transition fired by timer or by predicate, so
        // invoking the key again starts a fresh countdown.
        if (transitionWithTimer && transition.InvokeKey != null)
        {
            _timedInvokes.Remove(transition.InvokeKey);
        }

        return true;
    }

    /// <summary>
    /// Used for the OnEnable function being triggered.
    /// </summary>
    public override void OnEnable()
    {
        // Subscribing on enable and unsubscribing on disable means scene loads that happen while
        // the component is disabled are not forwarded.
        base.OnEnable();
        SubscribeSceneLoaded();

        if (HasStarted)
        {
            _currentState?.OnEnable?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnDisable function being triggered.
    /// </summary>
    public override void OnDisable()
    {
        // Removes the sceneLoaded handler before forwarding, so a disabled machine receives no
        // scene events.
        base.OnDisable();
        UnsubscribeSceneLoaded();

        if (HasStarted)
        {
            _currentState?.OnDisable?.Invoke();
        }
    }

    /// <summary>
    /// Used for the Update function being triggered.
    /// </summary>
    public virtual void Update()
    {
        // Done first each frame, so filter changes apply to this frame's messages.
        ApplyLoggerFilterIfChanged();

        if (HasStarted)
        {
            _currentState?.OnUpdate?.Invoke();
        }

        // The state's OnUpdate above runs in every mode; only the timer and the transition check
        // depend on Mode.
        if (Mode != StateMachineMode.UPDATE)
        {
            return;
        }

        // Time.deltaTime is scaled by Time.timeScale, so changing the time scale speeds up or
        // slows down timed transitions in this mode.
        GetTimer += Time.deltaTime;

        DoTransitions();
    }

    /// <summary>
    /// Used for the LateUpdate function being triggered.
    /// </summary>
    public virtual void LateUpdate()
    {
        if (HasStarted)
        {
            _currentState?.OnLateUpdate?.Invoke();
        }

        // Same pattern as Update, for LATE_UPDATE mode. The state's OnLateUpdate has already run,
        // so transitions see this frame's late-update work.
        if (Mode != StateMachineMode.LATE_UPDATE)
        {
            return;
        }

        GetTimer += Time.deltaTime;

        DoTransitions();
    }

    /// <summary>
    /// Used for the FixedUpdate function being triggered.
    /// </summary>
    public virtual void FixedUpdate()
    {
        if (HasStarted)
        {
            _currentState?.OnFixedUpdate?.Invoke();
        }

        if (Mode != StateMachineMode.FIXED_UPDATE)
        {
            return;
        }

        // Time.fixedDeltaTime is the fixed physics step, so GetTimer grows by the same amount
        // every FixedUpdate, for example 0.02 seconds with a 50 Hz step.
        GetTimer += Time.fixedDeltaTime;

        DoTransitions();
    }

    /// <summary>
    /// Used for the Awake function being triggered.
    /// </summary>
    public virtual void Awake()
    {
        // Forwarded only if the machine has already started by the time Unity calls Awake on this
        // component.
        if (HasStarted)
        {
            _currentState?.OnAwake?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnAnimatorIK function being triggered.
    /// </summary>
    /// <param name="layerIndex"></param>
    public virtual void OnAnimatorIK(int layerIndex)
    {
        if (HasStarted)
        {
            _currentState?.OnAnimatorIK?.Invoke(layerIndex);
        }
    }

    /// <summary>
    /// Used for the OnAnimatorMove function being triggered.
    /// </summary>
    public virtual void OnAnimatorMove()
    {
        if (HasStarted)
        {
            _currentState?.OnAnimatorMove?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnApplicationFocus function being triggered.
    /// </summary>
    /// <param name="hasFocus"></param>
    public virtual void OnApplicationFocus(bool hasFocus)
    {
        if (HasStarted)
        {
            _currentState?.OnApplicationFocus?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnApplicationPause function being triggered.
    /// </summary>
    /// <param name="pauseStatus"></param>
    public virtual void OnApplicationPause(bool pauseStatus)
    {
        if (HasStarted)
        {
            _currentState?.OnApplicationPause?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnApplicationQuit function being triggered.
    /// </summary>
    public virtual void OnApplicationQuit()
    {
        if (HasStarted)
        {
            _currentState?.OnApplicationQuit?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnAudioFilterRead function being triggered.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="channels"></param>
    public virtual void OnAudioFilterRead(float[] data, int channels)
    {
        if (HasStarted)
        {
            _currentState?.OnAudioFilterRead?.Invoke(data, channels);
        }
    }

    /// <summary>
    /// Used for the OnBecameInvisible function being triggered.
    /// </summary>
    public virtual void OnBecameInvisible()
    {
        if (HasStarted)
        {
            _currentState?.OnBecameInvisible?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnBecameVisible function being triggered.
    /// </summary>
    public virtual void OnBecameVisible()
    {
        if (HasStarted)
        {
            _currentState?.OnBecameVisible?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnCollisionEnter function being triggered.
    /// </summary>
    /// <param name="collision"></param>
    public virtual void OnCollisionEnter(Collision collision)
    {
        if (HasStarted)
        {
            _currentState?.OnCollisionEnter?.Invoke(collision);
        }
    }

    /// <summary>
    /// Used for the OnCollisionEnter2D function being triggered.
    /// </summary>
    /// <param name="collision"></param>
    public virtual void OnCollisionEnter2D(Collision2D collision)
    {
        if (HasStarted)
        {
            _currentState?.OnCollisionEnter2D?.Invoke(collision);
        }
    }

    /// <summary>
    /// Used for the OnCollisionExit function being triggered.
    /// </summary>
    /// <param name="collisionInfo"></param>
    public virtual void OnCollisionExit(Collision collisionInfo)
    {
        if (HasStarted)
        {
            _currentState?.OnCollisionExit?.Invoke(collisionInfo);
        }
    }

    /// <summary>
    /// Used for the OnCollisionExit2D function being triggered.
    /// </summary>
    /// <param name="collision"></param>
    public virtual void OnCollisionExit2D(Collision2D collision)
    {
        if (HasStarted)
        {
            _currentState?.OnCollisionExit2D?.Invoke(collision);
        }
    }

    /// <summary>
    /// Used for the OnCollisionStay function being triggered.
    /// </summary>
    /// <param name="collisionInfo"></param>
    public virtual void OnCollisionStay(Collision collisionInfo)
    {
        if (HasStarted)
        {
            _currentState?.OnCollisionStay?.Invoke(collisionInfo);
        }
    }

    /// <summary>
    /// Used for the OnCollisionStay2D function being triggered.
    /// </summary>
    /// <param name="collision"></param>
    public virtual void OnCollisionStay2D(Collision2D collision)
    {
        if (HasStarted)
        {
            _currentState?.OnCollisionStay2D?.Invoke(collision);
        }
    }

    /// <summary>
    /// Used for the OnControllerColliderHit function being triggered.
    /// </summary>
    /// <param name="hit"></param>
    public virtual void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (HasStarted)
        {
            _currentState?.OnControllerColliderHit?.Invoke(hit);
        }
    }

    /// <summary>
    /// Used for the OnDestroy function being triggered.
    /// </summary>
    public virtual void OnDestroy()
    {
        // Cleanup runs whether or not the machine started, because the sceneLoaded subscription is
        // made in OnEnable independently of StartMachine.
        UnsubscribeSceneLoaded();

        // UsingEarlyUpdate is true only if InitMachine subscribed, so this removes exactly the
        // handler that was added.
        if (UsingEarlyUpdate)
        {
            Application.onBeforeRender -= OnBeforeRender;
        }

        if (!HasStarted)
        {
            return;
        }

        // On destruction, the current state gets OnExit first and then OnDestroy, so exit logic
        // also runs when the object is destroyed mid-state.
        _currentState?.OnExit?.Invoke();
        _currentState?.OnDestroy?.Invoke();
    }

    /// <summary>
    /// Used for the OnJointBreak function being triggered.
    /// </summary>
    /// <param name="breakForce"></param>
    public virtual void OnJointBreak(float breakForce)
    {
        if (HasStarted)
        {
            _currentState?.OnJointBreak?.Invoke(breakForce);
        }
    }

    /// <summary>
    /// Used for the OnJointBreak2D function being triggered.
    /// </summary>
    /// <param name="brokenJoint"></param>
    public virtual void OnJointBreak2D(Joint2D brokenJoint)
    {
        if (HasStarted)
        {
            _currentState?.OnJointBreak2D?.Invoke(brokenJoint);
        }
    }

    /// <summary>
    /// Used for the OnMouseDown function being triggered.
    /// </summary>
    public virtual void OnMouseDown()
    {
        if (HasStarted)
        {
            _currentState?.OnMouseDown?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnMouseDrag function being triggered.
    /// </summary>
    public virtual void OnMouseDrag()
    {
        if (HasStarted)
        {
            _currentState?.OnMouseDrag?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnMouseEnter function being triggered.
    /// </summary>
    public virtual void OnMouseEnter()
    {
        if (HasStarted)
        {
            _currentState?.OnMouseEnter?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnMouseExit function being triggered.
    /// </summary>
    public virtual void OnMouseExit()
    {
        if (HasStarted)
        {
            _currentState?.OnMouseExit?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnMouseOver function being triggered.
    /// </summary>
    public virtual void OnMouseOver()
    {
        if (HasStarted)
        {
            _currentState?.OnMouseOver?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnMouseUp function being triggered.
    /// </summary>
    public virtual void OnMouseUp()
    {
        if (HasStarted)
        {
            _currentState?.OnMouseUp?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnMouseUpAsButton function being triggered.
    /// </summary>
    public virtual void OnMouseUpAsButton()
    {
        if (HasStarted)
        {
            _currentState?.OnMouseUpAsButton?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnParticleCollision function being triggered.
    /// </summary>
    /// <param name="other"></param>
    public virtual void OnParticleCollision(GameObject other)
    {
        if (HasStarted)
        {
            _currentState?.OnParticleCollision?.Invoke(other);
        }
    }

    /// <summary>
    /// Used for the OnParticleSystemStopped function being triggered.
    /// </summary>
    public virtual void OnParticleSystemStopped()
    {
        if (HasStarted)
        {
            _currentState?.OnParticleSystemStopped?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnParticleTrigger function being triggered.
    /// </summary>
    public virtual void OnParticleTrigger()
    {
        if (HasStarted)
        {
            _currentState?.OnParticleTrigger?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnParticleUpdateJobScheduled function being triggered.
    /// </summary>
    public virtual void OnParticleUpdateJobScheduled()
    {
        if (HasStarted)
        {
            _currentState?.OnParticleUpdateJobScheduled?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnPostRender function being triggered.
    /// </summary>
    public virtual void OnPostRender()
    {
        if (HasStarted)
        {
            _currentState?.OnPostRender?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnPreCull function being triggered.
    /// </summary>
    public virtual void OnPreCull()
    {
        if (HasStarted)
        {
            _currentState?.OnPreCull?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnPreRender function being triggered.
    /// </summary>
    public virtual void OnPreRender()
    {
        if (HasStarted)
        {
            _currentState?.OnPreRender?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnRenderImage function being triggered.
    /// </summary>
    /// <param name="src"></param>
    /// <param name="dest"></param>
    public virtual void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        if (HasStarted)
        {
            _currentState?.OnRenderImage?.Invoke(src, dest);
        }
    }

    /// <summary>
    /// Used for the OnRenderObject function being triggered.
    /// </summary>
    public virtual void OnRenderObject()
    {
        if (HasStarted)
        {
            _currentState?.OnRenderObject?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnTransformChildrenChanged function being triggered.
    /// </summary>
    public virtual void OnTransformChildrenChanged()
    {
        if (HasStarted)
        {
            _currentState?.OnTransformChildrenChanged?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnTransformParentChanged function being triggered.
    /// </summary>
    public virtual void OnTransformParentChanged()
    {
        if (HasStarted)
        {
            _currentState?.OnTransformParentChanged?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnTriggerEnter function being triggered.
    /// </summary>
    /// <param name="other"></param>
    public virtual void OnTriggerEnter(Collider other)
    {
        if (HasStarted)
        {
            _currentState?.OnTriggerEnter?.Invoke(other);
        }
    }

    /// <summary>
    /// Used for the OnTriggerEnter2D function being triggered.
    /// </summary>
    /// <param name="other"></param>
    public virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (HasStarted)
        {
            _currentState?.OnTriggerEnter2D?.Invoke(other);
        }
    }

    /// <summary>
    /// Used for the OnTriggerExit function being triggered.
    /// </summary>
    /// <param name="other"></param>
    public virtual void OnTriggerExit(Collider other)
    {
        if (HasStarted)
        {
            _currentState?.OnTriggerExit?.Invoke(other);
        }
    }

    /// <summary>
    /// Used for the OnTriggerExit2D function being triggered.
    /// </summary>
    /// <param name="other"></param>
    public virtual void OnTriggerExit2D(Collider2D other)
    {
        if (HasStarted)
        {
            _currentState?.OnTriggerExit2D?.Invoke(other);
        }
    }

    /// <summary>
    /// Used for the OnTriggerStay function being triggered.
    /// </summary>
    /// <param name="other"></param>
    public virtual void OnTriggerStay(Collider other)
    {
        if (HasStarted)
        {
            _currentState?.OnTriggerStay?.Invoke(other);
        }
    }

    /// <summary>
    /// Used for the OnTriggerStay2D function being triggered.
    /// </summary>
    /// <param name="other"></param>
    public virtual void OnTriggerStay2D(Collider2D other)
    {
        if (HasStarted)
        {
            _currentState?.OnTriggerStay2D?.Invoke(other);
        }
    }

    /// <summary>
    /// Used for the OnWillRenderObject function being triggered.
    /// </summary>
    public virtual void OnWillRenderObject()
    {
        if (HasStarted)
        {
            _currentState?.OnWillRenderObject?.Invoke();
        }
    }

    /// <summary>
    /// Used for the Reset function being triggered.
    /// </summary>
    public virtual void Reset()
    {
        if (HasStarted)
        {
            _currentState?.OnReset?.Invoke();
        }
    }

    /// <summary>
    /// Used for the Start function being triggered.
    /// </summary>
    public virtual void Start()
    {
        if (HasStarted)
        {
            _currentState?.OnStart?.Invoke();
        }
    }

    /// <summary>
    /// Used for the OnBeforeRender function being triggered.
    /// </summary>
    public virtual void OnBeforeRender()
    {
        // Reached through the Application.onBeforeRender subscription made in InitMachine.
        if (HasStarted)
        {
            _currentState?.OnBeforeRender?.Invoke();
        }
    }

    // Photon

    public override void OnConnected()
    {
        // From here to the ownership methods, each Photon callback is passed to the matching
        // delegate of the current state, but only after start. Events that arrive earlier are
        // dropped, not queued.
        if (HasStarted)
        {
            _currentState?.OnConnected?.Invoke();
        }
    }

    public override void OnLeftRoom()
    {
        if (HasStarted)
        {
            _currentState?.OnLeftRoom?.Invoke();
        }
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        if (HasStarted)
        {
            _currentState?.OnMasterClientSwitched?.Invoke(newMasterClient);
        }
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        if (HasStarted)
        {
            _currentState?.OnCreateRoomFailed?.Invoke(returnCode, message);
        }
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        if (HasStarted)
        {
            _currentState?.OnJoinRoomFailed?.Invoke(returnCode, message);
        }
    }

    public override void OnCreatedRoom()
    {
        if (HasStarted)
        {
            _currentState?.OnCreatedRoom?.Invoke();
        }
    }

    public override void OnJoinedLobby()
    {
        if (HasStarted)
        {
            _currentState?.OnJoinedLobby?.Invoke();
        }
    }

    public override void OnLeftLobby()
    {
        if (HasStarted)
        {
            _currentState?.OnLeftLobby?.Invoke();
        }
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        if (HasStarted)
        {
            _currentState?.OnDisconnected?.Invoke(cause);
        }
    }

    public override void OnRegionListReceived(RegionHandler regionHandler)
    {
        if (HasStarted)
        {
            _currentState?.OnRegionListReceived?.Invoke(regionHandler);
        }
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        if (HasStarted)
        {
            _currentState?.OnRoomListUpdate?.Invoke(roomList);
        }
    }

    /// <summary>
    /// During start-up this still sees HasStarted as false, so no state receives the room join that
    /// StartMachine was waiting for.
    /// </summary>
    public override void OnJoinedRoom()
    {
        if (HasStarted)
        {
            _currentState?.OnJoinedRoom?.Invoke();
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (HasStarted)
        {
            _currentState?.OnPlayerEnteredRoom?.Invoke(newPlayer);
        }
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (HasStarted)
        {
            _currentState?.OnPlayerLeftRoom?.Invoke(otherPlayer);
        }
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        if (HasStarted)
        {
            _currentState?.OnJoinRandomFailed?.Invoke(returnCode, message);
        }
    }

    public override void OnConnectedToMaster()
    {
        if (HasStarted)
        {
            _currentState?.OnConnectedToMaster?.Invoke();
        }
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        if (HasStarted)
        {
            _currentState?.OnRoomPropertiesUpdate?.Invoke(propertiesThatChanged);
        }
    }

    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        if (HasStarted)
        {
            _currentState?.OnPlayerPropertiesUpdate?.Invoke(targetPlayer, changedProps);
        }
    }

    public override void OnFriendListUpdate(List<FriendInfo> friendList)
    {
        if (HasStarted)
        {
            _currentState?.OnFriendListUpdate?.Invoke(friendList);
        }
    }

    public override void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
        if (HasStarted)
        {
            _currentState?.OnCustomAuthenticationResponse?.Invoke(data);
        }
    }

    public override void OnCustomAuthenticationFailed(string debugMessage)
    {
        if (HasStarted)
        {
            _currentState?.OnCustomAuthenticationFailed?.Invoke(debugMessage);
        }
    }

    public override void OnWebRpcResponse(OperationResponse response)
    {
        if (HasStarted)
        {
            _currentState?.OnWebRpcResponse?.Invoke(response);
        }
    }

    public override void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics)
    {
        if (HasStarted)
        {
            _currentState?.OnLobbyStatisticsUpdate?.Invoke(lobbyStatistics);
        }
    }

    public override void OnErrorInfo(ErrorInfo errorInfo)
    {
        if (HasStarted)
        {
            _currentState?.OnErrorInfo?.Invoke(errorInfo);
        }
    }

    /// <summary>
    /// The three ownership methods serve IPunOwnershipCallbacks; the targetView argument tells a
    /// state which PhotonView the event concerns.
    /// </summary>
    public virtual void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer)
    {
        if (HasStarted)
        {
            _currentState?.OnOwnershipRequest?.Invoke(targetView, requestingPlayer);
        }
    }

    /// <summary>
    /// Passes the event to the state's OnOwnershipTransferred delegate; the method keeps the name
    /// the ownership callback interface declares.
    /// </summary>
    public virtual void OnOwnershipTransfered(PhotonView targetView, Player previousOwner)
    {
        if (HasStarted)
        {
            _currentState?.OnOwnershipTransferred?.Invoke(targetView, previousOwner);
        }
    }

    public virtual void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest)
    {
        if (HasStarted)
        {
            _currentState?.OnOwnershipTransferFailed?.Invoke(targetView, senderOfFailedRequest);
        }
    }

    // VXR
    public virtual void OnModulesLoaded()
    {
        // The IVXRLCallbacks methods from here follow the same rule: forwarded to the current
        // state after start, dropped before.
        if (HasStarted)
        {
            _currentState?.OnModulesLoaded?.Invoke();
        }
    }

    public virtual void OnSpawnablesLoaded()
    {
        if (HasStarted)
        {
            _currentState?.OnSpawnablesLoaded?.Invoke();
        }
    }

    public virtual void OnBeforeReload()
    {
        if (HasStarted)
        {
            _currentState?.OnBeforeReload?.Invoke();
        }
    }

    public virtual void OnReloadComplete()
    {
        if (HasStarted)
        {
            _currentState?.OnReloadComplete?.Invoke();
        }
    }

    public virtual void OnLanguageChanged(string lang)
    {
        if (HasStarted)
        {
            _currentState?.OnLanguageChanged?.Invoke(lang);
        }
    }

    public virtual void OnLoginSuccessful()
    {
        if (HasStarted)
        {
            _currentState?.OnLoginSuccessful?.Invoke();
        }
    }

    public virtual void OnDevCheats()
    {
        if (HasStarted)
        {
            _currentState?.OnDevCheats?.Invoke();
        }
    }

    public virtual void OnForcedLogout()
    {
        if (HasStarted)
        {
            _currentState?.OnForcedLogout?.Invoke();
        }
    }

    public virtual void OnLogoutSuccessful()
    {
        if (HasStarted)
        {
            _currentState?.OnLogoutSuccessful?.Invoke();
        }
    }

    public virtual void OnPauseOrLoseFocus()
    {
        if (HasStarted)
        {
            _currentState?.OnPauseOrLoseFocus?.Invoke();
        }
    }

    public virtual void OnResumeOrGainFocus()
    {
        if (HasStarted)
        {
            _currentState?.OnResumeOrGainFocus?.Invoke();
        }
    }

    public virtual void OnLocalSettingsUpdated()
    {
        if (HasStarted)
        {
            _currentState?.OnLocalSettingsUpdated?.Invoke();
        }
    }

    public virtual void OnUserSettingsUpdated()
    {
        if (HasStarted)
        {
            _currentState?.OnUserSettingsUpdated?.Invoke();
        }
    }

    public virtual void OnRemoteSettingsReceived()
    {
        if (HasStarted)
        {
            _currentState?.OnRemoteSettingsReceived?.Invoke();
        }
    }

    public virtual void OnUserFilesFetched()
    {
        if (HasStarted)
        {
            _currentState?.OnUserFilesFetched?.Invoke();
        }
    }

    public virtual void OnAvatarUpdated()
    {
        if (HasStarted)
        {
            _currentState?.OnAvatarUpdated?.Invoke();
        }
    }

    public virtual void OnUpdatedRoomList()
    {
        if (HasStarted)
        {
            _currentState?.OnUpdatedRoomList?.Invoke();
        }
    }

    public virtual void OnNickNameChanged()
    {
        if (HasStarted)
        {
            _currentState?.OnNickNameChanged?.Invoke();
        }
    }

    public virtual void OnHandsInitialized()
    {
        if (HasStarted)
        {
            _currentState?.OnHandsInitialized?.Invoke();
        }
    }

    public virtual void OnDevRoomLoaded()
    {
        if (HasStarted)
        {
            _currentState?.OnDevRoomLoaded?.Invoke();
        }
    }

    public virtual void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        if (HasStarted)
        {
            _currentState?.OnModuleJoinedAndEntered?.Invoke(module);
        }
    }

    public virtual void OnModuleExited()
    {
        if (HasStarted)
        {
            _currentState?.OnModuleExited?.Invoke();
        }
    }

    public virtual void OnSessionEndedByHost()
    {
        if (HasStarted)
        {
            _currentState?.OnSessionEndedByHost?.Invoke();
        }
    }

    /// <summary>
    /// Passes the particle birth information to the current state as received.
    /// </summary>
    public virtual void OnParticleSpawn(ParticleEventDispatcher.ParticleBirthInfo eventInfo)
    {
        if (HasStarted)
        {
            _currentState?.OnParticleSpawn?.Invoke(eventInfo);
        }
    }

    /// <summary>
    /// Pairs a keyed timed transition with the GetTimer value at the moment its key was first
    /// invoked. EvaluateTransition subtracts StartTime from GetTimer to measure the wait.
    /// </summary>
    private struct TimedInvoke
    {
        public Transition Transition;
        public float StartTime;

        public TimedInvoke(Transition transition, float startTime)
        {
            Transition = transition;
            StartTime = startTime;
        }
    }

    /// <summary>
    /// A bag of callbacks for one state plus its outgoing unkeyed transitions. Every delegate may
    /// be null and is invoked with ?. by the forwarding methods.
    /// </summary>
    private class State
    {
        /// <summary>
        /// Filled by RegisterTransition for transitions that have this state as source and no
        /// invoke key; DoTransitions reads it only while this state is current.
        /// </summary>
        internal readonly List<Transition> Transitions = new();
        internal Action OnAwake;
        internal Action<int> OnAnimatorIK;
        internal Action OnAnimatorMove;
        internal Action OnApplicationFocus;
        internal Action OnApplicationPause;
        internal Action OnApplicationQuit;
        internal Action<float[], int> OnAudioFilterRead;
        internal Action OnBecameInvisible;
        internal Action OnBecameVisible;
        internal Action<Collision> OnCollisionEnter;
        internal Action<Collision2D> OnCollisionEnter2D;
        internal Action<Collision> OnCollisionExit;
        internal Action<Collision2D> OnCollisionExit2D;
        internal Action<Collision> OnCollisionStay;
        internal Action<Collision2D> OnCollisionStay2D;
        internal Action<ControllerColliderHit> OnControllerColliderHit;
        internal Action OnDestroy;
        internal Action OnDisable;
        internal Action OnEnable;
        /// <summary>
        /// OnEnter and OnExit are not Unity or network messages: SetState, InitMachine and
        /// OnDestroy call them around state changes.
        /// </summary>
        internal Action OnEnter;
        internal Action OnExit;
        internal Action<float> OnJointBreak;
        internal Action<Joint2D> OnJointBreak2D;
        internal Action OnMouseDown;
        internal Action OnMouseDrag;
        internal Action OnMouseEnter;
        internal Action OnMouseExit;
        internal Action OnMouseOver;
        internal Action OnMouseUp;
        internal Action OnMouseUpAsButton;
        internal Action<GameObject> OnParticleCollision;
        internal Action OnParticleSystemStopped;
        internal Action OnParticleTrigger;
        internal Action OnParticleUpdateJobScheduled;
        internal Action OnPostRender;
        internal Action OnPreCull;
        internal Action OnPreRender;
        internal Action<RenderTexture, RenderTexture> OnRenderImage;
        internal Action OnRenderObject;
        internal Action OnTransformChildrenChanged;
        internal Action OnTransformParentChanged;
        internal Action<Collider> OnTriggerEnter;
        internal Action<Collider2D> OnTriggerEnter2D;
        internal Action<Collider> OnTriggerExit;
        internal Action<Collider2D> OnTriggerExit2D;
        internal Action<Collider> OnTriggerStay;
        internal Action<Collider2D> OnTriggerStay2D;
        internal Action OnWillRenderObject;
        internal Action OnReset;
        internal Action OnStart;
        internal Action OnFixedUpdate;
        internal Action OnUpdate;
        internal Action OnLateUpdate;
        internal Action OnBeforeRender;
        internal Action<PhotonView, Player> OnOwnershipRequest;
        internal Action<PhotonView, Player> OnOwnershipTransferred;
        internal Action<PhotonView, Player> OnOwnershipTransferFailed;
        internal Action OnConnected;
        internal Action OnLeftRoom;
        internal Action<Player> OnMasterClientSwitched;
        internal Action<short, string> OnCreateRoomFailed;
        internal Action<short, string> OnJoinRoomFailed;
        internal Action OnCreatedRoom;
        internal Action OnJoinedLobby;
        internal Action OnLeftLobby;
        internal Action<DisconnectCause> OnDisconnected;
        internal Action<RegionHandler> OnRegionListReceived;
        internal Action<List<RoomInfo>> OnRoomListUpdate;
        internal Action OnJoinedRoom;
        internal Action<Player> OnPlayerEnteredRoom;
        internal Action<Player> OnPlayerLeftRoom;
        internal Action<short, string> OnJoinRandomFailed;
        internal Action OnConnectedToMaster;
        internal Action<Hashtable> OnRoomPropertiesUpdate;
        internal Action<Player, Hashtable> OnPlayerPropertiesUpdate;
        internal Action<List<FriendInfo>> OnFriendListUpdate;
        internal Action<Dictionary<string, object>> OnCustomAuthenticationResponse;
        internal Action<string> OnCustomAuthenticationFailed;
        internal Action<OperationResponse> OnWebRpcResponse;
        internal Action<List<TypedLobbyInfo>> OnLobbyStatisticsUpdate;
        internal Action<ErrorInfo> OnErrorInfo;
        internal Action OnModulesLoaded;
        internal Action OnSpawnablesLoaded;
        internal Action OnBeforeReload;
        internal Action OnReloadComplete;
        internal Action<string> OnLanguageChanged;
        internal Action OnLoginSuccessful;
        internal Action OnDevCheats;
        internal Action OnForcedLogout;
        internal Action OnLogoutSuccessful;
        internal Action OnPauseOrLoseFocus;
        internal Action OnResumeOrGainFocus;
        internal Action OnLocalSettingsUpdated;
        internal Action OnUserSettingsUpdated;
        internal Action OnRemoteSettingsReceived;
        internal Action OnUserFilesFetched;
        internal Action OnAvatarUpdated;
        internal Action OnUpdatedRoomList;
        internal Action OnNickNameChanged;
        internal Action OnHandsInitialized;
        internal Action OnDevRoomLoaded;
        internal Action<VXRLModuleInfo> OnModuleJoinedAndEntered;
        internal Action OnModuleExited;
        internal Action OnSessionEndedByHost;
        internal Action<Scene, LoadSceneMode> OnSceneLoaded;
        internal Action<ParticleEventDispatcher.ParticleBirthInfo> OnParticleSpawn;
    }
}
