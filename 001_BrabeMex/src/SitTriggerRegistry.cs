/*
 * Numbers every sit trigger without a PhotonView in the active scene, ordering them by a string
 * built from the scene path, the hierarchy path with sibling indices, and the component index, and
 * counting up from 1. Numbering runs in Awake and again on every scene load, and SitTriggerHandler
 * looks scene seats up through Get. Networked triggers live separately in photonIdToView, added
 * and removed through static calls that raise the events the handler listens to. On module entry
 * the master client spawns the networked SitTriggerHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Puts this Awake, and the ID assignment in it, ahead of scripts with a higher execution order.
/// </summary>
[DefaultExecutionOrder(-15000)]
public sealed class SitTriggerRegistry : VXRLCallbacks
{
    private static SitTriggerRegistry Instance;
    
    public const int MaxIds = 100_000;

    private readonly Dictionary<int, VXRLSitTrigger> idToView = new(2048);
    private readonly Dictionary<int, VXRLSitTrigger> photonIdToView = new(2048);
    private readonly List<VXRLSitTrigger> buffer = new(2048);

    public static event Action<VXRLSitTrigger> OnPViewRegistered;
    public static event Action<VXRLSitTrigger> OnPViewUnregistered;
    
    private void Awake()
    {
        // A second registry destroys its own GameObject and skips assignment and the scene
        // subscription, leaving the first in charge.
        if (!Instance) Instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }
        EnterScene();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        EnterScene();
    }

    private void EnterScene()
    {
        AssignIdsDeterministically();
    }

    public override void OnModuleJoinedAndEntered(VXRLModuleInfo moduleID)
    {
        // Only the master instantiates the handler over the network, so other clients receive it
        // rather than spawning their own.
        if(PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient) PhotonNetwork.Instantiate("SitTriggerHandler", Vector3.zero, Quaternion.identity);
    }

    public static VXRLSitTrigger Get(int seatID)
    {
        Instance.idToView.TryGetValue(seatID, out var trigger);
        return trigger;
    }

    public static void Clear()
    {
        Instance.idToView.Clear();
    }
    
    [ContextMenu("Assign IDs Deterministically (Runtime)")]
    public void AssignIdsDeterministically()
    {
        // Clears the old IDs first so triggers from a previously loaded scene are no longer
        // returned by Get.
        idToView.Clear();
            
        buffer.Clear();
        CollectAllViewsInActiveScene(buffer);

        if (buffer.Count == 0) return;
        
        // Ordinal comparison keeps the order independent of culture settings; the seed is
        // identical for every trigger in one pass, so it does not change their relative order.
        var sorted = buffer
            .Select(v => new KeyValuePair<string, VXRLSitTrigger>(StableObjectKey(v, StableSceneSeed()), v))
            .OrderBy(kv => kv.Key, StringComparer.Ordinal)
            .Select(kv => kv.Value);
        
        // IDs start at 1, so 0 never maps to a scene trigger.
        int id = 1;
        foreach (var v in sorted)
        {
            // At most MaxIds triggers get IDs; any beyond that keep whatever SeatID they already
            // had.
            if (id > MaxIds)
            {
                Debug.LogError("SitTriggerRegistry: exceeded MaxIds; some views will remain unassigned.");
                break;
            }
            // Networked triggers are skipped without using up an ID: sorted A (no view), B (view),
            // C (no view) gives A=1 and C=2.
            if (v.photonView != null) continue;
            v.SeatID = id;
            idToView[id] = v;
            id++;
        }

        buffer.Clear();
    }

    private int StableSceneSeed()
    {
        var s = SceneManager.GetActiveScene();
        return s.path?.GetHashCode() ?? 0;
    }

    private void CollectAllViewsInActiveScene(List<VXRLSitTrigger> target)
    {
        var scene = SceneManager.GetActiveScene();
        var roots = scene.GetRootGameObjects();

        var tmp = new List<VXRLSitTrigger>();
        for (int i = 0; i < roots.Length; i++)
        {
            tmp.Clear();
            // Passing true includes inactive objects, so disabled seats are still numbered and the
            // numbering does not depend on what is active.
            roots[i].GetComponentsInChildren(true, tmp);
            target.AddRange(tmp);
        }
    }
    
    private string StableObjectKey(VXRLSitTrigger v, int seed)
    {
        var t = v.transform;
        var sb = new StringBuilder(256);
        var stack = new Stack<Transform>(32);
        // Pushing while walking up to the root, then popping, writes the path root first.
        for (; t != null; t = t.parent) stack.Push(t);

        while (stack.Count > 0)
        {
            var n = stack.Pop();
            sb.Append('/').Append(n.gameObject.name);
            sb.Append('#').Append(n.GetSiblingIndex());
        }

        var scenePath = v.gameObject.scene.path;
        var compIndex = IndexOfComponentOnGameObject(v);
        // Example: the first trigger component on Root#0/Chairs#2/Seat#1 gives
        // "scenePath|/Root#0/Chairs#2/Seat#1|C0|S" followed by the seed.
        return scenePath + "|" + sb + "|C" + compIndex + "|S" + seed;
    }

    private int IndexOfComponentOnGameObject(VXRLSitTrigger v)
    {
        var comps = v.GetComponents<VXRLSitTrigger>();
        for (int i = 0; i < comps.Length; i++)
            if (ReferenceEquals(comps[i], v)) return i;
        return 0;
    }

    public static VXRLSitTrigger GetPView(int photonViewID)
    {
        Instance.photonIdToView.TryGetValue(photonViewID, out VXRLSitTrigger trigger);
        return trigger;
    }

    public static void AddToPViewRegistry(VXRLSitTrigger sitTrigger)
    {
        // Registering a key that is already present is ignored, so the event fires once per key
        // until it is removed.
        if (sitTrigger == null || Instance.photonIdToView.ContainsKey(sitTrigger.SeatID)) return;
        Instance.photonIdToView.Add(sitTrigger.SeatID, sitTrigger);
        OnPViewRegistered?.Invoke(sitTrigger);
    }

    public static void RemoveFromPViewRegistry(VXRLSitTrigger sitTrigger)
    {
        if (sitTrigger == null || !Instance.photonIdToView.ContainsKey(sitTrigger.SeatID)) return;
        Instance.photonIdToView.Remove(sitTrigger.SeatID);
        OnPViewUnregistered?.Invoke(sitTrigger);
    }
}
