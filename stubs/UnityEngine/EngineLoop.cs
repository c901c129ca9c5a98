// Stand-in engine: the one loop that runs [RuntimeInitializeOnLoadMethod] methods in the engine's order and ticks frames.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Object> assets = new List<Object>();
        static readonly List<Component> pendingStart = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<Component, CancellationTokenSource> destroyTokens = new Dictionary<Component, CancellationTokenSource>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static LoopSynchronizationContext syncContext = new LoopSynchronizationContext();
        static int runNumber;
        static int externalPending;
        static DateTime lastTick = DateTime.UtcNow;
        static float fixedAccumulator;
        static bool quitFinished;

        public static bool QuitRequested { get; private set; }
        // The scenes of the build settings, by index (there are no scene files; the start or a test names them).
        public static readonly List<string> BuildScenes = new List<string>();

        class InvokeEntry { public MonoBehaviour Owner; public string Method; public float Next; public float Repeat; }

        // Runs the [RuntimeInitializeOnLoadMethod] methods of the given assemblies in the engine's order around the first scene's load.
        public static void Boot(Action loadFirstScene, params Assembly[] assemblies)
        {
            var methods = new List<KeyValuePair<RuntimeInitializeLoadType, MethodInfo>>();
            foreach (var asm in assemblies)
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (a != null && !m.ContainsGenericParameters && m.GetParameters().Length == 0) methods.Add(new KeyValuePair<RuntimeInitializeLoadType, MethodInfo>(a.loadType, m));
                    }
            }
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(syncContext);
            try
            {
                foreach (var phase in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                    RunPhase(methods, phase);
                SceneManager.BeginScene(BuildScenes.Count > 0 ? BuildScenes[0] : "Main", 0);
                loadFirstScene?.Invoke();
                SceneManager.RaiseLoaded(LoadSceneMode.Single);
                RunPhase(methods, RuntimeInitializeLoadType.AfterSceneLoad);
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        static void RunPhase(List<KeyValuePair<RuntimeInitializeLoadType, MethodInfo>> methods, RuntimeInitializeLoadType phase)
        {
            foreach (var pair in methods.Where(p => p.Key == phase))
            {
                try { pair.Value.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        // Ticks one frame: posted work, Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end of frame, destruction.
        public static void Tick()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(syncContext);
            try
            {
                if (Volatile.Read(ref externalPending) > 0)
                {
                    var wait = TimeSpan.FromSeconds(Time.unscaledDeltaTime) - (DateTime.UtcNow - lastTick);
                    if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                }
                lastTick = DateTime.UtcNow;
                RunPosted();
                RunStarts();
                fixedAccumulator += Time.deltaTime;
                while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.fixedTimeRaw += Time.fixedDeltaTime;
                    Broadcast("FixedUpdate");
                    StepCoroutines(w => w is WaitForFixedUpdate);
                }
                Broadcast("Update");
                StepCoroutines(w => w == null || (!(w is WaitForEndOfFrame) && !(w is WaitForFixedUpdate)));
                RunInvokes();
                Broadcast("LateUpdate");
                Application.RaiseBeforeRender();
                StepCoroutines(w => w is WaitForEndOfFrame);
                // Deferred destruction runs after the end-of-frame coroutines in this stub,
                // whereas Unity finishes deferred destruction before rendering.
                RunDestroyQueue();
                SceneManager.ProcessPendingLoad();
                Time.Advance();
                if (QuitRequested && !quitFinished) { quitFinished = true; Application.FinishQuit(); }
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        public static void Run(int maxFrames)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++) Tick();
        }

        // Ticks until the condition holds; false if it still doesn't after maxFrames, and not before a few seconds
        // of real time (longer while a network operation is still in flight), so that background work (file and network
        // I/O) that the frames wait on can come back on a busy machine.
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            var started = DateTime.UtcNow;
            for (int i = 0; i < maxFrames || DateTime.UtcNow - started < TimeSpan.FromSeconds(Volatile.Read(ref externalPending) > 0 ? 30 : 5); i++)
            {
                if (condition()) return true;
                if (i >= maxFrames) Thread.Sleep(1);
                Tick();
            }
            return condition();
        }

        // Ends every object and timer and starts a new run with an empty scene and a data folder of its own.
        public static void Reset(string dataRoot = null)
        {
            foreach (var go in gameObjects.ToArray()) if (!go.destroyed) go.DestroyNow();
            foreach (var a in assets.ToArray()) if (!a.destroyed) a.DestroyNow();
            gameObjects.Clear(); assets.Clear(); pendingStart.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
            while (posted.TryDequeue(out _)) { }
            // Work that an earlier run's background operations post from now on is dropped: a new context, a new number.
            Interlocked.Increment(ref runNumber);
            syncContext = new LoopSynchronizationContext();
            foreach (var cts in destroyTokens.Values) cts.Cancel();
            destroyTokens.Clear();
            fixedAccumulator = 0f;
            QuitRequested = false;
            quitFinished = false;
            BuildScenes.Clear();
            Time.Reset();
            Application.Reset(dataRoot);
            SceneManager.Reset();
            EngineReset?.Invoke();
        }

        // Stand-in packages that keep static state clear it here on Reset.
        public static event Action EngineReset;

        internal static void RequestQuit() { QuitRequested = true; }

        // The host's part: the application gains or loses focus (Application.focusChanged, then OnApplicationFocus).
        public static void SetFocus(bool hasFocus)
        {
            OnLoop(() =>
            {
                Application.isFocused = hasFocus;
                Application.RaiseFocusChanged(hasFocus);
                SendToLive("OnApplicationFocus", hasFocus);
            });
        }

        // The host's part: the application is paused or resumed (OnApplicationPause).
        public static void SetPaused(bool paused) { OnLoop(() => SendToLive("OnApplicationPause", paused)); }

        static void SendToLive(string message, bool value)
        {
            foreach (var go in AllGameObjects())
                foreach (var c in go.ComponentList.ToArray())
                    if (c is MonoBehaviour && !c.destroyed && go.activeInHierarchy) CallMessage(c, message, value);
        }

        static void OnLoop(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(syncContext);
            try { action(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        public static void Post(Action action) { posted.Enqueue(action); }
        // Posts work for the run that was current when it began (RunNumber then); a later run drops it.
        public static void Post(Action action, int run) { if (run == Volatile.Read(ref runNumber)) posted.Enqueue(action); }
        public static int RunNumber => Volatile.Read(ref runNumber);
        public static void BeginExternal() { Interlocked.Increment(ref externalPending); }
        public static void EndExternal() { Interlocked.Decrement(ref externalPending); }

        static void RunPosted()
        {
            int n = posted.Count;
            for (int i = 0; i < n && posted.TryDequeue(out var a); i++)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static IEnumerable<GameObject> AllGameObjects() { return gameObjects.Where(g => !g.destroyed).ToArray(); }
        internal static IEnumerable<Object> AllAssets() { return assets.Where(a => !a.destroyed).ToArray(); }
        internal static void Register(GameObject go) { gameObjects.Add(go); }
        internal static void RegisterAsset(Object o) { assets.Add(o); }
        internal static int RootIndex(Transform t) { return gameObjects.Where(g => g.transform.parent == null).ToList().IndexOf(t.gameObject); }

        // ---- lifecycle ----
        internal static void OnComponentAdded(Component c)
        {
            if (!c.gameObject.activeInHierarchy) return;
            Awaken(c);
        }

        internal static void Awaken(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
                if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            }
            if (c is Behaviour b && b.enabledRaw)
            {
                Call(c, "OnEnable");
                if (c is MonoBehaviour && !c.started && !pendingStart.Contains(c)) pendingStart.Add(c);
            }
        }

        internal static void ApplyActivation(List<KeyValuePair<GameObject, bool>> before, List<KeyValuePair<GameObject, bool>> after)
        {
            var was = before.ToDictionary(p => p.Key, p => p.Value);
            foreach (var p in after)
            {
                was.TryGetValue(p.Key, out bool wasActive);
                if (wasActive == p.Value) continue;
                foreach (var c in p.Key.ComponentList.ToArray())
                {
                    if (c.destroyed) continue;
                    if (p.Value) Awaken(c);
                    else
                    {
                        if (c is Behaviour b && b.enabledRaw && c.awoken) Call(c, "OnDisable");
                        if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
                    }
                }
            }
        }

        internal static void DestroyGameObject(GameObject go)
        {
            var all = go.Snapshot();
            foreach (var p in all)
                if (p.Value)
                    foreach (var c in p.Key.ComponentList.ToArray())
                        if (c is Behaviour b && b.enabledRaw && c.awoken && !c.destroyed) Call(c, "OnDisable");
            foreach (var p in all)
            {
                foreach (var c in p.Key.ComponentList.ToArray())
                {
                    if (c.destroyed) continue;
                    if (c.awoken && !(c is Transform)) Call(c, "OnDestroy");
                    EndComponent(c);
                }
                p.Key.MarkDestroyed();
            }
            go.transform.SetParentRaw(null);
            gameObjects.RemoveAll(g => g.destroyed);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.enabledRaw && c.awoken && c.gameObject.activeInHierarchy) Call(c, "OnDisable");
            if (c.awoken) Call(c, "OnDestroy");
            EndComponent(c);
            c.gameObject.RemoveComponent(c);
        }

        static void EndComponent(Component c)
        {
            c.destroyed = true;
            pendingStart.Remove(c);
            if (c is MonoBehaviour mb) { StopCoroutines(mb, co => true); invokes.RemoveAll(i => i.Owner == mb); }
            if (destroyTokens.TryGetValue(c, out var cts)) { cts.Cancel(); destroyTokens.Remove(c); }
        }

        internal static void DestroyAsset(Object o)
        {
            if (o is ScriptableObject) { Call(o, "OnDisable"); Call(o, "OnDestroy"); }
            o.destroyed = true;
            assets.Remove(o);
        }

        internal static CancellationToken DestroyToken(Component c)
        {
            if (c.destroyed) return new CancellationToken(true);
            if (!destroyTokens.TryGetValue(c, out var cts)) destroyTokens[c] = cts = new CancellationTokenSource();
            return cts.Token;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is GameObject || obj is Component) destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
            else if (delay <= 0f) obj.DestroyNow();
            else destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroyQueue()
        {
            var due = destroyQueue.Where(p => p.Value <= Time.time).ToList();
            destroyQueue.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) if (Object.IsAlive(p.Key)) p.Key.DestroyNow();
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var c in batch)
                {
                    if (c.destroyed || c.started || !((Behaviour)c).isActiveAndEnabled) { if (!c.destroyed && !c.started) deferredStart.Add(c); continue; }
                    c.started = true;
                    Call(c, "Start");
                }
            }
            pendingStart.AddRange(deferredStart);
            deferredStart.Clear();
        }
        static readonly List<Component> deferredStart = new List<Component>();

        static void Broadcast(string message)
        {
            foreach (var go in gameObjects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.ComponentList.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || !mb.enabledRaw || c.destroyed || !c.started) continue;
                    if (!go.activeInHierarchy) break;
                    Call(c, message);
                }
            }
        }

        // Calls an engine message on an object; a Start that is a coroutine is started as one.
        internal static void Call(Object target, string message)
        {
            var m = FindMessage(target.GetType(), message);
            if (m == null) return;
            try
            {
                var result = m.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        static MethodInfo FindMessage(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out var cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                {
                    found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (found != null) break;
                }
                methodCache[(type, name)] = found;
                return found;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) return m;
            }
            return null;
        }

        internal static bool CallMessage(Component c, string name, object value)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) return false;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines.Where(c => c.Owner == owner && which(c)).ToArray()) co.Finish();
            coroutines.RemoveAll(c => c.Done);
        }

        static void StepCoroutines(Func<object, bool> phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.Done || co.StartedFrame == Time.frameCount && co.Waiting == null) continue;
                if (!phase(co.Waiting) || !Ready(co)) continue;
                Advance(co);
            }
            coroutines.RemoveAll(c => c.Done);
        }

        static bool Ready(Coroutine co)
        {
            switch (co.Waiting)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time >= co.ResumeAt;
                case Coroutine other: return other.Done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.Done)
            {
                if (!Object.IsAlive(co.Owner) || !co.Owner.gameObject.activeInHierarchy) { co.Finish(); return; }
                var top = co.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.Finish(); return; }
                if (co.Done) return; // stopped from within its own step (its object switched off)
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) { co.Finish(); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is Coroutine)) { co.Stack.Push(nested); continue; }
                co.Waiting = current;
                co.StartedFrame = Time.frameCount;
                if (current is WaitForSeconds ws) co.ResumeAt = Time.time + ws.Seconds;
                return;
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { Owner = owner, Method = method, Next = Time.time + Math.Max(0f, time), Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) { invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method)); }
        internal static bool IsInvoking(MonoBehaviour owner, string method) { return invokes.Any(i => i.Owner == owner && (method == null || i.Method == method)); }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.Next > Time.time) continue;
                if (!Object.IsAlive(i.Owner)) { invokes.Remove(i); continue; }
                if (i.Repeat > 0f) i.Next += i.Repeat; else invokes.Remove(i);
                if (!i.Owner.isActiveAndEnabled && i.Repeat > 0f) continue;
                var m = FindMethod(i.Owner.GetType(), i.Method);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + i.Owner.GetType().Name + "." + i.Method + " couldn't be called."); continue; }
                try { m.Invoke(i.Owner, m.GetParameters().Length == 0 ? null : new object[] { null }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        internal static void DestroySceneObjects()
        {
            foreach (var go in gameObjects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray()) go.DestroyNow();
        }

        sealed class LoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { if (this == syncContext) posted.Enqueue(() => d(state)); }
            /// <summary>
            /// Runs the callback at once on the calling thread. Unity's main-thread context, when
            /// Send is called from another thread, queues the callback and waits for the main
            /// thread to run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) { d(state); }
            public override SynchronizationContext CreateCopy() { return this; }
        }
    }
}
