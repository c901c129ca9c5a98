/*
 * Keeps one registry of IVXRLCallbacks listeners and fans each triggered callback out to all of
 * them. On Start it waits for VXRLMenu to initialize, except in the starting or intermediary
 * scene. It then collects listeners from the active scene's root hierarchies and from its own
 * parent's hierarchy, and may subscribe to sceneLoaded so each later load rescans the same way.
 * ReadyForVXRLCallbacks gates TriggerVXRLCallback: it is false while a scan is pending and set
 * true when the scan finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using BrabeMex.VRSpace;
using Action = System.Action;

namespace BrabeMex.Startup
{
    public class VXRLCallbackDispatch : MonoBehaviour
    {
        /// <summary>
        /// Cleared by Start and by every scene load, and set again only after a full scan; while it
        /// is false TriggerVXRLCallback logs an error and drops the call.
        /// </summary>
        [ReadOnly] public bool ReadyForVXRLCallbacks;
        
        public List<IVXRLCallbacks> vxrlListeners = new List<IVXRLCallbacks>();
        
        /// <summary>
        /// A mirror of vxrlListeners' type names for the inspector, rebuilt from the list. It skips
        /// null entries, so its length can differ from the list's count.
        /// </summary>
        [ReadOnly, Label("VXRL Listeners")] public string[] vxrlListenersStrings;

        // The singleton instance
        public static VXRLCallbackDispatch Instance { get; private set; }

        /// <summary>
        /// The handle lets a newer scene load stop the previous pending scan, so only one scan
        /// waits at a time.
        /// </summary>
        private Coroutine sceneLoadedCoroutine;
        private Coroutine delayedStart;

        private void Awake()
        {
            // Singleton setup
            if (!Instance)
            {
                // `!Instance` uses Unity's object truthiness, so a destroyed earlier instance
                // counts as absent and is replaced.
                Instance = this;
            }
            // in the case of a duplicate instance, destroy it
            else Destroy(gameObject);
        }

        private void Start()
        {
            ReadyForVXRLCallbacks = false;
            if (delayedStart != null) StopCoroutine(delayedStart);
            // Captured before the coroutine yields, so the starting-sequence check below uses the
            // scene active at Start, even if the wait spans a scene change.
            var scene = SceneManager.GetActiveScene();
            delayedStart = StartCoroutine(DelayedSceneChange());

            IEnumerator DelayedSceneChange()
            {
                var isStartingSequence = scene.name == VXRLJoinState.StartingSceneName || scene.name == VXRLJoinState.IntermediarySceneName;

                // Outside the starting sequence, wait for the menu to initialize
                if (!isStartingSequence) while (!VXRLMenu.Initialized) yield return null;

                SetUpVXRLListeners();

                // After the wait above, Initialized is true outside the starting sequence, so this
                // exits only when MiniMenu is set; later scene loads are then never rescanned.
                if (!isStartingSequence && (!VXRLMenu.Initialized || VXRLMenu.MiniMenu)) yield break;

                SceneManager.sceneLoaded += OnSceneLoaded;
            }
        }

        private void SetUpVXRLListeners()
        {
            // Clearing first drops listeners from the previous scene that are not found again.
            vxrlListeners.Clear();
            
            // Find CallBackListeners attached to root objects in the new Scene..
            var listenersInNewScene = SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(t1 => t1.GetComponentsInChildren<IVXRLCallbacks>(true));

            // Find CallBackListeners attached to objects which are not necessarily attached to root objects (e.g. Vuplex WebView), that are part of this scene (a part of DontDestroyOnLoad)
            var listenersInStaticScene = transform.parent.gameObject.GetComponentsInChildren<IVXRLCallbacks>(true);

            // Union removes a component found by both queries. transform.parent is dereferenced
            // above, so this object must have a parent.
            foreach (var listener in listenersInNewScene.Union(listenersInStaticScene))
            {
                RegisterListener(listener);
            }

            ReadyForVXRLCallbacks = true;
        }

        public static void RegisterListener(IVXRLCallbacks listener)
        {
            // Calls made before a dispatcher exists are ignored rather than queued.
            if (listener == null || !Instance) return;
            // This runs even for an already registered listener, because the duplicate check lives
            // in InternalRegister.
            VXRLCallbackLifetime.EnsureHook(listener);
            Instance.InternalRegister(listener);
        }

        public static void UnregisterListener(IVXRLCallbacks listener)
        {
            if (listener == null || !Instance) return;
            Instance.InternalUnregister(listener);
        }

        private void InternalRegister(IVXRLCallbacks listener)
        {
            // A duplicate is ignored and leaves the debug strings untouched.
            if (listener == null || vxrlListeners.Contains(listener)) return;
            vxrlListeners.Add(listener);
            UpdateListenerStrings();
        }

        private void InternalUnregister(IVXRLCallbacks listener)
        {
            if (listener == null) return;
            // The strings are rebuilt only when an entry was actually removed.
            if (vxrlListeners.Remove(listener)) UpdateListenerStrings();
        }

        private void UpdateListenerStrings()
        {
            vxrlListenersStrings = vxrlListeners.Where(listener => listener != null)
                                                .Select(listener => $"{listener.GetType()}")
                                                .ToArray();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Do not send callbacks until VXRLCallbackDispatch has sorted its listeners
            ReadyForVXRLCallbacks = false;
            
            // Restarting the scan means rapid loads produce a single scan for the latest scene.
            // The ready flag stays false until that scan completes.
            if (sceneLoadedCoroutine != null) StopCoroutine(sceneLoadedCoroutine);
            sceneLoadedCoroutine = StartCoroutine(ScanForListenersThenTriggerSceneLoaded(scene));
        }
        
        public static void TriggerVXRLCallback(VXRLCallbackMethod methodEnum, Action<IVXRLCallbacks> callback)
        {
            if (!Instance)
            {
                Debug.LogError($"Attempted to trigger {methodEnum} before VXRLCallbackDispatched was initialized");
                VXRLDebugLogger.Logger?.NexusLog($"Attempted to trigger {methodEnum} before VXRLCallbackDispatched was initialized", VXRLDebugLogger.LogType.NEXUS_LISTENERS, LogType.Log, null, false, false);
                return;
            }
            Instance.InternalTriggerCallback(callback, methodEnum);
        }

        private void InternalTriggerCallback(Action<IVXRLCallbacks> callback, VXRLCallbackMethod methodEnum)
        {
            if (!ReadyForVXRLCallbacks)
            {
                Debug.LogError($"Attempted to trigger {methodEnum} before VXRLCallbacks were ready");
                VXRLDebugLogger.Logger?.NexusLog($"Attempted to trigger {methodEnum} before VXRLCallbacks were ready", VXRLDebugLogger.LogType.NEXUS_LISTENERS, LogType.Log, null, false, false);
                return;
            }

            // Invoke in reverse order to allow safe removals during iteration.
            for (var i = vxrlListeners.Count - 1; i >= 0; i--)
            {
                var listener = vxrlListeners[i];
                // Null entries are pruned in place. Walking backwards keeps the indices of entries
                // not yet visited valid after RemoveAt.
                if (listener == null)
                {
                    vxrlListeners.RemoveAt(i);
                    continue;
                }

                // A throwing listener is logged and skipped; the remaining listeners still receive
                // the callback.
                try
                {
                    VXRLDebugLogger.Logger?.Log($"Listener: Triggering {methodEnum} on {listener.GetType()}", VXRLDebugLogger.LogType.NEXUS_LISTENERS, LogType.Log, null);
                    // With a null callback nothing is invoked, but each listener is still logged
                    // as triggered.
                    callback?.Invoke(listener);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error in {methodEnum} for listener {listener.GetType()}: {e.Message}");
                    VXRLDebugLogger.Logger?.NexusLog($"Error in {methodEnum} for listener {listener.GetType()}: {e.Message}", VXRLDebugLogger.LogType.NEXUS_LISTENERS, LogType.Log, null, false, false);
                }
            }

            // Keep debug labels in sync with the live set even if a listener self-removed during the callback.
            if (vxrlListeners.Count != vxrlListenersStrings?.Length) UpdateListenerStrings();
        }

        #region Coroutines
        
        /// <summary>
        /// Despite its name, this only rescans, and it sends no callback itself. It repeats Start's
        /// menu wait, but keyed on the loaded scene's name.
        /// </summary>
        private IEnumerator ScanForListenersThenTriggerSceneLoaded(Scene scene)
        {
            // If the new Scene is not part of the starting sequence, wait for the menu to initialize
            if (scene.name != VXRLJoinState.StartingSceneName && scene.name != VXRLJoinState.IntermediarySceneName) while (!VXRLMenu.Initialized) yield return null;

            // The scan sets ReadyForVXRLCallbacks back to true, reopening dispatch.
            SetUpVXRLListeners();
        }
        #endregion
    }
}
