/*
 * Keeps one authenticated WebSocket open to a metrics endpoint while the player is logged in, and
 * on a repeating interval gathers key/value pairs from registered sources into JSON and sends
 * them. Start launches RunAsync, which waits for login and a session id, opens the socket, runs
 * the heartbeat loop, and reconnects with a growing back-off until cancelled. Sources derived from
 * AbstractSource subscribe to the static OnHeartbeat event and fill a fresh SantaData on each
 * beat; once the send succeeds, that data is locked and passed to OnHeartbeatSent. Socket
 * callbacks, dispatched from Update, set the open and closed flags and store the latest server
 * state, and a close cancels the current heartbeat through _connectionCts. Dispose cancels the run
 * loop and tears the socket down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NativeWebSocket;
using UnityEngine;
using BrabeMex.Startup;


/// <summary>
/// Only one instance may be live at a time: Start throws if the static slot is taken, and
/// ShutdownAsync clears it again.
/// </summary>
public sealed class SantaSystem : VXRLCallbacks, IDisposable
{
    /// <summary>
    /// Raised after HEARTBEAT data is gathered and sent to the server.
    /// </summary>
    public static event Action<SantaData> OnHeartbeatSent;

    /// <summary>
    /// Holds the last state message from the server, parsed in OnSocketMessage and handed to every
    /// source on each heartbeat.
    /// </summary>
    public sealed class SantaServerState
    {
        /// <summary>
        /// Messages whose type differs from this, ignoring case, are dropped without changing
        /// ServerState.
        /// </summary>
        public const string StateType = "state";

        [JsonProperty("type")]
        public string Type;

        [JsonProperty("sendCameraView")]
        public bool SendCameraView;
    }

    /// <summary>
    /// Collects one heartbeat's key/value pairs. Each instance subscribes to the static OnLockData
    /// in its constructor, so Dispose must be called to unsubscribe; SendHeartbeatAsync does this
    /// in its finally block.
    /// </summary>
    public sealed class SantaData : IEnumerable<(string, string)>, IDisposable
    {
        private readonly LoopDictionary<string, string> _data = new();
        /// <summary>
        /// Set by Lock when a successful send raises OnLockData; after that Add is ignored, so data
        /// handed to OnHeartbeatSent listeners cannot gain entries.
        /// </summary>
        private bool _lock;

        public SantaData()
        {
            OnLockData += Lock;
        }

        public void Dispose()
        {
            OnLockData -= Lock;
        }

        /// <summary>
        /// A repeated key overwrites the earlier value, and a null or empty key or value is dropped
        /// silently, so no empty field is ever sent.
        /// </summary>
        public void Add(string key, string value)
        {
            if (_lock) return;
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value)) return;

            _data[key] = value;
        }

        public int Count => _data.Count;

        /// <summary>
        /// Writes each pair as its own single-property object, e.g. {"k":"v"}, and returns how many
        /// objects it wrote; a null writer writes nothing and returns 0.
        /// </summary>
        internal int WriteJsonArrayItems(JsonWriter writer)
        {
            if (writer == null) return 0;

            var sent = 0;

            foreach (var kvp in _data)
            {
                writer.WriteStartObject();
                writer.WritePropertyName(kvp.Key);
                writer.WriteValue(kvp.Value);
                writer.WriteEndObject();

                sent++;
            }

            return sent;
        }

        public IEnumerator<(string, string)> GetEnumerator()
        {
            foreach (var kvp in _data)
                yield return (kvp.Key, kvp.Value);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Lock() => _lock = true;
    }

    /// <summary>
    /// Bit flags, so logSettings in the inspector can enable any mix of categories; ShouldLog tests
    /// the bits of the type it is given.
    /// </summary>
    [Flags]
    private enum SantaLogType
    {
        SOCKET = 1 << 0,
        HEARTBEAT = 1 << 1,
        SETTINGS = 1 << 2,
        LOGS = 1 << 3,
        CLEANUP = 1 << 4,
        JSON = 1 << 5,
    }

    private const string Url = "wss://account.nexus.example/api/v1/metrics/santa";

    /// <summary>
    /// Seconds of summed frame time that WaitForSessionAsync waits for a session id before it tries
    /// to connect anyway.
    /// </summary>
    private const float SessionWaitTimeout = 5f;
    private const float DefaultHeartbeatInterval = 10f;
    /// <summary>
    /// Remote settings key read by ApplyRemoteInterval, with DefaultHeartbeatInterval passed as the
    /// fallback.
    /// </summary>
    private const string HeartbeatIntervalSetting = "vxrl.santa.interval";
    /// <summary>
    /// StaleAfterSeconds is the larger of interval times this and MinStaleSeconds: a 10 s interval
    /// gives max(30, 30) = 30 s, and a 20 s interval gives 60 s.
    /// </summary>
    private const float StaleIntervalMultiplier = 3f;
    private const float MinStaleSeconds = 30f;

    /// <summary>
    /// Limits for one send, for the connect handshake, and for each of the two waits in
    /// CloseSocketAsync.
    /// </summary>
    private const float SendTimeoutSeconds = 20f;
    private const float ConnectTimeoutSeconds = 20f;
    private const float CloseTimeoutSeconds = 2f;

    [Header("Debug")]
    [SerializeField] private bool debugMode;
    [SerializeField] private SantaLogType logSettings;

    private static SantaSystem instance;

    /// <summary>
    /// Replaced on each connect attempt. CloseSocketAsync nulls it and unhooks its events, so
    /// callbacks from a discarded socket no longer change these flags.
    /// </summary>
    private WebSocket _socket;
    private CancellationTokenSource _runCts;
    /// <summary>
    /// Linked source for the heartbeat loop that is running now; InterruptConnection cancels it so
    /// that a close or a failed send ends the wait between beats.
    /// </summary>
    private CancellationTokenSource _connectionCts;
    private Task _runTask;
    private Task _connectTask;
    private bool _disposed;
    private bool _socketClosed;
    private bool _socketOpened;
    private float _interval = DefaultHeartbeatInterval;
    /// <summary>
    /// MinValue means nothing has been marked healthy yet, which IsConnectionStale treats as not
    /// stale.
    /// </summary>
    private DateTime _lastHealthyUtc = DateTime.MinValue;
    /// <summary>
    /// Reused for every heartbeat's JSON and cleared by BuildHeartbeatJson before each use.
    /// </summary>
    private readonly StringBuilder _jsonBuilder = new(64 * 1024);
    private readonly StringBuilderTextWriter _jsonTextWriter = new();

    /// <summary>
    /// Minimal TextWriter that appends to a reusable StringBuilder, letting JsonTextWriter write
    /// straight into _jsonBuilder; Reset must be called before any write.
    /// </summary>
    private sealed class StringBuilderTextWriter : TextWriter
    {
        private StringBuilder _builder;

        public override Encoding Encoding => Encoding.UTF8;

        public void Reset(StringBuilder builder) => _builder = builder;

        public override void Write(char value) => _builder.Append(value);
        public override void Write(string value) => _builder.Append(value);

        public override void Write(char[] buffer, int index, int count)
            => _builder.Append(buffer, index, count);
    }

    public static SantaServerState ServerState { get; private set; }

    /// <summary>
    /// Static so AbstractSource components can subscribe without a reference to the system; raised
    /// once per heartbeat with a fresh SantaData.
    /// </summary>
    private static event Action<SantaData, SantaServerState> OnHeartbeat;

    /// <summary>
    /// Raised after a successful send to lock every SantaData that is still subscribed.
    /// </summary>
    private static event Action OnLockData;

    /// <summary>
    /// Inspector button that closes the current socket by hand; once the socket is no longer open,
    /// the heartbeat loop ends and RunConnectedAsync reconnects.
    /// </summary>
    [NaughtyAttributes.Button]
    private void Close()
    {
        if (_socket != null) _socket.Close();
    }

    /// <summary>
    /// Reads the interval before the run loop starts, so the first heartbeat already uses the
    /// remote value. The run task is kept so ShutdownAsync can await it.
    /// </summary>
    private new void Start()
    {
        if (instance) throw new InvalidOperationException(
            "Only one instance of SantaSystem can exist at a time");

        instance = this;
        _disposed = false;
        ApplyRemoteInterval();
        _runCts = new CancellationTokenSource();
        _runTask = RunAsync(_runCts.Token);
    }

    /// <summary>
    /// NativeWebSocket queues its callbacks, and dispatching them here runs OnSocketOpen,
    /// OnSocketMessage, OnSocketError and OnSocketClose once per frame. Exceptions are swallowed so
    /// a failing callback cannot break Update.
    /// </summary>
    private void Update()
    {
        try
        {
            _socket?.DispatchMessageQueue();
        }
        catch
        {
            // ignored
        }
    }

    private void OnDestroy() => Dispose();

    private void OnApplicationQuit() => Dispose();

    /// <summary>
    /// A changed interval applies from the next WaitForHeartbeatIntervalAsync, which reads
    /// _interval when it starts, and it also moves StaleAfterSeconds.
    /// </summary>
    public override void OnRemoteSettingsReceived()
    {
        base.OnRemoteSettingsReceived();

        var previous = _interval;
        ApplyRemoteInterval();

        if (!Mathf.Approximately(previous, _interval))
        {
            Log(SantaLogType.SETTINGS,
                $"Interval changed from {previous} to {_interval} via nexus remote settings");
        }
    }

    /// <summary>
    /// Runs only once because of _disposed. ShutdownAsync is started without being awaited, so
    /// teardown continues over later frames; setting _disposed first makes IsRunning false at once.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        ShutdownAsync();
    }

    /// <summary>
    /// Outer lifecycle loop: wait for login, wait for a session id, connect, heartbeat until login
    /// is lost or the token is cancelled, then close and start over. The finally block closes the
    /// socket however the loop ends.
    /// </summary>
    private async Task RunAsync(CancellationToken cancel)
    {
        try
        {
            while (IsRunning(cancel))
            {
                Log(SantaLogType.SOCKET, "Waiting for login...");

                await WaitUntilAsync(IsLoggedIn, cancel);
                if (!IsRunning(cancel)) break;

                Log(SantaLogType.SOCKET, "Waiting for session...");

                await WaitForSessionAsync(cancel);
                if (!IsRunning(cancel)) break;

                // Login may have been lost during the session wait, so the loop goes back to
                // waiting for it.
                if (!IsLoggedIn()) continue;

                await OpenSocketAsync(cancel);
                await RunConnectedAsync(cancel);
                await CloseSocketAsync();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            Log(SantaLogType.SOCKET, "SANTA run loop failed: " + e, LogType.Error);
        }
        finally
        {
            await CloseSocketAsync();
        }
    }

    /// <summary>
    /// Alternates between heartbeating and reconnecting. HeartbeatAsync returns on staleness, a
    /// failed send or a close, and ReconnectAsync returns only once a socket is open or the
    /// connection can no longer be used. If the first open failed, the first pass goes straight to
    /// reconnecting.
    /// </summary>
    private async Task RunConnectedAsync(CancellationToken cancel)
    {
        while (CanUseConnection(cancel))
        {
            if (IsSocketOpen())
            {
                await HeartbeatAsync(cancel);
            }

            if (!CanUseConnection(cancel)) break;
            await ReconnectAsync(cancel);
        }
    }

    /// <summary>
    /// The order matters: cancel the run token and the heartbeat, abort the socket so pending waits
    /// in RunAsync end, wait for RunAsync to finish, and only then close any remaining socket and
    /// release the token source.
    /// </summary>
    private async Task ShutdownAsync()
    {
        Log(SantaLogType.CLEANUP, "Disposing...");

        _runCts?.Cancel();
        InterruptConnection();
        AbortSocket(_socket);

        await AwaitTaskIgnoringCancellation(_runTask);
        _runTask = null;

        await CloseSocketAsync();
        _runCts?.Dispose();
        _runCts = null;

        if (instance == this) instance = null;

        Log(SantaLogType.CLEANUP, "Disposed");
    }

    /// <summary>
    /// Any previous socket is closed first, so only one socket exists at a time. A failure here is
    /// only logged, and RunConnectedAsync then reconnects.
    /// </summary>
    private async Task OpenSocketAsync(CancellationToken cancel)
    {
        await CloseSocketAsync();
        if (!CanUseConnection(cancel)) return;

        CreateSocket();
        BeginConnect();
        await WaitForSocketOpenAsync(cancel);

        if (!_socketOpened && CanUseConnection(cancel))
        {
            Log(SantaLogType.SOCKET, "SANTA failed to open socket", LogType.Error);
        }
    }

    /// <summary>
    /// The first 10 attempts wait 1 s each. At attempt 10 the interval becomes 0 + 10 = 10 s and
    /// the threshold 20; at attempt 20 the interval becomes 20 s, and so on, growing by 10 s every
    /// 10 attempts until it reaches 600 s. All waits are measured in wall-clock time.
    /// </summary>
    private async Task ReconnectAsync(CancellationToken cancel)
    {
        Log(SantaLogType.SOCKET, "Reconnecting...");
        await CloseSocketAsync();

        var interval = 1;
        var attempts = 0;
        var threshold = 10;

        try
        {
            while (CanUseConnection(cancel) && !IsSocketOpen())
            {
                await WaitForWallClockSecondsAsync(interval, cancel);

                attempts++;
                Log(SantaLogType.SOCKET, $"Attempt ({attempts})");

                if (attempts == threshold && interval < 600)
                {
                    // Drops the 1 so that the steps land on 10, 20, and so on, rather than 11, 21.
                    if (interval == 1) interval = 0;

                    threshold += 10;
                    interval += 10;

                    Log(SantaLogType.SOCKET, $"Increasing interval to {interval} seconds");
                }

                // The wait may have lasted minutes, so login and cancellation are checked again
                // before connecting.
                if (!CanUseConnection(cancel)) break;

                await CloseSocketAsync();
                CreateSocket();
                BeginConnect();
                await WaitForSocketOpenAsync(cancel);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Without a token no socket is created and _socket stays null, so WaitForSocketOpenAsync
    /// returns at once and the next reconnect attempt tries again. The flags are reset before the
    /// new socket exists, so values left by the previous socket cannot end the open wait early.
    /// </summary>
    private void CreateSocket()
    {
        var token = GetAuthToken();
        if (string.IsNullOrEmpty(token)) return;

        var headers = new Dictionary<string, string>
        {
            ["Authorization"] = "Bearer " + token
        };

        // The session id may still be empty here if WaitForSessionAsync ran out of time.
        var url = Url + "?app=brabemex&session=" + VXRLInternalMetricsTracker.GetInternalSession();

        Log(SantaLogType.SOCKET, $"Opening connection to \"{url}\"...");

        _socketClosed = false;
        _socketOpened = false;
        _socket = new WebSocket(url, headers);
        _socket.OnOpen += OnSocketOpen;
        _socket.OnMessage += OnSocketMessage;
        _socket.OnError += OnSocketError;
        _socket.OnClose += OnSocketClose;
    }

    /// <summary>
    /// Starts the connect without awaiting it; the task is kept so CloseSocketAsync can wait for it
    /// to finish.
    /// </summary>
    private void BeginConnect()
    {
        var socket = _socket;
        if (socket == null) return;

        _connectTask = ConnectInBackground(socket);
    }

    private static async Task ConnectInBackground(WebSocket socket)
    {
        try
        {
            await socket.Connect();
        }
        catch (Exception)
        {
            // Failures surface through WaitForSocketOpenAsync and OnSocketClose.
        }
    }

    /// <summary>
    /// Polls once per frame until OnSocketOpen or OnSocketClose sets a flag, the socket is gone, or
    /// the connection can no longer be used. After ConnectTimeoutSeconds it aborts the connect
    /// instead.
    /// </summary>
    private async Task WaitForSocketOpenAsync(CancellationToken cancel)
    {
        var due = DateTime.UtcNow.AddSeconds(ConnectTimeoutSeconds);

        while (CanUseConnection(cancel) && !_socketOpened && !_socketClosed && _socket != null)
        {
            if (DateTime.UtcNow >= due)
            {
                Log(SantaLogType.SOCKET,
                    $"Connect timed out after {ConnectTimeoutSeconds} seconds", LogType.Warning);
                AbortSocket(_socket);
                break;
            }

            await Awaitable.NextFrameAsync(cancel);
        }
    }

    /// <summary>
    /// Detaches everything before awaiting: handlers are removed and fields cleared first, so a
    /// late close event from the old socket cannot interrupt a newer connection. Each wait is
    /// capped at CloseTimeoutSeconds, so the method returns within about 4 s even if the native
    /// side hangs.
    /// </summary>
    private async Task CloseSocketAsync()
    {
        var socket = _socket;
        var connectTask = _connectTask;
        if (socket == null && connectTask == null) return;

        AbortSocket(socket);

        if (socket != null)
        {
            socket.OnOpen -= OnSocketOpen;
            socket.OnMessage -= OnSocketMessage;
            socket.OnError -= OnSocketError;
            socket.OnClose -= OnSocketClose;
        }

        _socket = null;
        _connectTask = null;
        _socketClosed = true;
        _socketOpened = false;

        try
        {
            if (socket != null)
            {
                await AwaitTaskWithTimeout(socket.Close(), CloseTimeoutSeconds);
            }
        }
        catch (Exception)
        {
            // The socket is being discarded after an interrupted lifecycle.
        }

        await AwaitTaskWithTimeout(connectTask, CloseTimeoutSeconds);

        if (_disposed) Log(SantaLogType.CLEANUP, "Socket disposed");
    }

    /// <summary>
    /// Calls CancelConnection and swallows any exception, since it is used on sockets in any state,
    /// including ones already discarded.
    /// </summary>
    private static void AbortSocket(WebSocket socket)
    {
        if (socket == null) return;

        try
        {
            socket.CancelConnection();
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Opening counts as healthy, so a fresh connection is not judged stale against an old
    /// timestamp.
    /// </summary>
    private void OnSocketOpen()
    {
        _socketOpened = true;
        MarkConnectionHealthy();
        Log(SantaLogType.SOCKET, "Socket opened");
    }

    #region Socket Events

    /// <summary>
    /// Empty payloads are ignored, and text that fails to decode or parse is logged and leaves
    /// ServerState as it was.
    /// </summary>
    private void OnSocketMessage(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0) return;

        string json;

        try
        {
            json = Encoding.UTF8.GetString(bytes);
        }
        catch (Exception e)
        {
            Log(SantaLogType.SOCKET, "Failed to decode server message: " + e, LogType.Error);
            return;
        }

        Log(SantaLogType.SOCKET, "Received from server: " + json);

        SantaServerState state;

        try
        {
            state = JsonConvert.DeserializeObject<SantaServerState>(json);
        }
        catch (Exception e)
        {
            Log(SantaLogType.SOCKET, "Failed to parse server message: " + e, LogType.Error);
            return;
        }

        if (state == null || !string.Equals(state.Type, SantaServerState.StateType,
                StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Replaces the whole state object; the next heartbeat passes it to every source.
        ServerState = state;

        Log(SantaLogType.SOCKET,
            $"Stored server state: sendCameraView={state.SendCameraView}");
    }

    private void OnSocketError(string errorMsg)
    {
        Log(SantaLogType.SOCKET, "Error from socket: " + errorMsg, LogType.Error);
    }

    /// <summary>
    /// Cancelling the heartbeat token here wakes HeartbeatAsync from its interval wait, so
    /// reconnecting starts without waiting out the interval.
    /// </summary>
    private void OnSocketClose(WebSocketCloseCode closeCode)
    {
        _socketClosed = true;
        Log(SantaLogType.SOCKET, $"Socket closed: {closeCode}");
        InterruptConnection();
    }

    /// <summary>
    /// Works when no heartbeat is running: a null source is skipped and a disposed one is ignored.
    /// </summary>
    private void InterruptConnection()
    {
        try
        {
            _connectionCts?.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }

        AbortSocket(_socket);
    }

    /// <summary>
    /// Any exception while reading the state counts as not open.
    /// </summary>
    private bool IsSocketOpen()
    {
        try
        {
            var socket = _socket;
            return socket != null && socket.State == WebSocketState.Open;
        }
        catch
        {
            return false;
        }
    }

    private float StaleAfterSeconds => Mathf.Max(_interval * StaleIntervalMultiplier, MinStaleSeconds);

    /// <summary>
    /// A connection is stale when it is open but nothing has marked it healthy for
    /// StaleAfterSeconds, e.g. 30 s with the default 10 s interval.
    /// </summary>
    private bool IsConnectionStale()
    {
        if (_lastHealthyUtc == DateTime.MinValue || !IsSocketOpen()) return false;
        return (DateTime.UtcNow - _lastHealthyUtc).TotalSeconds >= StaleAfterSeconds;
    }

    private void MarkConnectionHealthy() => _lastHealthyUtc = DateTime.UtcNow;

    #endregion

    /// <summary>
    /// Sends a heartbeat, waits one interval, and repeats while the socket is open. The linked
    /// source is published in _connectionCts, so InterruptConnection can end this loop without
    /// cancelling the run token. On exit it is cleared only if it is still the current one. Every
    /// return leads back to RunConnectedAsync, which reconnects.
    /// </summary>
    private async Task HeartbeatAsync(CancellationToken cancel)
    {
        Log(SantaLogType.SOCKET, "Starting heartbeat...");

        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancel);

        _connectionCts = linked;
        var token = linked.Token;

        try
        {
            while (CanUseConnection(token) && IsSocketOpen())
            {
                if (IsConnectionStale())
                {
                    Log(SantaLogType.SOCKET,
                        $"Connection stale ({(DateTime.UtcNow - _lastHealthyUtc).TotalSeconds:0.0}s since last successful heartbeat), forcing reconnect",
                        LogType.Warning);
                    return;
                }

                try
                {
                    if (!await SendHeartbeatAsync()) return;
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                try
                {
                    await WaitForHeartbeatIntervalAsync(token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }
        finally
        {
            if (_connectionCts == linked) _connectionCts = null;
        }
    }

    /// <summary>
    /// Returns false after a timed-out or failed send, having already interrupted the connection,
    /// and rethrows cancellation. Sources fill data synchronously during OnHeartbeat, before
    /// serialization.
    /// </summary>
    private async Task<bool> SendHeartbeatAsync()
    {
        SantaData data = null;

        try
        {
            data = new SantaData();

            Log(SantaLogType.HEARTBEAT, $"Heartbeat at {DateTime.Now}");
            OnHeartbeat?.Invoke(data, ServerState);
            LogHeartbeatContents(data);

            var json = BuildHeartbeatJson(data);

            if (ShouldLog(SantaLogType.JSON))
            {
                SantaLog.Log($"Sending JSON to Nexus: \n{json}", SantaLogType.JSON);
            }

            if (!await SendTextWithTimeoutAsync(json))
            {
                Log(SantaLogType.SOCKET,
                    $"SANTA heartbeat send timed out after {SendTimeoutSeconds} seconds",
                    LogType.Error);
                InterruptConnection();
                return false;
            }

            // Processes queued socket callbacks now rather than waiting for the next Update.
            _socket.DispatchMessageQueue();

            // Locking comes before OnHeartbeatSent, so listeners receive data that no longer
            // accepts Add.
            OnLockData?.Invoke();
            OnHeartbeatSent?.Invoke(data);
            MarkConnectionHealthy();
            return true;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            Log(SantaLogType.SOCKET, "SANTA heartbeat failed: " + e, LogType.Error);
            InterruptConnection();
            return false;
        }
        finally
        {
            data?.Dispose();
        }
    }

    /// <summary>
    /// The empty case is reported under HEARTBEAT, while the item count and per-item listing need
    /// the LOGS flag.
    /// </summary>
    private void LogHeartbeatContents(SantaData data)
    {
        if (data.Count == 0)
        {
            Log(SantaLogType.HEARTBEAT, "No data collected from heartbeat");
            return;
        }

        if (!ShouldLog(SantaLogType.LOGS)) return;

        SantaLog.Log($"Heartbeat collected {data.Count} items", SantaLogType.LOGS);

        foreach (var kvp in data)
        {
            SantaLog.Log($"Heartbeat item \"{kvp.Item1}:{kvp.Item2}\"", SantaLogType.LOGS);
        }
    }

    /// <summary>
    /// Produces {"data":[{"k1":"v1"},{"k2":"v2"}]} with no whitespace, one object per pair.
    /// CloseOutput is false, so disposing the JSON writer leaves the reusable text writer usable.
    /// </summary>
    private string BuildHeartbeatJson(SantaData data)
    {
        _jsonBuilder.Clear();
        _jsonTextWriter.Reset(_jsonBuilder);

        using (var writer = new JsonTextWriter(_jsonTextWriter)
        {
            Formatting = Formatting.None,
            CloseOutput = false,
        })
        {
            writer.WriteStartObject();
            writer.WritePropertyName("data");
            writer.WriteStartArray();
            data.WriteJsonArrayItems(writer);
            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        return _jsonBuilder.ToString();
    }

    /// <summary>
    /// Uses Unity's object truth test, so a destroyed account instance counts as logged out.
    /// </summary>
    private static bool IsLoggedIn()
    {
        return VXRAccount.Instance && VXRAccount.Instance.IsLoggedIn;
    }

    private bool IsRunning(CancellationToken cancel)
    {
        return Application.isPlaying && !cancel.IsCancellationRequested && !_disposed;
    }

    private bool CanUseConnection(CancellationToken cancel)
    {
        return IsRunning(cancel) && IsLoggedIn();
    }

    /// <summary>
    /// In debugMode, a non-empty token from a DebugCredentials asset in Resources takes precedence;
    /// otherwise the account's API key is used. A null result means CreateSocket builds no socket.
    /// </summary>
    private string GetAuthToken()
    {
        if (debugMode)
        {
            var debugCredentials = Resources.Load<DebugCredentials>("DebugCredentials");
            if (debugCredentials && !string.IsNullOrEmpty(debugCredentials.token))
                return debugCredentials.token;
        }

        if (!VXRAccount.Instance || VXRAccount.Instance.apiKey == null) return null;
        return VXRAccount.Instance.apiKey.token;
    }

    /// <summary>
    /// Without the remote settings instance the current interval is kept, which on the first call
    /// is DefaultHeartbeatInterval.
    /// </summary>
    private void ApplyRemoteInterval()
    {
        if (!NexusRemoteSettings.Instance) return;

        _interval = NexusRemoteSettings.GetSetting(
            HeartbeatIntervalSetting, DefaultHeartbeatInterval);
    }

    /// <summary>
    /// Sums Time.deltaTime once per frame, so the 5 s limit is in game time. When it runs out,
    /// RunAsync connects with whatever session id is available.
    /// </summary>
    private async Task WaitForSessionAsync(CancellationToken cancel)
    {
        for (var elapsed = 0f;
             IsRunning(cancel)
             && string.IsNullOrEmpty(VXRLInternalMetricsTracker.GetInternalSession())
             && elapsed < SessionWaitTimeout;
             elapsed += Time.deltaTime)
        {
            await Awaitable.NextFrameAsync(cancel);
        }
    }

    #region Utilities

    /// <summary>
    /// Checks the predicate once per frame and returns when it holds or when play stops.
    /// </summary>
    private static async Task WaitUntilAsync(Func<bool> predicate, CancellationToken cancel)
    {
        while (Application.isPlaying && !cancel.IsCancellationRequested && !predicate())
            await Awaitable.NextFrameAsync(cancel);
    }

    /// <summary>
    /// Lets shutdown wait for a task that ends by cancellation without treating that as a failure;
    /// other exceptions still propagate.
    /// </summary>
    private static async Task AwaitTaskIgnoringCancellation(Task task)
    {
        if (task == null) return;

        try
        {
            await task;
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Waits at most timeoutSeconds. If the task finishes in time it is awaited again to observe
    /// its exception, which is swallowed; a task still running at the timeout is left running.
    /// </summary>
    private static async Task AwaitTaskWithTimeout(Task task, float timeoutSeconds)
    {
        if (task == null) return;

        try
        {
            var completed = await Task.WhenAny(task,
                Task.Delay(TimeSpan.FromSeconds(timeoutSeconds)));

            if (completed == task) await task;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
            // Shutdown must never fail the application because the native socket
            // has already been discarded.
        }
    }

    /// <summary>
    /// Wall-clock wait of _interval seconds that ends early, without an error, if the socket
    /// closes, login is lost or the connection turns stale. HeartbeatAsync's loop condition then
    /// rechecks these.
    /// </summary>
    private async Task WaitForHeartbeatIntervalAsync(CancellationToken cancel)
    {
        var due = DateTime.UtcNow.AddSeconds(_interval);

        while (CanUseConnection(cancel) && IsSocketOpen() && !IsConnectionStale())
        {
            if (DateTime.UtcNow >= due) return;
            await Awaitable.NextFrameAsync(cancel);
        }
    }

    /// <summary>
    /// Only cancellation can cut this wait short, and zero or negative seconds return at once.
    /// </summary>
    private static async Task WaitForWallClockSecondsAsync(float seconds,
        CancellationToken cancel)
    {
        if (seconds <= 0f) return;

        var due = DateTime.UtcNow.AddSeconds(seconds);

        while (DateTime.UtcNow < due)
            await Awaitable.NextFrameAsync(cancel);
    }

    /// <summary>
    /// A watchdog aborts the socket if SendText takes longer than SendTimeoutSeconds, and the
    /// finally stops the watchdog either way. The send counts as successful only if the same socket
    /// is still current and open afterwards, so an abort or a swap during the send returns false.
    /// </summary>
    private async Task<bool> SendTextWithTimeoutAsync(string json)
    {
        var socket = _socket;
        if (socket == null) return false;

        using var timeoutCts = new CancellationTokenSource();
        var abortTask = AbortSocketAfterDelayAsync(
            socket, SendTimeoutSeconds, timeoutCts.Token);

        try
        {
            await socket.SendText(json);
            return socket == _socket && IsSocketOpen();
        }
        finally
        {
            timeoutCts.Cancel();
            await AwaitTaskIgnoringCancellation(abortTask);
        }
    }

    /// <summary>
    /// Because of ConfigureAwait(false), the abort may run on a thread-pool thread rather than the
    /// main thread.
    /// </summary>
    private static async Task AbortSocketAfterDelayAsync(WebSocket socket,
        float delaySeconds, CancellationToken cancel)
    {
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(delaySeconds), cancel)
                .ConfigureAwait(false);
            AbortSocket(socket);
        }
        catch (OperationCanceledException)
        {
            // The send completed first.
        }
    }

    #endregion

    #region Logging

    private FilteredLogger<SantaLogType> _logger;

    /// <summary>
    /// Created on first use with the current logSettings as its filter. ShouldLog reads logSettings
    /// directly, so the two can differ if logSettings changes afterwards.
    /// </summary>
    private FilteredLogger<SantaLogType> SantaLog
    {
        get
        {
            if (_logger != null) return _logger;
            _logger = new FilteredLogger<SantaLogType>("S.A.N.T.A System", this);
            _logger.SetFilter(logSettings);
            return _logger;
        }
    }

    private bool ShouldLog(SantaLogType type)
    {
        return (logSettings & type) != 0;
    }

    /// <summary>
    /// Tests the flag before passing the message to the logger; callers still build the message
    /// string first.
    /// </summary>
    private void Log(SantaLogType type, string message, LogType unityType = LogType.Log)
    {
        if (ShouldLog(type))
        {
            SantaLog.Log(message, type, unityType);
        }
    }

    #endregion

    #region Sources

    /// <summary>
    /// Heartbeat sources must derive from this type.
    /// Derived classes must implement the Heartbeat method.
    /// </summary>
    public abstract class AbstractSource : VXRLCallbacksPun
    {
        /// <summary>
        /// Called once per heartbeat while the component is enabled; values go in through
        /// SantaData.Add. serverState is null until the server has sent a state message.
        /// </summary>
        protected abstract void Heartbeat(SantaData data, SantaServerState serverState);

        public override void OnEnable()
        {
            base.OnEnable();
            // The subscription follows the enabled state, so disabled sources add nothing.
            OnHeartbeat += Heartbeat;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            OnHeartbeat -= Heartbeat;
        }

        /// <summary>
        /// Removing a handler that is not subscribed has no effect, so these removals after
        /// OnDisable change nothing.
        /// </summary>
        public virtual void OnDestroy()
        {
            OnHeartbeat -= Heartbeat;
        }

        public void OnApplicationQuit()
        {
            OnHeartbeat -= Heartbeat;
        }
    }

    #endregion
}
