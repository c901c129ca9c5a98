/*
 * Runs one ordered initialization pass over every not-yet-initialized
 * ICreatorToolkitInitialization component in the active scene. A pass starts by itself after each
 * single-mode scene load unless PrepareForIncomingScene has deferred it, in which case Begin has
 * to be called directly; IsComplete stays false from that deferral until the pass ends. Begin
 * collects components depth-first, sorts them by InitializationOrder with scene order as the
 * tiebreaker, and calls each one. The class also hands out sequential Photon view ids, runs setup
 * under an inactive parent, and finds the first component in hierarchy order.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BrabeMex.CreatorToolkit
{
    public static class CreatorToolkitInitialization
    {
        /// <summary>
        /// Lower values initialize earlier; components sharing a value run in scene order.
        /// </summary>
        public static class Order
        {
            public const int Utility = 0;
            public const int Behaviors = 100;
            public const int Spawners = 200;
            public const int Actions = 300;
            public const int Events = 400;
        }

        public static bool IsComplete { get; private set; } = true;
        private static bool suppressAutomaticBegin;
        private static bool running;

        private struct Entry
        {
            public ICreatorToolkitInitialization Init;
            public int Sequence;
        }

        private static readonly List<Entry> pending = new List<Entry>();
        private static readonly List<MonoBehaviour> componentBuffer = new List<MonoBehaviour>();
        private static int nextViewId = 1;

        /// <summary>
        /// Removing before adding keeps the handler attached once, even if this runs again.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void HookSceneLoaded()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Additive loads never trigger a pass; a load that arrives during a running pass or
            // while deferred is ignored as well.
            if (suppressAutomaticBegin || running || mode != LoadSceneMode.Single)
            {
                return;
            }

            Begin();
        }

        public static void PrepareForIncomingScene()
        {
            suppressAutomaticBegin = true;
            IsComplete = false;
        }

        public static void CancelDeferredBegin()
        {
            suppressAutomaticBegin = false;
        }

        public static void Begin()
        {
            if (running)
            {
                return;
            }

            running = true;
            suppressAutomaticBegin = false;
            // View ids restart at 1 for each pass, so AssignNextViewId hands out 1, 2, 3 in call
            // order within it.
            nextViewId = 1;
            try
            {
                pending.Clear();
                Collect(pending);
                // List.Sort is not stable, so the Sequence tiebreaker is what keeps equal-order
                // entries in scene order.
                pending.Sort(CompareEntries);

                foreach (Entry entry in pending)
                {
                    UnityEngine.Object unity = entry.Init as UnityEngine.Object;
                    // Skips destroyed Unity components; implementations that are not Unity objects
                    // cast to null here and still run.
                    if (unity is not null && unity == null)
                    {
                        continue;
                    }

                    try
                    {
                        entry.Init.InitializeToolkit();
                    }
                    catch (Exception e)
                    {
                        // A failure is logged and the loop moves on, so one broken component does
                        // not stop the rest.
                        Debug.LogException(e);
                    }
                }
            }
            finally
            {
                // Runs even if collecting or sorting throws, so the running flag never blocks the
                // next pass.
                pending.Clear();
                running = false;
                IsComplete = true;
            }
        }

        /// <summary>
        /// Runs the initialization action while the object sits under a temporary
        /// inactive parent, then moves it back to its original place in the hierarchy.
        /// </summary>
        public static void InitializeUnderSafetyParent(Transform t, Action<Transform> initializationAction)
        {
            Transform originalParent = t.parent;
            int siblingIndex = t.GetSiblingIndex();
            GameObject safetyParent = new GameObject(t.gameObject.name);
            // Made inactive before the object moves under it, so the object is inactive in the
            // hierarchy while the action runs and components added then wait for activation before
            // their Awake and OnEnable.
            safetyParent.SetActive(false);
            // Matching position and rotation, and keeping world positions when reparenting, leaves
            // the object where it was; taking its sibling index keeps its place among its
            // siblings.
            safetyParent.transform.SetPositionAndRotation(t.position, t.rotation);
            safetyParent.transform.SetParent(originalParent, worldPositionStays: true);
            safetyParent.transform.SetSiblingIndex(siblingIndex);

            t.SetParent(safetyParent.transform, worldPositionStays: true);
            initializationAction?.Invoke(safetyParent.transform);
            safetyParent.SetActive(true);
            ReleaseSafetyParent(safetyParent, originalParent, siblingIndex);
        }

        private static void ReleaseSafetyParent(GameObject safetyParent, Transform originalParent, int siblingIndex)
        {
            if (safetyParent == null)
            {
                return;
            }

            Transform safetyTransform = safetyParent.transform;
            int count = safetyTransform.childCount;
            // Copied first because reparenting each child changes the safety parent's child list
            // during the loop.
            Transform[] children = new Transform[count];
            for (int i = 0; i < count; i++)
            {
                children[i] = safetyTransform.GetChild(i);
            }

            for (int i = 0; i < children.Length; i++)
            {
                children[i].SetParent(originalParent, worldPositionStays: true);
                // Children return in their order starting at the saved index; example: saved index
                // 2 with two children puts them at 2 and 3.
                children[i].SetSiblingIndex(siblingIndex + i);
            }

            UnityEngine.Object.DestroyImmediate(safetyParent);
        }

        public static void AssignNextViewId(PhotonView view)
        {
            if (view == null)
            {
                Debug.LogError("Creator Toolkit cannot assign a view ID to a missing PhotonView.");
                return;
            }

            // Post-increment: the first call after Begin gets 1 and moves the counter to 2.
            int viewId = nextViewId++;
            if (view.ViewID != 0)
            {
                // PhotonView only changes lookup index from zero. Clear the
                // placeholder first so repeated injected objects keep unique IDs.
                view.ViewID = 0;
            }

            view.ViewID = viewId;
        }

        /// <summary>
        /// Pre-order search that visits each root in scene order and each node before its children;
        /// returns null if nothing matches or the active scene is invalid.
        /// </summary>
        public static T FirstInLoadOrder<T>() where T : Component
        {
            Scene active = SceneManager.GetActiveScene();
            if (!active.IsValid())
            {
                return null;
            }

            GameObject[] roots = active.GetRootGameObjects();
            for (int i = 0; i < roots.Length; i++)
            {
                T found = FindFirst<T>(roots[i].transform);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static int CompareEntries(Entry a, Entry b)
        {
            int compare = a.Init.InitializationOrder.CompareTo(b.Init.InitializationOrder);
            return compare != 0 ? compare : a.Sequence.CompareTo(b.Sequence);
        }

        private static void Collect(List<Entry> results)
        {
            Scene active = SceneManager.GetActiveScene();
            if (!active.IsValid())
            {
                return;
            }

            GameObject[] roots = active.GetRootGameObjects();
            for (int i = 0; i < roots.Length; i++)
            {
                Collect(roots[i].transform, results);
            }
        }

        private static void Collect(Transform node, List<Entry> results)
        {
            // GetComponents refills the shared buffer on every call; this node's loop finishes
            // before recursing, so overwriting the buffer for the children does no harm.
            node.GetComponents(componentBuffer);
            for (int i = 0; i < componentBuffer.Count; i++)
            {
                // Already-initialized components are left out, so a later pass only picks up new
                // ones.
                if (!(componentBuffer[i] is ICreatorToolkitInitialization init) || init.ToolkitInitialized)
                {
                    continue;
                }

                // Sequence is the count so far, a running index in depth-first scene order.
                results.Add(new Entry
                {
                    Init = init,
                    Sequence = results.Count
                });
            }

            for (int i = 0; i < node.childCount; i++)
            {
                Collect(node.GetChild(i), results);
            }
        }

        private static T FindFirst<T>(Transform node) where T : Component
        {
            T component = node.GetComponent<T>();
            if (component != null)
            {
                return component;
            }

            for (int i = 0; i < node.childCount; i++)
            {
                component = FindFirst<T>(node.GetChild(i));
                if (component != null)
                {
                    return component;
                }
            }

            return null;
        }
    }
}
