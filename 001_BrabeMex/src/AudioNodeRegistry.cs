using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs early so ids exist before other scripts' Awake sends or resolves them; every client must
/// compute the same ids from the same hierarchy for telegrams to match.
/// </summary>
[DefaultExecutionOrder(-15000)]
public class AudioNodeRegistry : VXRLCallbacks
{
    private static AudioNodeRegistry Instance;

    public const int MaxIds = 100000;

    private readonly Dictionary<int, AudioNodeManager> idToView = new Dictionary<int, AudioNodeManager>(2048);
    private readonly List<AudioNodeManager> buffer = new List<AudioNodeManager>(2048);

    void Awake()
    {
        // A second registry destroys itself; only the first one keeps the id map.
        if (!Instance)
            Instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }

        // Assign once on startup, deterministically.
        EnterScene();

        // Reassign when modules get loaded at runtime.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Recompute when modules get instantiated post-start.
        EnterScene();
    }

    private void EnterScene()
    {
        // Recompute deterministic ids for the *current* scene.
        AssignIdsDeterministically();
    }

    // VXRLCallbacks
    public override void OnModuleJoinedAndEntered(VXRLModuleInfo moduleID)
    {
        // Only the master spawns the networked manager, so there is one room-wide copy.
        if (Photon.Pun.PhotonNetwork.InRoom && Photon.Pun.PhotonNetwork.IsMasterClient)
        {
            //Instantiates a general AudioNodeManager that handles basic Play, Pause and CloseOpen Commands
            Photon.Pun.PhotonNetwork.Instantiate("GlobalAudioNodeManager", Vector3.zero, Quaternion.identity);
        }
    }

    public static AudioNodeManager Get(int nodeID)
    {
        // Unknown ids return null.
        Instance.idToView.TryGetValue(nodeID, out var v);
        return v;
    }

    public static void Clear()
    {
        Instance.idToView.Clear();
    }

    /// <summary>
    /// Deterministically assign NodeID to every AudioNodeManager in the active scene,
    /// sorted by a stable key. You can call this manually after scene changes.
    /// </summary>
    public void AssignIdsDeterministically()
    {
        // Ids are rebuilt from scratch, so a node's id can change after any scene load.
        idToView.Clear();
        buffer.Clear();

        CollectAllViewsInActiveScene(buffer);
        if (buffer.Count == 0)
            return;

        // Use a scene signature to bias the hash per scene.
        int seed = StableSceneSeed();

        // Sort deterministically by a stable key.
        // Using string keys keeps it simple and readable.
        var ordered = buffer
            .Select(v => new KeyValuePair<string, AudioNodeManager>(StableObjectKey(v, seed), v))
            .OrderBy(kv => kv.Key, StringComparer.Ordinal)
            .Select(kv => kv.Value)
            .ToList();

        // Assign sequentially starting at 1.
        int id = 1;
        foreach (var v in ordered)
        {
            if (id > MaxIds)
            {
                Debug.LogError("AudioNodeRegistry: exceeded MaxIds; some views will remain unassigned.");
                break;
            }
            v.NodeID = id;
            // Ids start at 1 and stay contiguous; nodes past MaxIds keep their old NodeID but are
            // not registered.
            idToView[id] = v;
            id++;
        }
        buffer.Clear();
    }

    private int StableSceneSeed()
    {
        var scene = SceneManager.GetActiveScene();
        // This hashes a string, so the seed only matches across clients if string hashing is the
        // same on every runtime.
        return scene.path != null ? scene.path.GetHashCode() : 0;
    }

    private void CollectAllViewsInActiveScene(List<AudioNodeManager> target)
    {
        var scene = SceneManager.GetActiveScene();
        var roots = scene.GetRootGameObjects();
        var temp = new List<AudioNodeManager>();
        for (int i = 0; i < roots.Length; i++)
        {
            temp.Clear();
            // true includes inactive objects, so hidden nodes still get ids.
            roots[i].GetComponentsInChildren(true, temp);
            target.AddRange(temp);
        }
    }

    private string StableObjectKey(AudioNodeManager v, int seed)
    {
        // Key = scenePath + "|" + hierarchyPath + "|C" + indexOnComponent + "|S" + seed
        // Hierarchy path uses sibling indices so prefab-instantiated roots keep stable order.
        var sb = new StringBuilder(256);

        // Build root->...->object hierarchy path
        var t = v.transform;
        var stack = new Stack<Transform>(32);
        while (t != null) { stack.Push(t); t = t.parent; }

        while (stack.Count > 0)
        {
            var current = stack.Pop();
            // Sibling index separates same-named siblings: "/Room#0/Node#2" against
            // "/Room#0/Node#3".
            sb.Append('/').Append(current.gameObject.name);
            // also include sibling index to make it stable across hierarchies
            sb.Append('#').Append(current.GetSiblingIndex());
        }

        string scenePath = v.gameObject.scene.path;
        int comp = IndexOfComponentOnGameObject(v);

        return scenePath + "|" + sb.ToString() + "|C" + comp + "|S" + seed;
    }

    private int IndexOfComponentOnGameObject(AudioNodeManager v)
    {
        var arr = v.GetComponents<AudioNodeManager>();
        for (int i = 0; i < arr.Length; i++)
            if (ReferenceEquals(arr[i], v)) return i;
        // Not expected, since v is always on its own object.
        return 0;
    }
}
